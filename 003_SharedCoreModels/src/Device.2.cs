using System;
using System.Security.Cryptography;
using System.Text;
using SharedCore.Exceptions;
using SharedCore.Models.Parameters;

namespace SharedCore.Models
{
    public class Device
    {
        private const string VersionNA = "N/A";
        public string DeviceId { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string OperatingSystem { get; set; }
        public string Version { get; set; } = VersionNA;
        public int ConnectionCount { get; set; }

        private bool _isDemo;
        public bool IsDemo => _isDemo;

        public Device() { }
        public Device(DeviceParameters device, string versionCode)
        {
            DeviceId = device.DeviceId;
            Password = device.Password;
            DisplayName = device.DisplayName;

            if (versionCode != null)
            {
                if (versionCode.Contains("_"))
                {
                    string[] tokens = versionCode.Split('_');
                    OperatingSystem = tokens[0];
                    Version = tokens[1];
                }
                else
                {
                    Version = versionCode;
                }
            }

            switch (OperatingSystem)
            {
                case "A":
                    OperatingSystem = "Android";
                    break;
                case "I":
                    OperatingSystem = "iOS";
                    break;
            }

            _isDemo = Authenticate(DeviceId, Password);
        }

        public static bool Authenticate(string deviceId, string password)
        {
            // This is more a tripwire than real security, because users can read this in the binaries and thereby don't need to sign in anymore
            // But at least it's not just saving the passwords in plain text
            string salt = "SALT_PLACEHOLDER";
            string hashedRealPassword = Hash(deviceId + salt);
            string hashedDemoPassword = Hash("demo:" + deviceId + salt);

            if (password == hashedRealPassword)
            {
                return false;
            }
            else if (password == hashedDemoPassword)
            {
                return true;
            }
            else
            {
                throw new AuthenticationException(deviceId);
            }
        }
        private static string Hash(string s)
        {
            MD5 hasher = MD5.Create();
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            bytes = hasher.ComputeHash(bytes);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }

            return sb.ToString().Substring(0, 16);
        }

        public override bool Equals(object obj)
        {
            return ((Device)obj).DeviceId == DeviceId;
        }
        public override int GetHashCode()
        {
            return DeviceId.GetHashCode();
        }

        public bool UseLegacyProtocol()
        {
            return Version == "26853" || Version == "27263";
        }

        public DeviceParameters ToParameters() => new DeviceParameters() { DeviceId = DeviceId, Password = Password, DisplayName = DisplayName };
    }
}
