namespace PrwsClientDotNet
{
    /// <summary>
    /// A signature of a file as the service knows it: its type and its bytes.
    /// </summary>
    public class Signature
    {
        public SigType Type { get; private set; }
        public byte[] Data { get; private set; }

        public Signature(SigType type, byte[] data)
        {
            this.Type = type;
            this.Data = data;
        }
    }
}
