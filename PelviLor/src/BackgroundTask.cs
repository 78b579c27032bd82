using System;
using System.Threading;

namespace PelviLor
{
  /// <summary>
  /// Runs DoTask on a thread-pool timer; overlapping ticks are skipped rather than queued.
  /// </summary>
  public class BackgroundTask
  {
    private Timer timer;
    private object locker = new Object();

    public delegate void ExceptionRaisedDelegate(BackgroundTask task, Exception ex);
    public event ExceptionRaisedDelegate ExceptionRaised;

    public bool Started { get; private set; }

    public BackgroundTask()
    { }

    protected virtual void Start(Object param, Int32 due, Int32 period)
    {
      if (Started)
        throw new InvalidOperationException("The background task is already started.");

      // Started is set first, so CallbackProc does not drop a tick that is due at once.
      Started = true;
      // due and period are in milliseconds; a period of Timeout.Infinite runs once.
      timer = new Timer(CallbackProc, param, due, period);
    }

    public virtual void Stop()
    {
      if (!Started)
        return;

      ManualResetEvent sync = new ManualResetEvent(false);
      // Dispose with a handle waits until callbacks already running finish, so DoTask is not
      // running once Stop returns. Calling Stop from DoTask blocks.
      timer.Dispose(sync);
      sync.WaitOne();
      sync.Close();
      // Mono signals the handle without waiting for a running callback and still delivers
      // ticks queued before the dispose. CallbackProc holds locker while DoTask runs, so taking
      // it waits for that DoTask too, and a tick that enters after it finds the task stopped.
      lock (locker)
        Started = false;
    }

    private void CallbackProc(Object state)
    {
      // TryEnter drops a tick while the previous DoTask is still running.
      if (!Monitor.TryEnter(locker))
        return;

      try
      {
        if (!Started)
          return;

        try
        {
          DoTask();
        }
        catch (Exception ex)
        {
          OnExceptionRaised(ex);
        }
      }
      finally
      {
        Monitor.Exit(locker);
      }
    }

    protected virtual void DoTask()
    { }

    protected virtual void OnExceptionRaised(Exception ex)
    {
      // A throwing handler is swallowed so it cannot escape the timer callback and end the
      // process.
      try
      {
        if (ExceptionRaised != null)
          ExceptionRaised(this, ex);
      }
      catch
      {
        System.Diagnostics.Debug.WriteLine("BackgroundTask.OnExceptionRaised: ExceptionRaised event has thrown an exception!!!");
      }
    }
  }
}
