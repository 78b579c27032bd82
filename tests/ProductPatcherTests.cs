/*
 * Runs the product patcher end to end inside a temporary folder and checks the file-deletion
 * helpers against a file that cannot be removed. Dispose first clears the immutable attribute
 * across the folder with chattr so the recursive delete can succeed, then hands on to the base
 * class. The first test builds a password-protected zip, unpacks it into an update folder inside a
 * product folder, launches the patcher and polls until it finishes. The second test sets the
 * immutable attribute on one file so that deleting it fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using MinervaEntities;
using MinervaProductPatcher;
using MinervaUpdater;
using Xunit;

namespace Security.Tests
{
    public class ProductPatcherTests : MinervaKeyTests
    {
        string dir = Path.Combine(Path.GetTempPath(), "patcher-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Path of the file that lists folders left for later deletion, one per line as the folder
        /// followed by a tab; the second test deletes it first so only its own entry is there.
        /// </summary>
        string pendingRenames = Environment.GetEnvironmentVariable("WIN32_STUB_PENDING_RENAMES");

        public ProductPatcherTests()
        {
            Directory.CreateDirectory(dir);
        }

        public override void Dispose()
        {
            Chattr("-i", dir);
            Directory.Delete(dir, true);
            base.Dispose();
        }

        static void Chattr(string flag, string path)
        {
            using (Process p = Process.Start("chattr", "-R " + flag + " \"" + path + "\""))
                p.WaitForExit();
        }

        [Fact]
        public void UpdatePackageUnpackedLaunchedAndPutInPlace()
        {
            string package = Path.Combine(dir, "package");
            Directory.CreateDirectory(Path.Combine(package, "sub"));
            // The patcher executable and its config come from the folder the tested assembly was
            // loaded from, and are packed together with the new files.
            string built = Path.GetDirectoryName(typeof(FileUtils).Assembly.Location);
            foreach (string name in new[] { "MinervaProductPatcher.exe", "MinervaProductPatcher.exe.config" })
                File.Copy(Path.Combine(built, name), Path.Combine(package, name));
            File.WriteAllText(Path.Combine(package, "agent.dll"), "new agent");
            File.WriteAllText(Path.Combine(package, "sub", "rules.xml"), "new rules");
            string zip = Path.Combine(dir, "update.zip");
            new FastZip { Password = "PACKAGE_PASSWORD" }.CreateZip(zip, package, true, null);

            string product = Path.Combine(dir, "PRODUCT");
            Directory.CreateDirectory(Path.Combine(product, "sub"));
            File.WriteAllText(Path.Combine(product, "agent.dll"), "old agent");
            File.WriteAllText(Path.Combine(product, "sub", "rules.xml"), "old rules");
            File.WriteAllText(Path.Combine(product, "kept.txt"), "kept");

            string update = Path.Combine(product, "update");
            ProductPatcherLauncher.Unpack(zip, update);
            // Taken a second early so the recorded patch time fits the range however the clock
            // rounds.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Assert.True(ProductPatcherLauncher.Launch(update));
            Assert.InRange(LastTime.GetLastSearchDate("LastPatchTime"), before, DateTime.Now);

            // Launch returns before the patch is done; the test waits up to 30 s for the update
            // folder to disappear, which happens once the patch has been applied.
            for (int i = 0; i < 300 && Directory.Exists(update); i++)
                Thread.Sleep(100);
            Assert.False(Directory.Exists(update));
            Assert.Equal("new agent", File.ReadAllText(Path.Combine(product, "agent.dll")));
            Assert.Equal("new rules", File.ReadAllText(Path.Combine(product, "sub", "rules.xml")));
            // Files missing from the package stay as they were, and the patcher itself is not
            // copied into the product.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(product, "kept.txt")));
            Assert.False(File.Exists(Path.Combine(product, "MinervaProductPatcher.exe")));
        }

        [Fact]
        public void FileThatCannotBeDeletedIsGivenUpOrLeftForReboot()
        {
            string locked = Path.Combine(dir, "locked");
            Directory.CreateDirectory(locked);
            string file = Path.Combine(locked, "in-use.dll");
            File.WriteAllText(file, "x");
            File.WriteAllText(Path.Combine(locked, "free.txt"), "y");
            Chattr("+i", file);

            Stopwatch watch = Stopwatch.StartNew();
            // On the immutable file, two retries take between 1.9 and 10 s before giving up, so
            // the retries include waits.
            Assert.False(FileUtils.TryDeleteFileWithRetries(file, 2));
            Assert.InRange(watch.ElapsedMilliseconds, 1900, 10000);
            Assert.True(FileUtils.TryDeleteFileWithRetries(Path.Combine(locked, "free.txt"), 2));

            // The third argument decides what happens when a file cannot go: false throws exactly
            // Exception, while true leaves the file in place and adds the folder to the
            // pending-renames file.
            Assert.Throws<Exception>(() => FileUtils.DeleteDirectorySilent(locked, 1, false));
            Assert.True(File.Exists(file));

            File.Delete(pendingRenames);
            FileUtils.DeleteDirectorySilent(locked, 1, true);
            Assert.True(File.Exists(file));
            Assert.Contains(locked + "\t", File.ReadAllLines(pendingRenames));

            // Neither deleted nor moved out of the way; a missing file counts as deleted.
            Assert.False(FileUtils.DeleteFileSilent(file));
            Assert.True(FileUtils.DeleteFileSilent(file + ".missing"));
        }
    }
}
