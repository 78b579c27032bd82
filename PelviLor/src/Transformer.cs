/*
 * Converts between byte arrays and hexadecimal text, each byte as two uppercase digits with the
 * high nibble first; parsing reads digit pairs back into bytes.
 */
using System;

namespace PelviLor {
    public static class Transformer {
        public static string ByteArrayToHex(byte[] barray) {
            char[] c = new char[barray.Length * 2];

            byte b;

            for(int i = 0; i < barray.Length; ++i) {
                b = ((byte)(barray[i] >> 4));
                // Nibbles above 9 add 0x37 to land on 'A' to 'F'; the others add 0x30 for '0' to
                // '9'. For example, 0xAF gives "AF".
                c[i * 2] = (char)(b > 9 ? b + 0x37 : b + 0x30);
                b = ((byte)(barray[i] & 0x0F));
                c[i * 2 + 1] = (char)(b > 9 ? b + 0x37 : b + 0x30);
            }

            return new string(c);
        }

        public static byte[] HexStringToByteArray(string hexString) {
            if(String.IsNullOrEmpty(hexString)) {
                throw new ArgumentException("The hexadecimal string is null or empty.");
            }
            if((hexString.Length & 1) != 0) {
                throw new ArgumentException("The hexadecimal string must have a even count of digits.");
            }

            byte[] bytes = new byte[hexString.Length / 2];
            for(int i = 0; i < hexString.Length; i += 2) {
                // Base 16 accepts either letter case, and a non-hex pair throws FormatException.
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
