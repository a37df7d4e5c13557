/*
 * Bindable holder for the byte counts and the duration of the current VPN connection. Each setter
 * stores its value and raises PropertyChanged with its own property name, even when the value is
 * unchanged. The controller overwrites all three every second, so listeners get three
 * notifications per poll.
 */
using System;
using System.ComponentModel;

namespace NorvoNia.Vpn
{
    public class VpnStatistics : INotifyPropertyChanged
    {
        private long _BytesTransmitted;
        private long _BytesReceived;
        private TimeSpan _ConnectionDuration;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public long BytesTransmitted
        {
            get
            {
                return _BytesTransmitted;
            }
            set
            {
                _BytesTransmitted = value;
                OnPropertyChanged("BytesTransmitted");
            }
        }

        public long BytesReceived
        {
            get
            {
                return _BytesReceived;
            }
            set
            {
                _BytesReceived = value;
                OnPropertyChanged("BytesReceived");
            }
        }

        public TimeSpan ConnectionDuration
        {
            get
            {
                return _ConnectionDuration;
            }
            set
            {
                _ConnectionDuration = value;
                OnPropertyChanged("ConnectionDuration");
            }
        }
    }
}
