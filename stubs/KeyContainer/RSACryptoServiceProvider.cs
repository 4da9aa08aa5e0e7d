/*
 * Stand-in for the Windows key container behind RSACryptoServiceProvider with CspParameters, which
 * .NET has only on Windows. It is compiled into DBWedgeLib only off Windows, where it takes the
 * place of the framework class for RSACrypto, which stays as it is. It keeps a real RSA key pair
 * in a PEM file per container name under the user's local application data folder: opening a
 * container loads that pair or creates and stores a new one of the asked size, and disposing it
 * with PersistKeyInCsp off deletes the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DBWedgeLib.Crypto
{
    internal sealed class RSACryptoServiceProvider : RSA
    {
        private readonly RSA _key;
        private readonly string _keyFile;

        public bool PersistKeyInCsp { get; set; } = true;

        public RSACryptoServiceProvider(int dwKeySize, CspParameters parameters)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "KeyContainers");
            _keyFile = Path.Combine(folder, parameters.KeyContainerName + ".pem");
            if (File.Exists(_keyFile))
            {
                _key = RSA.Create();
                _key.ImportFromPem(File.ReadAllText(_keyFile));
            }
            else
            {
                _key = RSA.Create(dwKeySize);
                Directory.CreateDirectory(folder);
                File.WriteAllText(_keyFile, _key.ExportRSAPrivateKeyPem());
            }
            KeySizeValue = _key.KeySize;
        }

        public byte[] Encrypt(byte[] rgb, bool fOAEP) => _key.Encrypt(rgb, fOAEP ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);

        public byte[] Decrypt(byte[] rgb, bool fOAEP) => _key.Decrypt(rgb, fOAEP ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);

        public override RSAParameters ExportParameters(bool includePrivateParameters) => _key.ExportParameters(includePrivateParameters);

        public override void ImportParameters(RSAParameters parameters) => _key.ImportParameters(parameters);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!PersistKeyInCsp)
                {
                    File.Delete(_keyFile);
                }
                _key.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
