// Stand-in for the DotRas library (Windows RAS), which is not served: keeps phonebooks and connections in memory for this process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace DotRas
{
    public sealed class RasHandle
    {
        internal RasHandle()
        {
        }
    }

    public sealed class RasConnectionStatus
    {
        internal RasConnectionStatus(RasConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public RasConnectionState ConnectionState { get; private set; }
    }

    public sealed class RasLinkStatistics
    {
        internal RasLinkStatistics(long bytesReceived, long bytesTransmitted, TimeSpan connectionDuration)
        {
            BytesReceived = bytesReceived;
            BytesTransmitted = bytesTransmitted;
            ConnectionDuration = connectionDuration;
        }

        public long BytesReceived { get; private set; }
        public long BytesTransmitted { get; private set; }
        public TimeSpan ConnectionDuration { get; private set; }
    }

    /// <summary>A connection made by RasDialer; it stays active until HangUp.</summary>
    public sealed class RasConnection
    {
        private static readonly List<RasConnection> active = new List<RasConnection>();

        private readonly string phoneBookPath;
        private readonly Stopwatch upTime = Stopwatch.StartNew();

        private RasConnection(string phoneBookPath, string entryName)
        {
            this.phoneBookPath = phoneBookPath;
            EntryName = entryName;
            Handle = new RasHandle();
        }

        public string EntryName { get; private set; }
        public RasHandle Handle { get; private set; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            lock (RasState.Sync)
            {
                return new List<RasConnection>(active).AsReadOnly();
            }
        }

        /// <summary>Returns the active connection of the entry, making one if there is none.</summary>
        internal static RasConnection Connect(string phoneBookPath, string entryName)
        {
            lock (RasState.Sync)
            {
                RasConnection connection = active.Find(c =>
                    string.Equals(c.phoneBookPath, phoneBookPath, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(c.EntryName, entryName, StringComparison.OrdinalIgnoreCase));
                if (connection == null)
                {
                    connection = new RasConnection(phoneBookPath, entryName);
                    active.Add(connection);
                }
                return connection;
            }
        }

        private bool IsActive
        {
            get
            {
                lock (RasState.Sync)
                {
                    return active.Contains(this);
                }
            }
        }

        public RasConnectionStatus GetConnectionStatus()
        {
            return new RasConnectionStatus(IsActive ? RasConnectionState.Connected : RasConnectionState.Disconnected);
        }

        /// <summary>No traffic passes through this stand-in, so the byte counts stay at zero.</summary>
        public RasLinkStatistics GetConnectionStatistics()
        {
            if (!IsActive)
            {
                throw new RasException(RasException.InvalidHandle);
            }
            return new RasLinkStatistics(0, 0, upTime.Elapsed);
        }

        public void HangUp()
        {
            HangUp(50, true);
        }

        /// <summary>Ends the connection and raises Disconnected on the watchers of its handle, on this thread.</summary>
        public void HangUp(int pollingInterval, bool closeAllReferences)
        {
            if (pollingInterval < 0)
            {
                throw new ArgumentOutOfRangeException("pollingInterval");
            }
            // The polling interval is only checked for its sign and closeAllReferences is ignored,
            // so the connection leaves the active list at once, whereas DotRas hangs up the handle
            // and polls the connection state at that interval until it closes.
            bool removed;
            lock (RasState.Sync)
            {
                removed = active.Remove(this);
            }
            if (removed)
            {
                upTime.Stop();
                RasConnectionWatcher.RaiseDisconnected(Handle);
            }
        }
    }

    public sealed class RasConnectionEventArgs : EventArgs
    {
        internal RasConnectionEventArgs()
        {
        }
    }

    /// <summary>Reports the hang-up of the connection whose handle it holds, while EnableRaisingEvents is true.</summary>
    public sealed class RasConnectionWatcher
    {
        private static readonly List<WeakReference<RasConnectionWatcher>> watchers = new List<WeakReference<RasConnectionWatcher>>();

        public RasConnectionWatcher()
        {
            lock (RasState.Sync)
            {
                watchers.Add(new WeakReference<RasConnectionWatcher>(this));
            }
        }

        public event EventHandler<RasConnectionEventArgs> Disconnected;

        public bool EnableRaisingEvents { get; set; }

        public RasHandle Handle { get; set; }

        /// <summary>
        /// Watchers learn of a disconnect through this call from HangUp, not from Windows as in
        /// DotRas, where a connection dropped by any means is reported to its watcher.
        /// </summary>
        internal static void RaiseDisconnected(RasHandle handle)
        {
            List<RasConnectionWatcher> targets = new List<RasConnectionWatcher>();
            lock (RasState.Sync)
            {
                watchers.RemoveAll(reference =>
                {
                    RasConnectionWatcher watcher;
                    if (!reference.TryGetTarget(out watcher))
                    {
                        return true;
                    }
                    if (watcher.EnableRaisingEvents && watcher.Handle == handle)
                    {
                        targets.Add(watcher);
                    }
                    return false;
                });
            }
            foreach (RasConnectionWatcher watcher in targets)
            {
                EventHandler<RasConnectionEventArgs> handler = watcher.Disconnected;
                if (handler != null)
                {
                    handler(watcher, new RasConnectionEventArgs());
                }
            }
        }
    }
}
