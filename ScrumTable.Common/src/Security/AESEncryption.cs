/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, deriving the key from a password and
 * salt with PBKDF2 through Rfc2898DeriveBytes. Decrypt must get the same password, salt, iteration
 * count, IV and key size that Encrypt used. Plain text is handled as UTF-16 bytes and cipher text
 * as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ScrumTable.Common.Security
{
    public class AESEncryption
    {
        public static string Encrypt(string plainText, string password, string salt, int passwordIterations, string initialVector, int keySize)
        {
		    // The IV is the ASCII bytes of the string and must match the block size, which is 16
		    // bytes for the default 128-bit block.
		    byte[] initialVectorBytes = Encoding.ASCII.GetBytes(initialVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(salt);
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(plainText);

            Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(password, saltValueBytes, passwordIterations);
            // keySize is in bits; e.g. 256 gives a 32-byte key, and Rijndael accepts 128, 192 or
            // 256.
            byte[] keyBytes = derived.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            // Zero padding fills the last block with zero bytes and stores no length, so Decrypt
            // has to strip the zeros afterward.
            symmetricKey.Padding = PaddingMode.Zeros;
            symmetricKey.Mode = CipherMode.CBC;

            byte[] cipherTextBytes;
            using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initialVectorBytes))
            using (MemoryStream memoryStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                cryptoStream.FlushFinalBlock();
                // ToArray is read after FlushFinalBlock, so the last padded block is included.
                cipherTextBytes = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string cipherText, string password, string salt, int passwordIterations, string initialVector, int keySize)
        {
            byte[] initialVectorBytes = Encoding.ASCII.GetBytes(initialVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(salt);
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(password, saltValueBytes, passwordIterations);
            byte[] keyBytes = derived.GetBytes(keySize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Padding = PaddingMode.Zeros;
            symmetricKey.Mode = CipherMode.CBC;

            // The cipher text length bounds the plain text length, because zero padding only adds
            // bytes.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            int byteCount = 0;
            using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initialVectorBytes))
            using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {
                // byteCount limits the decoding below to the bytes actually returned by Read.
                byteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                memoryStream.Close();
                cryptoStream.Close();
            }

            // Removing every NUL character strips the padding; e.g. "ab" is 4 UTF-16 bytes padded
            // to 16, so it decodes to "ab" followed by six NULs before Replace.
            return Encoding.Unicode.GetString(plainTextBytes, 0, byteCount).Replace("\0", "");
        }
    }
}
