using ICSharpCode.SharpZipLib.Zip;

namespace GZipper
{
    public static class GZIP
    {
        /// <summary>
        /// Extracts the password-protected zip package into destDir; a wrong password throws.
        /// </summary>
        public static void DecompressFile(string package, string destDir, string password)
        {
            FastZip zip = new FastZip();
            zip.Password = password;
            zip.ExtractZip(package, destDir, null);
        }
    }
}
