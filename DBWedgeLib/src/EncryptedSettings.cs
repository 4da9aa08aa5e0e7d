using DBWedgeLib.Models;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DBWedgeLib
{
    /// <summary>
    /// Settings stored as AES-encrypted JSON: the file starts with the 16-byte IV, followed by the
    /// ciphertext.
    /// </summary>
    public class EncryptedSettings<T> where T : class, ISettings, new()
    {
        private T _settings;
        private readonly string _filePath;
        private readonly byte[] _aesKey;
        /// <summary>
        /// The key is derived from these fixed bytes and salt, so every instance of the library
        /// derives the same key.
        /// </summary>
        private readonly byte[] _base = Encoding.ASCII.GetBytes("BASE_PLACEHOLDER");
        private readonly byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        public EncryptedSettings(T settings, string filePath)
        {
            _settings = settings;
            _filePath = filePath;
            _aesKey = GenerateKey();
            LoadSettings();
        }

        private byte[] GenerateKey()
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(_base, _salt, 1000))
            {
                // 32 bytes yields an AES-256 key; PBKDF2 runs 1000 iterations.
                return pbkdf2.GetBytes(32);
            }
        }

        public T Value
        {
            get { return _settings; }
        }

        /// <summary>
        /// Loads the settings file from disk and decrypts it in memory
        /// </summary>
        private void LoadSettings()
        {
            if (!File.Exists(_filePath))
            {
                // A missing file is first written with the initial defaults, then read back
                // through the same path as an existing file.
                _settings.InitSettings();
                SaveSettings();
            }

            // The save handler is detached before the object is replaced by deserialization, and
            // is attached afterwards to the new instance only.
            _settings.SettingsChanged -= SaveSettings;

            //Create the streams used for decryption. 
            using (FileStream fileStream = new FileStream(_filePath, FileMode.Open))
            {
                using (AesManaged aesManaged = new AesManaged())
                {
                    // Set the key for decryption.
                    aesManaged.Key = _aesKey;
                    // The iv for decryption is the first 16 bytes of the file, get them.
                    byte[] iv = new byte[aesManaged.IV.Length];
                    // The IV read here must match the IV length written first by SaveSettings.
                    fileStream.Read(iv, 0, aesManaged.IV.Length);
                    // Set it as the iv for the decryptor.
                    aesManaged.IV = iv;
                    // Create the decryptor.
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, aesManaged.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // Create a StreamReader to read the stream.
                        using (StreamReader srDecrypted = new StreamReader(cryptoStream))
                        {
                            // Read the decrypted stream.
                            string decryptedMessage = srDecrypted.ReadToEnd();
                            // The passed-in settings object is discarded. Value returns the
                            // deserialized instance, and earlier references no longer get saved.
                            _settings = JsonConvert.DeserializeObject<T>(decryptedMessage);
                        }
                    }
                }
            }

            _settings.SettingsChanged += SaveSettings;
        }

        /// <summary>
        /// Saves the settings file in memory to disk in encrypted form
        /// </summary>
        private void SaveSettings()
        {
            string json = JsonConvert.SerializeObject(_settings, Formatting.Indented);

            FileInfo fileInfo = new FileInfo(_filePath);
            if (!fileInfo.Directory.Exists)
            { 
                fileInfo.Directory.Create();
            }

            // FileMode.Create truncates the file first, so a failure partway through leaves a
            // damaged file.
            using (FileStream fileStream = new FileStream(_filePath, FileMode.Create))
            {
                using (AesManaged aesManaged = new AesManaged())
                {
                    // Make the key usable for ecryption.
                    aesManaged.Key = _aesKey;

                    // At the beginning of the file write the iv used, so we can get it back later.
                    fileStream.Write(aesManaged.IV, 0, aesManaged.IV.Length);

                    // Create the encryptor.
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, aesManaged.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Create an StreamWriter to write the data to the CryptoStream
                        using (StreamWriter sw = new StreamWriter(cryptoStream))
                        {
                            // Write the plain-text message into the encrypted stream
                            sw.Write(json);
                        }
                    }
                }
            }
        }
    }
}
