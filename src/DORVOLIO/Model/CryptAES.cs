/*
 * Encrypts UTF-8 text with AES under a key and IV fixed in the program, so a given text always
 * gives the same Base64 value and any copy of the program can decrypt it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DORVOLIO.Model.EncryptTools
{
    /// <summary>
    /// AES with the program's fixed key and IV; text in and out as Base64.
    /// </summary>
    public static class CryptAES
    {
        /// <summary>
        /// 32 bytes, so AES-256; the IV is 16 bytes, the block size. Other lengths throw, and any
        /// change leaves saved values unreadable.
        /// </summary>
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("AlleRia-DORVOLIO-POS-Printer-Key");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("AlleRia-POS-IV16");

        public static string EncryptByAES(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DecryptByAES(string text)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, IV))
            {
                var bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
