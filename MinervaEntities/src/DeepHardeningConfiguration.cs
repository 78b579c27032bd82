using System;
using Microsoft.Win32;

namespace MinervaEntities
{
    /// <summary>
    /// Configuración del Deep Hardening entregada por cloud. Se guarda entera en un valor del
    /// registro de Minerva.
    /// </summary>
    public class DeepHardeningConfiguration
    {
        private const string RegValueName = "DeepHardeningConfiguration";

        private byte[] content = new byte[0];

        /// <summary>
        /// Null, empty or bad Base64 give the empty configuration.
        /// </summary>
        public static DeepHardeningConfiguration DeserializeFromBase64(string deepHardeningConfigurationStrBase64)
        {
            DeepHardeningConfiguration configuration = new DeepHardeningConfiguration();
            try
            {
                if (!string.IsNullOrEmpty(deepHardeningConfigurationStrBase64))
                    configuration.content = Convert.FromBase64String(deepHardeningConfigurationStrBase64);
            }
            catch (FormatException)
            {
            }
            return configuration;
        }

        public void SaveToRegistry(RegistryKey minervaKey)
        {
            minervaKey.SetValue(RegValueName, content, RegistryValueKind.Binary);
        }

        /// <summary>
        /// The stored configuration as Base64 again; empty when absent.
        /// </summary>
        public static string ReadFromRegistry(RegistryKey minervaKey)
        {
            byte[] stored = minervaKey.GetValue(RegValueName) as byte[];
            return stored == null ? string.Empty : Convert.ToBase64String(stored);
        }
    }
}
