using System;
using System.IO;
using System.Security.Cryptography;

namespace DentalConfig.Utils
{
    public static class DigitalSignature
    {
        /// <summary>
        /// Checks the detached signature "&lt;file&gt;.sig" (Base64 of an RSA PKCS#1 v1.5 signature over SHA-256 of the file's bytes)
        /// with the given public key. True only when it verifies; null when the file or its signature is missing; false otherwise.
        /// </summary>
        public static bool? CheckDigitalSignatureOfFile(string file, string publicKeyXml)
        {
            string signatureFile = file + ".sig";
            if (!File.Exists(file) || !File.Exists(signatureFile))
            {
                return null;
            }
            try
            {
                byte[] data = File.ReadAllBytes(file);
                byte[] signature = Convert.FromBase64String(File.ReadAllText(signatureFile).Trim());
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKeyXml);
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
