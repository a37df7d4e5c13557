/*
 * Wraps a DotRas dialer for one phone book entry named at Initialize. It forwards the caller's
 * state, completion and error handlers and reports when a dial starts or stops being busy.
 * Initialize must run before Dial or IsBusy, which throw otherwise. A connection watcher follows
 * the entry's live connection, taken at Initialize if one exists and replaced after each
 * successful dial, and raises the caller's connection-lost handler on disconnect. Connection
 * queries look up the active connection by entry name on every call instead of keeping one.
 */
using DotRas;
using System;
using System.Linq;
using System.Net;
using System.Windows;
using NorvoNia.Logging;

namespace NorvoNia.Vpn
{
	public class DialerProxy : IDialer
	{
		public bool Initialized { get; set; }
		public DialerError LastError { get; set; }

		public RasConnection ActiveConnection
		{
			get
			{
				try
				{
					// Returns the first active connection whose entry name matches, or null when
					// there is none or the lookup throws; a throw is logged.
					return RasConnection.GetActiveConnections().Where(a => a.EntryName == VPN_NAME).FirstOrDefault();
				}
				catch (Exception ex)
				{
					ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info","Could not retrieve the active connection : "+ex.Message+"\n");
					return null;
				}
			}
		}

		private RasConnectionWatcher _connectionWatcher = new RasConnectionWatcher();
		private RasDialer _dialer;
		private string VPN_NAME;
		private bool _lastIsBusy;
		private const int busyCheckTimerTimeout = 100;

		public bool IsBusy
		{
			get
			{
				CheckInitialized();
				return _dialer.IsBusy;
			}
		}

		private System.EventHandler<StateChangedEventArgs> DialerStateChanged;
		private System.EventHandler<DialCompletedEventArgs> DialerCompleted;
		private System.EventHandler<System.IO.ErrorEventArgs> DialerError;
		private System.EventHandler<RasConnectionEventArgs> ConnectionLost;
		private System.EventHandler<System.EventArgs> BusyChanged;
		/// <summary>
		/// Polled every 100 ms while a dial runs, to raise BusyChanged when IsBusy flips. Polling
		/// stops once a poll has seen the dialer idle, so the change back to not busy is raised.
		/// </summary>
		private System.Timers.Timer busyCheckTimer = new System.Timers.Timer(busyCheckTimerTimeout);

		public DialerProxy()
		{
			Initialized = false;
		}

		private void CheckInitialized()
		{
			if (!Initialized)
			{
				throw new Exception("Dialer object is not initialized.");
			}
		}

		public void Initialize(string vpnName,
			EventHandler<StateChangedEventArgs> stateChanged,
			EventHandler<DialCompletedEventArgs> dialCompleted,
			EventHandler<System.IO.ErrorEventArgs> dialError,
			EventHandler<RasConnectionEventArgs> connectionLost,
			EventHandler<System.EventArgs> busyChanged)
		{
			VPN_NAME = vpnName;
			DialerStateChanged = stateChanged;
			DialerCompleted = dialCompleted;
			DialerError = dialError;
			ConnectionLost = connectionLost;
			BusyChanged = busyChanged;

			busyCheckTimer.Elapsed += BusyCheckTimer_Elapsed;

			_dialer = new RasDialer();
			_dialer.StateChanged += DialerStateChanged;
			_dialer.DialCompleted += DialerCompleted;
			// The internal handlers run alongside the caller's. They attach the watcher to the new
			// connection and stop the busy polling if it has already seen the dialer idle.
			_dialer.DialCompleted += internalDialCompleted;
			_dialer.Error += DialerError;
			_dialer.Error += internalDialError;

			_dialer.AllowUseStoredCredentials = false;
			_dialer.EntryName = VPN_NAME;
			_dialer.PhoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);

			_connectionWatcher.Disconnected += ConnectionLost;
			_connectionWatcher.EnableRaisingEvents = true;
			var activeConnection = ActiveConnection;
			// Watching a connection that already exists lets a drop of a connection made before
			// Initialize still be reported.
			if (activeConnection != null) _connectionWatcher.Handle = activeConnection.Handle;

			// Seeding the last busy value makes the first poll compare against the dialer's real
			// state.
			_lastIsBusy = _dialer.IsBusy;

			Initialized = true;
		}

		private void BusyCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Runs on a timer thread. A change in IsBusy is recorded, and BusyChanged is raised
			// through the application dispatcher. For example, after Dial the first poll sees busy
			// true against false and raises it; a later poll that sees false raises it again and
			// stops the timer.
			if (IsBusy != _lastIsBusy)
			{
				_lastIsBusy = IsBusy;
				if (BusyChanged != null)
				{
					Application.Current.Dispatcher.BeginInvoke(new Action(() => { BusyChanged(this, EventArgs.Empty); }));
				}
			}
			if (!_lastIsBusy) busyCheckTimer.Stop();
		}

		private void internalDialCompleted(object sender, DialCompletedEventArgs e)
		{
			if (e.Connected)
			{
				// Only a connected result gives a handle worth watching; a failed dial leaves the
				// watcher on its previous handle.
				_connectionWatcher.Handle = e.Handle;
			}
			if (!_lastIsBusy) busyCheckTimer.Stop();
		}

		private void internalDialError(object sender, System.IO.ErrorEventArgs e)
		{
			if (!_lastIsBusy) busyCheckTimer.Stop();
		}

		public void Dial(Protocol protocol, string username, string password)
		{
			CheckInitialized();
			// A dial that is still running is cancelled, so the new one starts with fresh
			// credentials and the protocol's timeout.
			if (_dialer.IsBusy)
			{
				_dialer.DialAsyncCancel();
			}

			_dialer.Credentials = new NetworkCredential(username, password);
			_dialer.Timeout = protocol.Timeout;

			// The timer is started before DialAsync, so polling is already running when the dialer
			// turns busy.
			busyCheckTimer.Start();
			_dialer.DialAsync();
		}

		public void CancelDial()
		{
			if (_dialer.IsBusy)
			{
				_dialer.DialAsyncCancel();
			}
		}
		public bool HasActiveConnection()
		{
			var connection = ActiveConnection;
			if (connection != null)
			{
				try
				{
					var status = connection.GetConnectionStatus();
					// Counts any state but Disconnected as active, so a connection still being set
					// up is included; HasOpenConnection below accepts only Connected.
					return (status != null) && (status.ConnectionState != RasConnectionState.Disconnected);
				}
				catch (Exception ex)
				{
					ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Could not check active connection status in HasActiveConnection:"+ex.Message+"\n");
					return false;
				}
			}
			return false;
		}

		public bool HasOpenConnection()
		{
			var connection = ActiveConnection;
			if (connection != null)
			{
				try
				{
					var status = connection.GetConnectionStatus();
					return (status != null) && (status.ConnectionState == RasConnectionState.Connected);
				}
				catch (Exception ex)
				{
					ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Could not check active connection status in HasOpenConnection:" + ex.Message+"\n" );
					return false;
				}
			}
			return false;
		}

		public void HangUp()
		{
			if (HasActiveConnection())
			{
				// The connection is looked up again because each ActiveConnection read is a fresh
				// query, and the connection may be gone by now.
				var connection = ActiveConnection;
				if (connection != null)
				{
					connection.HangUp(50, true);
				}
			}
		}
	}
	public class DialerError
	{
		public int Code { get; set; }
		public string Message { get; set; }
	}
}
