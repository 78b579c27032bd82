/*
 * Tests how cloud and Block Unknown settings move between Base64, XML, objects and the registry,
 * and how refresh-rate strings are parsed. CloudXml sets every cloud setting once, with the Block
 * Unknown XML nested in it as Base64. Summary flattens a CloudSettings into one ';'-joined line,
 * so each round trip is checked against Expected. The registry tests start from an empty Minerva
 * key and read values back through newly opened keys with Value.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BlockUnknown;
using Microsoft.Win32;
using MinervaEntities;
using Xunit;

namespace Security.Tests
{
    public class CloudSettingsTests : MinervaKeyTests
    {
        /// <summary>
        /// Base64 of the text's UTF-8 bytes, the form every *FromBase64 call here takes.
        /// </summary>
        static string Base64(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }

        /// <summary>
        /// Block Unknown XML that sets only the size limit and one risk folder; its 1024 is the
        /// second-to-last field of Expected.
        /// </summary>
        static readonly string BlockUnknownXml =
            "<BlockUnknownSettings><LimitSizeRules>1024</LimitSizeRules>" +
            "<FoldersHriskList><FoldersHrisk>3|TEMP|/*</FoldersHrisk></FoldersHriskList></BlockUnknownSettings>";

        static readonly string CloudXml =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><CloudSettings>" +
            "<serviceDisabled>0</serviceDisabled>" +
            "<MD5sBlackList>0123ABCD</MD5sBlackList><NamesBlackList>bad.exe|worse.exe</NamesBlackList>" +
            "<deepHardeningConfigurationStr>AQIDBA==</deepHardeningConfigurationStr>" +
            "<blockUnknownSettings>" + Base64(BlockUnknownXml) + "</blockUnknownSettings>" +
            "<AuditFindListString>3|APPDATA|/*</AuditFindListString><LockdownCacheId>cache-7</LockdownCacheId>" +
            "<PEUploadAllowed>true</PEUploadAllowed><PEExclusions>*.tmp</PEExclusions>" +
            "<CacheRefreshSettings>" +
            "<GwRefreshRates><RateInfo><DurationDays>7</DurationDays><RateMinutes>30</RateMinutes></RateInfo></GwRefreshRates>" +
            "<MwRefreshRates><RateInfo><DurationDays>1</DurationDays><RateMinutes>15</RateMinutes></RateInfo></MwRefreshRates>" +
            "<UnkRefreshRates><RateInfo><DurationDays>0</DurationDays><RateMinutes>5</RateMinutes></RateInfo></UnkRefreshRates>" +
            "</CacheRefreshSettings>" +
            "<Language>es-ES</Language><UserType>1</UserType><ServiceLevel>2</ServiceLevel>" +
            "</CloudSettings>";

        static string Summary(CloudSettings s)
        {
            // FoldersHriskList entries are joined with ',' inside the last field;
            // CacheRefreshSettings prints through its own ToString.
            return string.Join(";", s.PEUploadAllowed, s.PEExclusions, s.CacheRefreshSettings, s.Language, s.UserType, s.ServiceLevel,
                s.MD5sBlackList, s.NamesBlackList, s.deepHardeningConfigurationStr, s.AuditFindListString, s.LockdownCacheId,
                s.cBlockUnknownSettings.LimitSizeRules, string.Join(",", s.cBlockUnknownSettings.FoldersHriskList));
        }

        /// <summary>
        /// Summary's fields in order. "7;30#1;15#0;5" is the single CacheRefreshSettings field: its
        /// ';' belongs to the rates rather than to Summary, and the Gw, Mw and Unk
        /// DurationDays;RateMinutes pairs are joined by '#'.
        /// </summary>
        const string Expected = "True;*.tmp;7;30#1;15#0;5;es-ES;1;2;0123ABCD;bad.exe|worse.exe;AQIDBA==;3|APPDATA|/*;cache-7;1024;3|TEMP|/*";

        [Fact]
        public void CloudXmlFromBase64AndStreamAndBackAgain()
        {
            CloudSettings settings = CloudSettings.DeserializeFromBase64(Base64(CloudXml));
            Assert.Equal(Expected, Summary(settings));
            // ServiceStatus is derived from serviceDisabled: the XML's 0 reads as 1.
            Assert.Equal(1, settings.ServiceStatus);

            // Serializing and parsing again, whether through Base64 or through a plain XML stream,
            // must give the same Summary, so no field is lost on the way out.
            CloudSettings again = CloudSettings.DeserializeFromBase64(settings.SerializeToBase64String());
            Assert.Equal(Expected, Summary(again));
            Assert.Equal(Expected, Summary(CloudSettings.DeserializeFromStream(new MemoryStream(Encoding.UTF8.GetBytes(settings.SerializeToXmlString())))));

            // Bad Base64 throws FormatException here, whereas
            // DeepHardeningConfiguration.DeserializeFromBase64 turns it into an empty
            // configuration.
            Assert.Throws<FormatException>(() => CloudSettings.DeserializeFromBase64("not base64!"));
        }

        [Fact]
        public void SaveToRegistryThenReadFromRegistryGivesTheSameSettings()
        {
            CloudSettings settings = CloudSettings.DeserializeFromBase64(Base64(CloudXml));
            settings.SaveToRegistry();

            // Blacklists are stored shifted, not plain.
            Assert.Equal(CloudSettings.Ofuscate("bad.exe|worse.exe", 16), Value("NamesBlackList"));
            // The MD5 list is not stored as given either. ReadFromRegistry undoes the shift, as
            // the comparison with Expected below shows.
            Assert.NotEqual("0123ABCD", Value("MD5sBlackList"));

            Assert.Equal(Expected, Summary(CloudSettings.ReadFromRegistry()));
            // The service level and user type land where PUS reads them.
            PUS pus = PUS.ReadFromRegistry();
            // ServiceLevel 2 and UserType 1 from the XML read back as Blocking and Advanced.
            Assert.Equal(ServiceLevel.Blocking, pus.ServiceLevel);
            Assert.Equal(UserType.Advanced, pus.UserType);

            // Only the deep hardening value is rewritten. Valid Base64 comes back as written,
            // while "%%%", which isn't Base64, comes back as an empty string instead of throwing.
            settings.deepHardeningConfigurationStr = "BQY=";
            settings.SaveToRegistryDeepHardening();
            Assert.Equal("BQY=", CloudSettings.ReadFromRegistry().deepHardeningConfigurationStr);
            settings.deepHardeningConfigurationStr = "%%%";
            settings.SaveToRegistryDeepHardening();
            Assert.Equal("", CloudSettings.ReadFromRegistry().deepHardeningConfigurationStr);
        }

        [Fact]
        public void ServiceStatusTogglesServiceDisabledAndOfuscateShifts()
        {
            CloudSettings settings = new CloudSettings();
            // ServiceStatus 1 sets serviceDisabled to 0, while 3 stays 3.
            settings.ServiceStatus = 1;
            Assert.Equal(0, settings.serviceDisabled);
            settings.ServiceStatus = 3;
            Assert.Equal(3, settings.serviceDisabled);
            // Ofuscate shifts the character by the given amount: 'A' plus 16 is 'Q', and a shift
            // of -16 undoes it.
            Assert.Equal("Q", CloudSettings.Ofuscate("A", 16));
            Assert.Equal("A", CloudSettings.Ofuscate("Q", -16));
        }

        [Fact]
        public void BlockUnknownDefaultsOnEmptyOrBadInputAreSaved()
        {
            // Null, empty, non-Base64 input and Base64 of broken XML each give the defaults: a
            // limit of 52428800 and six risk folders, which are also written to the BlockUnknown
            // subkey. The subkey is deleted first on each pass, so the value found must come from
            // this call.
            foreach (string input in new[] { null, "", "%%%", Base64("<notxml") })
            {
                Registry.LocalMachine.DeleteSubKeyTree(Constants.MinervaRegKey + "\\BlockUnknown", false);
                BlockUnknownSettings settings = BlockUnknownSettingsSerializer.DeserializeFromBase64(input);
                Assert.Equal(52428800u, settings.LimitSizeRules);
                Assert.Equal(6, settings.FoldersHriskList.Length);
                // The value reads back as a boxed int, so it is compared with 52428800 rather than
                // 52428800u.
                Assert.Equal(52428800, Value("LimitSizeRules", "\\BlockUnknown"));
            }

            Registry.LocalMachine.DeleteSubKeyTree(Constants.MinervaRegKey + "\\BlockUnknown", false);
            Assert.Equal(1024u, BlockUnknownSettingsSerializer.DeserializeFromBase64(Base64(BlockUnknownXml)).LimitSizeRules);
            // Valid input is returned without being saved: nothing is written to the BlockUnknown
            // subkey.
            Assert.Null(Value("LimitSizeRules", "\\BlockUnknown"));
        }

        [Fact]
        public void BlockUnknownRegistryRoundTripAndKeyRewrittenWhenMissingOrBad()
        {
            BlockUnknownSettings saved = new BlockUnknownSettings { Fileage = 60, ApplyExclusionsFileScript = false };
            saved.StateList = new uint[] { 0, 1 };
            saved.FilesCriptList = new[] { "a.js", "b.vbs" };
            // Only some fields are set; the rest keep the defaults of a new BlockUnknownSettings,
            // which the UnitRiskList check depends on.
            saved.SaveToRegistry();

            BlockUnknownSettings read = new BlockUnknownSettings();
            read.ReadFromRegistry();
            Assert.Equal(60u, read.Fileage);
            Assert.False(read.ApplyExclusionsFileScript);
            Assert.Equal(new uint[] { 0, 1 }, read.StateList);
            Assert.Equal(new[] { "a.js", "b.vbs" }, read.FilesCriptList);
            Assert.Equal(new BlockUnknownSettings().UnitRiskList, read.UnitRiskList);

            // A State value that isn't numbers joined by "{|}" makes ReadFromRegistry rewrite it
            // with the defaults, read here as "1{|}1{|}1{|}0".
            SetValue("State", "x{|}y", "\\BlockUnknown");
            new BlockUnknownSettings().ReadFromRegistry();
            Assert.Equal("1{|}1{|}1{|}0", Value("State", "\\BlockUnknown"));

            // Without false, DeleteSubKeyTree throws if the subkey is absent, so this also shows
            // the earlier calls left it in place. Reading with no subkey then writes it again,
            // with the default Fileage of 172800.
            Registry.LocalMachine.DeleteSubKeyTree(Constants.MinervaRegKey + "\\BlockUnknown");
            new BlockUnknownSettings().ReadFromRegistry();
            Assert.Equal(172800, Value("Fileage", "\\BlockUnknown"));
        }
    }

    public class CacheRefreshSettingsTests
    {
        [Fact]
        public void ParseToStringAndRatePickedForEachInterval()
        {
            // Three '#'-separated parts (GW, MW and unknown), each a '|' list of
            // DurationDays;RateMinutes pairs. GetGwRate gives 30 minutes at 3 days, 120 at 7 days
            // and the 1440 of the final 0-duration pair at 30 days. The 7-day interval thus
            // already falls outside the first pair.
            const string config = "7;30|21;120|0;1440#1;15|6;60|0;1440#0;5";
            CacheRefreshSettings settings = CacheRefreshSettings.Parse(config);
            Assert.Equal(config, settings.ToString());

            Assert.Equal(TimeSpan.FromMinutes(30), settings.GetGwRate(TimeSpan.FromDays(3)));
            Assert.Equal(TimeSpan.FromMinutes(120), settings.GetGwRate(TimeSpan.FromDays(7)));
            Assert.Equal(TimeSpan.FromMinutes(1440), settings.GetGwRate(TimeSpan.FromDays(30)));
            Assert.Equal(TimeSpan.FromMinutes(60), settings.GetMwRate(TimeSpan.FromDays(2)));
            Assert.Equal(TimeSpan.FromMinutes(5), settings.GetUnkRate(TimeSpan.FromDays(1)));

            // A new CacheRefreshSettings that was never parsed throws ArgumentException when asked
            // for a rate.
            Assert.Throws<ArgumentException>(() => new CacheRefreshSettings().GetGwRate(TimeSpan.Zero));
        }

        [Fact]
        public void MalformedStringsAreRefused()
        {
            // These are refused: two parts, four parts, an empty part, a pair of three numbers,
            // and a non-numeric value. Assert.Throws<Exception> passes only for exactly
            // System.Exception, not for a subclass.
            foreach (string bad in new[] { "1;2#3;4", "1;2#3;4#5;6#7;8", "1;2##5;6", "1;2;3#3;4#5;6", "a;2#3;4#5;6" })
                Assert.Throws<Exception>(() => CacheRefreshSettings.Parse(bad));
        }
    }

    public class RegistryRecordsTests : MinervaKeyTests
    {
        [Fact]
        public void LastSearchDateSavedReadAndDeleted()
        {
            DateTime when = new DateTime(2026, 3, 4, 5, 6, 7);
            LastTime.TrySaveLastSearchDate("LastFullSearch", when);
            Assert.Equal(when, LastTime.GetLastSearchDate("LastFullSearch"));
            LastTime.TryDeleteLastSearchDate("LastFullSearch");
            Assert.Equal(DateTime.MinValue, LastTime.GetLastSearchDate("LastFullSearch"));
        }

        [Fact]
        public void PusDefaultsWrittenWhenAbsentAndXmlRoundTrip()
        {
            PUS pus = PUS.ReadFromRegistry();
            Assert.Equal(ServiceLevel.Learning, pus.ServiceLevel);
            Assert.Equal(UserType.Basic, pus.UserType);
            Assert.Equal((int)ServiceLevel.Learning, Value("PUSServiceLevel"));
            Assert.Equal((int)UserType.Basic, Value("PUSUserType"));

            PUS.SaveRegistry(ServiceLevel.Blocking, UserType.Advanced);
            pus = PUS.ReadFromRegistry();
            PUS back = PUS.Deserialize(PUS.Serialize(pus));
            Assert.Equal(ServiceLevel.Blocking, back.ServiceLevel);
            Assert.Equal(UserType.Advanced, back.UserType);
        }

        [Fact]
        public void ProxySettingsRegistryRoundTripWithPassword()
        {
            ProxySettings proxy = new ProxySettings { UseProxy = true, ProxyServer = "proxy.local", ProxyPort = 3128, AuthenticationRequired = true, Domain = "LAB", User = "ana" };
            proxy.SetPassword("s3cret");
            // The password is held encrypted. GetPassword returns it in plain text even after the
            // registry round trip, and returns "" when none was set.
            Assert.NotEqual("s3cret", proxy.EncryptedPassword);
            proxy.SaveIntoRegistry();

            ProxySettings read = ProxySettings.ReadFromRegistry();
            Assert.Equal("True proxy.local 3128 True LAB ana", string.Join(" ", read.UseProxy, read.ProxyServer, read.ProxyPort, read.AuthenticationRequired, read.Domain, read.User));
            Assert.Equal("s3cret", read.GetPassword());
            Assert.Equal("", new ProxySettings().GetPassword());
            Assert.Throws<ArgumentNullException>(() => proxy.SetPassword(null));
        }

        [Fact]
        public void ProxySettingsWithoutTheKeyThrow()
        {
            // Removes the Minerva key in mid-test; the later Dispose passes false to
            // DeleteSubKeyTree, so it doesn't throw. Assert.Throws<Exception> passes only for
            // exactly System.Exception, not for a subclass.
            base.Dispose();
            Assert.Throws<Exception>(() => ProxySettings.ReadFromRegistry());
            Assert.Throws<Exception>(() => new ProxySettings().SaveIntoRegistry());
            Assert.Throws<Exception>(() => MachineInfo.GetMachineInfo("muid"));
        }
    }

    public class CriticalSoftSearchHintsFileTests : IDisposable
    {
        string file = Path.GetTempFileName();

        public void Dispose() { File.Delete(file); }

        static CriticalSoftSearchHintsFile Hints(string fileName)
        {
            return new CriticalSoftSearchHintsFile
            {
                Version = CriticalSoftSearchHintsFile.CurrentVersion,
                CreationDate = DateTime.Now,
                Hints = new[] { 1, 2 }.Select(i => new CriticalSoftSearchHint
                {
                    HintId = i, FileName = fileName + i, RegistryPath = "SOFTWARE\\App" + i, RegistryValue = "Path", UseRecursiveRegistrySearch = i == 2
                }).ToList()
            };
        }

        [Fact]
        public void WrittenAndReadBackAndCompared()
        {
            CriticalSoftSearchHintsFile hints = Hints("app.exe");
            hints.Serialize(file);
            CriticalSoftSearchHintsFile read = CriticalSoftSearchHintsFile.Deserialize(file);

            Assert.True(read.IsEqualTo(hints));
            // IsEqualTo ignores the case of file names. A different name, a changed recursive flag
            // or a removed hint each make it return false.
            Assert.True(Hints("APP.EXE").IsEqualTo(read));
            Assert.False(Hints("other.exe").IsEqualTo(read));
            read.Hints[1].UseRecursiveRegistrySearch = false;
            Assert.False(read.IsEqualTo(hints));
            read.Hints.RemoveAt(1);
            Assert.False(read.IsEqualTo(hints));

            Assert.Throws<FileNotFoundException>(() => CriticalSoftSearchHintsFile.Deserialize(file + ".missing"));
        }

        [Fact]
        public void DoctypeIsRefused()
        {
            string xml = "<?xml version=\"1.0\"?><!DOCTYPE x [<!ENTITY e \"boom\">]>" +
                "<CriticalSoftSearchHintsFile><Version>&e;</Version></CriticalSoftSearchHintsFile>";
            // The DOCTYPE declares an entity, and Deserialize must refuse the document instead of
            // expanding that entity.
            Assert.ThrowsAny<Exception>(() => CriticalSoftSearchHintsFile.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
        }
    }
}
