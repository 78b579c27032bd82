/*
 * Gathers a snapshot of the local machine: product version and client id from the registry,
 * machine name, MAC/IPv4 pairs, the Active Directory location of the computer account, Windows
 * version details, and installed programs. GetMachineInfo is the only way the shown code fills
 * these properties. It calls each private collector in turn while the product registry key stays
 * open. The network and directory collectors swallow their errors and return an empty or partial
 * result. The missing registry key is the one failure GetMachineInfo lets escape. ToString
 * flattens the snapshot into one semicolon-separated line ending with a braced list of IPs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace MinervaEntities
{
    public class MachineInfo
    {
        #region Public Info
        public string MinervaVersion { get; set; }
        public string ClientId { get; set; }

        public string MUID { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// GetMachineInfo never sets IPAddresses, MACAddresses or InstalledApps. They hold data
        /// only when it comes from elsewhere, such as deserialization.
        /// </summary>
        public List<string> IPAddresses { get; set; }
        public List<string> MACAddresses { get; set; }
        /// <summary>
        /// One entry per IPv4 address, so an adapter with two addresses appears twice with the same
        /// MAC.
        /// </summary>
        public List<MacAndIp> MacAndIpAddresses { get; set; }
        /// <summary>
        /// Domain and OU path such as "corp.local/Sales/Desk", or empty when no directory lookup
        /// succeeded.
        /// </summary>
        public string AD_Path { get; set; }

        public string OSVersion { get; set; }
        public string OSServicePack { get; set; }
        public PlatformID OSPlatform { get; set; }

        public List<string> InstalledApps { get; set; }
        public List<InstalledSoftwareInfo> InstalledAppsInfo { get; set;}
        #endregion

        #region Constructors
        public MachineInfo()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Throws when the product registry key is absent, before any other data is gathered.
        /// Missing Version or ClientId values just leave those properties null.
        /// </summary>
        public static MachineInfo GetMachineInfo(string muid)
        {
            MachineInfo mi = new MachineInfo();
            using (RegistryKey minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey))
            {
                if (minerva == null)
                {
                    throw new Exception("Registry Config not Present.");
                }
                mi.MinervaVersion = (string)minerva.GetValue("Version");
                mi.ClientId = (string)minerva.GetValue("ClientId");

                mi.MUID = muid; 
                mi.MachineName = System.Environment.MachineName;
                mi.MacAndIpAddresses = MachineInfo.GetMacAndIp4Addresses();
                mi.AD_Path = MachineInfo.Get_AD_Path();
                try
                {
                    OSVERSIONINFOEX osInfo = new OSVERSIONINFOEX();
                    osInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osInfo);
                    // RtlGetVersion needs dwOSVersionInfoSize set to the marshalled size of the
                    // struct first. It reports the real Windows version, unlike
                    // Environment.OSVersion, which can reflect compatibility settings.
                    MachineInfo.RtlGetVersion(ref osInfo);

                    //OS Version
                    mi.OSVersion = String.Format("Microsoft Windows NT {0}.{1}.{2}.0XXX", osInfo.dwMajorVersion, osInfo.dwMinorVersion, osInfo.dwBuildNumber);
                }
                catch
                {
                    // If the native call throws, for example when ntdll or the entry point can't
                    // be loaded, the framework's version string is used instead.
                    mi.OSVersion = System.Environment.OSVersion.VersionString;
                }
                mi.OSServicePack = System.Environment.OSVersion.ServicePack;
                mi.OSPlatform = System.Environment.OSVersion.Platform;

                //Get installed software.
                mi.InstalledAppsInfo = MachineInfo.GetInstalledSoftware();
            }

            return mi;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0};{1};{2};{3};{4};{5};{6};",
                MinervaVersion,
                ClientId,
                MUID,
                MachineName,
                OSVersion,
                OSServicePack,
                OSPlatform
                ));

            sb.Append("{");
            for (int i = 0; i < MacAndIpAddresses.Count; i++)
            {
                if (i != 0)
                {
                    sb.Append(',');
                }
                sb.Append(this.MacAndIpAddresses[i].ip.ToString());
            }
            sb.Append("}");

            return sb.ToString();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads the uninstall entries of both the native and the 32-bit (Wow6432Node) registry
        /// views. A program registered in both views is added twice, because no duplicates are
        /// removed. A view whose key doesn't exist is skipped.
        /// </summary>
        private static List<InstalledSoftwareInfo> GetInstalledSoftware()
        {
            List<InstalledSoftwareInfo> installedPrograms = new List<InstalledSoftwareInfo>();
            const string UNINSTALL_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(UNINSTALL_KEY))
            {
                if (rk != null)
                {
                    foreach(string keyName in rk.GetSubKeyNames())
                    {
                        using (RegistryKey sk = rk.OpenSubKey(keyName))
                        {
                            InstalledSoftwareInfo isi = new InstalledSoftwareInfo(sk);
                            // Entries that IsMinimunInfo rejects are dropped, which leaves out
                            // subkeys that don't describe a listed program.
                            if (isi.IsMinimunInfo())
                            {
                                installedPrograms.Add(isi);
                            }    
                        }
                    }

                }
            }

            const string UNINSTALL_KEY_WOW6432 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(UNINSTALL_KEY_WOW6432))
            {
                if (rk != null)
                {
                    foreach (string keyName in rk.GetSubKeyNames())
                    {
                        using (RegistryKey sk = rk.OpenSubKey(keyName))
                        {
                            InstalledSoftwareInfo isi = new InstalledSoftwareInfo(sk);
                            if (isi.IsMinimunInfo())
                            {
                                installedPrograms.Add(isi);
                            }    
                        }
                    }

                }
            }
            return installedPrograms;
        }

        /// <summary>
        /// Returns whatever pairs were collected before an exception, so a failure partway through
        /// the adapters gives a partial list, not an empty one.
        /// </summary>
        private static List<MacAndIp> GetMacAndIp4Addresses()
        {
            List<MacAndIp> addresses = new List<MacAndIp>();

            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface ni in networkInterfaces)
                {
                    PhysicalAddress physicalAddress = ni.GetPhysicalAddress();
                    IPInterfaceProperties mainProperties = ni.GetIPProperties();
                    // Interfaces without IPv4 return no IPv4 properties, and their addresses are
                    // skipped entirely.
                    IPv4InterfaceProperties v4Properties = mainProperties.GetIPv4Properties();

                    //Solo da IPv4 properties si el adaptador es v4
                    if (v4Properties != null)
                    {
                        foreach (UnicastIPAddressInformation uipi in mainProperties.UnicastAddresses)
                        {
                            IPAddress ipa = uipi.Address;

                            // The address must be IPv4 and carry a mask. IPv6 addresses on a
                            // dual-stack adapter are filtered out here.
                            if (ipa.AddressFamily == AddressFamily.InterNetwork && uipi.IPv4Mask != null)
                            {
                                // PhysicalAddress.ToString gives the MAC as bare hex digits
                                // without separators.
                                addresses.Add(new MacAndIp(physicalAddress.ToString(), ipa.ToString()));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return addresses;
        }

        /// <summary>
        /// Resolves the host's own name through DNS, so the list can include both IPv4 and IPv6
        /// addresses. Resolution errors propagate to the caller.
        /// </summary>
        private static List<string> GetIPAddresses()
        {
             List<string> IPAddresses = new List<string>();

             string hostName = Dns.GetHostName();

             IPHostEntry hostInfo = Dns.GetHostEntry(hostName);

             foreach (IPAddress ipa in hostInfo.AddressList)
             {
                 IPAddresses.Add(ipa.ToString());
             }

             return IPAddresses;
        }

        /// <summary>
        /// Adds one entry per network interface, including ones such as loopback, whose physical
        /// address is empty.
        /// </summary>
        private static List<string> GetMACAddresses()
        {
            List<string> MACAddresses = new List<string>();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in networkInterfaces)
            {
                MACAddresses.Add(ni.GetPhysicalAddress().ToString());
            }

            return MACAddresses;
        }

        /// <summary>
        /// Searches each domain of the current forest for this machine's computer account,
        /// sAMAccountName being the host name followed by "$". It turns the account's distinguished
        /// name into "dns.domain/top-ou/.../leaf-ou". If several results match, the last one that
        /// has both DC and OU parts wins. Any exception, such as a machine outside a domain, gives
        /// an empty string.
        /// </summary>
        private static string Get_AD_Path()
        {
            string ADPath = string.Empty;
            try
            {
                using (Forest currentForest = Forest.GetCurrentForest())
                foreach (Domain domain in currentForest.Domains)
                {
                    DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Domain, domain.Name);
                    string sDomainName;
                    using (Domain domain2 = Domain.GetDomain(directoryContext))
                        sDomainName = domain2.Name;

                    if (!(string.IsNullOrEmpty(sDomainName)))
                    {
                        string adPath = @"LDAP://" + sDomainName;
                        using (DirectoryEntry de = new DirectoryEntry(adPath))
                        using (DirectorySearcher ds = new DirectorySearcher(de))
                        {
                            ds.Filter = String.Format("(&(objectClass=computer)(sAMAccountName={0}$))",
                                Dns.GetHostName());
                            ds.PropertiesToLoad.Add("dc");
                            ds.PropertiesToLoad.Add("ou");
                            using (SearchResultCollection results = ds.FindAll())
                            foreach (SearchResult sr in results)
                            {
                                string[] arrADPath;
                                using (DirectoryEntry entry = sr.GetDirectoryEntry())
                                    arrADPath = entry.Path.Split(',');
                                List<string> dc = new List<string>();
                                List<string> ou = new List<string>();
                                foreach (string attr in arrADPath)
                                {
                                    string[] data = attr.Split('=');
                                    if (data[0] == "DC")
                                    {
                                        dc.Add(data[1]);
                                    }
                                    if (data[0] == "OU")
                                    {
                                        ou.Add(data[1]);
                                    }
                                }
                                // A computer sitting directly in a container with no OU component
                                // doesn't set the path. ADPath then keeps its previous value.
                                if ((dc.Count > 0) && (ou.Count > 0))
                                {
                                    string Ddc = "";
                                    string Dou = "";
                                    foreach (string s in dc)
                                    {
                                        if (!string.IsNullOrEmpty(Ddc))
                                        {
                                            Ddc += ".";
                                        }
                                        // DC parts are joined in order: "DC=corp,DC=local" gives
                                        // "corp.local".
                                        Ddc += s;
                                    }
                                    foreach (string s in ou)
                                    {
                                        if (!string.IsNullOrEmpty(Dou))
                                        {
                                            Dou = "/" + Dou;
                                        }
                                        // OU parts are prepended so the path runs from the top
                                        // down: "OU=Desk,OU=Sales" gives "Sales/Desk", and the
                                        // full result is "corp.local/Sales/Desk".
                                        Dou = s + Dou;
                                    }
                                    ADPath = string.Format("{0}/{1}", Ddc, Dou);
                                }

                            }

                        }
                    }
                }
            }
            catch
            {
                ADPath = string.Empty;
            }
            return ADPath;
        }
        #endregion

        #region Private Structs
        // RtlGetVersion fills the wide-character form of this structure.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the struct's marshalled size before the call, as set in GetMachineInfo.
            /// </summary>
            public uint dwOSVersionInfoSize;
            public uint dwMajorVersion;
            public uint dwMinorVersion;
            public uint dwBuildNumber;
            public uint dwPlatformId;
            /// <summary>
            /// Fixed 128-character inline buffer for the service-pack text, matching the native
            /// layout so the later fields land at the right offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
        #endregion

        #region Extern Methods
        [DllImport("ntdll")]
        private static extern bool RtlGetVersion(ref OSVERSIONINFOEX osvi);
        #endregion
    }
}
