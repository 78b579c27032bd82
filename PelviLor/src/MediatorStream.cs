/*
 * Defines a one-way byte stream with no seeking, length or position: those members and Flush throw
 * NotSupportedException, and subclasses supply Read, Write and the four buffer queries declared at
 * the end.
 */
using System;
using System.IO;
using System.Threading;

namespace PelviLor
{
  public abstract class MediatorStream : Stream
  {
    public MediatorStream() { }

    public virtual void AddReadAbortedWaitHandle(WaitHandle waitHandle)
    {
      throw new NotSupportedException();
    }

    public override bool CanRead
    {
      get { return true; }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return false; }
    }

    public override void Flush()
    {
      throw new NotSupportedException();
    }

    public override long Length
    {
      get { throw new NotSupportedException(); }
    }

    public override long Position
    {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Reused one-byte array, so WriteByte funnels into the array-based Write without allocating on
    /// each call.
    /// </summary>
    private byte[] writeByteAux = new byte[1];
    public override void WriteByte(byte value)
    {
      writeByteAux[0] = value;
      Write(writeByteAux, 0, 1);
    }

    private byte[] readByteAux = new byte[1];
    public override int ReadByte()
    {
      // A Read of 0 bytes means the stream has ended, which maps to the -1 that Stream callers
      // expect.
      if (Read(readByteAux, 0, 1) != 0)
        return readByteAux[0];
      else
        return -1;
    }

    public abstract int GetReadyBytesCount();
    public abstract int GetAllocatedBytesCount();
    public abstract void FinishWriting();
    public abstract byte[] GetReadyDataCopy();
  }
}
