/*
 * Watches internet connectivity and, when the connection comes back while the "everSecure" setting
 * is true, asks the controller to reconnect the VPN. The constructor registers the monitor,
 * records the starting state and subscribes to its events. Dispose unsubscribes and unregisters
 * the monitor. Only a change from offline to online triggers any action.
 */
using System;
using System.Windows;

namespace NorvoNia.Vpn
{
    public class VpnHealthManager : IDisposable
    {
        public InternetConnectivityMonitor InternetConnectivityMonitor
        {
            get { return _internetConnectivityMonitor; }
        }

        /// <summary>
        /// Last connectivity value seen; it is compared with each event to detect the
        /// offline-to-online change.
        /// </summary>
        private bool _previousState;
        private InternetConnectivityMonitor _internetConnectivityMonitor;
        private NorvoNiaController _norvoniaController;

        public VpnHealthManager(NorvoNiaController norvoniaController)
        {
            _internetConnectivityMonitor = new InternetConnectivityMonitor();
            _internetConnectivityMonitor.Register();

            _norvoniaController = norvoniaController;
            // Captured before subscribing, so the first event is compared against the state at
            // construction time.
            _previousState = _internetConnectivityMonitor.HasInternetConnection;
            _internetConnectivityMonitor.InternetConnectivityEvent += InternetConnectivityEvent;
        }

        public void Dispose()
        {
            _internetConnectivityMonitor.InternetConnectivityEvent -= InternetConnectivityEvent;
            _internetConnectivityMonitor.Unregister();
        }

        /// <summary>
        /// Passes the value straight to the monitor; the default is 20000 milliseconds.
        /// </summary>
        public void IncreaseTolerance(int toleranceMilliseconds = 20000)
        {
            this._internetConnectivityMonitor.IncreaseTolerance(toleranceMilliseconds);
        }
        private void InternetConnectivityEvent(object sender, InternetConnectivityEventArgs args)
        {
            // For events reporting false, true, true, only the second one acts; the third finds
            // _previousState already true.
            if (_previousState == false && args.HasInternetConnection)
            {
                var everSecure = LocalStorage.Instance["everSecure"];
                if (everSecure is bool && (bool)everSecure)
                {
                    bool reconnect = false;
                    if (_norvoniaController.CurrentStatus == ConnectionStatus.Connected)
                    {
                        // While reported as connected, a reconnect is forced only if the adapter
                        // named "NorvoNia" is Dormant. Once the matching adapter is found, the
                        // search stops.
                        foreach (var card in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                        {
                            if (card.Name == "NorvoNia")
                            {
                                if (card.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Dormant)
                                {
                                    // Disconnects first, so the reconnect below starts from a
                                    // cleared state.
                                    _norvoniaController.Disconnect();
                                    reconnect = true;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Any status other than Connected, including Error or a dial in progress,
                        // leads to an unconditional reconnect.
                        reconnect = true;
                    }
                    if (reconnect)
                    {
                        _norvoniaController.Reconnect();
                    }
                }
            }
            // Updated on every event, even when "everSecure" is off, so a later setting change
            // does not act on a stale transition.
            _previousState = args.HasInternetConnection;
        }
    }
}
