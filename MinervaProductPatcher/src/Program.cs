using System;
using System.IO;
using System.Reflection;

namespace MinervaProductPatcher
{
    /// <summary>
    /// Puts the update's files, the folder this program stands in, in place of the product's old
    /// ones, then removes the update folder. The product folder is the first argument, or the
    /// folder above the update folder.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                string self = Assembly.GetExecutingAssembly().Location;
                string updateDir = Path.GetDirectoryName(self);
                string productDir = args.Length > 0 ? args[0] : Path.GetDirectoryName(updateDir);
                string ownName = Path.GetFileNameWithoutExtension(self) + ".";

                foreach (string newFile in Directory.GetFiles(updateDir, "*", SearchOption.AllDirectories))
                {
                    string relativePath = newFile.Substring(updateDir.Length + 1);
                    if (relativePath.StartsWith(ownName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    string oldFile = Path.Combine(productDir, relativePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(oldFile));
                    if (!FileUtils.DeleteFileSilent(oldFile))
                        return 1;
                    File.Copy(newFile, oldFile);
                }

                FileUtils.DeleteDirectorySilent(updateDir, 3, true);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("MinervaProductPatcher: " + ex.Message);
                return 1;
            }
        }
    }
}
