using System;
using System.Threading;

namespace MinervaCache
{
    /// <summary>
    /// A cache item keyed by its signature, with its own reader/writer lock.
    /// </summary>
    public class MinervaItemRWL
    {
        private ReaderWriterLock rwl = new ReaderWriterLock();

        public Byte[] Sign { get; set; }

        public void AcquireReaderLock()
        {
            rwl.AcquireReaderLock(Timeout.Infinite);
        }

        public void ReleaseReaderLock()
        {
            rwl.ReleaseReaderLock();
        }
    }

    public class MinervaNOPEItemRWL : MinervaItemRWL
    {
        public KDelivery.Classification Type { get; set; }
        public Boolean bFromOutside { get; set; }

        public MinervaNOPEItemRWL(MinervaNOPEItem item)
        {
            this.Sign = item.Sign;
            this.Type = item.Type;
            this.bFromOutside = item.bFromOutside;
        }
    }

    /// <summary>
    /// A cache item as SaveToDisk writes it.
    /// </summary>
    [Serializable]
    public class MinervaNOPEItem
    {
        public Byte[] Sign;
        /// <summary>
        /// The classification that the cloud gave the file.
        /// </summary>
        public KDelivery.Classification Type;
        public Boolean bFromOutside;
    }
}
