/*
 * Encrypts text to Base64 and back with AES, using one key and IV held by the instance. Each call
 * makes its own Aes object and transform, so the two methods share only those two arrays and the
 * same pair must be used for both directions.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Fox.Helpers
{
    /// <summary>
    /// AES (CBC, PKCS7) with the given key and IV; encrypted text is Base64 of the UTF-8 bytes.
    /// </summary>
    public class Encrypter
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public Encrypter(byte[] key, byte[] iv)
        {
            _key = key;
            _iv = iv;
        }

        public string EncryptToString(string text)
        {
            using (var aes = Aes.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor(_key, _iv).TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public string DecryptString(string encrypted)
        {
            using (var aes = Aes.Create())
            {
                // Input that is not valid Base64 throws FormatException before any decryption is
                // tried.
                var bytes = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(aes.CreateDecryptor(_key, _iv).TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
