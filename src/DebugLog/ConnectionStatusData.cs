/*
 * Serializable snapshot of recent connection attempts, which DebugLogger fills in and later writes
 * into the saved debug log. Each slot holds only the latest attempt of its kind.
 */
using System;

namespace NorvoNia.DebugLog
{
    [Serializable]
    public class ConnectionStatusData
    {
        [Serializable]
        public class Connection 
        {
            public string Protocol { get; set; }
            public DateTime AttemptDate { get; set; }
            public bool Success { get; set; }
            public String Country { get; set; }
            public String Host { get; set; }
            /// <summary>
            /// Kept as a string, so DebugLogger.ReportConnectionDuration compares durations by
            /// string order rather than by time span.
            /// </summary>
            public String Duration { get; set; }
            public String Error { get; set; }
        }
        /// <summary>
        /// Overwritten on every successful report, and the slot that ReportConnectionDuration
        /// updates.
        /// </summary>
        public Connection LastSuccessfullConnection { get; set; }
        public Connection LastFailedConnection { get; set; }
        public Connection LastIkeV2Connection { get; set; }
        public Connection LastL2TPConnection { get; set; }
    }
}
