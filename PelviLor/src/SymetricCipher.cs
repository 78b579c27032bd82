/*
 * Encrypts and decrypts strings with Rijndael under a key and IV given by the caller, with Base64
 * wrappers for passing the cipher bytes as text.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace PelviLor
{
  public static class SymetricCipher
  {
    public static byte[] EncryptText(string plainText, byte[] key, byte[] iv)
    {
      using (Rijndael rijAlg = Rijndael.Create())
      {
        try
        {
          ICryptoTransform encryptor = rijAlg.CreateEncryptor(key, iv);
          using (MemoryStream msEncrypt = new MemoryStream())
          {
            // The writer and crypto stream are disposed before ToArray, which flushes the final
            // padded block; reading the buffer inside this block would miss it.
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
              swEncrypt.Write(plainText);
            return msEncrypt.ToArray();
          }
        }
        finally
        {
          // Clear runs even when the key or IV is rejected or writing fails.
          rijAlg.Clear();
        }
      }
    }

    public static string EncryptTextToBase64(string plainText, byte[] key, byte[] iv)
    {
      return Convert.ToBase64String(EncryptText(plainText, key, iv));
    }

    public static string DecryptText(byte[] cipherText, byte[] key, byte[] iv)
    {
      using (Rijndael rijAlg = Rijndael.Create())
      {
        try
        {
          ICryptoTransform decryptor = rijAlg.CreateDecryptor(key, iv);

          // Mirrors EncryptText: StreamReader and StreamWriter both default to UTF-8, so the text
          // round-trips unchanged.
          using (MemoryStream msDecrypt = new MemoryStream(cipherText))
          using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
          using (StreamReader srDecrypt = new StreamReader(csDecrypt))
            return srDecrypt.ReadToEnd();
        }
        finally
        {
          rijAlg.Clear();
        }
      }
    }

    public static string DecryptTextFromBase64(string base64CipherText, byte[] key, byte[] iv)
    {
      return DecryptText(Convert.FromBase64String(base64CipherText), key, iv);
    }
  }
}
