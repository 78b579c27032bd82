using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace MinervaEntities
{
    /// <summary>
    /// Evalúa paths con formato adaptado a canonización.
    /// 
    /// Ejemplo de canonización: 3|APPDATA|/* significa la ruta /* dentro de la Special Folder APPDATA.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Evalúa el literal de la localización del elemento de canonización seguido del resto del path, 
        /// sin espacios en blanco iniciales ni finales.
        /// </summary>
        /// <param name="path">Formato adaptado a canonización.</param>
        /// <returns>Path completo.</returns>
        public static string DeCanonize(string path)
        {
            // Both null and empty input throw, even though empty is not null.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");

            // A path with no '|' is returned untrimmed, unlike the resolved paths below.
            if (path.IndexOf(CANONIZED_DELIMITER)<0) return path;

            string[] components = path.Split(CANONIZED_DELIMITER);
            string specialFolder = string.Empty;
            string componentsPath = string.Empty;

            switch (components.Length)
            {
                case 1:
                    specialFolder = null;
                    componentsPath = components[0];
                    break;

                case 2:
                    if (!SpecialFolders.ContainsKey(components[0]))
                    {
                        specialFolder = null;
                        componentsPath = components[1];
                    }
                    else
                    {
                        specialFolder = components[0];
                        componentsPath = components[1];
                    }
                    break;

                // With three parts the first part is ignored. The middle part must be a known
                // token or the method throws below.
                case 3:
                    specialFolder = components[1];
                    componentsPath = components[2];
                    break;

                default:

                    // Four or more parts are rejected, so a path itself must not contain '|'.
                    throw new ArgumentException("Path con formato de canonización inesperado: " + path);
            }

            if (specialFolder != null)
            {
                if (!SpecialFolders.ContainsKey(specialFolder))
                {
                    throw new Exception("Elemento de canonización no reconocido: " + specialFolder);
                }

                StringBuilder specialFolderPath = new StringBuilder(MAX_PATH);

                // hToken is zero, so the folder is resolved for whichever identity the thread is
                // running as. That is why DeCanonizeAsExplorerUser impersonates first. A non-zero
                // HRESULT means the folder could not be resolved.
                if (SHGetFolderPath(IntPtr.Zero, SpecialFolders[specialFolder], IntPtr.Zero, 0, specialFolderPath) != 0)
                {
                    throw new Exception("No se encontró Special Folder: " + specialFolder);
                }

                return string.Format("{0}{1}", specialFolderPath.ToString().Trim(), componentsPath.Trim());
            }
            else
            { 
                return componentsPath.Trim();
            }
        }

        /// <summary>
        /// Evalúa el literal de la localización del elemento de canonización en el contexto del usuario de la sesión de explorador 
        /// (en el system context esto hace la diferencia para las Special folders particulares de cada usuario).
        /// </summary>
        /// <param name="path">Formato adaptado a canonización.</param>
        /// <returns>Path completo.</returns>
        public static string DeCanonizeAsExplorerUser(string path)
        {
            WindowsImpersonationContext lastUser = null;

            try
            {
                // Impersonation is reverted in finally even if DeCanonize throws. If impersonation
                // itself fails, nothing is reverted.
                lastUser = AdvWinApi.ImpersonateAsExplorerUser();

                return DeCanonize(path);
            }
            finally
            {
                if (lastUser != null)
                    AdvWinApi.RevertImpersonation(lastUser);
            }            
        }

        /// <summary>
        /// Evalúa el path canonizado, primero en el contexto del usuario de la sesión de explorador y, si falla, 
        /// en el contexto actual. Un path sin elemento de canonización se devuelve tal cual.
        /// </summary>
        /// <param name="path">Path o formato adaptado a canonización.</param>
        /// <returns>Path completo.</returns>             
        public static string DeCanonizePath(string path)
        {
            // This throws NullReferenceException on null input rather than ArgumentNullException.
            if (!path.Contains(CANONIZED_DELIMITER))
            {
                return path;
            }

            try
            {
                return DeCanonizeAsExplorerUser(path);
            }
            catch
            {
                // If impersonation or the resolution under it fails, the path is resolved again
                // under the current thread identity. For per-user folders this can give a
                // different path. Errors from this second attempt propagate.
                return DeCanonize(path);
            }

        }

        #region locals

        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        /// <summary>
        /// These are CSIDL values passed to SHGetFolderPath as nFolder. The keys are
        /// case-sensitive, so tokens must be uppercase.
        /// </summary>
        private static Dictionary<string, int> SpecialFolders = new Dictionary<string, int>();

        static PathUtils()
        {
            SpecialFolders["PROGRAMS"] = 0x02;
            SpecialFolders["FAVORITES"] = 0x06;
            SpecialFolders["STARTUP"] = 0x07;
            SpecialFolders["RECENT"] = 0x08;
            SpecialFolders["SENDTO"] = 0x09;
            SpecialFolders["STARTMENU"] = 0x0B;
            SpecialFolders["MYDOCUMENTS"] = 0x05;
            SpecialFolders["MYMUSIC"] = 0x0D;
            SpecialFolders["MYVIDEO"] = 0x0E;
            SpecialFolders["DESKTOPDIRECTORY"] = 0x10;
            SpecialFolders["NETHOOD"] = 0x13;
            SpecialFolders["FONTS"] = 0x14;
            SpecialFolders["COMMON_STARTMENU"] = 0x16;
            SpecialFolders["COMMON_PROGRAMS"] = 0x17;
            SpecialFolders["COMMON_STARTUP"] = 0x18;
            SpecialFolders["COMMON_DESKTOPDIRECTORY"] = 0x19;
            SpecialFolders["APPDATA"] = 0x1A;
            SpecialFolders["LOCAL_APPDATA"] = 0x1C;
            SpecialFolders["COMMON_FAVORITES"] = 0x1F;
            SpecialFolders["INTERNET_CACHE"] = 0x20;
            SpecialFolders["COOKIES"] = 0x21;
            SpecialFolders["HISTORY"] = 0x22;
            SpecialFolders["COMMON_APPDATA"] = 0x23;
            SpecialFolders["WINDOWS"] = 0x24;
            SpecialFolders["SYSTEM"] = 0x25;
            SpecialFolders["PROGRAM_FILES"] = 0x26;
            SpecialFolders["MYPICTURES"] = 0x27;
            SpecialFolders["PROFILE"] = 0x28;
            SpecialFolders["SYSTEMX86"] = 0x29;
            SpecialFolders["PROGRAM_FILESX86"] = 0x2A;
            SpecialFolders["PROGRAM_FILES_COMMON"] = 0x2B;
            SpecialFolders["PROGRAM_FILES_COMMONX86"] = 0x2C;
            SpecialFolders["COMMON_TEMPLATES"] = 0x2D;
            SpecialFolders["COMMON_DOCUMENTS"] = 0x2E;
            SpecialFolders["COMMON_ADMINTOOLS"] = 0x2F;
            SpecialFolders["ADMINTOOLS"] = 0x30;
            SpecialFolders["COMMON_MUSIC"] = 0x35;
            SpecialFolders["COMMON_PICTURES"] = 0x36;
            SpecialFolders["COMMON_VIDEO"] = 0x37;
            SpecialFolders["RESOURCES"] = 0x38;
            SpecialFolders["RESOURCES_LOCALIZED"] = 0x39;
            SpecialFolders["CDBURN_AREA"] = 0x3B;
        }
        #endregion

        #region constants

            /// <summary>
            /// Máxima longitud de path.
            /// </summary>
            private const int MAX_PATH = 260;

            /// <summary>
            /// Entre elemento y path en la parte de elemento de canonización.
            /// </summary>
            private const char CANONIZED_DELIMITER = '|';
            #endregion
    }
}
