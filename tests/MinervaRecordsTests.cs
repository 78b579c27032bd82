/*
 * Tests the agent's records and helpers: an install report carrying this machine's data through a
 * file, the event logger with its DoTrazas switch and delayed retries, password-protected update
 * packages, the TripleDES cipher, registry records, and the hints file. Classes deriving from
 * MinervaKeyTests start each test with a fresh Minerva key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using MinervaEntities;
using MinervaUpdater;
using Xunit;

namespace Security.Tests
{
    public class MachineInfoTests : MinervaKeyTests
    {
        /// <summary>
        /// A fake Uninstall entry, removed in Dispose, that gives the report's list of installed
        /// software a known program to find.
        /// </summary>
        const string Uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\SecurityTestsApp";

        public override void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall, false);
            base.Dispose();
        }

        [Fact]
        public void InstallReportWithThisMachineSerializedAndReadBack()
        {
            SetValue("Version", "3.2.1");
            SetValue("ClientId", "client-9");
            using (RegistryKey app = Registry.LocalMachine.CreateSubKey(Uninstall))
            {
                app.SetValue("DisplayName", "Tests App");
                app.SetValue("DisplayVersion", "1.0");
            }
            string file = Path.GetTempFileName();
            try
            {
                new InstallReport("muid-1", InstallReport.InstallType.Upgrade, InstallReport.InstallStatus.OK, true, false, "extra").Serialize(file);
                InstallReport read = InstallReport.Deserialize(file);

                Assert.Equal(InstallReport.InstallType.Upgrade, read.InstallationType);
                Assert.Equal("extra", read.ExtraInfo);
                MachineInfo mi = read.MachineInformation;
                // MachineInfo.ToString separates fields with ';'. Its first four fields are the
                // Version and ClientId set above, the muid passed to the report, and the machine
                // name.
                Assert.Equal("3.2.1;client-9;muid-1;" + Environment.MachineName, string.Join(";", mi.ToString().Split(';').Take(4)));
                Assert.Contains(mi.MacAndIpAddresses, a => IPAddress.Parse(a.ip).AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                Assert.Contains(mi.InstalledAppsInfo, s => s.DisplayName == "Tests App" && s.DisplayVersion == "1.0");
                Assert.Equal("", mi.AD_Path);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class EventLoggerTests : MinervaKeyTests
    {
        static string[] Messages(string source)
        {
            using (EventLog log = new EventLog("Application"))
                return log.Entries.Cast<EventLogEntry>().Where(e => e.Source == source).Select(e => e.Message).ToArray();
        }

        [Fact]
        public void WritesToTheEventLogAndDoTrazasFollowsTheRegistry()
        {
            string source = "Tests " + Guid.NewGuid().ToString("N");
            using (MinervaEventLogger logger = new MinervaEventLogger("Application", source))
            {
                // DoTrazas is read from the registry when a logger is built. It is therefore off
                // for this logger and on for the second one, which is built after DoTrazas is set
                // to 1.
                Assert.False(logger.DoTrazas);
                logger.WriteEvent("visible");
                logger.WriteEventDoTrazas("hidden trace", EventLogEntryType.Information);
            }
            SetValue("DoTrazas", 1);
            using (MinervaEventLogger logger = new MinervaEventLogger("Application", source))
            {
                Assert.True(logger.DoTrazas);
                logger.WriteEventDoTrazas("shown trace", EventLogEntryType.Warning);
            }

            string[] messages = Messages(source);
            Assert.Contains("visible", messages);
            Assert.Contains("shown trace", messages);
            Assert.DoesNotContain("hidden trace", messages);
            Assert.Contains("MinervaEventLoggerStop", messages);
        }

        [Fact]
        public void EventsQueuedWhileTheLogCannotBeWrittenAreWrittenLater()
        {
            string source = "Tests " + Guid.NewGuid().ToString("N");
            using (MinervaEventLogger logger = new MinervaEventLogger("Application", source))
            {
                // As when the event log service restarts: the retry thread reopens the log.
                logger.eventLog = null;
                logger.WriteEvent("retried");
                // Polls up to 100 times at 100 ms (about ten seconds) for the retry thread to
                // write the queued event, which arrives with a "[Delayed ...]" prefix.
                for (int i = 0; i < 100 && !Messages(source).Any(m => m.EndsWith("]retried")); i++)
                    Thread.Sleep(100);
                Assert.Contains(Messages(source), m => m.StartsWith("[Delayed ") && m.EndsWith("]retried"));

                // A log without a source refuses the write; FlushEvents writes it once the log works.
                EventLog working = logger.eventLog;
                logger.eventLog = new EventLog("Application");
                logger.WriteEvent("flushed");
                Assert.DoesNotContain(Messages(source), m => m.EndsWith("flushed"));
                logger.eventLog = working;
                logger.FlushEvents();
                Assert.Contains(Messages(source), m => m.StartsWith("[Delayed ") && m.EndsWith("]flushed"));
            }
        }
    }

    public class PackageAndCipherTests : IDisposable
    {
        string dir = Path.Combine(Path.GetTempPath(), "minerva-" + Guid.NewGuid().ToString("N"));

        public PackageAndCipherTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void UnpackPasswordPackageAndWrongPasswordFails()
        {
            string content = Path.Combine(dir, "content");
            Directory.CreateDirectory(Path.Combine(content, "sub"));
            File.WriteAllText(Path.Combine(content, "sub", "a.txt"), "new a");
            string package = Path.Combine(dir, "update.zip");
            new FastZip { Password = "PACKAGE_PASSWORD" }.CreateZip(package, content, true, null);

            // Unpack keeps the package's sub folder. The same call on a package zipped with
            // another password must throw.
            ProductPatcherLauncher.Unpack(package, Path.Combine(dir, "out"));
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "out", "sub", "a.txt")));

            new FastZip { Password = "other" }.CreateZip(package, content, true, null);
            Assert.ThrowsAny<Exception>(() => ProductPatcherLauncher.Unpack(package, Path.Combine(dir, "wrong")));
        }

        [Fact]
        public void TripleDesEncryptThenDecryptFileInPlace()
        {
            // Two random keys differ, while a key derived from the same text is identical on each
            // call. The two kinds of key give different ciphertext for the same input.
            string key = MinervaEntities.TripleDES.GenerateRandomKey();
            Assert.NotEqual(key, MinervaEntities.TripleDES.GenerateRandomKey());
            string file = Path.Combine(dir, "secret.txt");
            File.WriteAllText(file, MinervaEntities.TripleDES.Encrypt("texto secreto", key));
            MinervaEntities.TripleDES.Decrypt(file, key);
            Assert.Equal("texto secreto", File.ReadAllText(file));

            string derived = MinervaEntities.TripleDES.GenerateKey("clave");
            Assert.Equal(derived, MinervaEntities.TripleDES.GenerateKey("clave"));
            Assert.NotEqual(MinervaEntities.TripleDES.Encrypt("x", derived), MinervaEntities.TripleDES.Encrypt("x", key));
        }
    }
}
