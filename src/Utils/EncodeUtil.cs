/*
 * Encrypts and decrypts strings with AES, keyed by the UTF-8 bytes of the secret field. Encryption
 * puts a random IV in front of the ciphertext and Base64-encodes both, and decryption takes the
 * first 16 bytes back off as the IV. Both methods return null or empty input unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torrivan.Utils
{
    public static class EncodeUtil
    {
        /// <summary>
        /// The UTF-8 byte length of this string becomes the AES key length, so it must stay 16, 24
        /// or 32 bytes or creating the encryptor and decryptor throws.
        /// </summary>
        private static string secret = "REPLACE_WITH_32_BYTE_SECRET_KEY!";
        public  static string AesEncryptString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            byte[] key = Encoding.UTF8.GetBytes(secret);
            using (Aes aesAlg = Aes.Create())
            {
                // Aes.Create makes a fresh random IV, so the same text encrypts differently each
                // time, and the IV is kept with the result for decryption.
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(key, aesAlg.IV))
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(text);
                            }
                        }

                        // This runs only after the writer and crypto stream are disposed, which
                        // writes the final padded block, and MemoryStream.ToArray still works on
                        // the closed stream.
                        byte[] iv = aesAlg.IV;
                        byte[] encrypted = msEncrypt.ToArray();
                        byte[] result = new byte[iv.Length + encrypted.Length];
                        Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                        Buffer.BlockCopy(encrypted, 0, result, iv.Length, encrypted.Length);

                        return Convert.ToBase64String(result);
                    }
                }
            }
        }

        public static string AesDecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            byte[] fullCipher = Convert.FromBase64String(cipherText);

            // 16 is the AES block size and so the length of the IV the encryptor produced; a
            // one-character text gives 16 IV bytes plus one 16-byte block, 32 bytes in all.
            byte[] iv = new byte[16];
            byte[] cipher = new byte[Math.Max(fullCipher.Length - iv.Length, 16)];

            Buffer.BlockCopy(fullCipher, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(fullCipher, iv.Length, cipher, 0, cipher.Length);
            byte[] key = Encoding.UTF8.GetBytes(secret);

            using (Aes aesAlg = Aes.Create())
            {
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(key, iv))
                {
                    string result;
                    using (MemoryStream msDecrypt = new MemoryStream(cipher))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                result=srDecrypt.ReadToEnd();
                            }
                        }
                    }
                    return result;
                }
            }
        }
    }
}
