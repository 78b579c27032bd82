/*
 * Holds one signature lookup and its verdict fields, built either from an existing Signature or
 * from a type and raw bytes.
 */
namespace PrwsClientDotNet
{
    public class SignatureQuery
    {
        public Signature Signature { get; private set; }
        public KDelivery.Classification Classification { get; set; }
        public Category Category { get; set; }
        public CategoryType Type { get; set; }
        public Flags Flags { get; set; }

        public SignatureQuery(Signature signature)
        {
            // Classification is not set here, so it stays at its default 0, which is
            // KDelivery.Classification.UNK.
            this.Signature = signature;
            this.Category = Category.cUnknown;
            this.Type = CategoryType.ctUndefined;
            this.Flags = 0;
        }
        public SignatureQuery(SigType sigType, byte[] sigData)
            : this(new Signature(sigType, sigData))
        {
        }
    }
}
