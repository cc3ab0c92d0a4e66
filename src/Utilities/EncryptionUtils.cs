using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// AES-256-CBC with a key derived once from a fixed passphrase (PBKDF2). Each encryption uses
    /// a fresh IV, stored in front of the cipher text; the whole is Base64. Null or empty text is
    /// returned as it is.
    /// </summary>
    public static class EncryptionUtils
    {
        private static readonly byte[] KEY = new Rfc2898DeriveBytes("AcombaService.Config.Password",
            Encoding.UTF8.GetBytes("Utilities.EncryptionUtils"), 10000).GetBytes(32);

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = KEY;
                aes.GenerateIV();
                using (var stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            byte[] data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = KEY;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
