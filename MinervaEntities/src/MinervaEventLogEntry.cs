/*
 * Holds one event-log line: its time, its text and its EventLogEntryType, all set together by the
 * constructor.
 */
using System;
using System.Diagnostics;

namespace MinervaEntities
{
    public sealed class MinervaEventLogEntry
    {
        public DateTime time { get; set; }
        public String line { get; set; }
        public EventLogEntryType type { get; set; }

        public MinervaEventLogEntry(DateTime _time, String _line, EventLogEntryType _type)
        {
            this.time = _time;
            this.line = _line;
            this.type = _type;
        }
    }
}
