using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RenvoVel.Helpers
{
    /// <summary>
    /// AES encryption of the local data files. Each ciphertext starts with its own random IV; the
    /// key is derived from a fixed passphrase, so the files stay readable across runs.
    /// </summary>
    internal static class CryptoService
    {
        private static readonly byte[] Key = new Rfc2898DeriveBytes("RenvoVel.System Files", Encoding.UTF8.GetBytes("jalrira.top"), 1000).GetBytes(32);

        /// <summary>
        /// Base64 of the ciphertext of data.
        /// </summary>
        internal static string Encrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// The plain bytes of a ciphertext that Encrypt made (after its Base64 is decoded).
        /// </summary>
        internal static byte[] Decrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, iv.Length, data.Length - iv.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        internal static string Encrypt(string text)
        {
            return Encrypt(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The text of a Base64 string that Encrypt(string) made.
        /// </summary>
        internal static string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(text)));
        }
    }
}
