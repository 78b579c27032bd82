/*
 * Exercises the PelviLor helpers: a timer-driven background task, two blocking producer–consumer
 * streams, stream copying and file hashing, a popularity-ordered list saved to disk, an object
 * pool, and text encryption with hex conversion. Each test builds its objects fresh. The thread
 * and timer tests poll shared counters rather than relying on fixed waits alone. The stream
 * theories receive one factory per stream type, so both implementations meet the same checks.
 * MiscTests owns a temporary folder that its constructor creates and its Dispose removes with
 * everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PelviLor;
using Xunit;

namespace Security.Tests
{
    public class BackgroundTaskTests
    {
        /// <summary>
        /// Subclass whose DoTask records how many calls run at once and can sleep or throw, so the
        /// tests can watch the base class's timer scheduling from outside.
        /// </summary>
        class SlowTask : BackgroundTask
        {
            /// <summary>
            /// Runs counts every DoTask call that has begun, Running the calls in progress right
            /// now, and MaxRunning the highest Running seen, so any value above 1 means two calls
            /// overlapped.
            /// </summary>
            public int Runs, Running, MaxRunning;
            public int SleepMs;
            public Exception ToThrow;

            /// <summary>
            /// Exposes the base's protected Start so a test can set the first delay and the period;
            /// the first argument is passed as null.
            /// </summary>
            public void Begin(int due, int period) { Start(null, due, period); }

            protected override void DoTask()
            {
                // Running is raised before the sleep and lowered before the throw, so a call that
                // throws still leaves Running back at 0.
                MaxRunning = Math.Max(MaxRunning, Interlocked.Increment(ref Running));
                Interlocked.Increment(ref Runs);
                Thread.Sleep(SleepMs);
                Interlocked.Decrement(ref Running);
                if (ToThrow != null)
                    throw ToThrow;
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to 400 rounds, about 20 s, then asserts the condition once more
        /// so that a timeout fails the test instead of returning quietly.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            // The first timer ticks may wait for a thread-pool thread while the runner starts.
            for (int i = 0; i < 400 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void DoTaskRunsOnTimerSkipsOverlappingTicksAndStopWaitsForIt()
        {
            // Each call sleeps 200 ms while the timer ticks every 20 ms from the start, so about
            // ten ticks fall inside every run; if ticks overlapped, MaxRunning would climb well
            // above 1.
            SlowTask task = new SlowTask { SleepMs = 200 };
            task.Begin(0, 20);
            WaitFor(() => task.Runs >= 3);
            task.Stop();

            // Stop returned only once the running DoTask had ended.
            Assert.False(task.Started);
            Assert.Equal(0, task.Running);
            // Ticks came every 20 ms while each DoTask took 200 ms: none ran beside another.
            Assert.Equal(1, task.MaxRunning);
        }

        [Fact]
        public void NoDoTaskRunsAfterStopReturnsWhileTicksWaitInABusyPool()
        {
            // SleepMs stays 0, so each DoTask ends at once and Runs tracks how many ticks reached
            // DoTask.
            SlowTask task = new SlowTask();
            task.Begin(0, 20);
            WaitFor(() => task.Runs >= 3);

            // Work that holds every pool thread, so that ticks queue up behind it.
            int busy = 4 * Environment.ProcessorCount + 4;
            for (int i = 0; i < busy; i++)
                ThreadPool.QueueUserWorkItem(_ => Thread.Sleep(300));
            Thread.Sleep(200);
            task.Stop();
            // Runs is read right after Stop returns; any later rise could only come from a tick
            // queued before Stop that reached DoTask afterwards.
            int runs = task.Runs;

            // The pool takes work in order: once this work is done, the ticks queued before
            // Stop have been taken too.
            using (CountdownEvent drained = new CountdownEvent(busy))
            {
                for (int i = 0; i < busy; i++)
                    ThreadPool.QueueUserWorkItem(_ => drained.Signal());
                Assert.True(drained.Wait(30000));
            }
            // A short extra wait gives the last tick taken from the queue time to reach DoTask
            // before Runs is compared.
            Thread.Sleep(100);
            Assert.Equal(runs, task.Runs);
        }

        [Fact]
        public void ExceptionFromDoTaskReachesExceptionRaised()
        {
            // DoTask throws on its first call after restoring the counters, and the handler keeps
            // whatever the base hands to ExceptionRaised.
            SlowTask task = new SlowTask { ToThrow = new InvalidDataException("boom") };
            Exception seen = null;
            task.ExceptionRaised += (t, ex) => seen = ex;
            task.Begin(0, Timeout.Infinite);

            WaitFor(() => seen != null);
            task.Stop();
            Assert.Same(task.ToThrow, seen);
            // After Stop the first Begin starts the task again; the second Begin on a started task
            // throws InvalidOperationException, and the Stop that follows ends the run the first
            // Begin left going.
            Assert.Throws<InvalidOperationException>(() => { task.Begin(0, 10); task.Begin(0, 10); });
            task.Stop();
        }
    }

    public class MediatorStreamTests
    {
        /// <summary>
        /// Each case is a factory rather than a stream, so every theory run gets a fresh, empty
        /// stream of each of the two kinds.
        /// </summary>
        public static IEnumerable<object[]> Streams()
        {
            yield return new object[] { new Func<MediatorStream>(() => new BuffersChainStream(7)) };
            yield return new object[] { new Func<MediatorStream>(() => new CircularBufferStream(16, 8)) };
        }

        static byte[] Pattern(int count)
        {
            // Because 31 is odd, i * 31 cut to a byte never repeats within 256 bytes, so a
            // dropped, doubled or shifted byte changes the compared array; for example, index 9
            // gives 279, which is stored as 23.
            return Enumerable.Range(0, count).Select(i => (byte)(i * 31)).ToArray();
        }

        [Theory, MemberData(nameof(Streams))]
        public void WriterAndReaderThreadsPassEveryByteAndReadEndsShortAtFinishWriting(Func<MediatorStream> create)
        {
            MediatorStream stream = create();
            byte[] data = Pattern(5000);
            Thread writer = new Thread(() =>
            {
                // Fifty writes of 100 bytes with a 1 ms pause between them, so the reader often
                // finds less than it asked for and has to wait.
                for (int i = 0; i < data.Length; i += 100)
                {
                    stream.Write(data, i, 100);
                    Thread.Sleep(1);
                }
                stream.FinishWriting();
            });
            writer.Start();

            byte[] read = new byte[data.Length + 50];
            int got = 0, n;
            // The loop ends on the first read shorter than 1000 bytes, so it relies on Read
            // waiting until it can fill the whole count or writing has finished; with 5000 bytes
            // that means five full reads and then a read that returns 0.
            while ((n = stream.Read(read, got, 1000)) == 1000)
                got += n;
            got += n;
            writer.Join();

            Assert.Equal(data.Length, got);
            Assert.Equal(data, read.Take(got).ToArray());
            // Once writing is finished and the data is drained, Read returns 0 and ReadByte
            // returns -1 instead of blocking.
            Assert.Equal(0, stream.Read(read, 0, 10));
            Assert.Equal(-1, stream.ReadByte());
        }

        [Theory, MemberData(nameof(Streams))]
        public void SignalledAbortHandleEndsWaitingReadWithWhatItHad(Func<MediatorStream> create)
        {
            MediatorStream stream = create();
            ManualResetEvent abort = new ManualResetEvent(false);
            stream.AddReadAbortedWaitHandle(abort);
            stream.Write(new byte[] { 1, 2, 3 }, 0, 3);

            // Only 3 of the 10 requested bytes are ready and writing is never finished, so Read
            // waits until the handle is set 200 ms later and then returns the 3 bytes it has.
            new Thread(() => { Thread.Sleep(200); abort.Set(); }).Start();
            byte[] read = new byte[10];
            Assert.Equal(3, stream.Read(read, 0, 10));
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Take(3).ToArray());
        }

        [Theory, MemberData(nameof(Streams))]
        public void GetReadyDataCopyDoesNotConsume(Func<MediatorStream> create)
        {
            MediatorStream stream = create();
            byte[] data = Pattern(20);
            stream.Write(data, 0, 20);
            byte[] first = new byte[5];
            stream.Read(first, 0, 5);
            stream.WriteByte(99);

            // Writing 20 bytes, reading 5 and writing one more leaves bytes 5 to 19 followed by
            // 99, 16 bytes in all.
            byte[] expected = data.Skip(5).Concat(new byte[] { 99 }).ToArray();
            // The copy and the count leave the data in place: the full read that follows still
            // returns all 16 bytes, and only after it is the copy empty.
            Assert.Equal(expected, stream.GetReadyDataCopy());
            Assert.Equal(16, stream.GetReadyBytesCount());
            byte[] rest = new byte[16];
            Assert.Equal(16, stream.Read(rest, 0, 16));
            Assert.Equal(expected, rest);
            Assert.Empty(stream.GetReadyDataCopy());
        }

        [Fact]
        public void CircularBufferGrowsByDeltaAndRefusesWithoutGrowth()
        {
            CircularBufferStream growing = new CircularBufferStream(16, 8);
            growing.Write(Pattern(10), 0, 10);
            growing.Read(new byte[6], 0, 6);
            // 4 ready in a 16-byte ring: 11 free, so 20 more need 9 bytes, rounded up to 16.
            growing.Write(Pattern(20), 0, 20);
            Assert.Equal(32, growing.GetAllocatedBytesCount());
            Assert.Equal(Pattern(10).Skip(6).Concat(Pattern(20)).ToArray(), growing.GetReadyDataCopy());

            // A delta of 0 never grows the ring; one slot stays unused, as the 11-free figure
            // above shows, so 15 bytes fill 16 and the next byte is refused.
            CircularBufferStream fixedSize = new CircularBufferStream(16, 0);
            fixedSize.Write(Pattern(15), 0, 15);
            // Assert.Throws matches the exact type, so the refused write throws a plain Exception,
            // and the 15 bytes already held are unchanged afterwards.
            Assert.Throws<Exception>(() => fixedSize.Write(Pattern(1), 0, 1));
            Assert.Equal(Pattern(15), fixedSize.GetReadyDataCopy());
        }
    }

    public class MiscTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder under the
        /// temp path.
        /// </summary>
        string dir = Path.Combine(Path.GetTempPath(), "pelvilor-" + Guid.NewGuid().ToString("N"));

        public MiscTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void CopyStreamAndMD5OfFileInUpperCaseHex()
        {
            string file = Path.Combine(dir, "f.txt");
            byte[] content = Encoding.ASCII.GetBytes(new string('x', 40000));
            // The file is read back only after the using block has closed it, so all copied bytes
            // have reached the disk.
            using (FileStream f = File.Create(file))
                Misc.CopyStream(new MemoryStream(content), f);

            Assert.Equal(content, File.ReadAllBytes(file));
            // Overwriting the file with "abc" gives a known input, whose MD5 digest is expected as
            // 32 upper-case hex characters.
            File.WriteAllText(file, "abc");
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Misc.CalculateMD5OfFile(file));
        }

        [Fact]
        public void PopularityListEvictsLeastRecentlyUsedAndKeepsOrderOnDisk()
        {
            // With capacity 3, reading "a" makes it the most recent entry, so when "d" arrives "b"
            // is the least recently used; it is dropped and reported through PopularityLost with
            // its key and value.
            PopularityList<string, int> list = new PopularityList<string, int>(3);
            List<string> lost = new List<string>();
            list.PopularityLost += (sender, key, value) => lost.Add(key + "=" + value);
            list.Add("a", 1);
            list.Add("b", 2);
            list.Add("c", 3);
            Assert.Equal(1, list["a"]);
            list.Add("d", 4);

            Assert.Equal(new[] { "b=2" }, lost);
            Assert.False(list.ContainsKey("b"));
            // Values come out most recent first: d was added last, a was read after c was added,
            // and c comes after both.
            Assert.Equal(new[] { 4, 1, 3 }, list.GetValueEnumerator().ToArray());

            string file = Path.Combine(dir, "list.bin");
            // Saving and loading into a new list of the same capacity keeps that order; removing a
            // key that is not present throws KeyNotFoundException.
            list.SaveToDisk(file);
            PopularityList<string, int> loaded = new PopularityList<string, int>(3);
            loaded.LoadFromDisk(file);
            Assert.Equal(new[] { 4, 1, 3 }, loaded.GetValueEnumerator().ToArray());
            Assert.Throws<KeyNotFoundException>(() => loaded.Remove("b"));

            // A file that holds another type is refused while it is read, not built and then cast.
            using (FileStream f = File.Create(file))
                new BinaryFormatter().Serialize(f, new List<string> { "b" });
            Assert.Throws<SerializationException>(() => loaded.LoadFromDisk(file));
        }
    }

    public class PoolTests
    {
        /// <summary>
        /// The pool's release action sets Cleared and Dispose sets Disposed, so the test can see
        /// which of the two the pool called on each item.
        /// </summary>
        class Item : IDisposable
        {
            public bool Disposed, Cleared;
            public void Dispose() { Disposed = true; }
        }

        [Fact]
        public void AcquireReleaseLimitAndDispose()
        {
            // The pool hands out at most 2 items and runs the given action on each item that is
            // handed back.
            Pool<Item> pool = new Pool<Item>(2, i => i.Cleared = true);
            Item a = pool.Acquire();
            Item b = pool.Acquire();
            Assert.NotSame(a, b);
            // With both items out, a third Acquire throws exactly Exception, since Assert.Throws
            // does not accept subclasses.
            Assert.Throws<Exception>(() => pool.Acquire());

            // Release runs the clearing action, and the next Acquire hands back that same object
            // instead of making a new one.
            pool.Release(a);
            Assert.True(a.Cleared);
            Assert.Same(a, pool.Acquire());
            pool.Release(a);

            // Dispose disposes a, which sits in the pool, but not b, which is still out;
            // afterwards both Acquire and Release throw ObjectDisposedException.
            pool.Dispose();
            Assert.True(a.Disposed);
            Assert.False(b.Disposed);
            Assert.Throws<ObjectDisposedException>(() => pool.Acquire());
            Assert.Throws<ObjectDisposedException>(() => pool.Release(b));
        }
    }

    public class CipherTests
    {
        /// <summary>
        /// Builds 32 bytes counting up from the seed, so Key(1) and Key(2) differ in every byte.
        /// </summary>
        static byte[] Key(byte seed) { return Enumerable.Range(seed, 32).Select(i => (byte)i).ToArray(); }
        static readonly byte[] iv = new byte[16];

        [Fact]
        public void TextRoundTripsPlainAndBase64AndWrongKeyFails()
        {
            // The ñ takes the text beyond ASCII, so the round trip also checks the text encoding.
            string text = "contraseña del proxy";
            Assert.Equal(text, SymetricCipher.DecryptText(SymetricCipher.EncryptText(text, Key(1), iv), Key(1), iv));
            string b64 = SymetricCipher.EncryptTextToBase64(text, Key(1), iv);
            Assert.Equal(text, SymetricCipher.DecryptTextFromBase64(b64, Key(1), iv));

            // Decrypting with the wrong key may throw CryptographicException or yield other text;
            // either outcome passes, and only getting the original text back fails.
            try
            {
                Assert.NotEqual(text, SymetricCipher.DecryptTextFromBase64(b64, Key(2), iv));
            }
            catch (CryptographicException)
            {
            }
        }

        [Fact]
        public void HexRoundTripAndArgumentErrors()
        {
            byte[] bytes = { 0x00, 0x3F, 0xA0, 0xFF };
            // Output is upper-case, while input in either case is accepted.
            Assert.Equal("003FA0FF", Transformer.ByteArrayToHex(bytes));
            Assert.Equal(bytes, Transformer.HexStringToByteArray("003fa0FF"));
            // An odd length, an empty string and null each throw exactly ArgumentException, not a
            // subclass such as ArgumentNullException; a non-hex pair throws FormatException.
            Assert.Throws<ArgumentException>(() => Transformer.HexStringToByteArray("ABC"));
            Assert.Throws<ArgumentException>(() => Transformer.HexStringToByteArray(""));
            Assert.Throws<ArgumentException>(() => Transformer.HexStringToByteArray(null));
            Assert.Throws<FormatException>(() => Transformer.HexStringToByteArray("ZZ"));
        }
    }
}
