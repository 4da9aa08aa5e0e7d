/*
 * Keeps one RSA key pair in a named Windows key container and uses it for RSA encryption,
 * decryption and a self-signed certificate. Each call opens the container again, which loads the
 * stored key, or generates and stores a 2048-bit key when none exists. All methods therefore share
 * the stored key without holding it in memory.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace DBWedgeLib.Crypto
{
    static class RSACrypto
    {
        private const int _keySize = 2048;
        private const string _containerName = "STO-SDBC";

        public static void CreateNewKey()
        {
            // Removal must come first: opening the container while a key exists just reloads that
            // key, so only deleting it makes the next open generate a fresh pair.
            RemoveKeyFromCSP();
            GetKeyOrCreateNew().Dispose(); // initializes CSP with container name
        }

        public static byte[] Encrypt(byte[] toEncrypt)
        {
            using RSACryptoServiceProvider rsa = GetKeyOrCreateNew();
            // Passing false selects PKCS#1 v1.5 padding instead of OAEP, so the other side must
            // use the same padding.
            return rsa.Encrypt(toEncrypt, false);
        }

        public static byte[] Decrypt(byte[] toDecrypt)
        {
            using RSACryptoServiceProvider rsa = GetKeyOrCreateNew();
            return rsa.Decrypt(toDecrypt, false);
        }

        private static RSACryptoServiceProvider GetKeyOrCreateNew()
        {
            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = _containerName;
            // The key size applies only when the container is empty; an existing key is loaded at
            // whatever size it has.
            return new RSACryptoServiceProvider(_keySize, cspParams);
        }

        internal static string GetX509PublicCertificate()
        {
            using RSACryptoServiceProvider rsa = GetKeyOrCreateNew();

            var keyPair = DotNetUtilities.GetRsaKeyPair(rsa);

            var generator = new X509V3CertificateGenerator();

            var certName = new X509Name("CN=Scan-IT to Office Add-In Certificate");
            // A random 120-bit probable prime is the serial number, so each call yields a new
            // certificate for the same key.
            var serialNo = BigInteger.ProbablePrime(120, new SecureRandom());
            
            generator.SetSerialNumber(serialNo);
            generator.SetSubjectDN(certName);
            generator.SetIssuerDN(certName); // self-signed, so will be equal
            // The certificate is valid from now until ten years ahead, both taken in local time.
            generator.SetNotAfter(DateTime.Now.AddYears(10));
            generator.SetNotBefore(DateTime.Now);
            generator.SetPublicKey(keyPair.Public);

            var signatureFactory = new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private);

            var cert = generator.Generate(signatureFactory);
            
            // The certificate is exported as DER bytes and returned as base64.
            return Convert.ToBase64String(DotNetUtilities.ToX509Certificate(cert).Export(X509ContentType.Cert));
        }

        private static void RemoveKeyFromCSP()
        {
            using RSACryptoServiceProvider rsa = GetKeyOrCreateNew();

            // Turning off persistence before Clear makes the release delete the key from the
            // container instead of only freeing the handle.
            rsa.PersistKeyInCsp = false;
            rsa.Clear();
        }
    }
}
