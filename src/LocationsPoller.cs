/*
 * Periodically asks the Api singleton to refresh locations and passes the locations held in local
 * storage to subscribers on the WPF dispatcher. ExecutePoll marks the poller as waiting and starts
 * the request. The callback clears that flag, raises ReceivedLocations only when the error message
 * is null, and then restarts the timer.
 */
using System;
using System.ComponentModel;
using System.Timers;
using NorvoNia.Logging;
using NorvoNia.Model;
using NorvoNia.Pollers;

namespace NorvoNia
{
    public class LocationsPoller : PollerClass, INotifyPropertyChanged
    {
        public event EventHandler<EventArgs<NorvoNiaLocation[]>> ReceivedLocations;
        private void OnReceivedLocations(NorvoNiaLocation[] locations)
        {
            // The delegate is copied before the null check so the check and the call see the same
            // subscribers; BeginInvoke queues the call, so handlers run later on the UI thread.
            EventHandler<EventArgs<NorvoNiaLocation[]>> handler = ReceivedLocations;
            if (handler != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    handler(this, new EventArgs<NorvoNiaLocation[]>(locations));
                }));
            }
        }

        public LocationsPoller(double intervalMS)
            : base(intervalMS) { }

        protected override void ExecutePoll()
        {
            this.WaitingForResponse = true;

            ZenDebugger.Log("Locations poller timer elapsed. Calling RefreshLocations.");
            Api.Instance.RefreshLocations(RefreshLocations_Callback);
        }


        private void RefreshLocations_Callback(bool success, string error_message, NorvoNiaLocation[] locations)
        {
            this.WaitingForResponse = false;

            ZenDebugger.Log("Locations poller callback RefreshLocations received.");

            if (error_message == null)
            {
                // Publishes the array stored under "locations"; the as cast gives subscribers null
                // if that entry is missing or holds another type.
                OnReceivedLocations(LocalStorage.Instance["locations"] as NorvoNiaLocation[]);
            }

            // Runs after every response, failed ones included, so polling continues.
            this.Start();
        }
    }
}
