/*
 * Hands out reusable T instances, reusing returned ones before creating new ones up to MaxItems;
 * one lock guards all shared state, and after disposal Acquire and Release throw.
 */
using System;
using System.Collections.Generic;

namespace PelviLor
{
  public class Pool<T> : IDisposable where T : new()
  {
    private Action<T> clear;
    private bool disposed = false;
    private Stack<T> stack = new Stack<T>();
    private object locker = new object();

    public int MaxItems { get; private set; }
    /// <summary>
    /// Counts instances created by Acquire; Release never lowers it.
    /// </summary>
    public int ItemsCount { get; private set; }

    public Pool(int maxItems)
    {
      MaxItems = maxItems;
    }

    public Pool(int maxItems, Action<T> clear)
    {
      this.MaxItems = maxItems;
      this.clear = clear;
    }

    public T Acquire()
    {
      lock (locker)
      {
        if (disposed)
          throw new ObjectDisposedException(this.GetType().FullName);
        if (stack.Count > 0)
          return stack.Pop();
        // With MaxItems 2 and nothing released, the third Acquire throws here.
        if (ItemsCount == MaxItems)
          throw new Exception("Pool allocation limit exceeded!");
        ItemsCount++;
      }
      // Runs outside the lock; value types get default(T), reference types a new instance.
      return default(T) != null ? default(T) : new T();
    }

    public void Release(T item)
    {
      // The clear callback runs before taking the lock.
      if (clear != null)
        clear(item);
      lock (locker)
      {
        if (disposed)
          throw new ObjectDisposedException(this.GetType().FullName);
        stack.Push(item);
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      lock (locker)
      {
        if (disposed)
          return;
        // Only items currently in the stack are disposed, not ones still held by callers.
        if (disposing && typeof(IDisposable).IsAssignableFrom(typeof(T)))
        {
          while (stack.Count > 0)
          {
            ((IDisposable)stack.Pop()).Dispose();
          }
        }
        this.disposed = true;
      }
    }
  }
}
