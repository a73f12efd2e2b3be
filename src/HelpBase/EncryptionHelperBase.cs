/*
 * Encrypts and decrypts the saved login text with AES using a 32-byte key hashed from the program
 * title. Each result is stored as base64 of a fresh random IV followed by the ciphertext.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DaltaDor
{
    /// <summary>
    /// 登录信息加解密（AES，base64，前16字节为IV）
    /// </summary>
    public static class EncryptionHelperBase
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so Aes runs with a 256-bit key. The value is the same on every
        /// machine.
        /// </summary>
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(AssemblyInfoHelpBase.Title + "_UserData"));

        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // A new IV per call makes two encryptions of the same text differ. Decrypt reads the
            // IV back from the first 16 bytes.
            aes.GenerateIV();
            using var encryptor = aes.CreateEncryptor();
            var data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
        }

        /// <summary>
        /// 解密，内容无效时返回空字符串
        /// </summary>
        public static string Decrypt(string text)
        {
            try
            {
                var data = Convert.FromBase64String(text);
                using var aes = Aes.Create();
                aes.Key = Key;
                aes.IV = data.Take(16).ToArray();
                using var decryptor = aes.CreateDecryptor();
                // Bad base64, data shorter than 16 bytes, or a padding error all end in the catch
                // and give an empty string.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
            catch
            {
                return "";
            }
        }
    }
}
