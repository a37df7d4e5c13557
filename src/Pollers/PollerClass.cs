namespace NorvoNia.Pollers
{
    using System;
    using System.Configuration;
    using System.ComponentModel;
    using System.Timers;
    using System.Windows;

    /// <summary>
    /// Generic poller base class - every poller will be a subclass
    /// </summary>
    public abstract class PollerClass : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// One-shot timer (AutoReset is false), so each Start gives a single poll; a subclass must
        /// call Start again to keep polling.
        /// </summary>
        private Timer _timer;
        private bool _waitingForResponse;
        #endregion Fields

        #region Methods
        /// <summary>
        /// Do your actual polling here.
        /// </summary>
        protected abstract void ExecutePoll();

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on the UI dispatcher because polls run on timer threads; handlers
        /// always run asynchronously, after this method returns.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            // Copying to a local first means an unsubscribe between the check and the call cannot
            // cause a null call.
            if (handler != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                new Action(delegate ()
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }), null);
            }
        }

        #endregion Methods
        #region Properties
        public bool WaitingForResponse
        {
            get { return _waitingForResponse; }
            // Raises PropertyChanged only on a real change, so repeated sets of the same value
            // stay silent.
            set { if (_waitingForResponse != value) { _waitingForResponse = value; OnPropertyChanged("WaitingForResponse"); } }
        }
        #endregion Properties

        public PollerClass(double intervalMS)
        {
            //the below will override the poller interval if it's there
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["API_POLLER_INTERVAL"]))
            {
                int intervalSeconds = -1;
                // A non-numeric, zero or negative value leaves intervalSeconds at or below zero, so the
                // caller's interval is kept.
                Int32.TryParse(ConfigurationManager.AppSettings["API_POLLER_INTERVAL"], out intervalSeconds);
                if (intervalSeconds > 0)
                {
                    // The setting is in seconds: "5" gives 5000 ms. A value above about 2,147,483
                    // overflows the int product.
                    intervalMS = intervalSeconds * 1000;
                }
            }
            //Setup timer with interval
            this._timer = new Timer(intervalMS);
            //Setup tick event
            this._timer.Elapsed += new ElapsedEventHandler(this.Timer_Elapsed);
            this._timer.AutoReset = false;
        }

        //Timer tick event
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Set before ExecutePoll so bindings see the request as in flight; nothing here clears
            // it.
            WaitingForResponse = true;
            //Do the actual polling
            this.ExecutePoll();
        }

        public void Start()
        {
            this._timer.Start();
        }

        public void Stop()
        {
            this._timer.Stop();
        }
    }
}
