// Stand-in for the vendor's unpublished Utility library: DebugQueue, the in-memory diagnostic log
// whose contents the issue report prints.
using System;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// A thread-safe, in-memory log of diagnostic messages for the issue report.
    /// </summary>
    public class DebugQueue
    {
        /// <summary>
        /// Kind of a logged message.
        /// </summary>
        public enum DiagDebugType
        {
            Error
        }

        /// <summary>
        /// Part of the system a logged message comes from.
        /// </summary>
        public enum DiagSource
        {
            Application
        }

        private readonly object sync = new object();
        private readonly List<string> data = new List<string>();
        // Identification replies of connected instruments. Nothing in this program records any,
        // so the report's IDN block stays empty.
        private readonly List<string> idnData = new List<string>();

        /// <summary>
        /// The one log of the process.
        /// </summary>
        public static DebugQueue Instance { get; } = new DebugQueue();

        /// <summary>
        /// Adds a time-stamped line: kind, part, sender and message.
        /// </summary>
        public void Add(DiagDebugType type, DiagSource diagSource, string source, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {type} {diagSource} {source}: {message}";
            lock (sync)
            {
                data.Add(line);
            }
        }

        /// <summary>
        /// Returns a copy of the instrument identification lines.
        /// </summary>
        public string[] GetIDNData()
        {
            lock (sync)
            {
                return idnData.ToArray();
            }
        }

        /// <summary>
        /// Returns a copy of the logged lines, oldest first.
        /// </summary>
        public string[] GetData()
        {
            lock (sync)
            {
                return data.ToArray();
            }
        }
    }
}
