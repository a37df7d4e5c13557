// Stand-in for the DotRas library (Windows RAS), which is not served: keeps phonebooks and connections in memory for this process.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace DotRas
{
    public enum RasConnectionState
    {
        OpenPort,
        PortOpened,
        ConnectDevice,
        DeviceConnected,
        AllDevicesConnected,
        Authenticate,
        Authenticated,
        Connected,
        Disconnected
    }

    public class RasException : Exception
    {
        internal const int InvalidHandle = 6;
        internal const int EntryNotFound = 623;
        internal const int AuthenticationFailure = 691;

        internal RasException(int errorCode)
            : base(MessageFor(errorCode))
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }

        /// <summary>
        /// Three codes have fixed English texts here and any other code gives "RAS error N.",
        /// whereas DotRas takes the message for every code from Windows.
        /// </summary>
        internal static string MessageFor(int errorCode)
        {
            switch (errorCode)
            {
                case InvalidHandle:
                    return "The handle is invalid.";
                case EntryNotFound:
                    return "The system could not find the phone book entry for this connection.";
                case AuthenticationFailure:
                    return "The remote connection was denied because the user name and password combination you provided is not recognized.";
                default:
                    return "RAS error " + errorCode + ".";
            }
        }
    }

    public sealed class StateChangedEventArgs : EventArgs
    {
        internal StateChangedEventArgs(RasConnectionState state, int errorCode)
        {
            State = state;
            ErrorCode = errorCode;
            ErrorMessage = errorCode == 0 ? null : RasException.MessageFor(errorCode);
        }

        public RasConnectionState State { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    public sealed class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DialCompletedEventArgs(RasHandle handle, Exception error, bool cancelled)
            : base(error, cancelled, null)
        {
            Handle = handle;
            Connected = handle != null;
        }

        public RasHandle Handle { get; private set; }
        public bool Connected { get; private set; }
    }

    /// <summary>
    /// Dials a phone book entry on a worker thread, stepping through the connection states. The dial
    /// fails with 623 when the entry is not in the phone book and with 691 when the user name or
    /// password is empty (no user credentials are ever stored here, so AllowUseStoredCredentials
    /// cannot supply them).
    /// </summary>
    public sealed class RasDialer
    {
        /// <summary>
        /// Each state comes after a fixed 100 ms wait, so a dial that passes every check reports
        /// Connected after about 700 ms (seven steps), unlike a real dial, whose timing depends on
        /// the device and the server.
        /// </summary>
        private const int StepMilliseconds = 100;

        private static readonly RasConnectionState[] steps =
        {
            RasConnectionState.OpenPort, RasConnectionState.PortOpened, RasConnectionState.ConnectDevice,
            RasConnectionState.DeviceConnected, RasConnectionState.AllDevicesConnected,
            RasConnectionState.Authenticate, RasConnectionState.Authenticated
        };

        private readonly object sync = new object();
        private Dial current;

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;
        public event EventHandler<ErrorEventArgs> Error;

        public bool IsBusy
        {
            get
            {
                lock (sync)
                {
                    return current != null;
                }
            }
        }

        public bool AllowUseStoredCredentials { get; set; }
        public string EntryName { get; set; }
        /// <summary>The user phone book when null.</summary>
        public string PhoneBookPath { get; set; }
        public NetworkCredential Credentials { get; set; }
        /// <summary>Milliseconds the dial may take; zero or less waits without limit.</summary>
        public int Timeout { get; set; }

        public void DialAsync()
        {
            Dial dial = new Dial();
            dial.EntryName = EntryName;
            dial.PhoneBookPath = PhoneBookPath ?? RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
            dial.UserName = Credentials == null ? null : Credentials.UserName;
            dial.Password = Credentials == null ? null : Credentials.Password;
            dial.Timeout = Timeout;
            dial.Thread = new Thread(() => Run(dial));
            dial.Thread.IsBackground = true;
            dial.Thread.Name = "RasDialer";
            lock (sync)
            {
                if (current != null)
                {
                    throw new InvalidOperationException("A dial is already in progress.");
                }
                current = dial;
            }
            dial.Thread.Start();
        }

        /// <summary>Ends a running dial as cancelled; returns once IsBusy is false (unless called from a dial event).</summary>
        public void DialAsyncCancel()
        {
            Dial dial;
            lock (sync)
            {
                dial = current;
                if (dial == null)
                {
                    return;
                }
                dial.Cancel.Set();
            }
            if (Thread.CurrentThread != dial.Thread)
            {
                dial.Done.WaitOne();
            }
        }

        private void Run(Dial dial)
        {
            try
            {
                Stopwatch clock = Stopwatch.StartNew();
                foreach (RasConnectionState state in steps)
                {
                    if (dial.Cancel.WaitOne(StepMilliseconds))
                    {
                        Finish(dial, null, null, true);
                        return;
                    }
                    // The limit is checked only between states; for example, with Timeout 250 the
                    // check after the third wait (about 300 ms) fails the dial. The stub reports
                    // this as a TimeoutException in the completion error, whereas DotRas flags it
                    // with TimedOut on DialCompletedEventArgs, a property this stub lacks.
                    if (dial.Timeout > 0 && clock.ElapsedMilliseconds > dial.Timeout)
                    {
                        Finish(dial, null, new TimeoutException("The dial did not finish within " + dial.Timeout + " ms."), false);
                        return;
                    }
                    int errorCode = 0;
                    if (state == RasConnectionState.OpenPort && RasState.FindEntry(dial.PhoneBookPath, dial.EntryName) == null)
                    {
                        errorCode = RasException.EntryNotFound;
                    }
                    else if (state == RasConnectionState.Authenticate && (string.IsNullOrEmpty(dial.UserName) || string.IsNullOrEmpty(dial.Password)))
                    {
                        errorCode = RasException.AuthenticationFailure;
                    }
                    OnStateChanged(new StateChangedEventArgs(state, errorCode));
                    if (errorCode != 0)
                    {
                        Finish(dial, null, new RasException(errorCode), false);
                        return;
                    }
                }

                RasConnection connection = null;
                lock (sync)
                {
                    // A cancel that arrives after this point is too late: the connection is up.
                    if (!dial.Cancel.WaitOne(0))
                    {
                        connection = RasConnection.Connect(dial.PhoneBookPath, dial.EntryName);
                    }
                }
                if (connection == null)
                {
                    Finish(dial, null, null, true);
                    return;
                }
                OnStateChanged(new StateChangedEventArgs(RasConnectionState.Connected, 0));
                Finish(dial, connection.Handle, null, false);
            }
            catch (Exception ex)
            {
                // An exception thrown by an event handler ends up here.
                EventHandler<ErrorEventArgs> handler = Error;
                if (handler != null)
                {
                    handler(this, new ErrorEventArgs(ex));
                }
                if (!dial.Finished)
                {
                    Finish(dial, null, ex, false);
                }
            }
        }

        /// <summary>Clears IsBusy, releases DialAsyncCancel and raises DialCompleted.</summary>
        private void Finish(Dial dial, RasHandle handle, Exception error, bool cancelled)
        {
            lock (sync)
            {
                if (current == dial)
                {
                    current = null;
                }
            }
            dial.Finished = true;
            dial.Done.Set();
            EventHandler<DialCompletedEventArgs> handler = DialCompleted;
            if (handler != null)
            {
                handler(this, new DialCompletedEventArgs(handle, error, cancelled));
            }
        }

        private void OnStateChanged(StateChangedEventArgs e)
        {
            EventHandler<StateChangedEventArgs> handler = StateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private sealed class Dial
        {
            internal readonly ManualResetEvent Cancel = new ManualResetEvent(false);
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal string EntryName;
            internal string PhoneBookPath;
            internal string UserName;
            internal string Password;
            internal int Timeout;
            internal Thread Thread;
            internal bool Finished;
        }
    }
}
