/*
 * Coordinates the VPN connection: it merges the underlying VPN controller's status with internet
 * connectivity into CurrentStatus, keeps the location list and the chosen location in step with
 * LocalStorage and the pollers, and turns user actions into connect and disconnect work on
 * background threads. Connect and disconnect share one lock taken with TryEnter, so a request
 * arriving while another runs is logged and dropped. Activate starts the pollers; Deactivate stops
 * them, and Dispose also unhooks the events the constructor registered. Property notifications are
 * posted to the WPF dispatcher.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using NorvoNia.Logging;
using NorvoNia.Model;
using NorvoNia.ViewModel;
using ZenDebugLevel = NorvoNia.Logging.ZenDebugger.ZenDebugLevel;

namespace NorvoNia.Vpn
{
    public class NorvoNiaController : IDisposable, INotifyPropertyChanged
    {
        public static NorvoNiaController Instance;

        #region Public Events

        /// <summary>
        /// Raised synchronously on whichever thread reported the change, unlike PropertyChanged,
        /// which is posted to the dispatcher.
        /// </summary>
        public event EventHandler<EventArgs<ConnectionStatus>> StatusChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            //dispatch in the model so the handlers don't have to care about the dispatching in the actual GUI
            var handler = PropertyChanged;
            if (handler != null)
            {
                // BeginInvoke queues the notification, so handlers run later on the UI thread and
                // may read a newer value than the one that triggered it; Application.Current must
                // exist.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => handler(this, new PropertyChangedEventArgs(propertyName))));
            }
        }

        #endregion
        #region Public Properties



        #region Connection status

        /// <summary>
        /// Only UpdateStatus writes this, and only when the computed value differs.
        /// </summary>
        public ConnectionStatus CurrentStatus
        {
            get;
            private set;
        }

        #endregion

        #region Is Active
        /// <summary>
        /// True from Activate until Deactivate; while true, an accepted change of LocationToConnect
        /// starts a location switch.
        /// </summary>
        public bool IsActive
        {
            get;
            internal set;
        }

        #endregion

        #region LocationToConnect
        private NorvoNia.Model.NorvoNiaLocation _locationToConnect;
        /// <summary>
        /// Set while the controller itself refreshes the selection from a new location list.
        /// </summary>
        private bool _refreshingLocations;
        public NorvoNia.Model.NorvoNiaLocation LocationToConnect
        {
            get { return _locationToConnect; }
            set
            {
                // A change is accepted only when it differs by country code and the stored user is
                // premium; otherwise the assignment is dropped without notification. Because
                // equality is by CountryCode, a new object for the same country leaves the old
                // instance in place.
                if (object.Equals(_locationToConnect, value) == false && LocalStorage.Instance["user"] != null)
                {
                    // The stored "user" entry must be a Dictionary<string, object>, or this cast
                    // throws.
                    var user = new Api.LoginUserFlags((Dictionary<string, object>)LocalStorage.Instance["user"]);
                    if (user != null && user.IsPremium)
                    {
                        _locationToConnect = value;
                        OnPropertyChanged("LocationToConnect");
                        // While activated, a new location triggers a disconnect and reconnect to
                        // it, unless the controller's own refresh set it.
                        if (IsActive && !_refreshingLocations)
                        {
                            // SwitchLocation assigns the same value again, which the equality
                            // check turns into a no-op, then reconnects on a new thread.
                            SwitchLocation(value);
                        }
                    }
                }
            }
        }
        #endregion

        #region Locations
        private NorvoNia.Model.NorvoNiaLocation[] _locations;
        public NorvoNia.Model.NorvoNiaLocation[] Locations
        {
            get { return _locations; }
            set
            {
                // Compares array references, so a new array with equal contents still replaces the
                // old one and notifies.
                if (_locations != value)
                {
                    _locations = value;
                    OnPropertyChanged("Locations");
                    // While connected, the selection is re-derived from the host the VPN last
                    // used, so it points into the new array.
                    if (CurrentStatus == ConnectionStatus.Connected) {
                      SetSelectedLocation();
                    }
                }
            }
        }
        #endregion

        #region DaysOfPremium
        private double _daysOfPremiumLeft;
        public double DaysOfPremiumLeft
        {
            get { return _daysOfPremiumLeft; }
            set
            {
                if (_daysOfPremiumLeft != value)
                {
                    _daysOfPremiumLeft = value;
                    OnPropertyChanged("DaysOfPremiumLeft");
                }
            }
        }
        #endregion

        #region IsTrialPremium
        private bool _isTrialPremium = false;
        public bool IsTrialPremium
        {
            get { return _isTrialPremium; }
            set
            {
                if (_isTrialPremium != value)
                {
                    _isTrialPremium = value;
                    OnPropertyChanged("IsTrialPremium");
                }
            }
        }
        #endregion
        #endregion
        #region Private

        #region Methods


        public NorvoNiaController(VpnControllerBase vpnControllerInstance)
        {
            // Restores the cached list and last location before the VPN hooks exist; the location
            // is only taken if a premium user is stored, and IsActive is still false so no switch
            // starts.
            this.Locations = LocalStorage.Instance["locations"] as NorvoNia.Model.NorvoNiaLocation[];
            this.LocationToConnect = LocalStorage.Instance["lastUsedLocation"] as NorvoNia.Model.NorvoNiaLocation;

            this._vpnControllerInstance = vpnControllerInstance;

            // Register to events
            this._vpnControllerInstance.StatusChanged += new VpnControllerBase.StatusChangedEventHandler(Vpn_StatusChanged);

            //init the vpn and connectivity health manager. This keeps track of the vpn connection and makes sure it will be restored from diconnects, internet connection losses, waking up..
            this._vpnHealthManager = new VpnHealthManager(this);
            this._vpnHealthManager.InternetConnectivityMonitor.InternetConnectivityEvent += new InternetConnectivityMonitor.InternetConnectivityEventHandler(InternetConnectivityMonitor_Event);

            //init the status
            this.UpdateStatus(this._vpnHealthManager.InternetConnectivityMonitor.HasInternetConnection, this._vpnControllerInstance.ConnectionStatus);

            // Both pollers get the interval 20 * 60 * 1000, that is 1,200,000; neither runs until
            // Activate starts it.
            this._userStatusPoller = new UserStatusPoller(20 * 60 * 1000);
            this._userStatusPoller.ReceivedUserFlags += new EventHandler<EventArgs<Api.LoginUserFlags>>(UserStatusPoller_ReceivedUserFlags);

            //poll locations automatically
            this._locationsPoller = new LocationsPoller(20 * 60 * 1000);
            this._locationsPoller.ReceivedLocations += new EventHandler<EventArgs<NorvoNia.Model.NorvoNiaLocation[]>>(LocationsPoller_ReceivedLocations);

            //handle pc suspend
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        #region events
        private void LocationsPoller_ReceivedLocations(object sender, EventArgs<NorvoNia.Model.NorvoNiaLocation[]> e)
        {
            // The list is stored first, then the selection is remapped by country code to the
            // matching object in the new list, or to null if that country is gone.
            this.Locations = e.Argument;
            if (e.Argument != null && this.LocationToConnect != null)
            {
                // The flag stops the setter from starting a reconnect for this remap, and finally
                // clears it even if the lookup throws.
                this._refreshingLocations = true;
                try
                {
                    this.LocationToConnect = e.Argument.Where(location => location.CountryCode.Equals(this.LocationToConnect.CountryCode)).FirstOrDefault();
                }
                finally
                {
                    this._refreshingLocations = false;
                }
            }
        }
        private void UserStatusPoller_ReceivedUserFlags(object sender, EventArgs<Api.LoginUserFlags> e)
        {
            // The event payload is not read; both values are taken from LocalStorage.
            DaysOfPremiumLeft = Util.AsDouble(LocalStorage.Instance["daysOfPremiumLeft"], 0);
            IsTrialPremium = true.Equals(LocalStorage.Instance["isTrialPremium"]);
        }
        void InternetConnectivityMonitor_Event(object sender, InternetConnectivityEventArgs args)
        {
            // Each event supplies its own fresh value and reads the other source's current value,
            // so both paths share the same mapping in UpdateStatus.
            UpdateStatus(args.HasInternetConnection, this._vpnControllerInstance.ConnectionStatus);

        }
        void Vpn_StatusChanged(object sender, VpnStatusEventArgs e)
        {
            UpdateStatus(this._vpnHealthManager.InternetConnectivityMonitor.HasInternetConnection, e.Status);
        }
        #endregion


        public void UpdateTranslations()
        {
            // The selection is refreshed only when a list exists, and separately because it may be
            // an object not in the list.
            if (this.Locations != null)
            {
                foreach (var e in this.Locations)
                {
                    e.UpdateTranslations();
                }
                if (this.LocationToConnect != null)
                {
                    this.LocationToConnect.UpdateTranslations();
                }
            }
            
        }

        private void UpdateStatus(bool hasInternetConnection, ConnectionStatus connectionStatus)
        {
            ConnectionStatus newStatus;
            if (!hasInternetConnection)
            {
                // Lost internet overrides any VPN status: a VPN reporting Connected while offline
                // still gives NoInternet.
                newStatus = ConnectionStatus.NoInternet;
            }
            else
            {
                newStatus = connectionStatus; //no mapping needed currently, but internally we have more connectionstates than for the outside
            }

            // Repeated reports of the same status raise nothing.
            if (newStatus != this.CurrentStatus)
            {
                this.CurrentStatus = newStatus;
                OnStatusChanged(newStatus);

                if (newStatus == ConnectionStatus.Connected && this.Locations != null)
                {
                    // On entering Connected the selection follows the host the VPN actually used.
                    SetSelectedLocation();
                }
            } 
        }

        private void SetSelectedLocation() 
        {
          if (this._vpnControllerInstance.LastUsedHost != null && this.Locations != null && this.Locations.Length > 0)
          {
            // Matches on IpsecHostname, and a host with no matching location leaves the selection
            // null. The field is written directly, bypassing the setter's premium check and
            // switch.
            var lastUsedLocation = this.Locations.FirstOrDefault(a => a.IpsecHostname == this._vpnControllerInstance.LastUsedHost);
            this._locationToConnect = lastUsedLocation;
            this.OnPropertyChanged("LocationToConnect");
          }
        }

        /// <summary>
        /// Disconnects and reconnects
        /// </summary>
        internal void Reconnect()
        {
          // After Dispose the health manager is gone, so this returns before touching it.
          if (this.isDisposed)
            {
                return;
            }
          this._vpnHealthManager.IncreaseTolerance(20000);
          // Reuses the VPN controller's stored connection details when present; otherwise does a
          // full connect with the current selection and stored device credentials.
          if (this._vpnControllerInstance.HasLastConnectionDetails) {
            this._vpnControllerInstance.Reconnect();
          } else {
            this.ConnectInternal();
          }
        }

      private void OnStatusChanged(ConnectionStatus status)
      {
          var handler = this.StatusChanged;
          if (handler != null)
          {
              handler(this, new EventArgs<ConnectionStatus>(status));
          }
      }

      /// <summary>
      /// Disconnects NorvoNia
      /// </summary>
      public void Disconnect()
      {
        // Runs on the caller's thread and is dropped if a connect or disconnect holds the lock.
        if (this.isDisposed)
        {
          return;
        }
        
        this.DisconnectInternal();
        
      }

        #endregion

        #region Members


        private VpnControllerBase _vpnControllerInstance = null;

        private bool isDisposed = false;
        private VpnHealthManager _vpnHealthManager;

        #endregion

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            if (!isDisposed)
            {
                // The flag is set first so Reconnect, Disconnect and Activate return early even if
                // cleanup below throws.
                isDisposed = true;
                // unregister from events
                if (this._vpnControllerInstance != null)
                {
                    // A new delegate with the same target and method removes the earlier
                    // subscription.
                    this._vpnControllerInstance.StatusChanged -= new VpnControllerBase.StatusChangedEventHandler(Vpn_StatusChanged);
                }
                // The static power event would keep this controller alive and call it after the
                // health manager is gone, and the pollers would keep polling.
                Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
                // The pollers are created in the constructor, so they are non-null here.
                this._locationsPoller.Stop();
                this._userStatusPoller.Stop();

                if (this._vpnHealthManager != null && this._vpnHealthManager.InternetConnectivityMonitor != null)
                {
                    this._vpnHealthManager.InternetConnectivityMonitor.InternetConnectivityEvent -= new InternetConnectivityMonitor.InternetConnectivityEventHandler(InternetConnectivityMonitor_Event);
                }
                if (this._vpnHealthManager != null)
                {
                    this._vpnHealthManager.Dispose();
                    this._vpnHealthManager = null;
                }
            }
        }

        #endregion

        public void ToggleStatus()
        {

            // Statuses not listed, such as NoInternet, do nothing. The work runs on a new thread
            // so the caller is not blocked, and that thread may find the lock held and drop the
            // request.
            switch (this.CurrentStatus)
            {
                case ConnectionStatus.Disconnected:
              case ConnectionStatus.Disconnecting: //keep disconnecting status here in case it didn't get reset so far
                case ConnectionStatus.Error: //connect immediately as we assume failed connections can be solved by reconnecting
                    new Thread(this.ConnectInternal).Start();
                    break;
                case ConnectionStatus.Connected:
                case ConnectionStatus.Connecting:
                case ConnectionStatus.PreparingToConnect: //keep preparing status here in case it didn't get reset so far
                    new Thread(this.DisconnectInternal).Start();
                    break;
            }

        }

      public void UpdateLocationsFromLocalStorage()
      {
        // The as cast yields null if storage holds no array, which clears Locations.
        var newLocations = LocalStorage.Instance["locations"] as NorvoNia.Model.NorvoNiaLocation[];
        this.Locations = newLocations;
        // An empty list leaves the selection as it is.
        if (this.Locations != null && this.Locations.Length > 0) {
          
          //reset LocationToConnect to make sure it has latest translation
          var oldLocationToConnect = this.LocationToConnect;
          // While set, the setter does not switch, so this refresh never reconnects by itself.
          this._refreshingLocations = true;
          if (oldLocationToConnect != null)
          {
            // Keeps the same country if it still exists, else falls back to the first entry.
            this.LocationToConnect = this.Locations.Where(location => location.CountryCode == oldLocationToConnect.CountryCode).FirstOrDefault() ?? this.Locations[0];
          }
          else
          {
            // With no previous selection the first location is chosen; the setter's premium check
            // can still leave it unset.
            this.LocationToConnect = this.Locations[0];
          }
          this._refreshingLocations = false;
        }
      }

      #region Connect & Disconnect

      /// <summary>
      /// Shared by ConnectInternal and DisconnectInternal; because both use TryEnter, a second
      /// request is dropped rather than queued.
      /// </summary>
      private object toggleRequestedLock = new object(); //used to lock connect and disconnect method calls

      private void DisconnectInternal()
      {
        if (Monitor.TryEnter(toggleRequestedLock))
        {
          ZenDebugger.Log(ZenDebugLevel.Info, "info", "Disconnecting - monitor aquired");
          try
          {
            // Exit is in finally so an exception from the VPN controller cannot leave the lock
            // held and block every later request.
            this._vpnControllerInstance.Disconnect();
          }
          finally
          {
            ZenDebugger.Log(ZenDebugLevel.Info, "info", "Disconnecting - monitor released");
            Monitor.Exit(toggleRequestedLock);
          }
        }
        else
        {
          ZenDebugger.Log("Ignoring Disconnect request because a Connect or Disconnect is already in progress");
        }

      }
      private void ConnectInternal()
      {
        if (Monitor.TryEnter(toggleRequestedLock))
        {
          this._vpnHealthManager.IncreaseTolerance(20000);
          ZenDebugger.Log(ZenDebugLevel.Info, "info", "Connecting - monitor aquired");
          try
          {

            // Without stored device info or a selected location nothing connects, and the lock is
            // released without a log of the skip.
            var deviceInfo = LocalStorage.Instance["device"] as Dictionary<string, object>;
            if (null != deviceInfo && null != this.LocationToConnect)
            {
                // Reference comparison: the stored entry is rewritten and saved only when it is a
                // different object.
                if (LocalStorage.Instance["lastUsedLocation"] != this.LocationToConnect)
                {
                    LocalStorage.Instance["lastUsedLocation"] = this.LocationToConnect;
                    LocalStorage.Instance.Save();
                }
              // Indexing throws if the device dictionary lacks "uuid" or "token"; the finally
              // still releases the lock.
              var uuid = deviceInfo["uuid"].ToString();
              var token = deviceInfo["token"].ToString();

              var ipsecHostname = this.LocationToConnect.IpsecHostname;

              ZenDebugger.Log("Connecting to " + ipsecHostname);
              this._vpnControllerInstance.Connect(this.LocationToConnect, uuid, token);
            }
          }
          finally
          {
            ZenDebugger.Log(ZenDebugLevel.Info, "info", "Connecting - monitor released");
            Monitor.Exit(toggleRequestedLock);
          }
        }
        else
        {
          ZenDebugger.Log("Ignoring Connect request because a Connect or Disconnect is already in progress.");
        }

      }
      #endregion



      #region Activate...

      public void Activate(Action<bool> callback)
        {
            if (this.isDisposed)
            {
                // In every branch, including disposal (false) and already active (true), the
                // callback is posted to the dispatcher, never called inline.
                Application.Current.Dispatcher.BeginInvoke(callback, false);
                return;
            }

            if (this.IsActive == true)
            {
                Application.Current.Dispatcher.BeginInvoke(callback, true);
                return;
            }

            //enable premium status
            this.DaysOfPremiumLeft = Util.AsDouble(LocalStorage.Instance["daysOfPremiumLeft"], 0);
            this.IsTrialPremium = true.Equals(LocalStorage.Instance["isTrialPremium"]);

            //Start polling
            this._locationsPoller.Start();
            this._userStatusPoller.Start();

            // The locations argument is not used; on success the list is reread from LocalStorage.
            Api.Instance.RefreshLocations((bool success, string error_message, NorvoNia.Model.NorvoNiaLocation[] locations) =>
            {
                if (success)
                {
                    this.UpdateLocationsFromLocalStorage();

                    if (this.Locations != null && this.Locations.Length > 0)
                    {
                        //check if auto connect is wanted
                        if (this.LocationToConnect != null)
                        {
                            // Auto-connect needs the stored "everSecure" flag to be true and the
                            // status to be none of Connected, Connecting or NoInternet; a missing
                            // or non-bool flag counts as false.
                            if ((LocalStorage.Instance["everSecure"] as bool?) == true && this.CurrentStatus != ConnectionStatus.Connected && this.CurrentStatus != ConnectionStatus.Connecting && this.CurrentStatus != ConnectionStatus.NoInternet)
                            {
                                new Thread(this.ConnectInternal).Start();
                            }
                        }
                            
                        Application.Current.Dispatcher.BeginInvoke(callback, true);
                        return;
                    }

                    // Success with an empty list still reports false.
                    Application.Current.Dispatcher.BeginInvoke(callback, false);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(callback, false);
                }
            });

            // Set when the request is issued, not when it completes, so a second Activate reports
            // true at once.
            this.IsActive = true;
        }

        public void Deactivate()
        {
            // Any existing connection is left as it is; only polling stops.
            this.IsActive = false;
            this._locationsPoller.Stop();
            this._userStatusPoller.Stop();
        }

        #endregion

        public void SwitchLocation(NorvoNia.Model.NorvoNiaLocation selectedLocation)
        {
            // If the setter rejects the value, the thread below connects to whatever
            // LocationToConnect already holds.
            this.LocationToConnect = selectedLocation;
            new Thread(() =>
            {
                // Reads the VPN controller's own status, not CurrentStatus, so a NoInternet
                // overlay does not hide an active tunnel.
                if (this._vpnControllerInstance.ConnectionStatus == ConnectionStatus.Connecting
                    || this._vpnControllerInstance.ConnectionStatus == ConnectionStatus.PreparingToConnect
                    || this._vpnControllerInstance.ConnectionStatus == ConnectionStatus.Connected)
                {
                    this.Disconnect();
                    // The result is ignored, so after the 10000 ms timeout the connect is
                    // attempted anyway.
                    WaitForVpnStatus(ConnectionStatus.Disconnected, 10000);
                }
                ConnectInternal();
            }).Start();
        }

        /// <summary>
        /// Waits for the connection to get into the expected status until the timeout has passed. 
        /// Returns True/False depending if the vpn is in the expected status
        /// </summary>
        /// <param name="expectedStatus"></param>
        /// <param name="timeout">Timeout in ms</param>
        private bool WaitForVpnStatus(ConnectionStatus expectedStatus, int timeout)
        {
            // Polls every 50 ms against wall-clock ticks; a 5000 ms timeout allows about 100
            // checks.
            long startTime = DateTime.Now.Ticks;
            while (this._vpnControllerInstance.ConnectionStatus != expectedStatus)
            {
                Thread.Sleep(50);
                // The timeout is checked after each sleep, so the wait can run up to one 50 ms
                // interval past it.
                if ((DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerMillisecond >= timeout)
                {
                    return false;
                }
            }
            return true;
        }

        #region Power Events
    
        /// <summary>
        /// Only the suspend branch writes this.
        /// </summary>
        public bool IsSuspended { get; set; }

        /// <summary>
        /// Status captured at suspend, which decides on resume whether to reconnect; before any
        /// suspend it holds the enum's default value.
        /// </summary>
        private ConnectionStatus _connectionStatusAtSuspend;
        #region SystemEvents_PowerModeChanged
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    ZenDebugger.LogImportant("Computer resumed!");

                  //Unregister and register to internetconnectivity lost / gained events
                    this._vpnHealthManager.InternetConnectivityMonitor.Register();
                    
                    //Windows can wake up the computer for various reasons but our assumption is that those processes triggered by the system are not important enough to defer the sleep or hibernate mode.
                    if (this._vpnControllerInstance != null)
                    {
                        this._vpnControllerInstance.IsSuspending = false;
                    }

                  //Restore connection status if we were connected while sleeping the pc
                    if (this._connectionStatusAtSuspend == ConnectionStatus.Connected || 
                        this._connectionStatusAtSuspend == ConnectionStatus.Connecting || 
                        this._connectionStatusAtSuspend == ConnectionStatus.PreparingToConnect) {
                      // Connected, Connecting or PreparingToConnect at suspend leads to a
                      // reconnect; any other status stays disconnected.
                      this.Reconnect();
                    }
                    break;
                case Microsoft.Win32.PowerModes.Suspend:
                    ZenDebugger.Log("Computer suspending...");
                    this.IsSuspended = true;

                    if (this._vpnControllerInstance != null)
                    {
                        this._vpnControllerInstance.IsSuspending = true;
                    }

                    //stash connections status before suspending
                    this._connectionStatusAtSuspend = this.CurrentStatus;

                  //Unregister and register to internetconnectivity lost / gained events
                    this._vpnHealthManager.InternetConnectivityMonitor.Unregister();

                    // Disconnect runs synchronously on the power event thread, then waits up to
                    // 5000 ms for Disconnected plus a fixed 1000 ms, holding the handler up to
                    // about six seconds.
                    this.Disconnect();
                    WaitForVpnStatus(ConnectionStatus.Disconnected, 5000);

                    ZenDebugger.Log("Disconnected on PC sleep! Waiting for remaining threads to finish...");
                    //sleep for a while and hope that NorvoNiaController has time to disconnect and stop its threads
                    Thread.Sleep(1000);

                    ZenDebugger.LogImportant("Computer suspended!!!");
                    break;
                default:
                    ZenDebugger.Log("Computer powermode changed :" + e.Mode.ToString());
                    break;
            }

        }
        #endregion

        #endregion

      #region User & Location Status

      
      /// <summary>
      /// Created in the constructor, started by Activate, and stopped by Deactivate and Dispose.
      /// </summary>
      private LocationsPoller _locationsPoller;
      private UserStatusPoller _userStatusPoller;

      #endregion
    }
}
