/*
 * Keeps user flags current in two ways. A timed poller asks the Api to update the current user's
 * flags and raises ReceivedUserFlags on the dispatcher when the reply message is "completed". The
 * static GetUserStatus limits how often on-demand server requests are made and falls back to the
 * locally stored flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using NorvoNia.Logging;
using NorvoNia.Pollers;

namespace NorvoNia
{
    public class UserStatusPoller : PollerClass, INotifyPropertyChanged
    {
        public event EventHandler<EventArgs<Api.LoginUserFlags>> ReceivedUserFlags;
        private void OnReceivedUserFlags(Api.LoginUserFlags loginUserFlags)
        {
            EventHandler<EventArgs<Api.LoginUserFlags>> handler = ReceivedUserFlags;
            if (handler != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    handler(this, new EventArgs<Api.LoginUserFlags>(loginUserFlags));
                }));
            }
        }

        public UserStatusPoller(double intervalMS) 
            : base(intervalMS) { }

        protected override void ExecutePoll()
        {
            WaitingForResponse = true;

            ZenDebugger.Log("User status poller timer elapsed. Calling UpdateCurrentUserFlags");
            Api.Instance.UpdateCurrentUserFlags(UpdateCurrentUserFlags_Callback);
        }


        private void UpdateCurrentUserFlags_Callback(string error_message, Api.LoginUserFlags loginUserFlags, NorvoNia.Model.NorvoNiaLocation[] locations)
        {
            WaitingForResponse = false;

            ZenDebugger.Log(string.Format("Received UserFlags Update. Message: {0}\nUser Flags:{1}", error_message, loginUserFlags));

            // Only the "completed" message counts as success, and the timer restarts either way.
            if (error_message == "completed")
            {
                OnReceivedUserFlags(loginUserFlags);
            }

            Start();
        }


        /// <summary>
        /// Static lock and timestamp list shared by every caller, recording when GetUserStatus
        /// contacted the server.
        /// </summary>
        private static object getUserStatusLock = new object();
        private static List<DateTime> userStatusCalls = new List<DateTime>();
        public static void GetUserStatus(Action<Api.LoginUserFlags> callback)
        {
            // Allows at most three server requests in a rolling three-minute window. With calls at
            // 0:00, 0:30 and 1:00, a call at 2:00 counts three and gets the stored flags
            // synchronously inside the lock. A call at 3:20 counts two (0:30 and 1:00) and goes to
            // the server.
            DateTime referenceCallTimestamp = DateTime.Now.AddMinutes(-3);
            lock (getUserStatusLock)
            {
                if (userStatusCalls.ToArray().Count(a => a > referenceCallTimestamp) < 3)
                {
                    userStatusCalls.Add(DateTime.Now);
                    Api.Instance.UpdateCurrentUserFlags((string msg, Api.LoginUserFlags loginUserFlags, NorvoNia.Model.NorvoNiaLocation[] locations) =>
                    {
                        // The reply message is not checked, so the callback gets the flags
                        // argument as the Api passes it.
                        callback(loginUserFlags);
                    });
                }
                else
                {
                    callback(LocalStorage.Instance.UserFlags);
                }

                // Drops timestamps older than the window so the list stays small.
                userStatusCalls.RemoveAll(a => a < referenceCallTimestamp);
            }
        }
    }
}
