using System;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ServiceProcess;
using Microsoft.Win32;

namespace MinervaEntities
{
    #region Event Log helper
    public class MinervaEventLogger : IDisposable
    {
        public EventLog eventLog = null;
        string logName;
        string source;

        bool bStopped = false;

        ManualResetEvent stopEvent;
        Thread LoggerThread = null;
        public bool DoTrazas { get; private set; }

        Queue<MinervaEventLogEntry> PendingEvents;

        public MinervaEventLogger(string _logName, string _source)
        {
            logName = _logName;
            source = _source;
            try
            {
                using (RegistryKey keyLogSetup = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey))
                {
                    if (keyLogSetup != null)
                    {
                        // DoTrazas is true only for a stored value of exactly 1; a missing key or
                        // any read or cast error leaves it false.
                        DoTrazas = ((int)keyLogSetup.GetValue("DoTrazas", 0) == 1);
                    }
                }
            }
            catch { }
            stopEvent = new ManualResetEvent(false);
            PendingEvents = new Queue<MinervaEventLogEntry>();
            MinervaEventLoggerStart(logName, source);
            WriteEvent("MinervaEventLoggerStart.", EventLogEntryType.Information);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // Free managed resources
                MinervaEventLoggerStop();
            }

            disposed = true;
        }

        void MinervaEventLoggerStart(string _logName, string _source)
        {
            try
            {
                eventLog = new EventLog(_logName);
                eventLog.Source = _source;
            }
            catch
            {
                // With eventLog null, WriteEvent fails and queues, which starts the retry thread.
                eventLog = null;
            }
        }

        /// <summary>
        /// The thread is joined before flushing so the queue is not drained by both at once.
        /// </summary>
        void MinervaEventLoggerStop()
        {
            //Signal the thread to stop
            bStopped = true;
            stopEvent.Set();

            //Wait until the logger thread finish, usually very quickly
            if (LoggerThread != null)
            {
                try
                {
                    LoggerThread.Join();
                    LoggerThread = null;
                }
                catch { }
            }

            //Write to eventlog the pending events in a
            //synchronous safe way
            FlushEvents();

            //Clean up
            try
            {
                eventLog.WriteEntry("MinervaEventLoggerStop", EventLogEntryType.Information);
                eventLog.Dispose();
                eventLog = null;
            }
            catch
            {
            }

        }

        public void WriteDelayedEvent(MinervaEventLogEntry item)
        {
            eventLog.WriteEntry(string.Format("[Delayed {0}]{1}", item.time.ToString(), item.line), item.type);

        }
        /// <summary>
        /// Dump pending log items into the log
        /// </summary>
        public void FlushEvents()
        {
            try
            {
                // The first failed write ends the flush, and that entry and the remaining ones stay
                // queued: each leaves the queue only once it is written.
                while (PendingEvents.Count > 0)
                {
                    MinervaEventLogEntry item = PendingEvents.Peek();
                    WriteDelayedEvent(item);
                    PendingEvents.Dequeue();
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Queue up a message to be logged at a later time
        /// </summary>
        /// <param name="_time">Time the message was produced</param>
        /// <param name="_line">Message text</param>
        /// <param name="_type">Entry type</param>
        void EnqueueEvent(DateTime _time, string _line, EventLogEntryType _type)
        {
            lock (PendingEvents)
            {
                // Once stopping has begun, new entries are dropped rather than queued, so nothing
                // is left behind after the final flush.
                if (!bStopped)
                {
                    // The retry thread is created only on the first failed write and is reused
                    // afterwards.
                    if (LoggerThread == null)
                    {
                        LoggerThread = new Thread(EventLogWritterThreadProc);
                        LoggerThread.Name = "LoggerThread";
                        LoggerThread.Start();
                    }
                    MinervaEventLogEntry item = new MinervaEventLogEntry(_time, _line, _type);
                    PendingEvents.Enqueue(item);
                }
            }
        }

        public void WriteEvent(string _line)
        {
            WriteEvent(_line, EventLogEntryType.Information);
        }
        public void WriteEvent(string _line, EventLogEntryType _type)
        {
            try
            {
                eventLog.WriteEntry(_line, _type);
            }
            catch
            {
                // The time is taken at the failure so the delayed entry shows when the message was
                // produced.
                EnqueueEvent(DateTime.Now, _line, _type);
            }
        }

        public void WriteEventDoTrazas(string line, EventLogEntryType type)
        {
            if (DoTrazas)
                WriteEvent(line, type);
        }

        private void EventLogWritterThreadProc()
        {
            // Wakes once a second to retry and returns as soon as stopEvent is set, so stopping
            // takes at most one wait interval plus the current pass.
            while (!stopEvent.WaitOne(1000, false))
            {
                lock (PendingEvents)
                {
                    if (PendingEvents.Count > 0)
                    {
                        //eventLog not open, log service is being restarted
                        if (eventLog == null)
                        {
                            MinervaEventLoggerStart(logName, source);
                        }
                        while ((eventLog != null) && (PendingEvents.Count > 0))
                        {
                            MinervaEventLogEntry item = PendingEvents.Dequeue();

                            try
                            {
                                WriteDelayedEvent(item);
                            }
                            catch
                            {
                                // The lock is already held by this thread, so this appends the
                                // entry to the tail with its original time, even once stopping has
                                // begun, for the final flush; clearing eventLog ends the inner loop
                                // and forces a reopen on the next tick.
                                PendingEvents.Enqueue(item);
                                eventLog.Dispose();
                                eventLog = null;
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
}
