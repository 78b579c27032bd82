/*
 * Holds a user type and a service level. It can be converted to and from an XML string, or stored
 * as two DWORD values under the product registry key. ReadFromRegistry falls back to Basic and
 * Learning and writes those defaults back when either value is missing, so later reads find both.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;

namespace MinervaEntities
{
    [ Obsolete]
    [Serializable]
    public class PUS
    {
        public UserType UserType;
        public ServiceLevel ServiceLevel;

        /// <summary>
        /// The defaults here match the fallback in ReadFromRegistry. XmlSerializer also uses this
        /// constructor, so an element missing from the XML keeps its default.
        /// </summary>
        public PUS()
        {
            UserType = UserType.Basic;
            ServiceLevel = ServiceLevel.Learning;
        }

        public static PUS Deserialize(string xml)
        {
            XmlSerializer xs = new XmlSerializer(typeof(PUS));
            using (TextReader sr = new StringReader(xml))
            {
                return (PUS)xs.Deserialize(sr);
            }
        }

        public static string Serialize(PUS pus)
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(PUS));
            xs.Serialize(ms, pus);
            // The serializer writes bytes to the stream, and they are decoded as UTF-8 to return
            // the XML as text.
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static void SaveRegistry(ServiceLevel level, UserType type)
        {
            using (var minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey, true))
            {
                // Enums are stored as their integer values. Changing the numbering of ServiceLevel
                // or UserType changes what existing registry data means.
                minerva.SetValue("PUSServiceLevel", (int)level, RegistryValueKind.DWord);
                minerva.SetValue("PUSUserType", (int)type, RegistryValueKind.DWord);
            }
        }

        public static PUS ReadFromRegistry()
        {
            PUS result = new PUS();

            int? level = 0;
            int? usertype = 0;
            using (var minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey))
            {
                // A missing value comes back as null and leaves HasValue false.
                level = (int?)minerva.GetValue("PUSServiceLevel");
                usertype = (int?)minerva.GetValue("PUSUserType");

                if (level.HasValue && usertype.HasValue)
                {
                    // A cast to an enum doesn't check the range, so an unknown stored number
                    // becomes an undefined enum value.
                    result.ServiceLevel = (ServiceLevel)level.Value;
                    result.UserType = (UserType)usertype.Value;
                }
                else
                {
                    result.ServiceLevel = ServiceLevel.Learning;
                    result.UserType = UserType.Basic;
                    // Repairs the registry: both values are written even if only one was missing.
                    SaveRegistry(result.ServiceLevel, result.UserType);
                }
            }
            return result;
        }

    }
}
