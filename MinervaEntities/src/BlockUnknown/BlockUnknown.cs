/*
 * Holds the BlockUnknown settings: folder and unit rule lists, file-script entries, size and age
 * limits, and state values, with defaults in the field initializers.
 * BlockUnknownSettingsSerializer fills the object from cloud XML, SaveToRegistry stores it under
 * the Minerva registry key as DWORDs and separator-joined strings, and ReadFromRegistry loads it
 * back. All string lists share one separator, which is itself stored in the registry, so
 * ReadFromRegistry loads it before splitting anything. A failed read writes the in-memory values
 * back, and missing or unreadable cloud data produces a default object that is saved and returned.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;

namespace BlockUnknown
{
    /// <summary>
    /// Estructura con la configuración del BlockUnknown entregada por cloud.
    /// La clase tiene el atributo Serializable para poder serializarla en xml.
    /// </summary>
    [Serializable]
    public class BlockUnknownSettings 
    {
        public uint LimitSizeRules = 52428800; //50 MB
        public uint Fileage = 172800; // 48h

        /// <summary>
        /// XmlArrayItem names each entry element inside the serialized array; when the cloud XML
        /// leaves a list out, the initializer value below stays.
        /// </summary>
        [XmlArrayItem("FoldersHrisk")]
        public string[] FoldersHriskList = new string[]
            {
                "3|APPDATA|/*", "3|COMMON_APPDATA|/*", "3|TEMP|/*", "3|RECYCLED|/*",
                "3|SYSTEMDRIVE|/*", "3|/*"
            };

        [XmlArrayItem("FoldersMrisk")]
        public string[] FoldersMriskList = new string[]
            {
                "3|APPDATA|/*/*", "3|COMMON_APPDATA|/*/*",
				"3|INTERNET_CACHE|/*", "3|WINDOWS|/TEMP/*"
            };

        [XmlArrayItem("UnitRisk")]
        public string[] UnitRiskList = new string[]
            {
                "2|/**/*", "4|/**/*", "5|/**/*"
            };

        [XmlArrayItem("FilesCript")]
        public string[] FilesCriptList = new string[]
            {
            };

        public bool ApplyExclusionsFileScript = true;

        /// <summary>
        /// Private, so XmlSerializer neither reads nor writes it: an object built from cloud XML
        /// starts with this value, and only the registry can change it.
        /// </summary>
        private string Separator = "{|}";

        [XmlArrayItem("State")]
        public UInt32[] StateList = new UInt32[]
            {
                1,1,1,0,
            };

        public string JoinStringList(string[] StringList)
        {
            return String.Join(Separator, StringList);
        }

        public string JoinUInt32List(UInt32[] UInt32List)
        {
            string[] StringList = new string[UInt32List.Length];
            for (int i = 0; i < UInt32List.Length; i++)
            {
                // With the default separator, {1,1,1,0} becomes "1{|}1{|}1{|}0".
                StringList[i] = UInt32List[i].ToString();
            }
            return String.Join(Separator, StringList);
        }
        public UInt32[] SplitStringList(string[] StringList)
        {
            UInt32[] UInt32List = new UInt32[StringList.Length];
            for (int i = 0; i < StringList.Length; i++)
            {
                // Convert.ToUInt32 throws on non-numeric, negative or too-large text; inside
                // ReadFromRegistry that exception reaches the catch.
                UInt32List[i] = Convert.ToUInt32(StringList[i]);
            }
            return UInt32List;
        }

        public void ReadFromRegistry()
        {
            try
            {
                string subKey = MinervaEntities.Constants.MinervaRegKey + "\\BlockUnknown";
                // If the key is missing, entryKey is null and the next GetValue throws, so control
                // goes to the catch, which creates and fills the key.
                using (RegistryKey entryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, true))
                {
                    // Read first because every split below depends on it; the current value is the
                    // fallback when the registry has none.
                    Separator = entryKey.GetValue("Separator", Separator).ToString();
                    string[] sep = { Separator };

                    LimitSizeRules = Convert.ToUInt32(entryKey.GetValue("LimitSizeRules", 52428800));
                    Fileage = Convert.ToUInt32(entryKey.GetValue("Fileage", 172800));

                    // A missing value falls back to the current list joined with the separator, so
                    // splitting returns the same list; RemoveEmptyEntries turns a stored empty
                    // string into an empty array, which is how the empty FilesCriptList
                    // round-trips.
                    String FoldersHrisk = entryKey.GetValue("FoldersHrisk", JoinStringList(this.FoldersHriskList)).ToString();
                    FoldersHriskList = FoldersHrisk.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    String FoldersMrisk = entryKey.GetValue("FoldersMrisk", JoinStringList(this.FoldersMriskList)).ToString();
                    FoldersMriskList = FoldersMrisk.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    // The registry value is named UnitListRisk, the same name SaveToRegistry
                    // writes, which differs from the field name.
                    String UnitListRisk = entryKey.GetValue("UnitListRisk", JoinStringList(this.UnitRiskList)).ToString();
                    UnitRiskList = UnitListRisk.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    String FilesCript = entryKey.GetValue("FilesCript", JoinStringList(this.FilesCriptList)).ToString();
                    FilesCriptList = FilesCript.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                    // Any nonzero DWORD gives true; only 0 gives false.
                    ApplyExclusionsFileScript = (Convert.ToUInt32(entryKey.GetValue("ApplyExclusionsFileScript", 1)) == 0) ? false : true;

                    String state = entryKey.GetValue("State", JoinUInt32List(this.StateList)).ToString();
                    StateList = SplitStringList(state.Split(sep, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch 
            {
                // Fields read before the failure keep their new values, so this writes back a mix
                // of registry and in-memory values; any failure inside SaveToRegistry is swallowed
                // there.
                SaveToRegistry();
            }
        }
        public void SaveToRegistry()
        {
            try
            {
                string subKey = MinervaEntities.Constants.MinervaRegKey + "\\BlockUnknown";
                using (RegistryKey entryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, true))
                {
                    // Creates the key on first use so the writable open below returns a handle.
                    if (entryKey == null)
                    {
                        Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subKey);
                    }
                }

                using (RegistryKey entryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, true))
                {
                    // Stored so ReadFromRegistry splits the lists with the same string they were
                    // joined with.
                    entryKey.SetValue("Separator", Separator, RegistryValueKind.String);
                    entryKey.SetValue("LimitSizeRules", LimitSizeRules, RegistryValueKind.DWord);
                    entryKey.SetValue("Fileage", Fileage, RegistryValueKind.DWord);

                    String joined = String.Join(Separator, this.FoldersHriskList);
                    entryKey.SetValue("FoldersHrisk", joined == null ? "" : joined, RegistryValueKind.String);

                    joined = String.Join(Separator, this.FoldersMriskList);
                    entryKey.SetValue("FoldersMrisk", joined == null ? "" : joined, RegistryValueKind.String);

                    joined = String.Join(Separator, this.UnitRiskList);
                    entryKey.SetValue("UnitListRisk", joined == null ? "" : joined, RegistryValueKind.String);

                    joined = String.Join(Separator, this.FilesCriptList);
                    entryKey.SetValue("FilesCript", joined == null ? "" : joined, RegistryValueKind.String);

                    entryKey.SetValue("ApplyExclusionsFileScript", ApplyExclusionsFileScript ? 1 : 0, RegistryValueKind.DWord);

                    joined = JoinUInt32List(this.StateList);
                    entryKey.SetValue("State", joined == null ? "" : joined, RegistryValueKind.String);
                }
            }
            catch 
            {
            }
        }
    }

    /// <summary>
        /// Deserializador de la configuración del BlockUnknown entregada por cloud.
        /// </summary>
    public class BlockUnknownSettingsSerializer
    {
        /// <summary>
        /// Desserializa la configuración del BlockUnknown en formato Base64 a través del BlockUnknownXML al objeto BlockUnknownSettings.
        /// </summary>
        /// <param name="blockUnknownSettingsStrBase64">configuración del BlockUnknown en formato Base64.</param>
        /// <returns>El objeto con la configuración desserializada.</returns>
        public static BlockUnknownSettings DeserializeFromBase64(string blockUnknownSettingsStrBase64)
        {
            try
            {
                // Null or empty input gets defaults that are also written to the registry; a
                // successful deserialize is returned without touching the registry.
                if (blockUnknownSettingsStrBase64 != null && blockUnknownSettingsStrBase64 != string.Empty)
                {
                    byte[] xmlBytes = Convert.FromBase64String(blockUnknownSettingsStrBase64);
                    string xml = Encoding.UTF8.GetString(xmlBytes);
                    XmlSerializer cloudSerializer = new XmlSerializer(typeof(BlockUnknownSettings));
                    return (BlockUnknownSettings)cloudSerializer.Deserialize(new StringReader(xml));
                }
                BlockUnknownSettings default_settings = new BlockUnknownSettings();
                default_settings.SaveToRegistry();
                return default_settings;
            }
            catch 
            {
                // Invalid Base64, or XML that does not fit BlockUnknownSettings, ends here and
                // gets the same save-defaults-and-return result.
                BlockUnknownSettings default_settings = new BlockUnknownSettings();
                default_settings.SaveToRegistry();
                return default_settings;
            }
        }
    }
}
