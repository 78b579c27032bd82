/*
 * Proxy configuration kept as values under the product registry key. SaveIntoRegistry and
 * ReadFromRegistry map each property to a fixed value name, with booleans stored as 1/0 DWORDs.
 * The password is held only in encrypted form. SetPassword and GetPassword turn it to and from
 * plain text with a symmetric cipher and the class's static IV and key.
 */
using System;
using Microsoft.Win32;

namespace MinervaEntities
{
    public class ProxySettings
    {
        public bool UseProxy {get; set;}
        public string ProxyServer {get; set;}
        public int ProxyPort {get; set; }
        public bool AuthenticationRequired { get; set; }
        public string Domain {get; set;}
        public string User {get; set; }
        public string EncryptedPassword { get; set; }
        /// <summary>
        /// Neither SaveIntoRegistry nor ReadFromRegistry stores this flag. It keeps its value only
        /// in memory or through other serialization.
        /// </summary>
        public bool UninstallOtherProducts { get; set; }
    
        /// <summary>
        /// String properties start empty rather than null, because RegistryKey.SetValue throws on a
        /// null value.
        /// </summary>
        public ProxySettings()
        {
            ProxyServer = string.Empty;
            Domain = string.Empty;
            User = string.Empty;
            EncryptedPassword = string.Empty;
        }

        /// <summary>
        /// Throws when the key is missing or can't be opened for writing. Every property except
        /// UninstallOtherProducts is written on each call.
        /// </summary>
        public void SaveIntoRegistry()
        {
            using (RegistryKey minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey, true))
            {
                if (minerva == null)
                {
                    throw new Exception("Unable to open Registry key for writting.");
                }
                minerva.SetValue("UseProxy", (UseProxy?1:0), RegistryValueKind.DWord);
                minerva.SetValue("ProxyServer", ProxyServer, RegistryValueKind.String);
                minerva.SetValue("ProxyPort", ProxyPort, RegistryValueKind.DWord);
                minerva.SetValue("ProxyAuthRequired", AuthenticationRequired ? 1:0, RegistryValueKind.DWord);
                minerva.SetValue("ProxyUserDomain", Domain, RegistryValueKind.String);
                minerva.SetValue("ProxyUser", User, RegistryValueKind.String);
                // Only the encrypted form is persisted, under "ProxyUserKey".
                minerva.SetValue("ProxyUserKey", EncryptedPassword, RegistryValueKind.String);
            }
        }

        public static ProxySettings ReadFromRegistry()
        {
            using (RegistryKey minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey))
            {
                if (minerva == null)
                {
                    throw new Exception("Registry configuration not present.");
                }
                ProxySettings ps = new ProxySettings();
                // An absent value falls back to 0, so a fresh install reads as no proxy and no
                // authentication. Any non-zero DWORD counts as true.
                ps.UseProxy = ((int) minerva.GetValue("UseProxy", 0)) == 0 ? false : true;
                ps.ProxyServer = (string) minerva.GetValue("ProxyServer", string.Empty);
                // The int casts throw InvalidCastException if a value was stored with another
                // registry type.
                ps.ProxyPort = (int) minerva.GetValue("ProxyPort", 0);
                ps.AuthenticationRequired = ((int) minerva.GetValue("ProxyAuthRequired", 0)) == 0 ? false : true;
                ps.Domain = (string) minerva.GetValue("ProxyUserDomain", string.Empty);
                ps.User = (string) minerva.GetValue("ProxyUser", string.Empty);
                ps.EncryptedPassword = (string) minerva.GetValue("ProxyUserKey", string.Empty);

                return ps;
            }
        }

        /// <summary>
        /// Shared by SetPassword and GetPassword. Changing them makes passwords already stored in
        /// the registry impossible to decrypt.
        /// </summary>
        private static byte[] pwIV = new byte[16];
        private static byte[] pwKey = new byte[16];

        public void SetPassword(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException();
            }
            // The result is Base64 text, so it can be stored as a registry string.
            EncryptedPassword = PelviLor.SymetricCipher.EncryptTextToBase64(password, pwIV, pwKey);
        }

        public string GetPassword()
        {
            // An empty or null encrypted value yields an empty password without calling the
            // cipher.
            if (!string.IsNullOrEmpty(EncryptedPassword))
            {
                return PelviLor.SymetricCipher.DecryptTextFromBase64(EncryptedPassword, pwIV, pwKey);
            }
            else
            {
                return string.Empty;
            }
        }

    }
}
