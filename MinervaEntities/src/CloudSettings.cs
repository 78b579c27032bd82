using System;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO;
using Microsoft.Win32;

namespace MinervaEntities
{
    /// <summary>
    /// Estructura con la configuración del PUS entregada por cloud.
    /// La clase tiene los atributos Serializable para poder serializarla en 
    /// xml y OptionalField para poder añadir campos cuando Minerva añada funciones.
    /// </summary>
    [Serializable]
    public class CloudSettings
    {
        /// <summary>
        /// Indica si el servicio está deshabilitado.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        public int serviceDisabled;
        public bool PEUploadAllowed { get; set; }
        public int PEUploadMBytePerHour { get; set; }
        public int PEUploadMaxFileSize { get; set; }
        public string PEExclusions { get; set; }
        public CacheRefreshSettings CacheRefreshSettings { get; set; }
        public string Language { get; set; }
        public bool UAInteractionEnabled { get; set; }
        public bool SecureBootAllowed { get; set; }
        public int UserType { get; set; }
        public int ServiceLevel { get; set; }
        public int MaxLocalFileSizeToAnalyze { get; set; }
        public int MaxNetworkFileSizeToAnalyze { get; set; }

        /// <summary>
        /// Modo de espera (espere a que desaparezca el toast, proceda inmediatamente) para darle 
        /// una opción distinta de comportamiento a los clientes en el submit a cloud.
        /// </summary>
        [OptionalField(VersionAdded = 3)] public int ToastWaitMode;

        /// <summary>
        /// Tiempo máximo entre log sending ticks.
        /// </summary>
        [OptionalField(VersionAdded = 4)] public int LogSendingInterval;

        /// <summary>
        /// Tiempo máximo entre log high priority sending ticks.
        /// </summary>
        [OptionalField(VersionAdded = 4)] public int HighPriorityLogSendingInterval;

        /// <summary>
        /// Lista negra de ficheros para el Protection Meter
        /// </summary>
        [OptionalField(VersionAdded = 5)] public string MD5sBlackList;

        /// <summary>
        ///  Lista de nombres de ficheros para el Protection Meter
        /// </summary>
        [OptionalField(VersionAdded = 5)] public string NamesBlackList;

        /// <summary>
        /// Objeto que almacena la configuración del Deep Hardening en base64
        /// </summary>
        [OptionalField(VersionAdded = 6)] public string deepHardeningConfigurationStr;

        /// <summary>
        /// Configuración del BlockUnknown en Base64
        /// </summary>
        [OptionalField(VersionAdded = 6)]
        public string blockUnknownSettings;

        /// <summary>
        /// Configuración del BlockUnknown desserializada
        /// </summary>
        [NonSerialized]
        public BlockUnknown.BlockUnknownSettings cBlockUnknownSettings = new BlockUnknown.BlockUnknownSettings();

        /// <summary>
        /// Ejecutar un análisis de equipo completo
        /// </summary>
        [OptionalField(VersionAdded = 6)]
        public bool ExecuteFullAudit;

        /// <summary>
        /// Lista de carpetas a escanear en el Analysis Meter
        /// </summary>
        [OptionalField(VersionAdded = 6)]
        public string AuditFindListString;

        /// <summary>
        /// The data hardening level of the agent.
        /// </summary>
        [OptionalField(VersionAdded = 6)]
        public int DataHardeningLevel;

        /// <summary>
        /// Id of Locked Down cache
        /// </summary>
        [OptionalField(VersionAdded = 6)]
        public string LockdownCacheId;

        /// <summary>
        /// Remote scan behavior
        /// </summary>
        [OptionalField(VersionAdded = 7)]
        public int CopyRemoteFiles;
        
        // Conversion Flag
        private int toggle(int b)
        {
            // This maps 0 to 1 and 1 to 0. Values of 2 or more pass through unchanged. Negative
            // values become 0. Because 0 and 1 swap, ServiceStatus is the inverse of
            // serviceDisabled only for 0 and 1.
            int result = 0;
            if (b < 2)
            {
                result = (b == 0 ? 1 : 0);
            }
            else
            {
                result = b;
            }
            return result;
        }

        // Property
        public int ServiceStatus
        {
            // This reads serviceDisabled through toggle, so a stored 0 (not disabled) reads back
            // as 1.
            get
            {
                return toggle(this.serviceDisabled);
            }
            set
            {
                // The same toggle is applied on write, so setting ServiceStatus to 1 stores
                // serviceDisabled = 0.
                this.serviceDisabled = toggle(value);
            }
        }

