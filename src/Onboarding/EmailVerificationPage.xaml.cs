/*
 * Email-verification step of onboarding: the page binds to the shared SignUpModel, polls the
 * user's status and lets the user ask for the validation email again. The host must call
 * StartPolling, because the constructor only creates the poller. Once a poll reports the user as
 * both verified and premium, polling stops, the results are written into SignUpModel.Instance, and
 * MoveNext is raised to advance the flow.
 */
namespace NorvoNia.Onboarding
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using static NorvoNia.Api;
    using NorvoNia.Onboarding.Models;

    public partial class EmailVerificationPage : Page
    {
        public EventHandler MoveNext;

        UserStatusPoller _userStatusPoller;
        /// <summary>
        /// The same 3000 ms value is both the poll interval and the delay before the resend button
        /// comes back.
        /// </summary>
        const int USER_POLLER_INTERVAL = 3000;

        public EmailVerificationPage()
        {
            InitializeComponent();
            this.DataContext = SignUpModel.Instance;

            // Created but not started here, so no poll runs until StartPolling is called.
            _userStatusPoller = new UserStatusPoller(USER_POLLER_INTERVAL);
            _userStatusPoller.ReceivedUserFlags += this._userStatusPoller_ReceivedUserFlags;
        }

        private void _userStatusPoller_ReceivedUserFlags(object sender, EventArgs<LoginUserFlags> e)
        {
            // Both flags are required; a verified user without premium keeps the page polling.
            if (e.Argument.IsVerified && e.Argument.IsPremium)
            {
                // Polling is stopped before the model is updated and MoveNext is raised.
                StopPolling();
                SignUpModel.Instance.User["is_premium"] = true;
                SignUpModel.Instance.User["is_verified"] = true;
                SignUpModel.Instance.User["premium_expires_at"] = e.Argument.PremiumExpiresAt;
                SignUpModel.Instance.DaysOfTrial = e.Argument.DaysOfPremium;

                // With no subscriber the model is still updated but the page stays.
                if (this.MoveNext != null)
                {
                    this.MoveNext(this, EventArgs.Empty);
                }
            }
        }

        private void ResendButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the button while the request is in flight blocks a second resend until the
            // timeout below restores it.
            sendingEmail.Visibility = Visibility.Visible;
            spinner.Visibility = Visibility.Visible;
            stoppedSpinner.Visibility = Visibility.Hidden;
            ResendButton.Visibility = Visibility.Hidden;

            Api.Instance.ResendValidationEmail((success, message) => {
                // The API callback touches controls, so its work is queued onto the UI dispatcher.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(delegate ()
                    {
                    // Delegate: the email request failed
                    if (!success)
                        {
                            // Only failure flags an error; the status icon and the button reset
                            // follow either way.
                            SignUpModel.Instance.ValidationError = SignUpModel.ValidationErrorStates.NetworkError;
                            SignUpModel.Instance.HasValidationErrors = true;
                        }

                    // Show status icon
                    stoppedSpinner.Visibility = Visibility.Visible;
                        spinner.Visibility = Visibility.Hidden;

                    // In 3s disable send email modal and state
                    Util.SetTimeout(() => {
                            // Runs 3000 ms after the response, returning the page to its idle
                            // state.
                            sendingEmail.Visibility = Visibility.Hidden;
                            ResendButton.Visibility = Visibility.Visible;
                        }, USER_POLLER_INTERVAL);
                    }));
            });
        }

        private void Waiting(Action callback)
        {
            Thread.Sleep(2500);
            callback();
        }

        public void StartPolling()
        {
            if (_userStatusPoller != null)
            {
                _userStatusPoller.Start();
            }
        }

        public void StopPolling()
        {
            if (_userStatusPoller != null)
            {
                _userStatusPoller.Stop();
            }
        }
    }
}
