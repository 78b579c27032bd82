/*
 * Runs one round trip of each library on the folder given as the only argument. Cloud settings
 * decoded from Base64 are written to the registry and read back. Each file's MD5 becomes a
 * signature in a classifications cache, which is saved to a temp file and loaded into a second
 * cache. A protobuf header built from the first MD5 is serialized to memory and parsed again. Exit
 * code 2 means bad usage, 1 means any step threw, and 0 means every step ran.
 */
using System;
using System.IO;
using Microsoft.Win32;
using MinervaCache;
using MinervaEntities;
using PelviLor;
using ProtoBuf;

namespace SecurityExample
{
    /// <summary>
    /// Tries one main job of each library on the files of a folder: the cloud settings in
    /// cloud-settings.b64 through the registry, the MD5 of each file, a classifications cache of
    /// their signatures saved and loaded, and a protobuf header.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Exactly one argument is required; with none or several, input stays null and the
            // message reports that no folder was given.
            string input = args.Length == 1 ? Path.Combine(args[0], "cloud-settings.b64") : null;
            if (input == null || !File.Exists(input))
            {
                Console.Error.WriteLine("SecurityExample: {0}. Usage: SecurityExample FOLDER, where FOLDER holds cloud-settings.b64 (the cloud settings XML in Base64).",
                    input == null ? "no folder given" : input + " not found");
                return 2;
            }
            try
            {
                // The agent's registry key, as the installer creates it.
                Registry.LocalMachine.CreateSubKey(Constants.MinervaRegKey).Close();
                CloudSettings settings = CloudSettings.DeserializeFromBase64(File.ReadAllText(input));
                settings.SaveToRegistry();
                CloudSettings saved = CloudSettings.ReadFromRegistry();
                Console.WriteLine("MinervaEntities: cloud settings saved to the registry and read back: language {0}, service level {1}, refresh rates {2}",
                    saved.Language, saved.ServiceLevel, saved.CacheRefreshSettings);

                // cloud-settings.b64 was found in this folder, so files holds at least that file
                // and md5s[0], used for the header below, exists.
                string[] files = Directory.GetFiles(args[0]);
                string[] md5s = Array.ConvertAll(files, Misc.CalculateMD5OfFile);
                for (int i = 0; i < files.Length; i++)
                    Console.WriteLine("PelviLor: MD5 of {0} is {1}", Path.GetFileName(files[i]), md5s[i]);

                string cacheFile = Path.Combine(Path.GetTempPath(), "SecurityExample-nope.cache");
                ClassificationsNOPECache cache = new ClassificationsNOPECache(1000);
                // Every file gets the GW classification; its MD5 hex string is turned into bytes
                // to serve as the signature.
                foreach (string md5 in md5s)
                    cache.Add(new MinervaNOPEItemRWL(new MinervaNOPEItem { Sign = Transformer.HexStringToByteArray(md5), Type = KDelivery.Classification.GW }));
                cache.SaveToDisk(cacheFile);
                // End is called on the first cache before its count is printed. The second cache
                // is built empty, so its count shows only what LoadFromDisk brought in.
                cache.End();
                ClassificationsNOPECache loaded = new ClassificationsNOPECache(1000);
                Console.WriteLine("MinervaCache: {0} signatures saved to {1}; loaded back: {2}, {3} items", cache.Count, cacheFile, loaded.LoadFromDisk(cacheFile), loaded.Count);
                loaded.End();

                PRWS.Header header = new PRWS.Header { muid = Transformer.HexStringToByteArray(md5s[0]), product = 1, fn = 2 };
                MemoryStream wire = new MemoryStream();
                Serializer.Serialize(wire, header);
                // The stream is rewound so Deserialize starts at the first byte Serialize wrote;
                // wire.Length still reports the whole encoded size.
                wire.Position = 0;
                PRWS.Header read = Serializer.Deserialize<PRWS.Header>(wire);
                Console.WriteLine("PrwsClientDotNet: header of {0} bytes on the wire read back: muid {1}, product {2}, fn {3}, module set: {4}",
                    wire.Length, Transformer.ByteArrayToHex(read.muid), read.product, read.fn, read.moduleSpecified);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SecurityExample: " + ex.Message);
                return 1;
            }
        }
    }
}
