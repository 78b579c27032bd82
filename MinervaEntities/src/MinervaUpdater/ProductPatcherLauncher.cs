/*
 * Starts the product patcher executable and unpacks update packages. Launch runs
 * MinervaProductPatcher.exe from the given directory only if no process with that name is running,
 * and on success records the time under "LastPatchTime" through LastTime.
 */
using System.IO;
using System.ServiceProcess;
using System.IO.Compression;
using System.Diagnostics;
using MinervaEntities;
using GZipper;

namespace MinervaUpdater
{
    public class ProductPatcherLauncher
    {
        /// <summary>
        /// Returns false when the patcher is already running, when it fails to start, or when any
        /// exception is thrown. All errors are swallowed.
        /// </summary>
        public static bool Launch(string launcherDir)
        {
            bool result = false;
            try
            {
                if (Process.GetProcessesByName("MinervaProductPatcher").Length == 0)
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    // UseShellExecute = false starts the executable directly by its full path,
                    // without the shell.
                    psi.UseShellExecute = false;
                    psi.FileName = Path.Combine(launcherDir, "MinervaProductPatcher.exe");
                    using (Process process = Process.Start(psi))
                    if (process != null)
                    {
                        // Saved only after Process.Start returns a process object, so a failed
                        // start leaves the previous patch time in place.
                        LastTime.TrySaveLastSearchDate("LastPatchTime");
                        result = true;
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Creates destDir when needed, so the decompressor always has an existing target. Errors
        /// from decompression propagate to the caller.
        /// </summary>
        public static void Unpack(string updaterPackage, string destDir)
        {
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            GZIP.DecompressFile(updaterPackage, destDir, "PACKAGE_PASSWORD");
        }
    }
}
