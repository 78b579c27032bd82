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
            provider.KeySize = provider.LegalKeySizes[provider.LegalKeySizes.Length-1].MinSize;
            provider.GenerateKey();
            string base64Key = Convert.ToBase64String(provider.Key);
            return base64Key;
        }

        public static string GenerateKey(string key)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();

            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;
            provider.KeySize = provider.LegalKeySizes[provider.LegalKeySizes.Length - 1].MinSize;

            byte[] Base64DecodeSuperKey = new byte[provider.Key.Length];
            for (int i = 0; i < provider.Key.Length; i++)
            {
                char c = key[i % key.Length];
                Base64DecodeSuperKey[i] = Convert.ToByte(c);
            }
            
            string base64Key = Convert.ToBase64String(Base64DecodeSuperKey);
            return base64Key.ToString(); ;
        }

        /// <summary>
        /// Encripta el texto especificado utilizando los algoritmos
        /// 3DES
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            byte[]	buffer	= System.Text.Encoding.UTF8.GetBytes(key);
            byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(text);
            var bXorB2 = Execute(buffer2, buffer, MethodType.Encrypt);
            return Convert.ToBase64String(bXorB2, 0, bXorB2.Length);
        }


        /// <summary>
        /// Desencripta el fichero especificado utilizando los algoritmos
        /// 3DES
        /// </summary>
        public static void Decrypt(string currentFile, string key)
        {
            string newFile = currentFile;
            string sKeyBase64 = File.ReadAllText(currentFile);
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] bufferCodificado = Convert.FromBase64String(sKeyBase64);
            var bXorB2Password = Execute(bufferCodificado, buffer, MethodType.Decrypt);
            File.WriteAllText(newFile, System.Text.Encoding.UTF8.GetString(bXorB2Password));
        }


        private enum MethodType
        {
            Encrypt = 1,
            Decrypt = 2
        };

        static private byte[] Execute(byte[] buffer, byte[] key, MethodType method)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = key;
            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;

            ICryptoTransform transformer = null;
            if (method == MethodType.Encrypt)
                transformer = provider.CreateEncryptor();
            else
                transformer = provider.CreateDecryptor();

            byte[] bResultado = transformer.TransformFinalBlock(buffer, 0, buffer.Length);
            provider.Clear();
            return bResultado;
        }
    }
    
}
