/*
 * Runs the onboarding flow in one window. Four pages are hosted in frames, and storyboards from
 * the window's resources switch from landing to sign-in, then email verification, then
 * start-trial, as each page raises MoveNext. Each forward step pushes its storyboard onto a stack,
 * and Back pops the latest one and removes it to return to the previous page. The shared
 * SignUpModel feeds the error popup and is cleared on open, on close and in Reset. Finishing the
 * trial page raises SignedUpAccount with the model's User and Device under the keys "user" and
 * "device".
 */
namespace NorvoNia.Onboarding
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using NorvoNia.Onboarding.Models;
    using NorvoNia.ViewModel;

    public partial class OnboardingWindow : Window
    {
        public event EventHandler<EventArgs<IDictionary<string, object>>> SignedUpAccount;

        private LandingPage _landingPage;
        private SignInPage _signInPage;
        private EmailVerificationPage _emailVerificationPage;
        private StartTrialPage _startTrialPage;
        /// <summary>
        /// Holds the forward storyboards in the order they began; the top entry is the most recent
        /// step.
        /// </summary>
        private Stack storyBoardStack = new Stack();

        private Storyboard _switchToSignInPage;
        private Storyboard _switchToEmailVerificationPage;
        private Storyboard _switchToStartTrialPage;

        /// <summary>
        /// The window's own DataContext, separate from the SignUpModel used by the error popup.
        /// </summary>
        private NorvoNiaBaseViewModel model = new NorvoNiaBaseViewModel();

        public OnboardingWindow()
        {
            this.InitializeComponent();
            this.InitFrames();

            this.DataContext = model;
            this.ErrorPopup.DataContext = SignUpModel.Instance;

            // The model is a process-wide singleton, so values from an earlier window are cleared
            // before this one shows them.
            SignUpModel.Instance.Clear();

            this.Closing += OnboardingWindow_Closing;

            // Saved at once, so the flag is stored even if the window closes before onboarding
            // finishes.
            LocalStorage.Instance["did_present_onboarding"] = true;
            LocalStorage.Instance.Save();
            
            this.LocationChanged += (sender, args) =>
            {
                // Nudging HorizontalOffset by one and back makes WPF reposition the Popup, so it
                // follows the moved window instead of staying where it opened.
                var xOffset = ErrorPopup.HorizontalOffset;
                ErrorPopup.HorizontalOffset = xOffset + 1.0;
                ErrorPopup.HorizontalOffset = xOffset;
            };
        }

        private void OnboardingWindow_Closing(object sender, CancelEventArgs e)
        {
            SignUpModel.Instance.Clear();
            // Stops verification polling so that it does not continue after the window closes.
            if(_emailVerificationPage != null)
                _emailVerificationPage.StopPolling();
        }

        public void Reset()
        {
            // Removes every transition storyboard, whichever ones began, which clears the values
            // they animated.
            SignUpModel.Instance.Clear();
            this._signInPage.Reset();

            if(_switchToSignInPage!=null)
                this._switchToSignInPage.Remove();
            if (_switchToEmailVerificationPage != null)
                this._switchToEmailVerificationPage.Remove();
            if (_switchToStartTrialPage != null)
                this._switchToStartTrialPage.Remove();
        }

        /// <summary>
        /// Must run after InitializeComponent, because it uses the frames and resources created
        /// there. Each as-cast yields null if a resource is missing or of another type.
        /// </summary>
        public void InitFrames()
        {
            this._landingPage = this.FindResource("LandingPage") as LandingPage;
            this._signInPage = this.FindResource("SignInPage") as SignInPage;
            this._emailVerificationPage = this.FindResource("EmailVerificationPage") as EmailVerificationPage;
            this._startTrialPage = this.FindResource("StartTrialPage") as StartTrialPage;

            this.LandingFrame.Navigate(_landingPage);
            this.SignInFrame.Navigate(_signInPage);
            this.EmailVerificationFrame.Navigate(_emailVerificationPage);
            this.StartTrialFrame.Navigate(_startTrialPage);


            _switchToSignInPage = this.FindResource("SwitchToSignInPage") as Storyboard;
            _switchToEmailVerificationPage = this.FindResource("SwitchToEmailVerificationPage") as Storyboard;
            _switchToStartTrialPage = this.FindResource("SwitchToStartTrialPage") as Storyboard;


            // After the switch to sign-in completes, focus moves to the email field via
            // Util.SetTimeout with a delay of 1000.
            _switchToSignInPage.Completed += (sender, e) =>
            {
                Util.SetTimeout(() =>
                {
                    _signInPage.FocusEmail();
                }, 1000);
            };

            this._landingPage.MoveNext += (sender, e) => {
               // Each MoveNext step is queued on the UI dispatcher. It runs after the raising
               // handler returns, and the storyboard begins on the UI thread.
               Application.Current.Dispatcher.BeginInvoke(new Action(() =>
               {
                    ResetPopup();
                    storyBoardStack.Push(_switchToSignInPage);
                    _switchToSignInPage.Begin();
                }));
            };

            _switchToEmailVerificationPage.Completed += (s, a) =>
            {
                // Polling starts only once the switch animation completes, not when MoveNext
                // fires.
                _emailVerificationPage.StartPolling();
            };

            this._signInPage.MoveNext += (sender, e) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ResetPopup();
                    storyBoardStack.Push(_switchToEmailVerificationPage);
                    _switchToEmailVerificationPage.Begin();
                }));
            };

            this._emailVerificationPage.MoveNext += (sender, e) => {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ResetPopup();
                    storyBoardStack.Push(_switchToStartTrialPage);
                    _switchToStartTrialPage.Begin();
                }));
            };

            this._startTrialPage.MoveNext += (sender, e) => {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {   
                    // The final step pushes no storyboard. It only raises SignedUpAccount, and
                    // does nothing when no handler is attached.
                    if (this.SignedUpAccount != null)
                    {
                        var _args = new EventArgs<IDictionary<string, object>>(new Dictionary<string, object>() {
                            {"user", SignUpModel.Instance.User},
                            {"device", SignUpModel.Instance.Device}
                        });
                        this.SignedUpAccount(this, _args);
                    }
                }));
            };
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs OnboardingWindow_Closing, which clears the model and stops polling.
            this.Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // With an empty stack, as on the landing page, Back does nothing.
            if (storyBoardStack != null && storyBoardStack.Count > 0)
            {
                ResetPopup();
                var storyboard = (Storyboard)storyBoardStack.Pop();
                // Leaving the verification page stops its polling; moving forward again restarts it.
                if (storyboard == _switchToEmailVerificationPage)
                    _emailVerificationPage.StopPolling();
                // Removing the storyboard clears its animated values, which brings back the page
                // from before that step.
                storyboard.Remove();
            }
        }

        private void ResetPopup()
        {
            // Only HasValidationErrors is cleared; ValidationError keeps its last key.
            SignUpModel.Instance.HasValidationErrors = false;
        }

        private void CloseError_MouseUp(object sender, MouseButtonEventArgs e)
        {   
            ResetPopup();
        }
    }
}
