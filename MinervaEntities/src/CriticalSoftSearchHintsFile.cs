using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace MinervaEntities
{
    /// <summary>
    /// Searching Hint Structure used to fine tune algorithms of critical install monitoring
    /// </summary>
    public class CriticalSoftSearchHint
    {
        /// <summary>
        /// Critical software program ID in Datacenter 
        /// </summary>
        public int HintId;
        /// <summary>
        /// Executable file name of critical software
        /// </summary>
        public string FileName;
        /// <summary>
        /// Suggested registry path to look for binary
        /// </summary>
        public string RegistryPath;
        /// <summary>
        /// Suggested registry value to get binary path
        /// </summary>
        public string RegistryValue;
        /// <summary>
        /// Signals the use of recursive search through registry tree inside RegistryPath
        /// </summary>
        public bool UseRecursiveRegistrySearch;
        /// <summary>
        /// Signals the need to search in the suggested registry value for a partial file name match
        /// </summary>
        public bool RegValueContainsFileName;
    }

    /// <summary>
    /// Downloaded serializable class that holds list of hints to improve critical software install event detection algorithms
    /// New hints are downloaded in every cloud connection through ws_getFilesInfo
    /// </summary>
    public class CriticalSoftSearchHintsFile
    {
        /// <summary>
        /// XML Schema version from last serialization
        /// </summary>
        public const int CurrentVersion = 1;
        /// <summary>
        /// XML Schema version during serialization
        /// </summary>
        public int Version;
        /// <summary>
        /// Date of last serialization
        /// </summary>
        public DateTime CreationDate;
        /// <summary>
        /// Hints themselves
        /// </summary>
        public List<CriticalSoftSearchHint> Hints;

        /// <summary>
        /// Two objects of this class are equal if all their hints are equal by value.
        /// This has nothing to do with .NET Framework's equality notion and is intended for use in ws_getProdInfo's hintsFileVersion parameter.
        /// </summary>
        /// <param name="rhs">Another CriticalSoftSearchHintsFile object</param>
        /// <returns>True if logic defined is met</returns>
        public bool IsEqualTo(CriticalSoftSearchHintsFile rhs)
        {
            // Only Version and the hints are compared. CreationDate is ignored, so two files saved
            // at different times can still be equal.
            if (this.Version != rhs.Version)
                return false;

            // Equal counts, together with every rhs id being found below, make the two id sets
            // match as long as the ids in this file are unique. Either Hints list being null
            // throws here, as does a null rhs.
            if (rhs.Hints.Count != this.Hints.Count)
                return false;

            Dictionary<int, CriticalSoftSearchHint> dict = new Dictionary<int, CriticalSoftSearchHint>();

            // Dictionary.Add throws ArgumentException if this file holds two hints with the same
            // HintId.
            foreach (CriticalSoftSearchHint csh in this.Hints)
                dict.Add(csh.HintId, csh);

            CriticalSoftSearchHint rcsh;

            foreach (CriticalSoftSearchHint csh in rhs.Hints)
            {
                if (!dict.TryGetValue(csh.HintId, out rcsh))
                    return false;
                else
                {
                    // The string fields are compared ignoring case, so paths that differ only in
                    // letter case count as equal. A null FileName, RegistryPath or RegistryValue
                    // on this side throws NullReferenceException.
                    if (!rcsh.FileName.Equals(csh.FileName, StringComparison.InvariantCultureIgnoreCase) ||
                        !rcsh.RegistryPath.Equals(csh.RegistryPath, StringComparison.InvariantCultureIgnoreCase) ||
                        !rcsh.RegistryValue.Equals(csh.RegistryValue, StringComparison.InvariantCultureIgnoreCase) ||
                        rcsh.UseRecursiveRegistrySearch != csh.UseRecursiveRegistrySearch ||
                        rcsh.RegValueContainsFileName != csh.RegValueContainsFileName)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Simple method to read a serialized file hints file into a managed class object
        /// </summary>
        /// <param name="filePath">The xml file path</param>
        /// <returns>A managed class holding all hints</returns>
        public static CriticalSoftSearchHintsFile Deserialize(string filePath)
        {
            // This check does not guarantee the open below succeeds, because the file can still
            // vanish or be locked afterwards, and OpenRead then throws.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Fichero no encontrado", filePath);
            }
            else
            {
                // The stream is disposed after deserializing, even if deserialization throws.
                using (FileStream f = File.OpenRead(filePath))
                {
                    return Deserialize(f);
                }
            }
        }

        /// <summary>
        /// Simple method to read a serialized file hint entries into a class
        /// </summary>
        /// <param name="stream">A Stream file type</param>
        /// <returns>A class holding all hints</returns>
        public static CriticalSoftSearchHintsFile Deserialize(Stream stream)
        {
            XmlSerializer xs = new XmlSerializer(typeof(CriticalSoftSearchHintsFile));
            XmlReaderSettings settings = new XmlReaderSettings();
            // Prohibiting DTDs and removing the resolver means no entities or external resources
            // are loaded. A file that contains a DOCTYPE makes the read throw XmlException instead
            // of being parsed.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader rdr = XmlReader.Create(stream, settings))
            {
                // Malformed XML, or XML that does not match the class, surfaces as
                // InvalidOperationException from XmlSerializer.
                return (CriticalSoftSearchHintsFile)xs.Deserialize(rdr);
            }
        }
        /// <summary>
        /// Simple method to serialize a hints file class into an xml file
        /// </summary>
        /// <param name="fileName">The full path of the file</param>
        public void Serialize(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(CriticalSoftSearchHintsFile));
            // XmlWriter.Create on a path creates the file or overwrites an existing one. Version
            // and CreationDate are written exactly as they are currently set; nothing here stamps
            // them.
            using (XmlWriter wtr = XmlWriter.Create(fileName))
            {
                xs.Serialize(wtr, this);
            }
        }
    }
}
