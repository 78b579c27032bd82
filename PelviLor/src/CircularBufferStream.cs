using System;
using System.Diagnostics;
using System.Threading;

namespace PelviLor {
    /// <summary>
    /// This class helps to exchange data between some threads. One therad produces data by calling Write method and
    /// second thread concume by calling Read method. Internally this class use pre-allocated circular buffer to transfer
    /// data, that's why Write method might block execution until some data is read, and Read method waits until some
    /// data would be written. Note that the tread, witch calls Read can be worked in a mode until EOS is reached, and it
    /// is worked in mode when need read amout of bytes (this mode is comparable with a pipe stream). In this context
    /// 'padding' means that thread is blocked by OS. If we have two threads, witch exchange some data via this stream
    /// and Read thread is works in EOS mode, then both threads is definitelly went padding. This circular stream was
    /// introduced to help such threads to come out from "suspended" state. Working model is next: For call Read, first
    /// you need pass ManualResetEvent object to AddReadAbortedWaitHandle method, than call Read and when you need
    /// stop waiting, just call Set method at ManualResetEvent object. When Set called, Read method returns carried on
    /// bytes.
    /// </summary>
    public class CircularBufferStream: MediatorStream {
        private byte[] buffer;
        private int growthDelta;
        private int readPtr;
        private int writingPtr;
        private AutoResetEvent readyBytesEvent;
        private ManualResetEvent noMoreWritesEvent;
        private WaitHandle[] readWaitHandles;
        private Object readyBytesLocker;
        private Object growthLocker;

        /// <param name="size">Countain of bytes to allocate in the internal buffer</param>
        /// <param name="growthDelta">value by that amount of buffer grows when Write called and not enouth space in the
        /// buffer. The growth would be multiple of this number. If 0, than buffer is not growth.</param>
        public CircularBufferStream(int size, int growthDelta) {
            buffer = new byte[size];
            this.growthDelta = growthDelta;
            readPtr = 0;
            writingPtr = 0;
            readyBytesEvent = new AutoResetEvent(false);
            noMoreWritesEvent = new ManualResetEvent(false);
            readWaitHandles = new WaitHandle[] { readyBytesEvent, noMoreWritesEvent };
            readyBytesLocker = new Object();
            growthLocker = new Object();
        }

        public override void AddReadAbortedWaitHandle(WaitHandle waitHandle) {
            // Each call adds one more handle that ends a waiting Read; handles are never removed.
            Array.Resize(ref readWaitHandles, readWaitHandles.Length + 1);
            readWaitHandles[readWaitHandles.Length - 1] = waitHandle;
        }

        /// <summary>
        /// Empty and full would both give writingPtr == readPtr, so the buffer always keeps one
        /// slot unused; a zero difference therefore means empty.
        /// </summary>
        public override int GetReadyBytesCount() {
            int sub = writingPtr - readPtr;
            if(sub > 0)
                return sub;
            else if(sub < 0)
                return buffer.Length + sub;
            else
                return 0;     // for safety sake; if rear == front, queue is empty
        }

        public override int GetAllocatedBytesCount() {
            return buffer.Length;
        }

        /// <summary>
        /// Returns byte count that can be written before buffer growth would be considered. 
        /// </summary>
        public int GetFreeBytesCount() {
            // The minus one is that reserved slot: a 16-byte buffer holding 5 ready bytes can take
            // 10 more.
            return buffer.Length - GetReadyBytesCount() - 1;
        }

        public override void Write(byte[] source, int sourceOffset, int count) {
            if(count > GetFreeBytesCount())
                GrowthToWrite(count);
            // Bytes that fit before the end of the array go first; the rest wrap to index 0.
            int partCount = buffer.Length - writingPtr;
            if(count <= partCount) {
                Array.Copy(source, sourceOffset, buffer, writingPtr, count);
            } else {
                Array.Copy(source, sourceOffset, buffer, writingPtr, partCount);
                Array.Copy(source, sourceOffset + partCount, buffer, 0, count - partCount);
            }
            writingPtr = (writingPtr + count) % buffer.Length;
            readyBytesEvent.Set();
        }

        /// <summary>
        /// This method is called when there is not enough space for Write and grow is allowed
        /// </summary>
        private void GrowthToWrite(int count) {
            lock(growthLocker) {
                int freeCount = GetFreeBytesCount();
                if(count > freeCount) {
                    if(growthDelta > 0) {
                        //create bigger buffer
                        int deltaCount = (count - freeCount + growthDelta - 1) / growthDelta * growthDelta;
                        byte[] bigerBuffer = new byte[buffer.Length + deltaCount];
                        int readyCount = GetReadyBytesCount();
                        // Unwraps the ready bytes to the start of the new buffer, which is why
                        // both pointers are reset right after.
                        CopyReadyBytes(bigerBuffer, 0, readyCount);
                        buffer = bigerBuffer;
                        readPtr = 0;
                        writingPtr = readyCount;
                    } else
                        throw new Exception("CircularBufferStream capacity is going to be exceded and growth is not allowed.");
                }
            }
        }

        public override void FinishWriting() {
            noMoreWritesEvent.Set();
        }

        public override int Read(byte[] dest, int destOffset, int count) {
            int leftCount = count;
            while(leftCount > 0) {
                int readyCount;
                // readyBytesEvent is an AutoResetEvent, so one Set can cover several writes; the
                // count is rechecked after each wake instead of trusting the signal.
                while((readyCount = GetReadyBytesCount()) == 0) { // we need to wait until some data peleced into the buffer
                    // Index 0 is readyBytesEvent; any higher index is noMoreWritesEvent or an
                    // added abort handle, and the read ends with what was copied so far.
                    if(WaitHandle.WaitAny(readWaitHandles) >= 1) // some thread want to terminate this waiting
                        return count - leftCount; // return amount of copied bytes
                }
                // The count is taken again under growthLocker, with the copy and the pointer
                // advance, so a growth cannot swap the buffer or reset readPtr in between; the
                // count above may mix the old pointers with the new length.
                lock(growthLocker) {
                    int partCount = Math.Min(leftCount, GetReadyBytesCount()); // portion for one iteration; if leftCount <= the count taken here then this is the final iteration
                    CopyReadyBytes(dest, destOffset, partCount);
                    readPtr = (readPtr + partCount) % buffer.Length;
                    destOffset += partCount;
                    leftCount -= partCount;
                }
            }
            return count;
        }

        /// <summary>
        /// Copy count of bytes, the locker must be held before call this method
        /// </summary>
        private void CopyReadyBytes(byte[] dest, int destOffset, int count) {
            // The caller must hold growthLocker so that buffer and readPtr stay consistent during
            // the copy.
            Debug.Assert(count <= GetReadyBytesCount());
            int partCount = buffer.Length - readPtr; //count of bytes that we can copy from the end of the buffer
            if(count <= partCount) {
                Array.Copy(buffer, readPtr, dest, destOffset, count);
            } else {
                Array.Copy(buffer, readPtr, dest, destOffset, partCount);
                Array.Copy(buffer, 0, dest, destOffset + partCount, count - partCount);
            }
        }

        public override byte[] GetReadyDataCopy() {
            // Taken under growthLocker so the snapshot is not split by a concurrent growth;
            // readPtr is not advanced, so the data stays readable.
            lock(growthLocker) {
                int readyCount = GetReadyBytesCount();
                if(readyCount == 0)
                    return new byte[0];
                byte[] res = new byte[readyCount];
                CopyReadyBytes(res, 0, readyCount);
                return res;
            }
        }
    }
}
