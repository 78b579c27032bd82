/*
 * Copies one stream into another in 16384-byte chunks, and hashes a whole file with MD5, returning
 * the digest through Transformer.ByteArrayToHex.
 */
using System.IO;
using System.Security.Cryptography;

namespace PelviLor
{
  static public class Misc
  {
    static public void CopyStream(Stream source, Stream dest)
    {
      byte[] buffer = new byte[16384];
      int read;
      // Only a zero-byte read ends the loop; neither stream is closed, flushed or rewound here.
      while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
        dest.Write(buffer, 0, read);
    }

    static public string CalculateMD5OfFile(string filePath)
    {
      // Returns the hex form of the 16-byte MD5 hash from Transformer.ByteArrayToHex.
      using (FileStream f = File.OpenRead(filePath))
        return Transformer.ByteArrayToHex(MD5.Create().ComputeHash(f));
    }
  }
}
