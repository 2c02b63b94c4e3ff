using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DorreVex
{
    /// <summary>
    /// Encrypts the messages with AES keyed from the shared secret; each message carries its own IV
    /// and an HMAC, so a message under another key is recognised and not read.
    /// </summary>
    public static class EncDecHelpers
    {
        private const int HashLength = 32;

        public static string Encrypt(string plainText, Guid secret)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = secret.ToByteArray();
                aes.GenerateIV();
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] cipherBytes;
                using (var encryptor = aes.CreateEncryptor())
                    cipherBytes = aes.IV.Concat(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length)).ToArray();
                return Convert.ToBase64String(cipherBytes.Concat(Hash(cipherBytes, secret)).ToArray());
            }
        }

        /// <summary>
        /// Gives null where the text was not encrypted with this secret.
        /// </summary>
        public static string Decrypt(string cipherText, Guid secret)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < 16 + HashLength)
                return null;
            byte[] cipherBytes = data.Take(data.Length - HashLength).ToArray();
            if (!Hash(cipherBytes, secret).SequenceEqual(data.Skip(cipherBytes.Length)))
                return null;
            using (var aes = Aes.Create())
            {
                aes.Key = secret.ToByteArray();
                aes.IV = cipherBytes.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 16, cipherBytes.Length - 16));
            }
        }

        private static byte[] Hash(byte[] data, Guid secret)
        {
            using (var hmac = new HMACSHA256(secret.ToByteArray()))
                return hmac.ComputeHash(data);
        }
    }
}
