/*
 * Represents a device, built from DeviceParameters plus a version code and password-checked as it
 * is constructed. The constructor splits the code into an OS letter and a version, expands the
 * letter, then calls Authenticate. Authenticate compares the password with two hashes of the
 * device ID to mark the device as normal or demo, or throws. Equality and hashing use DeviceId
 * alone.
 */
using SharedCore.Exceptions;
using SharedCore.Models.Parameters;
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SharedCore.Models
{
    public class Device
    {
        private const String VersionNA = "N/A";
        
        public String DeviceId { get; set; }
        public String Password { get; set; }
        public String DisplayName { get; set; }
        public String OperatingSystem { get; set; }
        public String Version { get; set; } = VersionNA;
        public int ConnectionCount { get; set; }

        private bool _isDemo;
        public bool IsDemo
        {
            get
            {
                return _isDemo;
            }
        }

        public Device() { }

        public Device(DeviceParameters device, string versionCode)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            DeviceId = device.DeviceId;
            Password = device.Password;
            DisplayName = device.DisplayName;
            if (versionCode != null)
            {
                if (versionCode.Contains("_"))
                {
                    var parts = versionCode.Split('_');
                    OperatingSystem = parts[0];
                    Version = parts[1];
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
            // Runs last, so a wrong password makes the constructor throw AuthenticationException
            // and no Device is returned.
            _isDemo = Authenticate(DeviceId, Password);
	}

        /// <summary>
        /// Checks the hash of ID plus salt first and returns false on a match. Then it checks the
        /// hash of "demo:" plus ID plus salt and returns true on a match. Anything else throws,
        /// including a null password.
        /// </summary>
        public static bool Authenticate(string deviceId, string password)
        {
            var salt = "SALT_PLACEHOLDER";
            var realHash = Hash(deviceId + salt);
            var demoHash = Hash("demo:" + deviceId + salt);
            if (String.Equals(password, realHash))
                return false;
            else if (String.Equals(password, demoHash))
                return true;
            else
                throw new AuthenticationException(deviceId);
        }

        /// <summary>
        /// Returns the first 16 characters of the uppercase hex MD5 digest, which is the first 8 of
        /// its 16 bytes. ASCII encoding turns characters outside that range into '?' before
        /// hashing.
        /// </summary>
        private static string Hash(String s)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                var input = ASCIIEncoding.ASCII.GetBytes(s);
                var hash = md5Hash.ComputeHash(input);
                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("X2",
                        CultureInfo.InvariantCulture.NumberFormat));

                return sb.ToString().Substring(0, 16);
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Device device))
            {
                return false;
            }

            return device.DeviceId == DeviceId;
        }
        
        public override int GetHashCode()
        {
            return DeviceId.GetHashCode();
        }
        
        /// <summary>
        /// True only for these two exact strings, so a default-constructed Device with "N/A" gets
        /// false.
        /// </summary>
        public bool UseLegacyProtocol()
        {
            return Version == "26853" || Version  == "27263";
        }
        
        public DeviceParameters ToParameters()
        {
            return new DeviceParameters() { DeviceId = DeviceId, Password = Password, DisplayName = DisplayName};
        }

    }
}
