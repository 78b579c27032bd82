/*
 * Checks protocol-buffer messages by serializing them with protobuf-net into a memory stream and
 * reading the bytes back. Header bytes are compared exactly, to pin down which fields are written
 * and in which wire format. The other messages are compared after a round trip. The last test
 * checks the defaults and signature lists of the two query types without serializing them.
 */
using System.IO;
using System.Linq;
using PManteinance;
using PrwsClientDotNet;
using ProtoBuf;
using Xunit;

namespace Security.Tests
{
    public class PrwsMessageTests
    {
        /// <summary>
        /// Serializes into a fresh stream and returns its whole content, so tests can compare bytes
        /// exactly.
        /// </summary>
        static byte[] Write<T>(T message)
        {
            MemoryStream ms = new MemoryStream();
            Serializer.Serialize(ms, message);
            return ms.ToArray();
        }

        static T Read<T>(byte[] bytes)
        {
            return Serializer.Deserialize<T>(new MemoryStream(bytes));
        }

        [Fact]
        public void HeaderWritesRequiredFieldsAsFixed32AndKeepsOptionalOnesUnsetUntilSet()
        {
            PRWS.Header header = new PRWS.Header { muid = new byte[] { 1, 2 }, fn = 7 };
            byte[] bytes = Write(header);

            // muid (length-delimited), product = 0 still written, fn as fixed32; no module or version.
            Assert.Equal(new byte[] { 0x0A, 2, 1, 2, 0x15, 0, 0, 0, 0, 0x25, 7, 0, 0, 0 }, bytes);
            PRWS.Header back = Read<PRWS.Header>(bytes);
            Assert.Equal(new byte[] { 1, 2 }, back.muid);
            Assert.Equal(7u, back.fn);
            // Fields never set read back as not specified; the Specified flags report this apart
            // from the zero values.
            Assert.False(back.moduleSpecified);
            Assert.False(back.versionSpecified);

            // Assigning module 0 still marks it as specified, so it is written and reads back as
            // specified with the value 0.
            header.product = 0x01020304;
            header.module = 0;
            header.version = new byte[] { 9 };
            bytes = Write(header);
            // The first four bytes hold muid, a tag, a length of 2 and its two bytes, so product's
            // tag starts at index 4; fixed32 is little-endian, so 0x01020304 appears as 4, 3, 2,
            // 1.
            Assert.Equal(new byte[] { 0x15, 4, 3, 2, 1 }, bytes.Skip(4).Take(5).ToArray());
            back = Read<PRWS.Header>(bytes);
            Assert.True(back.moduleSpecified);
            Assert.Equal(0u, back.module);
            Assert.Equal(0x01020304u, back.product);
            Assert.Equal(new byte[] { 9 }, back.version);
        }

        [Fact]
        public void MaintenanceMessagesReadBackEqual()
        {
            ProductFileInfoQuery query = new ProductFileInfoQuery();
            query.FileNames.AddRange(new[] { "a.dll", "b.exe" });
            Assert.Equal(query.FileNames, Read<ProductFileInfoQuery>(Write(query)).FileNames);

            ProductFileInfoResponse response = new ProductFileInfoResponse();
            for (int i = 0; i < 3; i++)
                response.Files.Add(new ProductFileInfoResponse.FileInfo { Name = "f" + i, Version = "1." + i, DownloadPath = "/d/" + i });
            ProductFileInfoResponse files = Read<ProductFileInfoResponse>(Write(response));
            // Each file is joined into one string of name, version and path, so the lists compare
            // in order without an equality override.
            Assert.Equal(response.Files.Select(f => f.Name + f.Version + f.DownloadPath), files.Files.Select(f => f.Name + f.Version + f.DownloadPath));

            PendingCommandsQuery pending = new PendingCommandsQuery { LastRequestTimeStamp = 0 };
            // A zero timestamp is still written, as a tag and four zero bytes, so the field is
            // fixed32 and present even at 0.
            Assert.Equal(new byte[] { 0x0D, 0, 0, 0, 0 }, Write(pending));

            PendingCommandsResponse commands = new PendingCommandsResponse { ServerTimeStamp = 1700000000 };
            commands.Commands.Add(new PendingCommandsResponse.Command { CommandId = 1, Params = "x=1" });
            commands.Commands.Add(new PendingCommandsResponse.Command { CommandId = 2 });
            PendingCommandsResponse back = Read<PendingCommandsResponse>(Write(commands));
            Assert.Equal(1700000000u, back.ServerTimeStamp);
            Assert.Equal(new uint[] { 1, 2 }, back.Commands.Select(c => c.CommandId));
            // The second command set no Params and reads back as an empty string rather than null.
            Assert.Equal(new[] { "x=1", "" }, back.Commands.Select(c => c.Params));
        }

        [Fact]
        public void QueriesStartUnknownAndCollectSignatures()
        {
            // A new FileQuery starts as UNK, cUnknown and ctUndefined, and AddSignature appends,
            // so signatures keep the order they were added in.
            FileQuery file = new FileQuery(new byte[] { 0xAA });
            Assert.Equal(KDelivery.Classification.UNK, file.Classification);
            Assert.Equal(Category.cUnknown, file.Category);
            Assert.Equal(CategoryType.ctUndefined, file.Type);
            file.AddSignature(SigType.SigTypeMD5, new byte[] { 1 });
            file.AddSignature(SigType.SigTypeCertificate, new byte[] { 2, 3 });
            Assert.Equal(new[] { SigType.SigTypeMD5, SigType.SigTypeCertificate }, file.Signatures.Select(s => s.Type).ToArray());
            Assert.Equal(new byte[] { 2, 3 }, file.Signatures[1].Data);

            // SignatureQuery holds the single signature it was built with and has the same unknown
            // defaults.
            SignatureQuery sig = new SignatureQuery(SigType.SigTypeJid, new byte[] { 4 });
            Assert.Equal(KDelivery.Classification.UNK, sig.Classification);
            Assert.Equal(Category.cUnknown, sig.Category);
            Assert.Equal(CategoryType.ctUndefined, sig.Type);
            Assert.Equal(SigType.SigTypeJid, sig.Signature.Type);
            Assert.Equal(new byte[] { 4 }, sig.Signature.Data);
        }
    }
}
