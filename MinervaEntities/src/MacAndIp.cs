namespace MinervaEntities
{
    /// <summary>
    /// MAC address of a network interface and one IPv4 address it holds.
    /// </summary>
    public class MacAndIp
    {
        public string mac { get; set; }
        public string ip { get; set; }

        public MacAndIp()
        {
        }

        public MacAndIp(string mac, string ip)
        {
            this.mac = mac;
            this.ip = ip;
        }
    }
}
