// Stand-in for the maker's NovaCryptUtil (CryptUtil library): a small working replacement with a
// cipher of its own, so files made by the real product do not open with it.
// The text is Base64 of salt(16) + AES-256-CBC ciphertext of the UTF-8 plain text; key and IV
// come from the password and the salt by PBKDF2 (Rfc2898DeriveBytes, 10000 rounds).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CryptUtil
{
    public static class NovaCryptUtil
    {
        /// <summary>
        /// The password of the customisation (.ctm) files
        /// </summary>
        public const string FILE_ENCRYPTION_PASSWORD = "ctm-stand-in-key";

        /// <summary>
        /// Decrypts text of the format above with the password
        /// </summary>
        public static string DecryptString(string text, string password)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Create(password, data.Take(16).ToArray()))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
        }

        static Aes Create(string password, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                Aes aes = Aes.Create();
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                return aes;
            }
        }
    }
}
