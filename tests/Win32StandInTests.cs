/*
 * Checks boot time, folder-path resolution and registry access against values read directly from
 * the system: /proc/uptime, the XDG config variables and the Microsoft.Win32 registry API. The
 * registry test writes through Microsoft.Win32 and reads through RegistryWOW6432, or the other way
 * round, so each view is checked by an independent path. Dispose removes the machine keys of both
 * views and the user key; passing false lets it skip keys a test never made.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using MinervaEntities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The jobs that call Win32, run through the project's classes on the stand-in in stubs/.
    /// </summary>
    public class Win32StandInTests : IDisposable
    {
        const string Key = "SOFTWARE\\SecurityTestsWow";
        /// <summary>
        /// The same key under Wow6432Node, which is where the 32-bit calls read and write.
        /// </summary>
        const string Key32 = "SOFTWARE\\Wow6432Node\\SecurityTestsWow";
        static readonly UIntPtr Hive = RegistryWOW6432.RegHive.MY_HKEY_LOCAL_MACHINE;

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Registry.LocalMachine.DeleteSubKeyTree(Key32, false);
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        [Fact]
        public void LastBootTimeIsNowLessTheUptime()
        {
            // The first field of /proc/uptime is the seconds since boot, so now minus that value
            // should match the reported boot time within 3 s.
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            DateTime boot = LastTime.GetLastBootTime();
            Assert.InRange((DateTime.Now.AddSeconds(-uptime) - boot).TotalSeconds, -3, 3);
        }

        [Fact]
        public void CanonizedPathsResolveUnderTheMappedFolder()
        {
            // The expected config folder follows XDG_CONFIG_HOME, or HOME plus /.config when that
            // variable is unset or empty.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (string.IsNullOrEmpty(config))
                config = Environment.GetEnvironmentVariable("HOME") + "/.config";

            Assert.Equal(config + "/x", PathUtils.DeCanonize("3|APPDATA|/x"));
            Assert.Equal(config + "/x", PathUtils.DeCanonizeAsExplorerUser("3|APPDATA|/x"));
            Assert.Equal(config + "/x", PathUtils.DeCanonizePath("3|APPDATA|/x"));
            // Spaces around the path part are dropped, and COMMON_APPDATA resolves to /usr/share.
            Assert.Equal("/usr/share/y", PathUtils.DeCanonize("COMMON_APPDATA| /y "));
            // With a number and a path but no folder name, the path comes back trimmed and
            // otherwise as given.
            Assert.Equal("/z", PathUtils.DeCanonize("7| /z"));
            // Without separators, DeCanonizePath returns the input unchanged, spaces included.
            Assert.Equal(" plain/path ", PathUtils.DeCanonizePath(" plain/path "));

            // An unknown folder name throws exactly Exception, four parts throw ArgumentException
            // and an empty string throws ArgumentNullException, each matched by exact type.
            Assert.Throws<Exception>(() => PathUtils.DeCanonize("3|NOSUCH|/x"));
            // No counterpart of the Windows folder here: the failing HRESULT is reported.
            Assert.Throws<Exception>(() => PathUtils.DeCanonize("3|WINDOWS|/x"));
            Assert.Throws<ArgumentException>(() => PathUtils.DeCanonize("1|2|3|4"));
            Assert.Throws<ArgumentNullException>(() => PathUtils.DeCanonize(""));
        }

        [Fact]
        public void RegistryViewsReadAndWrite()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue("Name", "sesenta & <cuatro>");
                key.SetValue("Count", 64, RegistryValueKind.DWord);
                key.SetValue("Big", 1L << 40, RegistryValueKind.QWord);
            }
            // The 32-bit key has to exist beforehand, because the setter returns false for a
            // missing key, as the final assert shows.
            Registry.LocalMachine.CreateSubKey(Key32).Close();

            Assert.Equal("sesenta & <cuatro>", RegistryWOW6432.GetRegKey64(Hive, Key, "Name"));
            // The getter returns typed values: the DWord compares equal to the int 64, and the
            // QWord to 1L << 40, which is 1099511627776; a missing value gives an empty string.
            Assert.Equal(64, RegistryWOW6432.GetRegKey64(Hive, Key, "Count"));
            Assert.Equal(1L << 40, RegistryWOW6432.GetRegKey64(Hive, Key, "Big"));
            Assert.Equal("", RegistryWOW6432.GetRegKey64(Hive, Key, "Missing"));

            // The 32-bit setter writes under Wow6432Node only: the 32-bit getter and a direct open
            // of that key see the value, but the 64-bit getter does not.
            Assert.True(RegistryWOW6432.SetRegKey32(Hive, Key, "View", "treinta y dos"));
            Assert.Equal("treinta y dos", RegistryWOW6432.GetRegKey32(Hive, Key, "View"));
            Assert.Equal("", RegistryWOW6432.GetRegKey64(Hive, Key, "View"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key32))
                Assert.Equal("treinta y dos", key.GetValue("View"));

            // Overwriting Name through the 64-bit view leaves Count as it was.
            Assert.True(RegistryWOW6432.SetRegKey64(Hive, Key, RegistryWOW6432.RegSAM.WOW64_64Key, "Name", "otro"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
                Assert.Equal("otro", key.GetValue("Name"));
            Assert.Equal(64, RegistryWOW6432.GetRegKey64(Hive, Key, "Count"));

            // The hive passed is the one read and written: here the current user's, not the machine's.
            UIntPtr user = RegistryWOW6432.RegHive.MY_HKEY_CURRENT_USER;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue("Name", "usuario");
            Assert.Equal("usuario", RegistryWOW6432.GetRegKey64(user, Key, "Name"));
            Assert.True(RegistryWOW6432.SetRegKey64(user, Key, RegistryWOW6432.RegSAM.WOW64_64Key, "Name", "otro usuario"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
                Assert.Equal("otro usuario", key.GetValue("Name"));
            Assert.Equal("otro", RegistryWOW6432.GetRegKey64(Hive, Key, "Name"));

            // A missing key reads as an empty string, and the setter returns false without
            // creating the key.
            Assert.Equal("", RegistryWOW6432.GetRegKey64(Hive, "SOFTWARE\\NoSuchKey", "Name"));
            Assert.False(RegistryWOW6432.SetRegKey64(Hive, "SOFTWARE\\NoSuchKey", RegistryWOW6432.RegSAM.WOW64_64Key, "Name", "x"));
        }
    }
}