        /// <summary>
        /// Desserializa la configuración del PUS en formato Base64 a través del CloudXML al objeto CloudSettings.
        /// </summary>
        /// <param name="cloudSettingsStrBase64">configuración del PUS en formato Base64.</param>
        /// <returns>El objeto CloudSettings con la configuración del CloudXML desserializada.</returns>
        public static CloudSettings DeserializeFromBase64(string cloudSettingsStrBase64)
        {
            // This throws FormatException on invalid base64 and InvalidOperationException on bad
            // XML. Only the BlockUnknown part below falls back to defaults.
            byte[] xmlBytes = Convert.FromBase64String(cloudSettingsStrBase64);
            string xml = Encoding.UTF8.GetString(xmlBytes);
            XmlSerializer cloudSerializer = new XmlSerializer(typeof(CloudSettings));
            CloudSettings cloudResponseSettings = (CloudSettings)cloudSerializer.Deserialize(new StringReader(xml));

            //Inicializamos la configuración de BlockUnknown
            cloudResponseSettings.cBlockUnknownSettings = BlockUnknown.BlockUnknownSettingsSerializer.DeserializeFromBase64(cloudResponseSettings.blockUnknownSettings);

            return cloudResponseSettings;
        }

        /// <summary>
        /// Desserializa la configuración del PUS en formato Stream a través del CloudXML al objeto CloudSettings.
        /// </summary>
        /// <param name="stream">configuración del PUS en formato Stream.</param>
        /// <returns>El objeto CloudSettings con la configuración del CloudXML desserializada.</returns>
        public static CloudSettings DeserializeFromStream(Stream stream)
        {
            XmlSerializer cloudSerializer = new XmlSerializer(typeof(CloudSettings));
            CloudSettings cloudResponseSettings = (CloudSettings)cloudSerializer.Deserialize(stream);

            //Inicializamos la configuración de BlockUnknown
            cloudResponseSettings.cBlockUnknownSettings = BlockUnknown.BlockUnknownSettingsSerializer.DeserializeFromBase64(cloudResponseSettings.blockUnknownSettings);

            return cloudResponseSettings;
        }

