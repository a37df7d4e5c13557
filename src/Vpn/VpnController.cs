/*
 * Drives a DotRas VPN connection through a phonebook entry and a dialer, trying IKEv2 first and
 * switching to L2TP after a failed dial. Connect checks the current status, prepares the phonebook
 * device and entry, sets protocol options and dials. The dialer callbacks then move the status,
 * record whether IKEv2 has ever succeeded, and may start another dial. The flags _fallbackToL2Tp,
 * _ikev2WorkedOnce, _disconnecting and _lastUsedProtocol carry state between Connect, Disconnect
 * and those callbacks. When the connection drops unexpectedly and the stored "everSecure" setting
 * is true, it redials with the device credentials kept in LocalStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using DotRas;

using System.Windows;
using System.Windows.Threading;
using NorvoNia.DebugLog;
using NorvoNia.Logging;
using NorvoNia.Model;

namespace NorvoNia.Vpn
{
    public class VpnController : VpnControllerBase
    {
        /// <summary>
        /// Used as the phonebook entry name and passed to the dialer, so dialer events relate to
        /// this entry.
        /// </summary>
        public const string VPN_NAME = "NorvoNia";
        public const string VPN_DEVICE_NAME = "Norvonia Device";

#region private properties
        /// <summary>
        /// Set before every dial attempt and read by the completion handler and the error reports;
        /// it stays null until the first Connect.
        /// </summary>
        private Protocol _lastUsedProtocol = null; 
        /// <summary>
        /// True while Disconnect runs, so Connection_Disconnected can tell a requested hang-up from
        /// a drop and skip the automatic redial.
        /// </summary>
        private bool _disconnecting = false;
        /// <summary>
        /// Decides the protocol in Connect: false dials IKEv2, true dials L2TP. It is set after a
        /// failed IKEv2 dial that was not cancelled and cleared on cleanup paths.
        /// </summary>
        private bool _fallbackToL2Tp = false;
        /// <summary>
        /// Only ever set to true, and only after an IKEv2 success. Once true, the next L2TP success
        /// or failure clears the fallback flag so the following connect tries IKEv2 again.
        /// </summary>
        private bool _ikev2WorkedOnce = false;

        private IPhonebook PhoneBook = new Phonebook(VPN_NAME, VPN_DEVICE_NAME);
#endregion

        public IDialer Dialer = new DialerProxy();

        public VpnController() : base()
        {
            PhoneBook.Initialize();

            // Registers the five handlers; all later status changes come in through these
            // callbacks.
            Dialer.Initialize(VPN_NAME, new EventHandler<StateChangedEventArgs>(dialer_StateChanged), new EventHandler<DialCompletedEventArgs>(dialer_DialCompleted), new EventHandler<System.IO.ErrorEventArgs>(dialer_Error), new EventHandler<RasConnectionEventArgs>(Connection_Disconnected), new EventHandler<EventArgs>(dialer_BusyChanged));

            // Adopts a connection that already exists when the controller is created, instead of
            // assuming a fresh start.
            if (Dialer.ActiveConnection == null)
            {
                ChangeStatus(ConnectionStatus.Disconnected);
            }
            else
            {
                // Only the RAS Connected state maps to Connected; any other state, such as one
                // still dialing, is treated as Disconnected.
                ChangeStatus(Dialer.ActiveConnection.GetConnectionStatus().ConnectionState == RasConnectionState.Connected ? ConnectionStatus.Connected : ConnectionStatus.Disconnected);
                if (Dialer.ActiveConnection.GetConnectionStatus().ConnectionState == RasConnectionState.Connected)
                {
                    // The entry's PhoneNumber holds the host, which is matched against location
                    // hostnames to find the country for the report.
                    var entry = PhoneBook.FindEntry();
                    var activeConnection = Dialer.ActiveConnection;
                    DebugLogger.Instance.ReportConnection(entry.PhoneNumber, entry.VpnStrategy.ToString(), GetCurrentLocationCountry(entry.PhoneNumber), null);
                }
            }

            // Created after the status is set; GetStatistics fills this same object on each poll.
            Statistics = new VpnStatistics();
        }

        /// <summary>
        /// Returns the controller's pending location country if there is one, even when it does not
        /// match phoneNumber. Otherwise it looks for a cached location whose IpsecHostname equals
        /// phoneNumber. It returns null when neither source gives a match.
        /// </summary>
        private string GetCurrentLocationCountry(string phoneNumber)
        {
            if (NorvoNiaController.Instance != null &&
                NorvoNiaController.Instance.LocationToConnect != null)
            {
                return NorvoNiaController.Instance.LocationToConnect.CountryName;
            }
            var loc = LocalStorage.Instance["locations"] as NorvoNiaLocation[];
            if (loc != null)
            {
                var location = loc.FirstOrDefault(candidate => candidate.IpsecHostname == phoneNumber);
                if (location != null)
                {
                    return location.CountryName;
                }
            }
            return null;
        }

        private void ChangeStatus(ConnectionStatus newStatus)
        {
            // PreviousStatus is read by dialer_DialCompleted to tell an external disconnect apart
            // from an ordinary failure.
            PreviousStatus = ConnectionStatus;
            // Setting the base property raises StatusChanged, so every ChangeStatus call also
            // notifies listeners.
            ConnectionStatus = newStatus;
            ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", string.Format("Connection status changed from {0} to {1}.", PreviousStatus.ToString(), newStatus.ToString()));
        }

        /// <summary>
        /// Dials host with the given credentials using the protocol chosen by _fallbackToL2Tp.
        /// Every failure is turned into a status change rather than thrown to the caller.
        /// </summary>
        private void Connect(string host, string username, string password)
        {
            try
            {
                // A second call while a dial is in progress or a connection is up does nothing, so
                // repeated triggers do not start duplicate dials.
                if (ConnectionStatus == ConnectionStatus.Connected || ConnectionStatus == ConnectionStatus.PreparingToConnect || ConnectionStatus == ConnectionStatus.Connecting)
                {
                    return;
                }
                // Hangs up or cancels whatever belongs to an existing entry before reusing it; if
                // nothing is active, Disconnect sets the status to Disconnected.
                if (PhoneBook.HasEntry() == true)
                {
                    Disconnect();
                }
                ChangeStatus(ConnectionStatus.PreparingToConnect);

                Protocol protocol = _fallbackToL2Tp == true ? Protocol.L2Tp : Protocol.IkeV2;
                // Cleared so that a drop during or after this attempt counts as unexpected in
                // Connection_Disconnected.
                _disconnecting = false;
                _lastUsedProtocol = protocol;
                RasDevice device = PhoneBook.FindOrCreateDevice();
                bool newPhoneBookEntry;
                // newPhoneBookEntry tells whether the entry was created just now, which controls
                // the retry decision below.
                RasEntry entry = PhoneBook.FindOrCreateEntry(host, device, out newPhoneBookEntry);
                try
                {
                    PhoneBook.SetProtocolOptions(entry, protocol);
                }
                catch (RasException ex)
                {
                    // An existing entry that rejects the options is treated as stale. The
                    // phonebook is wiped, IKEv2 is chosen again, and the status is set to
                    // Disconnected so the guard lets the recursive Connect run. That retry creates
                    // a fresh entry, so a second failure takes the Disconnect branch and the
                    // recursion stops after one retry.
                    if (newPhoneBookEntry == false)
                    {
                        _fallbackToL2Tp = false;
                        try
                        {
                            PhoneBook.Cleanup();
                        }
                        catch (Exception ex1)
                        {
                            ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Phonebook cleanup failed: " + ex1.Message);
                        }
                        ChangeStatus(ConnectionStatus.Disconnected);
                        Connect(host, username, password);   // Try again
                    }
                    else
                    {
                        Disconnect();
                    }
                    // Runs after the retry has returned, so the first failure is reported even
                    // when the retry succeeds.
                    DebugLogger.Instance.ReportConnection(LastUsedHost, _lastUsedProtocol.Name,
                        GetCurrentLocationCountry(LastUsedHost), "Dialing Error (NorvoNia.101) - " + ex.ErrorCode + " - " + ex.Message);
                    return;
                }

                try
                {
                    Dialer.Dial(protocol, username, password);
                }
                catch (RasException ex)
                {
                    // Only error 756 leads to a reset and a retry. Reconnect uses the stored
                    // LastUsed* details, which can differ from host when this Connect came from
                    // the drop handler. Any other RAS dial error leaves the status at Error.
                    if (ex.ErrorCode == 756)
                    {
                        _fallbackToL2Tp = false;
                        try
                        {
                            PhoneBook.Cleanup();
                        }
                        catch (Exception ex1)
                        {
                            ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Phonebook cleanup failed: " + ex1.Message);
                        }
                        ChangeStatus(ConnectionStatus.Disconnected);
                        Reconnect();
                    }
                    else
                    {
                        ChangeStatus(ConnectionStatus.Error);
                        ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Strange", "We should never get with the app in this stage");
                    }
                    DebugLogger.Instance.ReportConnection(LastUsedHost, _lastUsedProtocol.Name,
                        GetCurrentLocationCountry(LastUsedHost), "Dialing Error (NorvoNia.100) - " + ex.ErrorCode + " - " + ex.Message);
                }
                catch(Exception ex)
                {
                    // Non-RAS dial failures are logged and set Error without sending a connection
                    // report.
                    ZenDebugger.Log(ex);
                    ChangeStatus(ConnectionStatus.Error);
                }
            }
            catch (Exception)
            {
                // Catches failures outside the inner handlers, for example from device or entry
                // creation or from the reports. It ends in Error with IKEv2 chosen again; a failed
                // phonebook cleanup is only logged.
                ChangeStatus(ConnectionStatus.Error);
                _fallbackToL2Tp = false;
                try
                {
                    PhoneBook.Cleanup();
                }
                catch (Exception ex1)
                {
                    ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Phonebook cleanup failed: " + ex1.Message);
                }
            }
        }

        /// <summary>
        /// A null location is ignored, which also makes Reconnect before any Connect a no-op. With
        /// deviceId "abc" and token "t1", the username is "abc:t1" and the password is "t1".
        /// </summary>
        protected override void ConnectToLocation(NorvoNiaLocation location, string deviceId, string token)
        {
            if (location == null)
            {
                return;
            }
   
            Connect(location.IpsecHostname, deviceId + ":" + token, token);
        }

        /// <summary>
        /// Only the change from PreparingToConnect to Connecting is driven here; the dialer
        /// becoming idle leaves the status alone.
        /// </summary>
        private void dialer_BusyChanged(object sender, EventArgs e)
        {
            ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Busy Changed - " + Dialer.IsBusy.ToString());
            if (Dialer.IsBusy)
            {
                if (ConnectionStatus == ConnectionStatus.PreparingToConnect)
                {
                    ChangeStatus(ConnectionStatus.Connecting);
                }
            }
        }

        
        /// <summary>
        /// Errors are only logged and tracked; the status is left to the other callbacks.
        /// </summary>
        private void dialer_Error(object sender, System.IO.ErrorEventArgs e)
        {
            ZenDebugger.Log(e.ToString());
            KeenLogger.Instance.TrackEvent("error", new {e = e.ToString() });
        }

        /// <summary>
        /// Acts only if the status is not already Disconnected, so a repeated disconnect event does
        /// nothing.
        /// </summary>
        private void Connection_Disconnected(object sender, RasConnectionEventArgs e)
        {
            if (ConnectionStatus != ConnectionStatus.Disconnected)
            {
                ChangeStatus(ConnectionStatus.Disconnected);
                if (_disconnecting == false)
                {
                    var everSecure = LocalStorage.Instance["everSecure"];
                    // Redials only when "everSecure" is stored as a bool true and the app is not
                    // suspending.
                    if (everSecure is bool && (bool)everSecure && IsSuspending == false)
                    {
                        NorvoNiaLocation location = LocalStorage.Instance["lastUsedLocation"] as NorvoNiaLocation;
                        if (location != null)
                        {
                            var deviceInfo = LocalStorage.Instance["device"] as Dictionary<string, object>;
                            if (deviceInfo != null)
                            {
                                string deviceId = deviceInfo["uuid"].ToString();
                                string token = deviceInfo["token"].ToString();
                                string domain = location.IpsecHostname;
                                ZenDebugger.Log("Connecting to " + domain);
                                // Calls the private Connect directly, so the base LastUsed*
                                // properties keep their earlier values.
                                Connect(domain, deviceId +":"+ token, token);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to the end of a dial. On success it updates the IKEv2 bookkeeping; on failure it
        /// either retries once with L2TP or settles on a final status.
        /// </summary>
        private void dialer_DialCompleted(object sender, DialCompletedEventArgs e)
        {
            if (e.Connected)
            {
                // Compares by reference with the shared Protocol instances.
                if (_lastUsedProtocol == Protocol.IkeV2)
                {
                    _ikev2WorkedOnce = true;
                }
                else if (_lastUsedProtocol == Protocol.L2Tp && _ikev2WorkedOnce == true)
                {
                    _fallbackToL2Tp = false;
                }
                // Set directly rather than through ChangeStatus, so PreviousStatus keeps its
                // earlier value and no status log line is written.
                ConnectionStatus = ConnectionStatus.Connected;
                DebugLogger.Instance.ReportConnection(LastUsedHost, _lastUsedProtocol.Name, GetCurrentLocationCountry(LastUsedHost), null);
            }
            else
            {
                // Matches when the last ChangeStatus started from Disconnected and the status is
                // now Error. Error events from dialer_StateChanged set Error through
                // OnStatusChanged without updating PreviousStatus. In that case no failure report
                // is sent and Reconnect retries with the stored details.
                if (PreviousStatus == ConnectionStatus.Disconnected && ConnectionStatus == ConnectionStatus.Error)
                {  // we disconnected externally, ignore the error and just try and reconnect
                    ZenDebugger.Log("Error connecting after external disconnect. Trying to reconnect.");
                    Reconnect();  
                    return;
                }

                // An L2TP failure is final and ends in Error. The fallback is kept for the next
                // attempt unless IKEv2 has worked before.
                if (_fallbackToL2Tp)
                {
                    if (_ikev2WorkedOnce == true)
                    {
                        _fallbackToL2Tp = false;
                    }
                    ChangeStatus(ConnectionStatus.Error);
                }
                else
                {
                    // An IKEv2 failure sets Disconnected first so the guard in Connect lets the
                    // retry through. It then switches to L2TP and redials via the base Connect.
                    // For example, IKEv2 fails, L2TP is tried, L2TP fails, and the status ends at
                    // Error with no further retry.
                    ChangeStatus(ConnectionStatus.Disconnected);
                    if (e.Cancelled == false)
                    {  // don't retry if it's manually cancelled
                        _fallbackToL2Tp = true;
                        Connect(LastUsedNorvoNiaLocation, LastUsedDeviceId, LastUsedToken);
                    }
                }
                // Reached for both failure branches, after any retry call has returned.
                DebugLogger.Instance.ReportConnection(LastUsedHost, _lastUsedProtocol.Name,
                    GetCurrentLocationCountry(LastUsedHost), "Dialing Error (NorvoNia.102) - " + (e.Error != null ? e.Error.Message : "Unknown error"));
            }
        }

        private void dialer_StateChanged(object sender, StateChangedEventArgs e)
        {
            RasConnectionState newState = e.State;
            // Errors 619 and 812 are reported as authentication failures and any other non-zero
            // code as Other. These events also set the base status to Error, while code 0 sends no
            // status event.
            switch (e.ErrorCode)
            {
                case 0:
                    break;

                case 619:
                case 812:
                    OnStatusChanged(new VpnStatusEventArgs(ConnectionError.AuthenicationFailed));
                    break;

                default:
                    OnStatusChanged(new VpnStatusEventArgs(ConnectionError.Other));
                    break;
            }

            if(e.ErrorCode != 0)
            {
                KeenLogger.Instance.TrackConnectionErrorCode(e.ErrorCode);
            }
            
            ZenDebugger.Log(newState.ToString());
            if (e.ErrorCode != 0)
            {
                ZenDebugger.Log(e.ErrorCode);
                ZenDebugger.Log(e.ErrorMessage);
            }
        }

          

        public override void Disconnect(int retryAttempts = 3)
        {
            // The flag covers the whole cancel and hang-up sequence, and the finally block clears
            // it on every path.
            _disconnecting = true;
            try
            {
                if (Dialer.IsBusy)
                {
                    // Cancels a dial that is still running before checking for a live connection.
                    Dialer.CancelDial();
                }
                if (Dialer.HasActiveConnection())
                {
                    Dialer.HangUp();
                }
                else
                {
                    // The status is set here only when there is nothing to hang up; after HangUp
                    // this method leaves the status unchanged.
                    ChangeStatus(ConnectionStatus.Disconnected);
                }
            }
            catch (RasException)
            {
                // Each RasException triggers a blocking 2-second wait and a nested call. With the
                // default of 3, this allows up to four attempts and about six seconds of sleeping;
                // other exceptions propagate.
                if (retryAttempts > 0)
                {
                    System.Threading.Thread.Sleep(2000);
                    Disconnect(retryAttempts - 1);
                }
            }
            finally
            {
                _disconnecting = false;
            }
        }

        /// <summary>
        /// Copies the active connection's counters into the shared Statistics object, raising
        /// PropertyChanged for each field, and returns that object. It returns null when there is
        /// no connection or reading the counters throws.
        /// </summary>
        public override VpnStatistics GetStatistics()
        {
            var connection = Dialer.ActiveConnection;
            if (connection != null)
            {
                try
                {
                    var stats = connection.GetConnectionStatistics();
                    Statistics.BytesReceived = stats.BytesReceived;
                    Statistics.BytesTransmitted = stats.BytesTransmitted;
                    Statistics.ConnectionDuration = stats.ConnectionDuration;
                    return Statistics;
                }
                catch
                {
                    // ignored
                }
            }
            return null;
        }

        public override void Close()
        {
            // Unlike the cleanup calls inside Connect, a failure of this phonebook cleanup is not
            // caught here.
            Disconnect();
            PhoneBook.Cleanup();
        }
    }
}
