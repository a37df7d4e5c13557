using NETWORKLIST;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Timers;
using NorvoNia.Logging;

namespace NorvoNia.Vpn
{
	public class InternetConnectivityEventArgs
	{
		private bool _hasInternetConnection;

		public InternetConnectivityEventArgs(bool hasInternetConnection)
		{
			_hasInternetConnection = hasInternetConnection;
		}

		/// <summary>
		/// Returns whether there is an internet connection
		/// </summary>
		public bool HasInternetConnection { get { return _hasInternetConnection; } }
	}

	/// <summary>
	/// The InternetConnectivityMonitor class
	/// </summary>
	public class InternetConnectivityMonitor : INetworkListManagerEvents
	{
		/// <summary>
		/// The InternetConnectivityEventHandler delegate
		/// </summary>
		public delegate void InternetConnectivityEventHandler(object sender, InternetConnectivityEventArgs args);

		/// <summary>
		/// A loss is reported only after it has lasted this long, in milliseconds. Regaining the
		/// connection is reported at once. IncreaseTolerance can lengthen this delay for a while.
		/// </summary>
		private const int INTERNET_DISCONNECTED_TIMER = 1000;

		private IConnectionPoint _connectionPoint;

		private int _pdwCookie;
		/// <summary>
		/// Both flags start true, so being offline at construction raises an event straight away.
		/// </summary>
		private bool _hasInternetConnection = true;
		/// <summary>
		/// The candidate holds the latest raw reading, while _hasInternetConnection holds the state
		/// that has been reported.
		/// </summary>
		private bool _hasInternetConnectionCandidate = true;
		private Timer delayTimer;
		private INetworkListManager networkListManager;
		private Timer resetToleranceTimer;

		object lockThis = new object();

		public event InternetConnectivityEventHandler InternetConnectivityEvent;

		/// <summary>
		///     InternetConnectivityMonitor  constructor
		/// </summary> 
		public InternetConnectivityMonitor()
		{
			delayTimer = new Timer(INTERNET_DISCONNECTED_TIMER);
			delayTimer.Elapsed += DelayTimer_Elapsed;
			// The timer fires once per Start. On elapse, connectivity is re-read a single time.
			delayTimer.AutoReset = false;

			resetToleranceTimer = new Timer();
			resetToleranceTimer.AutoReset = false;
			resetToleranceTimer.Elapsed += ResetTimer_Elapsed;

			networkListManager = new NetworkListManager();

			//Set initial connection state
			SetInternetConnectionState(networkListManager.IsConnectedToInternet);

			var connectionPointContainer = (IConnectionPointContainer)networkListManager;
			var guid = typeof(INetworkListManagerEvents).GUID;
			// This only finds the event source. Notifications begin when Register is called.
			connectionPointContainer.FindConnectionPoint(ref guid, out _connectionPoint);
		}

		/// <summary>
		///   Returns Internetconnection state
		/// </summary>
		public bool HasInternetConnection
		{
			get { return _hasInternetConnection; }
		}

