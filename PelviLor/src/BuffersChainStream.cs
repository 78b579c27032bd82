/*
 * Buffers bytes between a writer and a reader in a chain of fixed-size arrays. Writes fill the
 * tail array and append a new one when it is full; reads consume from the head array and drop it
 * once it is fully read. A counter of unread bytes is updated under its own lock together with an
 * event, which wakes a blocked reader when data arrives. A reader waits on that event, the
 * end-of-writing event and any added abort handles, and returns early with a partial count once
 * one of the latter is signaled while no data is ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PelviLor
{
  public class BuffersChainStream : MediatorStream
  {
    private int nodeSize;
    private LinkedList<byte[]> nodes;

    private byte[] writingBuffer;
    private int writingOffset;

    private byte[] readingBuffer;
    private int readingOffset;

    /// <summary>
    /// Count of written but not yet read bytes; reads never copy more than this, so the reader
    /// stops at the writer's position even when both work in the same array.
    /// </summary>
    private volatile int bytesReady;

    private ManualResetEvent bytesReadyEvent;
    private ManualResetEvent noMoreWritesEvent;
    /// <summary>
    /// Order matters: index 0 is the data event, so WaitAny reports data first while any remains,
    /// and only an index of 1 or higher (end of writing or an added abort handle) ends a read
    /// early.
    /// </summary>
    private WaitHandle[] readWaitHandles;

    private object bytesReadyLocker;

    public ulong BytesWritten { get; private set; }
    public ulong BytesRead { get; private set; }

    public BuffersChainStream()
      : this(16384)
    { }

    private int maxNodes = 1;

    public BuffersChainStream(int nodeSize)
    {
      this.nodeSize = nodeSize;
      nodes = new LinkedList<byte[]>();

      // Starting at nodeSize marks the current array as full, so the first write allocates one.
      writingOffset = nodeSize;

      bytesReadyEvent = new ManualResetEvent(false);
      noMoreWritesEvent = new ManualResetEvent(false);
      readWaitHandles = new WaitHandle[] { bytesReadyEvent, noMoreWritesEvent };

      bytesReadyLocker = new Object();
    }

    public override void AddReadAbortedWaitHandle(WaitHandle waitHandle)
    {
      // Appended handles get indexes from 2 up, so a read that wakes on one returns just as it
      // does at end of writing.
      Array.Resize(ref this.readWaitHandles, this.readWaitHandles.Length + 1);
      this.readWaitHandles[this.readWaitHandles.Length - 1] = waitHandle;
    }

    public override int GetReadyBytesCount()
    {
      return bytesReady;
    }

    public override int GetAllocatedBytesCount()
    {
      // Counts whole arrays, including the partly read head and the partly filled tail: with
      // nodeSize 16384 and 3 arrays this is 49152, whatever bytesReady is.
      return nodes.Count * nodeSize;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      // Checked in long so the sum cannot wrap; the unread total must stay within Int32 range.
      if ((long)bytesReady + (long)count > Int32.MaxValue)
        throw new Exception("MediatorStream storage limit has been reached.");

      int countLeft = count;
      while (countLeft > 0)
      {

        // Example with nodeSize 4 and an empty chain: writing 6 bytes copies 4 into a new array,
        // then allocates a second and copies 2, leaving writingOffset 2 and bytesReady 6.
        AddNodeIfRequired();

        int currentNodeSpaceLeft = nodeSize - writingOffset;
        int spaceToCopy = Math.Min(countLeft, currentNodeSpaceLeft);

        Array.Copy(buffer, offset, writingBuffer, writingOffset, spaceToCopy);
        offset += spaceToCopy;
        writingOffset += spaceToCopy;
        Debug.Assert(writingOffset >= 0 && writingOffset <= nodeSize);
        countLeft -= spaceToCopy;

        IncBytesReadyCounter(spaceToCopy);
      }
    }

    public override void WriteByte(byte value)
    {
      if (bytesReady == Int32.MaxValue)
        throw new Exception("MediatorStream storage limit has been reached.");

      AddNodeIfRequired();

      writingBuffer[writingOffset++] = value;

      IncBytesReadyCounter(1);
    }

    private void AddNodeIfRequired()
    {
      if (writingOffset == nodeSize)
      {
        writingBuffer = new byte[nodeSize];
        writingOffset = 0;

        lock (this.nodes)
        {
          nodes.AddLast(writingBuffer);

          if (nodes.Count > maxNodes)
            maxNodes = nodes.Count;
        }
      }
    }

    private void IncBytesReadyCounter(int nBytes)
    {
      // Counter and event change under one lock, so the event is set exactly when unread bytes
      // remain.
      lock (bytesReadyLocker)
      {
        bytesReady += nBytes;
        Debug.Assert(bytesReady >= 0);
        if (bytesReady == 0)
          bytesReadyEvent.Reset();
        else
          bytesReadyEvent.Set();
      }
    }

    public override void FinishWriting()
    {
      noMoreWritesEvent.Set();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int countLeft = count;
      while (countLeft > 0)
      {
        // Wait for at least 1 available byte
        if (bytesReady == 0)
        {
          // Returns the bytes copied so far; with nothing yet copied that is 0, which callers read
          // as end of stream.
          if (WaitHandle.WaitAny(readWaitHandles) >= 1)
            return count - countLeft;
        }

        // Obtain the next node
        if (readingBuffer == null)
        {
          Debug.Assert(readingOffset == 0);
          lock (this.nodes)
            readingBuffer = nodes.First.Value;
        }

        // Calculate the number of bytes we are allowed to copy
        int readyBeforeReading = bytesReady;
        int spaceLeftInCurrentNode = nodeSize - readingOffset;
        // Limiting by bytesReady as well as by the array end keeps the copy within what the writer
        // has filled when the head array is also the tail.
        int spaceToCopy = Math.Min(readyBeforeReading, spaceLeftInCurrentNode);
        int bytesToCopyNow = Math.Min(spaceToCopy, countLeft);

        // Copy the data
        Array.Copy(readingBuffer, readingOffset, buffer, offset, bytesToCopyNow);
        offset += bytesToCopyNow;
        readingOffset += bytesToCopyNow;
        Debug.Assert(readingOffset >= 0 && readingOffset <= nodeSize);
        countLeft -= bytesToCopyNow;
        IncBytesReadyCounter(-bytesToCopyNow);

        // Check if we must remove the readingBuffer
        if (readingOffset == nodeSize)
        {
          lock (this.nodes)
            nodes.RemoveFirst();

          readingBuffer = null;
          readingOffset = 0;
        }
      }
      return count;
    }

    public override int ReadByte()
    {
      // Wait for at least 1 available byte
      if (bytesReady == 0)
      {
        // Waits like Read, and returns -1 once writing has finished or a read is aborted with no
        // data left.
        if (WaitHandle.WaitAny(readWaitHandles) >= 1)
          return -1;
      }

      // Obtain the next node
      if (readingBuffer == null)
      {
        Debug.Assert(readingOffset == 0);
        lock (this.nodes)
          readingBuffer = nodes.First.Value;
      }

      // Copy one byte
      byte result = readingBuffer[readingOffset++];
      IncBytesReadyCounter(-1);

      // Check if we must remove the readingBuffer
      if (readingOffset == nodeSize)
      {
        lock (this.nodes)
          nodes.RemoveFirst();

        readingBuffer = null;
        readingOffset = 0;
      }

      return result;
    }

    public override byte[] GetReadyDataCopy()
    {
      // A snapshot of the unread count; the copy reads ahead without consuming, so bytesReady and
      // the reading position stay unchanged.
      int readyBeforeReading = bytesReady;
      if (readyBeforeReading == 0)
        return new byte[] { };

      byte[] result = new byte[readyBeforeReading];
      int resultOffset = 0;

      lock (this.nodes)
      {
        Debug.Assert(!((readingBuffer != null || readingOffset != 0) && readingBuffer != this.nodes.First.Value));

        LinkedListNode<byte[]> node = nodes.First;
        // Starts at the head array at the reader's position: with nodeSize 4, readingOffset 3 and
        // 6 ready bytes, it copies 1 byte from the first array, 4 from the second and 1 from the
        // third.
        int nodeOffset = readingOffset;

        while (readyBeforeReading > 0)
        {
          // Calculate the number of bytes we are allowed to copy
          int spaceLeftInCurrentNode = nodeSize - nodeOffset;
          int bytesToCopyNow = Math.Min(readyBeforeReading, spaceLeftInCurrentNode);

          Array.Copy(node.Value, nodeOffset, result, resultOffset, bytesToCopyNow);
          resultOffset += bytesToCopyNow;
          nodeOffset += bytesToCopyNow;
          readyBeforeReading -= bytesToCopyNow;

          if (nodeOffset == nodeSize)
          {
            node = node.Next;
            nodeOffset = 0;
          }
        }
      }

      return result;
    }
  }
}