        /// <summary>
        /// Serializa la configuración del PUS en formato Base64 a través del CloudXML al objeto CloudSettings.
        /// </summary>
        /// <returns>La configuración del PUS en formato Base64.</returns>
        public string SerializeToBase64String()
        {
            try
            {
                // Any failure in XML serialization is reported as null rather than an exception.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(SerializeToXmlString()));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Serializa la configuración del PUS en formato CloudXML.
        /// </summary>
        /// <returns>La configuración del PUS en formato CloudXML.</returns>
        public string SerializeToXmlString()
        {
            MemoryStream stream = new MemoryStream();
            XmlSerializer cloudSerializer = new XmlSerializer(typeof(CloudSettings));
            cloudSerializer.Serialize(stream, this);
            // The bytes are UTF-8 because XmlSerializer writes UTF-8 by default to a Stream.
            // Decoding them with the same encoding keeps the text as written.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Inicaliza la configuración del PUS en el registro de windows.
        /// </summary>
        public void SaveToRegistry()
        {
            // The key must already exist, because OpenSubKey returns null rather than creating it.
            // PEExclusions, Language, LockdownCacheId and the three blacklist fields must be
            // non-null, and so must CacheRefreshSettings, or this method throws part-way and
            // leaves the registry partly written.
            using (RegistryKey entryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey, true))
            {
                string namesBlackList = "";
                string md5sBlackList = "";
                string auditFindListString = "";

                // Save PUSConfiguration values to appropiate registry entries
                entryKey.SetValue("PEUploadAllowed", this.PEUploadAllowed, RegistryValueKind.DWord);
                entryKey.SetValue("PEUploadMBytePerHour", this.PEUploadMBytePerHour, RegistryValueKind.DWord);
                entryKey.SetValue("PEUploadMaxFileSize", this.PEUploadMaxFileSize, RegistryValueKind.DWord);
                entryKey.SetValue("PEExclusions", this.PEExclusions, RegistryValueKind.String);
                entryKey.SetValue("PUSServiceLevel", this.ServiceLevel, RegistryValueKind.DWord);
                entryKey.SetValue("PUSUserType", this.UserType, RegistryValueKind.DWord);
                entryKey.SetValue("Language", this.Language, RegistryValueKind.String);
                entryKey.SetValue("UAInteractionEnabled", this.UAInteractionEnabled, RegistryValueKind.DWord);
                entryKey.SetValue("CacheRefreshSettings", this.CacheRefreshSettings.ToString(), RegistryValueKind.String);
                entryKey.SetValue("SecureBootAllowed", this.SecureBootAllowed, RegistryValueKind.DWord);
                entryKey.SetValue("MaxNetworkFileSizeToAnalyze", this.MaxNetworkFileSizeToAnalyze, RegistryValueKind.DWord);
                entryKey.SetValue("MaxLocalFileSizeToAnalyze", this.MaxLocalFileSizeToAnalyze, RegistryValueKind.DWord);
                entryKey.SetValue("ToastWaitMode", this.ToastWaitMode, RegistryValueKind.DWord);
                entryKey.SetValue("LogSendingInterval", this.LogSendingInterval, RegistryValueKind.DWord);
                entryKey.SetValue("HPLogSendingInterval", this.HighPriorityLogSendingInterval, RegistryValueKind.DWord);
                // Blacklists are stored shifted by +16 per character. ReadFromRegistry undoes this
                // with -16.
                namesBlackList = Ofuscate(this.NamesBlackList, 16);
                md5sBlackList = Ofuscate(this.MD5sBlackList, 16);
                entryKey.SetValue("NamesBlackList", namesBlackList, RegistryValueKind.String);
                entryKey.SetValue("MD5sBlackList", md5sBlackList, RegistryValueKind.String);

                // Full Audit Settings
                entryKey.SetValue("ExecuteFullAudit", this.ExecuteFullAudit, RegistryValueKind.DWord);
                auditFindListString = Ofuscate(this.AuditFindListString, 16);
                entryKey.SetValue("AuditFindList", auditFindListString, RegistryValueKind.String);

                // L1 Settings
                entryKey.SetValue("DataHardeningLevel", this.DataHardeningLevel, RegistryValueKind.DWord);

                // Set cache id
                entryKey.SetValue("LockdownCacheId", this.LockdownCacheId, RegistryValueKind.String);
                entryKey.SetValue("CopyRemoteFiles", this.CopyRemoteFiles, RegistryValueKind.DWord);

                // Save BlockUnknown to registry
                cBlockUnknownSettings.SaveToRegistry();

                // Process Deep Hardening Configuration
                DeepHardeningConfiguration cfgDeepHardening = DeepHardeningConfiguration.DeserializeFromBase64(this.deepHardeningConfigurationStr);
                cfgDeepHardening.SaveToRegistry(entryKey);                
            }
        }

        /// <summary>
        /// Método que actualiza en el registro la configuración de DeepHardening de Cloud
        /// </summary>
        public void SaveToRegistryDeepHardening()
        {
            using (RegistryKey entryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey, true))
            {
                DeepHardeningConfiguration cfgDeepHardening = DeepHardeningConfiguration.DeserializeFromBase64(this.deepHardeningConfigurationStr);
                cfgDeepHardening.SaveToRegistry(entryKey);
            }
        }

        /// <summary>
        /// Recupera la configuración del PUS en el registro de windows.
        /// </summary>
        /// <returns>Configuración CloudSettings con la configuración recuperada del registro.</returns>
        public static CloudSettings ReadFromRegistry()
        {
            CloudSettings currentConfiguration = new CloudSettings();
            using (RegistryKey entryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey))
            {
                string namesBlackListOfuscate;
                string md5sBlackListOfuscate;
                string auditFindListStringOfuscate;

                currentConfiguration = new CloudSettings();
                currentConfiguration.PEUploadAllowed = ((int)entryKey.GetValue("PEUploadAllowed", 0)) == 1;
                currentConfiguration.PEUploadMBytePerHour = (int)entryKey.GetValue("PEUploadMBytePerHour", 6);
                currentConfiguration.PEUploadMaxFileSize = (int)entryKey.GetValue("PEUploadMaxFileSize", 50);
                currentConfiguration.PEExclusions = (string)entryKey.GetValue("PEExclusions", string.Empty);
                currentConfiguration.ServiceLevel = (int)entryKey.GetValue("PUSServiceLevel", 0);
                currentConfiguration.UserType = (int)entryKey.GetValue("PUSUserType", 0);
                currentConfiguration.Language = (string)entryKey.GetValue("Language", "en-US");
                currentConfiguration.UAInteractionEnabled = ((int)entryKey.GetValue("UAInteractionEnabled", 1)) == 1;
                // The default gives three groups separated by '#'. Gw is "7;30|21;120|0;1440", Mw
                // is "1;15|6;60|0;1440" and Unk is "0;5". Parse throws if the stored string does
                // not split into exactly three groups.
                currentConfiguration.CacheRefreshSettings = CacheRefreshSettings.Parse((string)entryKey.GetValue("CacheRefreshSettings", "7;30|21;120|0;1440#1;15|6;60|0;1440#0;5"));
                currentConfiguration.SecureBootAllowed = ((int)entryKey.GetValue("SecureBootAllowed", 0)) == 1;
                currentConfiguration.MaxLocalFileSizeToAnalyze = (int)entryKey.GetValue("MaxLocalFileSizeToAnalyze", 0);
                currentConfiguration.MaxNetworkFileSizeToAnalyze = (int)entryKey.GetValue("MaxNetworkFileSizeToAnalyze", 0);
                currentConfiguration.ToastWaitMode = (int)entryKey.GetValue("ToastWaitMode", 0);
                currentConfiguration.LogSendingInterval = (int)entryKey.GetValue("LogSendingInterval", 600);
                currentConfiguration.HighPriorityLogSendingInterval = (int)entryKey.GetValue("HPLogSendingInterval", 15);
                md5sBlackListOfuscate = (string)entryKey.GetValue("MD5sBlackList", string.Empty);
                namesBlackListOfuscate = (string)entryKey.GetValue("NamesBlackList", string.Empty);
                // These values were written with shift +16 in SaveToRegistry, so -16 restores the
                // original text. Both sides must use the same magnitude.
                currentConfiguration.NamesBlackList = Ofuscate(namesBlackListOfuscate, -16);
                currentConfiguration.MD5sBlackList = Ofuscate(md5sBlackListOfuscate, -16);

                // DeepHardeningConfiguration reads from this same open key, so the key has to stay
                // open until after this call.
                currentConfiguration.deepHardeningConfigurationStr = DeepHardeningConfiguration.ReadFromRegistry(entryKey);

                // BlockUnknown
                currentConfiguration.cBlockUnknownSettings.ReadFromRegistry();

                // Full Audit Settings
                currentConfiguration.ExecuteFullAudit = ((int)entryKey.GetValue("ExecuteFullAudit", 0)) == 1;
                auditFindListStringOfuscate = (string)entryKey.GetValue("AuditFindList", string.Empty);
                currentConfiguration.AuditFindListString = Ofuscate(auditFindListStringOfuscate, -16);

                // L1 Settings
                currentConfiguration.DataHardeningLevel = (int)entryKey.GetValue("DataHardeningLevel", 0);

                // Get Cache Id
                currentConfiguration.LockdownCacheId = (string)entryKey.GetValue("LockdownCacheId", string.Empty);

                // Get Remote scan behavior
                currentConfiguration.CopyRemoteFiles = (int)entryKey.GetValue("CopyRemoteFiles", 1);
            }
            return currentConfiguration;
        }

        /// <summary>
        /// Método encargado de ofuscar un texto
        /// </summary>
        /// <param name="source">Texto</param>
        /// <param name="shift">valor de desplazamiento</param>
        /// <returns>Texto ofuscado</returns>
        public static string Ofuscate(string source, short shift)
        {
            // Each char is shifted by `shift`. Results above char.MaxValue or below 0 are brought
            // back into range by adding or subtracting char.MaxValue. For example, 'A' (65) with
            // +16 becomes 'Q' (81), and -16 turns it back into 'A'. source must not be null.
            int maxChar = Convert.ToInt32(char.MaxValue);
            int minChar = Convert.ToInt32(char.MinValue);

            char[] temp = source.ToCharArray();
            for (int i = 0; i < temp.Length; i++)
            {
                int desp_char = Convert.ToInt32(temp[i]) + shift;
                if (desp_char > maxChar)
                    desp_char -= maxChar;
                else if (desp_char < minChar)
                    desp_char += maxChar;

                // This throws OverflowException if desp_char is still outside the char range after
                // the single adjustment.
                temp[i] = Convert.ToChar(desp_char);
            }

            return new string(temp);
        }
    }
}