		private bool HasInternetConnectionCandidate
		{
			get { return _hasInternetConnectionCandidate; }
			set
			{
				lock (lockThis)
				{
					if (_hasInternetConnectionCandidate != value)
					{
						ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Changing internet connectivity to " + value);
						_hasInternetConnectionCandidate = value;
						// Example: the reported state is true and a reading of false arrives, so
						// the 1000 ms timer starts. If true comes back within that time, the
						// candidate matches the reported state again, the timer is stopped, and no
						// event is raised.
						if (_hasInternetConnectionCandidate != _hasInternetConnection)
						{
							// Update the internet connection state after the delayTimer has elapsed.
							if (!_hasInternetConnectionCandidate)
							{
								delayTimer.Start();
							}
							else
							{
								delayTimer.Stop();
								SetInternetConnectionState(_hasInternetConnectionCandidate);
							}
						}
						else
						{
							delayTimer.Stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates a flag that indicates whether the computer has Internet connectivity
		/// based on the connectivity constants defined by Windows network interface applications.
		/// </summary>
		/// <param name="newConnectivity"></param>
		private void UpdateConnectivityFlag(NLM_CONNECTIVITY? newConnectivity = null)
		{
			try
			{
				if (!newConnectivity.HasValue)
				{
					newConnectivity = networkListManager.GetConnectivity();
				}

				// Either an IPv4 or an IPv6 internet flag counts as internet. Local or subnet-only
				// connectivity counts as none.
				if (((newConnectivity.Value & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) == 0)
					&& ((newConnectivity.Value & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) == 0))
				{
					HasInternetConnectionCandidate = false;
				}
				else
				{
					HasInternetConnectionCandidate = true;
				}
			}
			catch
			{
				//Ignore
			}
		}

		private void DelayTimer_Elapsed(Object sender, ElapsedEventArgs e)
		{
			lock (lockThis)
			{
				// The connectivity is re-read, so a loss is reported only if it still holds after
				// the delay. The setter's own lock on the same object re-enters on this thread.
				this.UpdateConnectivityFlag();
				if (!HasInternetConnectionCandidate)
				{
					SetInternetConnectionState(HasInternetConnectionCandidate);
				}
			}
		}

		/// <summary>
		/// Registers the network address change event
		/// </summary>
		/// <returns>true if success false otherwise</returns>
		public bool Register()
		{
			try
			{
				// Unregister needs the cookie returned here. COM failures are reported as false.
				_connectionPoint.Advise(this, out _pdwCookie);
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}

		/// <summary>
		/// Unregisters the network address change event
		/// </summary>
		/// <returns>true if success false otherwise</returns>
		public bool Unregister()
		{
			try
			{
				_connectionPoint.Unadvise(_pdwCookie);
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}

		#region Implementation of INetworkListManagerEvents

		/// <summary>
		/// Called when the connectivity of the network changes.
		/// </summary>
		/// <param name="newConnectivity">NLM_CONNECTIVITY new connectivity</param>
		public void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity)
		{
			UpdateConnectivityFlag(newConnectivity);
		}

		#endregion

		private void OnInternetConnectivityEvent(bool hasInternetConnection)
		{
			var handler = InternetConnectivityEvent;
			if (handler != null)
			{
				// Subscribers are called on the UI dispatcher, which requires Application.Current
				// to be set.
				System.Windows.Application.Current.Dispatcher.BeginInvoke(
					new Action(() => { handler(this, new InternetConnectivityEventArgs(hasInternetConnection)); }));
			}
		}

		private void SetInternetConnectionState(bool value)
		{
			if (value != _hasInternetConnection)
			{
				// The candidate is also synced, so later readings are compared against the new
				// state.
				_hasInternetConnectionCandidate = value;
				_hasInternetConnection = value;

				OnInternetConnectivityEvent(_hasInternetConnection);
			}
		}

		private void ResetDelayTimerInterval(int interval)
		{
			lock (lockThis)
			{
				// The timer is restarted only if it was already running, so a new interval alone
				// never starts a countdown. A restart begins the full new interval.
				bool timerInitiallyActive = delayTimer.Enabled;

				// Stop to make sure no elapse events happen in meanwhile.
				if (timerInitiallyActive)
				{
					delayTimer.Stop();
				}
				delayTimer.Interval = interval;
				if (timerInitiallyActive)
				{
					delayTimer.Start();
				}
			}
		}

		/// <summary>
		/// Resets the tolerance of having a connection that has no internet.
		/// </summary>
		public void ResetTolerance()
		{
			// Skipped when the interval is already the default, so there is no needless restart or
			// log entry.
			if (delayTimer.Interval != INTERNET_DISCONNECTED_TIMER)
			{
				ZenDebugger.Log("Resetting no internet tolerance...");
				ResetDelayTimerInterval(INTERNET_DISCONNECTED_TIMER);
			}
		}

		/// <summary>
		/// Increases the tolerance of having a connection that has no internet.
		/// </summary>
		/// <param name="thresholdMilliseconds">The interval in milliseconds.</param>
		public void IncreaseTolerance(int thresholdMilliseconds = 20000)
		{
			// Example: IncreaseTolerance() sets the delay to 20000 ms and arms the reset timer for
			// 20000 ms. After that the delay returns to 1000 ms. Calling it again starts a new
			// full window.
			if (delayTimer != null)
			{
				ZenDebugger.Log("Increasing no internet tolerance...");
				ResetDelayTimerInterval(thresholdMilliseconds);

				// Reset the increased tolerance if set.
				if (resetToleranceTimer.Enabled)
				{
					resetToleranceTimer.Stop();
				}
				resetToleranceTimer.Interval = thresholdMilliseconds;
				resetToleranceTimer.Start();
			}
		}

		private void ResetTimer_Elapsed(Object sender, ElapsedEventArgs e)
		{
			ResetTolerance();
		}

	}
}
