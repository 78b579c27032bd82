/*
 * Holds one file lookup: the file's hash, any extra signatures, and verdict fields that start at
 * their unknown values and are set afterward.
 */
using System.Collections.Generic;

namespace PrwsClientDotNet
{
    public class FileQuery
    {
        public byte[] Hash { get; private set; }
        public List<Signature> Signatures { get; private set; }
        public KDelivery.Classification Classification { get; set; }
        public Category Category { get; set; }
        public CategoryType Type { get; set; }
        public Flags Flags { get; set; }
        public bool IsWanted { get; set; }
        public bool IsStored { get; set; }
        public uint Prevalence { get; set; }
        public uint FirstSeen { get; set; }

        public FileQuery(byte[] hash)
        {
            // The array is stored by reference, so later changes to the caller's array show
            // through Hash.
            this.Hash = hash;
            this.Signatures = new List<Signature>();
            this.Classification = KDelivery.Classification.UNK;
            this.Category = Category.cUnknown;
            this.Type = CategoryType.ctUndefined;
            // 0 matches no named Flags member; it means no flag bit is set.
            this.Flags = 0;
        }

        public void AddSignature(SigType sigType, byte[] sigData)
        {
            this.Signatures.Add(new Signature(sigType, sigData));
        }
    }
}
