using Microsoft.Win32;

namespace MinervaEntities
{
    /// <summary>
    /// A program installed on the machine, as its Uninstall registry entry describes it.
    /// </summary>
    public class InstalledSoftwareInfo
    {
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string Publisher { get; set; }

        public InstalledSoftwareInfo()
        {
        }

        public InstalledSoftwareInfo(RegistryKey uninstallEntry)
        {
            DisplayName = uninstallEntry.GetValue("DisplayName") as string;
            DisplayVersion = uninstallEntry.GetValue("DisplayVersion") as string;
            Publisher = uninstallEntry.GetValue("Publisher") as string;
        }

        /// <summary>
        /// True when the entry names a program; entries without a name are updates or leftovers.
        /// </summary>
        public bool IsMinimunInfo()
        {
            return !string.IsNullOrEmpty(DisplayName);
        }
    }
}
