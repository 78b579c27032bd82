/*
 * Describes one install, uninstall or upgrade run: its kind, its result, an optional free-text
 * note, whether the UA component was installed or updated, and a snapshot of the machine. The data
 * round-trips through an XML file. Serialize writes the public fields, and Deserialize rebuilds a
 * report from such a file. The full constructor fills MachineInformation from the registry and the
 * network, so it needs the product registry key to be present.
 */
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace MinervaEntities
{
    public class InstallReport
    {
        public enum InstallType
        {
            Install,
            Uninstall,
            Upgrade
        }

        public enum InstallStatus
        {
            OK,
            Error
        }

        /// <summary>
        /// These are public fields rather than properties, and XmlSerializer writes each one as an
        /// element, so renaming a field changes the file format.
        /// </summary>
        public InstallType InstallationType;
        public InstallStatus InstallResult;
        public string ExtraInfo;
        public MachineInfo MachineInformation;

        public bool UAInstalled;
        public bool UAUpdated;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor when it reads a file; every field
        /// keeps its default until the XML supplies a value.
        /// </summary>
        public InstallReport()
        {

        }

        /// <summary>
        /// Delegates with a null note, so ExtraInfo is null and XmlSerializer leaves that element
        /// out of the file.
        /// </summary>
        public InstallReport(string muid, InstallType installationType, InstallStatus installResult, bool uaInstalled, bool uaUpdated) : this(muid, installationType, installResult, uaInstalled, uaUpdated, null) { }

        public InstallReport(string muid, InstallType installationType, InstallStatus installResult, bool uaInstalled, bool uaUpdated, string extraInformation)
        {
            InstallationType = installationType;
            InstallResult = installResult;
            ExtraInfo = extraInformation;
            UAInstalled = uaInstalled;
            UAUpdated = uaUpdated;

            // GetMachineInfo throws when the product registry key is missing, so the constructor
            // fails instead of building a report without machine data.
            MachineInformation = MachineInfo.GetMachineInfo(muid);
        }

        public static InstallReport Deserialize(string filePath)
        {
            // Checks for the file first, so a missing path gives FileNotFoundException instead of
            // an error from XmlReader.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Fichero no encontrado", filePath);
            }

            XmlSerializer xs = new XmlSerializer(typeof(InstallReport));

            using (XmlReader rdr = XmlReader.Create(filePath))
            {
                return (InstallReport)xs.Deserialize(rdr);
            }
        }

        public void Serialize(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(InstallReport));

            // XmlTextWriter creates the file or overwrites an existing one, and writes it as UTF-8
            // with indented XML.
            using (XmlTextWriter tw = new XmlTextWriter(fileName, Encoding.UTF8))
            {
                tw.Formatting = Formatting.Indented;
                xs.Serialize(tw, this);
            }
        }
    }
}
