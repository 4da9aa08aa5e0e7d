/*
 * Unwraps end-to-end encrypted messages. The sender's AES key arrives encrypted with RSA under
 * this machine's stored key; RSACrypto decrypts it, and that key then decrypts the cipher text
 * into the message's data fields. A message with no matching add-in entry, or with an empty key,
 * is returned unchanged. GetPublicKey hands out the self-signed certificate for the key pair and
 * can replace the pair first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DBWedgeLib.Exceptions;
using DBWedgeLib.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedCore.Models.Parameters;

namespace DBWedgeLib.Crypto
{
    public class STOCrypto
    {
        private readonly WedgeSettings _config;
        private readonly ILogger<STOCrypto> _logger;

        public STOCrypto(WedgeSettings config, ILogger<STOCrypto> logger)
        {
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// Accepts the incoming message and attempts to decrypt with the AES key received from the client.
        /// </summary>
        /// <param name="toDecrypt"></param>
        /// <returns></returns>
        public MessageParameters DecryptParameters(MessageParameters toDecrypt)
        {
            MessageParameters messageParameters = toDecrypt;

            // The entry must match this installation's add-in id exactly. SingleOrDefault throws
            // InvalidOperationException if the list holds that id twice, and a null message or
            // list yields null here.
            var addinParams = toDecrypt?.Addins?.SingleOrDefault(e => e.AddinId.Equals(_config.Addin.AddinId, StringComparison.Ordinal));

            if (addinParams is not null && !string.IsNullOrEmpty(addinParams.Key))
            {
                try
                {
                    var asymDecrypt = RSACrypto.Decrypt(System.Convert.FromBase64String(addinParams.Key));

                    // AesManaged defaults to CBC mode with PKCS7 padding. The decrypted RSA
                    // payload becomes the key as is, so its length chooses AES-128, -192 or -256,
                    // and any other length throws CryptographicException.
                    using var aesEncryption = new AesManaged()
                    {
                        Key = asymDecrypt,
                        IV = Convert.FromBase64String(toDecrypt.EncryptedData.IV)
                    };

                    using var memStream = new MemoryStream(Convert.FromBase64String(messageParameters.EncryptedData.Cipher));
                    using var cryptoStream = new CryptoStream(memStream, aesEncryption.CreateDecryptor(), CryptoStreamMode.Read);
                    using var streamReader = new StreamReader(cryptoStream);

                    // messageParameters is the same object as toDecrypt, so the caller's instance
                    // gets its Data replaced. DateParseHandling.None keeps date-like strings as
                    // plain text, so values reach the outputs exactly as sent.
                    messageParameters.Data = JsonConvert.DeserializeObject<List<DataParameters>>(streamReader.ReadToEnd(), new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
                }
                catch (CryptographicException ex)
                {
                    var logMsg = "Could not decrypt received data - please try to create new encryption keys";
                    _logger.LogWarning(ex, logMsg);
                    // Only cryptographic and JSON errors become End2EndException; malformed base64
                    // raises FormatException, which passes through unchanged.
                    throw new End2EndException(logMsg);
                }
                catch (JsonReaderException ex)
                {
                    var logMsg = "Could not parse received data - invalid format";
                    _logger.LogWarning(ex, logMsg);
                    throw new End2EndException(logMsg);
                }
            }

            return messageParameters;
        }

        /// <summary>
        /// Returns the public certificate for End-To-End encryption. Generates a new key pair if desired.
        /// </summary>
        /// <returns></returns>
        public string GetPublicKey(bool generateNewKey = false)
        {
            if (generateNewKey)
            {
                // A new pair makes keys wrapped for the old certificate undecryptable, so devices
                // must get this new certificate before sending again.
                RSACrypto.CreateNewKey();
                _logger.LogInformation("GetPublicKey - generated new public key");
            }

            return RSACrypto.GetX509PublicCertificate();
        }
    }
}
