/*
 * Base class that keeps the connection status, the last connection details and a static singleton.
 * Status changes raise StatusChanged on the WPF dispatcher. The public Connect stores the location
 * and credentials before calling the subclass's ConnectToLocation, and Reconnect replays them.
 * CreateVpnController builds the controller, stores it in Instance and starts a one-second timer
 * that polls GetStatistics.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using NorvoNia.Model;

namespace NorvoNia.Vpn
{
    public abstract class VpnControllerBase : IDisposable
    {
        private ConnectionStatus _connectionStatus = ConnectionStatus.Disconnected;

        /// <summary>
        /// Written only by the subclass's ChangeStatus, so it lags behind when the status is
        /// changed in other ways.
        /// </summary>
        public ConnectionStatus PreviousStatus = ConnectionStatus.Disconnected;

        /// <summary>
        /// Assigned by CreateVpnController; the timer callback reads it.
        /// </summary>
        public static VpnControllerBase Instance;

        public delegate void StatusChangedEventHandler(object sender, VpnStatusEventArgs e);
        public event StatusChangedEventHandler StatusChanged;

        public void Dispose()
        {
        }

        public ConnectionStatus ConnectionStatus 
        {
            get
            {
                return _connectionStatus;
            }
            // Stores the value and raises the event; OnStatusChanged then writes the same value
            // again.
            protected set
            {
                _connectionStatus = value;
                OnStatusChanged(new VpnStatusEventArgs(value));
            }
        }

        protected virtual void OnStatusChanged(VpnStatusEventArgs e)
        {
            // Error events reach here directly from dialer_StateChanged, so the stored status is
            // synchronised with the event as well.
            _connectionStatus = e.Status;
            var handler = this.StatusChanged;
            if (handler != null)
            {
                // Handlers run later on the UI thread, so the current ConnectionStatus may already
                // differ from e.Status when they execute.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { handler(this, e); }));
            }
        }

        public bool IsSuspending { get; set; }

        public VpnStatistics Statistics { get; set; }

        public NorvoNiaLocation LastUsedNorvoNiaLocation
        {
            get;
            protected set;
        }

        public string LastUsedDeviceId
        {
            get;
            protected set;
        }

        public string LastUsedToken
        {
            get;
            protected set;
        }

        public string LastUsedHost
        {
            get;
            protected set;
        }

        /// <summary>
        /// Becomes true after the public Connect has stored a non-empty hostname.
        /// </summary>
        public bool HasLastConnectionDetails { get { return !string.IsNullOrEmpty(LastUsedHost); } }

        /// <summary>
        /// The location must not be null here, since its hostname is read before the subclass gets
        /// its own null check.
        /// </summary>
        public void Connect(NorvoNiaLocation location, string deviceId, string token) 
        {
            LastUsedHost = location.IpsecHostname;
            LastUsedNorvoNiaLocation = location;
            LastUsedDeviceId = deviceId;
            LastUsedToken = token;
            ConnectToLocation(LastUsedNorvoNiaLocation, LastUsedDeviceId, LastUsedToken);
        }

        /// <summary>
        /// Uses whatever the last public Connect stored; before any Connect the location is null
        /// and the subclass ignores the call.
        /// </summary>
        public void Reconnect()
        {
            ConnectToLocation(LastUsedNorvoNiaLocation, LastUsedDeviceId, LastUsedToken);
        }

        protected abstract void ConnectToLocation(NorvoNiaLocation location, string deviceId, string token);

        public abstract void Disconnect(int retryAttempts = 3);

        public abstract VpnStatistics GetStatistics();
        public static VpnControllerBase CreateVpnController()
        {
            Instance = new VpnController();

            // The System.Timers timer fires on a thread-pool thread, and each tick refreshes the
            // shared Statistics object.
            var timer = new Timer{Interval = 1000};
            timer.Start();
            timer.Elapsed += Timer_Elapsed;
            return Instance;
        }

        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Instance.GetStatistics();
        }

        public abstract void Close();
    }
}
