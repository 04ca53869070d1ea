/*
 * Turns a text into its MD5 hash as a string: the text's UTF-8 bytes are hashed, and each byte of
 * the hash is appended as hex digits.
 */
using System.Security.Cryptography;
using System.Text;

namespace ScrumTable.Common.Security
{
    public static class MD5Encryption
    {
        /// <summary>
        /// The MD5 hash of the text (UTF-8) as lower-case hex digits.
        /// </summary>
        public static string CreateMD5Hash(string text)
        {
            PreCondition.AssertNotNull(text, "text");

            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hash = new StringBuilder();
                foreach (byte value in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    // The format "x2" pads each byte to two digits, so the 16-byte hash always
                    // yields 32 characters.
                    hash.Append(value.ToString("x2"));
                }
                return hash.ToString();
            }
        }
    }
}
