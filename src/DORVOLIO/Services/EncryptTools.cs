using DORVOLIO.Model.EncryptTools;
using System;

namespace DORVOLIO.Services
{
    public static class EncryptTools
    {
        /// <summary>
        /// Decrypts a value saved by CryptAES. With keepPlain, a text that is no encrypted value
        /// (a plain printer name such as "COM3" or "127.0.0.1:9100") comes back unchanged.
        /// </summary>
        public static string Decrypt(string text, bool keepPlain)
        {
            try
            {
                return CryptAES.DecryptByAES(text);
            }
            catch (Exception) when (keepPlain)
            {
                return text;
            }
        }
    }
}
