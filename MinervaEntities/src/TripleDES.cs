/*
 * Wraps 3DES in ECB mode with PKCS7 padding. It makes Base64 keys, encrypts a string to Base64,
 * and decrypts a Base64 file back to text in place. Encrypt and Decrypt pass UTF-8 bytes of the
 * key string straight to the provider, through the shared Execute helper. That string must
 * therefore be 16 or 24 bytes long in UTF-8. A 24-character Base64 key from GenerateRandomKey fits
 * as 24 bytes.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace MinervaEntities
{
    public class TripleDES
    {
        public static string GenerateRandomKey()
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();

            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;
            // For 3DES the only legal key-size range has a minimum of 128 bits, so the generated
            // key is 16 bytes and its Base64 form is 24 characters.
            provider.KeySize = provider.LegalKeySizes[provider.LegalKeySizes.Length-1].MinSize;
            provider.GenerateKey();
            return Convert.ToBase64String(provider.Key);
        }

        /// <summary>
        /// Fills a buffer of the provider's key length by repeating the characters of key. With 16
        /// bytes, "abc" becomes "abcabcabcabcabca". An empty key fails with DivideByZeroException,
        /// and any character above 255 makes Convert.ToByte throw OverflowException.
        /// </summary>
        public static string GenerateKey(string key)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();

            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;
            provider.KeySize = provider.LegalKeySizes[provider.LegalKeySizes.Length - 1].MinSize;

            byte[] keyBytes = new byte[provider.Key.Length];
            for (int i = 0; i < provider.Key.Length; i++)
            {
                char c = key[i % key.Length];
                keyBytes[i] = Convert.ToByte(c);
            }

            return Convert.ToBase64String(keyBytes);
        }

        /// <summary>
        /// Encripta el texto especificado utilizando los algoritmos
        /// 3DES
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text);
            var encrypted = Execute(textBytes, keyBytes, MethodType.Encrypt);
            // The ciphertext is Base64-encoded, so it travels as text and is what Decrypt expects
            // to find in a file.
            return Convert.ToBase64String(encrypted, 0, encrypted.Length);
        }


        /// <summary>
        /// Desencripta el fichero especificado utilizando los algoritmos
        /// 3DES
        /// </summary>
        public static void Decrypt(string currentFile, string key)
        {
            string contentBase64 = File.ReadAllText(currentFile);
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] bufferCodificado = Convert.FromBase64String(contentBase64);
            var decrypted = Execute(bufferCodificado, keyBytes, MethodType.Decrypt);
            File.WriteAllText(currentFile, System.Text.Encoding.UTF8.GetString(decrypted));
        }


        private enum MethodType
        {
            Encrypt = 1,
            Decrypt = 2
        };

        static private byte[] Execute(byte[] buffer, byte[] key, MethodType method)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            // Setting Key throws CryptographicException when the length isn't 16 or 24 bytes, or
            // when the key counts as weak for 3DES.
            provider.Key = key;
            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;

            ICryptoTransform transformer = null;
            if (method == MethodType.Encrypt)
                transformer = provider.CreateEncryptor();
            else
                transformer = provider.CreateDecryptor();

            // The whole buffer is transformed in one call. On decryption this also checks and
            // removes the PKCS7 padding.
            byte[] bResultado = transformer.TransformFinalBlock(buffer, 0, buffer.Length);
            // Clear releases the provider and wipes its key material once the result has been
            // produced.
            provider.Clear();
            return bResultado;
        }
    }
    
}
