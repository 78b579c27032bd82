using System;
using System.Collections.Generic;

namespace MinervaCache
{
    /// <summary>
    /// Compares signatures by content, so two arrays with the same bytes are one key.
    /// </summary>
    public class ByteArrayComparer : IEqualityComparer<Byte[]>
    {
        public bool Equals(Byte[] x, Byte[] y)
        {
            if (x == null || y == null)
                return x == y;
            if (x.Length != y.Length)
                return false;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                    return false;
            }
            return true;
        }

        public int GetHashCode(Byte[] obj)
        {
            int hash = 17;
            foreach (Byte b in obj)
                hash = hash * 31 + b;
            return hash;
        }
    }
}
