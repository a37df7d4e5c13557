/*
 * Defines connection states, error kinds and the contract for a DotRas-based VPN dialer.
 * Initialize takes the VPN name and handlers for state changes, dial completion, errors, lost
 * connections and busy changes. Dial takes a protocol and credentials, and CancelDial and HangUp
 * stop dialing or drop the connection.
 */
using System;
using System.IO;
using DotRas;

namespace NorvoNia.Vpn
{
    public enum ConnectionError
    {
        AuthenicationFailed,
        ServerNotReachable, 
        Other
    }

    public enum ConnectionStatus
    {
        Disconnecting, 
        Disconnected, 
        PreparingToConnect, 
        Connecting,
        Connected,
        Error,
        NoInternet
    }

    public interface IDialer
    {
        bool Initialized { get; set; }

        DialerError LastError { get; set; }

        RasConnection ActiveConnection { get; }

        bool IsBusy { get; }

        void Initialize(string vpnName,
                        EventHandler<StateChangedEventArgs> stateChanged,
                        EventHandler<DialCompletedEventArgs> dialCompleted,
                        EventHandler<ErrorEventArgs> dialError,
                        EventHandler<RasConnectionEventArgs> connectionLost,
                        EventHandler<EventArgs> busyChanged);

        void Dial(Protocol protocol, string username, string password);

        void CancelDial();

        bool HasActiveConnection();

        bool HasOpenConnection();

        void HangUp();
    }
}
