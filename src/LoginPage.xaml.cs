/*
 * Runs a login form with four modes (Login, ResetPassword, ActivateTrial, PremiumExpired), and one
 * submit button does a different job in each: log in, request a password reset, resend the
 * verification email, or open the premium upgrade link. Each change of mode plays a storyboard
 * from the page resources, updates the view model, and calls ChangeStateTo, which raises
 * StateChanged. A login is checked locally, sent to the API, and handled in LogIn_Callback
 * according to the premium and verified flags it returns. An unverified user waits in
 * ActivateTrial while a poller rechecks the flags. Success, whether from the callback or from the
 * poller, ends in CleanUpAndRaiseSuccessfulLogin, which raises LoginSuccessful.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Text.RegularExpressions;
using NorvoNia.Localization;

namespace NorvoNia
{
    public partial class LoginPage
    {
        /// <summary>
        /// Raised when a login or a status poll reports a premium account, carrying the flags
        /// stored in _lastLoginUserFlags.
        /// </summary>
        public event EventHandler<EventArgs<Api.LoginUserFlags>> LoginSuccessful;
        public event EventHandler SignUpRequested;
        /// <summary>
        /// Set as DataContext, so its button, label, error and textbox states drive what the page
        /// shows.
        /// </summary>
        public ViewModel.LoginViewModel model = new ViewModel.LoginViewModel();
        public enum State {Login, ResetPassword, ActivateTrial, PremiumExpired}
        public event EventHandler<EventArgs<State>> StateChanged;

        private const String _emailPlaceHolder = "Email";
        /// <summary>
        /// Current mode, which decides what submit and Enter do and which forward storyboard
        /// GotoLogin removes.
        /// </summary>
        private State _state;

        /// <summary>
        /// Flags from the latest login reply or poll result. LogIn resets them to null before each
        /// request.
        /// </summary>
        private Api.LoginUserFlags _lastLoginUserFlags;
        /// <summary>
        /// Set just before the login request is sent. It is reset by an error or non-premium reply,
        /// or, for premium users, only when the success animation completes. LogIn returns early
        /// while it is set, so repeated clicks or Enter presses send no duplicate requests.
        /// </summary>
        private bool _loginIsInProgress = false;

        private Storyboard _loadingAnimation;
        private Storyboard _successAnimation;
        private Storyboard _transitToPasswordReset;
        private Storyboard _transitToLoginFromForgotPassword;
        private Storyboard _transitToLoginFromUnverifiedUser;
        private Storyboard _transitToUnverifiedUser;
        private Storyboard _transitToPremiumExpired;
        private Storyboard _transitToLoginFromPremiumExpired;

        private Storyboard _showErrorStoryBoard;
        private Storyboard _showErrorStoryBoard_FromChangeEmail;

        private UserStatusPoller _userStatusPoller;

        public LoginPage()
        {
            InitializeComponent();

            // begin settings initial state
            _state = State.Login;
            _loadingAnimation = FindResource("LoadingAnimation") as Storyboard;
            _successAnimation = FindResource("SuccessAnimation") as Storyboard;
            _transitToPasswordReset = FindResource("TransitToPasswordReset") as Storyboard;
            // These Completed handlers are attached once here and fire on every later run of the
            // storyboard.
            _transitToPasswordReset.Completed += TransitToPasswordReset_Finish;
            _transitToLoginFromForgotPassword = FindResource("TransitToLoginFromForgotPassword") as Storyboard;
            _transitToLoginFromForgotPassword.Completed += TransitToLogin_Completed;
            _transitToUnverifiedUser = FindResource("TransitToUnverifiedUser") as Storyboard;
            _transitToLoginFromUnverifiedUser = FindResource("TransitToLoginFromUnverifiedUser") as Storyboard;
            _transitToPremiumExpired = FindResource("TransitToPremiumExpired") as Storyboard;
            _transitToLoginFromPremiumExpired = FindResource("TransitToLoginFromPremiumExpired") as Storyboard;
            _showErrorStoryBoard = FindResource("ShowErrorStoryBoard") as Storyboard;
            _showErrorStoryBoard_FromChangeEmail = FindResource("ShowErrorStoryBoard_FromChangeEmail") as Storyboard;

            // The poller is only started in LogIn_Callback for an unverified user. It is stopped
            // when it reports premium or when GotoLogin leaves ActivateTrial.
            _userStatusPoller = new UserStatusPoller(Api.POLL_USER_INTERVAL);
            _userStatusPoller.ReceivedUserFlags += UserStatusPoller_ReceivedUserFlags;
            _userStatusPoller.PropertyChanged += UserStatusPoller_PropertyChanged;
            // end initial state

            DataContext = model;
        }

        /// <summary>
        /// Shows the loading animation while a poll request is waiting for its response and removes
        /// it when the response arrives.
        /// </summary>
        private void UserStatusPoller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WaitingForResponse")
            {
                if (_userStatusPoller.WaitingForResponse)
                {
                    _loadingAnimation.Begin();
                }
                else
                {
                    _loadingAnimation.Remove();
                }
            }
        }

        /// <summary>
        /// StateChanged is raised only on a real change, so a GotoLogin call made while already in
        /// Login notifies nobody.
        /// </summary>
        private void ChangeStateTo(State newState)
        {
            if (_state != newState)
            {
                _state = newState;
                OnStateChanged(newState);
            }
        }
        
        private void OnStateChanged(State newState)
        {
            // Copying the delegate to a local before the null check means an unsubscribe that
            // happens between the check and the call cannot cause a null invocation.
            EventHandler<EventArgs<State>> handler = StateChanged;

            if (handler != null)
            {
                handler(this, new EventArgs<State>(newState));
            }
        }

        private void PBPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LogIn();
            }
        }

        private void BTSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (_state == State.Login)
            {
                LogIn();
            }
            else if (_state == State.ResetPassword)
            {
                ResetPassword();
            }
            else if (_state == State.ActivateTrial)
            {
                SendActivationEmail();
            }
            else if (_state == State.PremiumExpired)
            {
                UpgradeToPremium();
            }
        }

        private void UpgradeToPremium()
        {
            Api.OpenUrl(ExternalLinks.ExtendPremiumLink);
        }

        /// <summary>
        /// The loading animation covers the request. On success, the label and button switch to the
        /// sent and resend states, so pressing the same button sends the email again. On failure,
        /// the returned code is shown as an error.
        /// </summary>
        private void SendActivationEmail()
        {
            _loadingAnimation.Begin();

            Api.Instance.ResendValidationEmail(
                (bool success, String message_code) =>
                {
                    _loadingAnimation.Remove();

                    if (success)
                    {
                        model.ConfirmEmailLabelState = ViewModel.LoginViewModel.ConfirmEmailLabelStates.VerificationEmailSent;
                        model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.ResendVerificationLink;
                    }
                    else
                    {
                        DisplayErrorMessage(message_code);
                    }
                }
            );
        }

        private void ResetPassword()
        {
            // Text made only of spaces counts as empty, so no request is sent and the email box is
            // flagged.
            if (TBEmail.Text.Trim().Length == 0)
            {
                DisplayErrorMessage(ViewModel.LoginViewModel.ErrorMessageStates.EnterEmail);
                model.UsernameTextboxInvalid = true;

                return;
            }


            _loadingAnimation.Begin();

            Api.Instance.ResetPassword(TBEmail.Text, ResetPassword_Callback);
        }

        /// <summary>
        /// The "account_not_premium" code opens a modal OK/Cancel box instead of showing inline
        /// text. Choosing OK opens the upgrade link and shuts the application down. Any other code
        /// is stored in ErrorMessageState, and the error storyboard that suits the current layout
        /// is played.
        /// </summary>
        private void DisplayErrorMessage(String errorCode)
        {
            if (errorCode == "account_not_premium")
            {


                string upgradeNowLabel = ViewModel.LoginViewModel.ErrorMessageStates.UpgradePremium;

                if (
                    MessageBox.Show(Util.AsString(TranslationByMarkupExtension.TranslationManager.Instance.Translate(upgradeNowLabel), upgradeNowLabel),
                        "NorvoNia",
                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Api.OpenUrl(ExternalLinks.ExtendPremiumLink);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                model.ErrorMessageState = errorCode;

                if (_state == State.ResetPassword)
                {
                    _showErrorStoryBoard_FromChangeEmail.Begin();
                }
                else
                {
                    _showErrorStoryBoard.Begin(); 
                }
            }
        }

        /// <summary>
        /// On "completed", the message is shown while _state is still ResetPassword, and
        /// GotoLogin(false) keeps it. TransitToLogin_Completed then sees that ErrorMessageState is
        /// not None and replays the message on the login layout.
        /// </summary>
        private void ResetPassword_Callback(String apiStatusCode)
        {
            if (apiStatusCode == "completed")
            {
                PBPassword.Password = "";
                _successAnimation.Begin(); 
                DisplayErrorMessage(ViewModel.LoginViewModel.ErrorMessageStates.ResetLink);
                GotoLogin(false);
            }
            else
            {
                _loadingAnimation.Remove();
                model.UsernameTextboxInvalid = true;
                DisplayErrorMessage(apiStatusCode); 
            }
        }

        private void UpdateAccountWithPromoCampaignInfo(String status, bool success)
        {
            if (success)
            {
                // Replaces the "NeedPartnerId" marker that LogIn_Callback checks, so the partner
                // id is sent on each login until one update succeeds.
                LocalStorage.Instance["CampaignRegistrationStatus"] = "PartnerIdSet";
                LocalStorage.Instance.Save();
            }
        }

        private void LogIn_Callback(String loginStatusCode, Api.LoginUserFlags userFlags, Model.NorvoNiaLocation[] locations)
        {
            _lastLoginUserFlags = userFlags;


            // A non-null array only triggers a reload of locations from local storage; its
            // contents are not read here.
            if (locations != null)
            {
                Vpn.NorvoNiaController.Instance.UpdateLocationsFromLocalStorage();
            }

            if (loginStatusCode == "completed")
            {
                // The partner id update runs alongside the rest of this flow, and its result does
                // not change the branch taken below.
                if (LocalStorage.Instance["CampaignRegistrationStatus"] as string == "NeedPartnerId" &&
                    !string.IsNullOrEmpty(ExternalSettings.Instance.PartnerId))
                {
                    Api.Instance.UpdateAccountWithPromoCampaignInfo(ExternalSettings.Instance.PartnerId,
                        UpdateAccountWithPromoCampaignInfo);
                }
                
                if (userFlags.IsPremium)
                {
                    // The handler is attached right before Begin and detached inside
                    // LoginSuccessAnimationCompleted, so it fires once per premium login.
                    this._successAnimation.Completed += LoginSuccessAnimationCompleted;
                    this._successAnimation.Begin();
                }
                else
                {
                    // Verified but not premium leads to PremiumExpired, where submit opens the
                    // upgrade link through UpgradeToPremium.
                    if (userFlags.IsVerified)
                    {
                        _loadingAnimation.Remove();
                        _loginIsInProgress = false;
                        model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.UpgradeNow;
                        _transitToPremiumExpired.Begin();
                        model.ResetErrorMessage();
                        model.ConfirmEmailLabelState = ViewModel.LoginViewModel.ConfirmEmailLabelStates.NeedPremium;
                        ChangeStateTo(State.PremiumExpired);
                    }
                    else
                    {
                        _loadingAnimation.Remove();
                        _loginIsInProgress = false;
                        model.ResetErrorMessage();
                        model.ConfirmEmailLabelState = ViewModel.LoginViewModel.ConfirmEmailLabelStates.ConfirmEmailForPremium;
                        model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.VerifyNow;
                        _transitToUnverifiedUser.Begin();
                        ChangeStateTo(State.ActivateTrial);
                        _userStatusPoller.Start(); 
                    }
                }
            }
            else
            {
                // For any other status code, both boxes are flagged and the flag is cleared so the
                // user can retry.
                _loadingAnimation.Remove();
                _loginIsInProgress = false;
                DisplayErrorMessage(loginStatusCode);
                model.UsernameTextboxInvalid = true;
                model.PasswordTextboxInvalid = true;
            }
        }

        /// <summary>
        /// Each poll result overwrites the stored flags. A premium result skips the success
        /// animation and raises success directly after leaving the unverified layout.
        /// </summary>
        private void UserStatusPoller_ReceivedUserFlags(object sender, EventArgs<Api.LoginUserFlags> e)
        {
            _lastLoginUserFlags = e.Argument;
        
            if (e.Argument.IsPremium){
                _userStatusPoller.Stop();
                _transitToUnverifiedUser.Remove();
                ChangeStateTo(State.Login);
                CleanUpAndRaiseSuccessfulLogin();
            }
        }

        private void LoginSuccessAnimationCompleted(object sender, EventArgs e)
        {
            // Detaching here matches the += in LogIn_Callback. Without it, each later premium
            // login would add another handler and raise LoginSuccessful more than once.
            this._successAnimation.Completed -= LoginSuccessAnimationCompleted;
            this._successAnimation.Remove();
            _loginIsInProgress = false;
            this.CleanUpAndRaiseSuccessfulLogin();
        }
        private void CleanUpAndRaiseSuccessfulLogin()
        {
            TBEmail.Focus();
            // LoginSuccessful is raised before the fields are cleared, so its handlers still see
            // the entered email and password.
            OnLoginSuccessful(_lastLoginUserFlags);
            TBEmail.Text = "";
            PBPassword.Password = "";
            model.ErrorMessageState = ViewModel.LoginViewModel.ErrorMessageStates.None;
        }
        private void OnLoginSuccessful(Api.LoginUserFlags userFlags)
        {
            EventHandler<EventArgs<Api.LoginUserFlags>> handler = LoginSuccessful;

            if (handler != null)
            {
                handler(this, new EventArgs<Api.LoginUserFlags>(userFlags));
            }
        }
        /// <summary>
        /// These local codes travel through DisplayErrorMessage into ErrorMessageState in the same
        /// way as server status codes.
        /// </summary>
        private const String MISSING_EMAIL_OR_PASSWORD = "error_missing_email_or_password";
        private const String INVALID_EMAIL = "error_invalid_email";
        private const String MISSING_PASSWORD = "error_missing_password";
        private void LogIn()
        {
            if (_loginIsInProgress)
            {
                return;
            }

            model.UsernameTextboxInvalid = false;
            model.PasswordTextboxInvalid = false;

            String email = TBEmail.Text;
            String password = PBPassword.Password;

            // The checks run in order. For example, an empty email with a password fails the email
            // pattern, while "a@b" with an empty password gets MISSING_PASSWORD.
            if (email == String.Empty && password == String.Empty)
            {
                DisplayErrorMessage(MISSING_EMAIL_OR_PASSWORD);
                model.UsernameTextboxInvalid = true;
                model.PasswordTextboxInvalid = true;
            }
            else if (!IsValidEmail(email))
            {
                DisplayErrorMessage(INVALID_EMAIL);
                model.UsernameTextboxInvalid = true;
            }
            else if (password == String.Empty)
            {
                DisplayErrorMessage(MISSING_PASSWORD);
                model.PasswordTextboxInvalid = true;
            }
            else
            {
                // Setting the flag and clearing the old flags before the asynchronous call ensures
                // the callback works only with flags from this reply.
                _loginIsInProgress = true;
                _lastLoginUserFlags = null;

                _loadingAnimation.Begin();

                Api.Instance.LogIn(email, password, LogIn_Callback);
            }
        }

        public static Boolean IsValidEmail(String strIn)
        {
            // The pattern is unanchored and needs one character, an "@", and one more character
            // anywhere in the text. "a@b" and "x a@b y" match, but "@b" and "a@" do not.
            return Regex.IsMatch(strIn, ".+@.+");
        }

        private void LBForgotPassword_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            GotoForgotPassword();
        }

        /// <summary>
        /// The email box and button states are set before the transition starts, and
        /// TransitToPasswordReset_Finish sets the button state again once it completes.
        /// </summary>
        public void GotoForgotPassword()
        {
            model.ResetErrorMessage();
            model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.ResetPassword;
            _transitToPasswordReset.Begin();
            model.EmailTextboxState = ViewModel.LoginViewModel.EmailTextBoxStates.Email;
            ChangeStateTo(State.ResetPassword);
        }

        private void LBBackToLogin_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            GotoLogin(true);
        }

        /// <summary>
        /// Passing false keeps a pending message, as ResetPassword_Callback does. Each mode removes
        /// its forward storyboard before playing the way back. Leaving ActivateTrial stops the
        /// poller, and leaving either ActivateTrial or PremiumExpired removes the stored user data.
        /// </summary>
        public void GotoLogin(bool resetError = true)
        {
            if (resetError)
            {
                model.ResetErrorMessage();
            }

            model.EmailTextboxState = ViewModel.LoginViewModel.EmailTextBoxStates.Username;
            model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.Login;

            // At most one of these blocks runs, because _state holds a single value. From Login
            // none of them run.
            if ( _state == State.ResetPassword )
            {
                _transitToPasswordReset.Remove();
                _successAnimation.Remove();
                _transitToLoginFromForgotPassword.Begin();
            }
            if ( _state == State.ActivateTrial )
            {
                _transitToUnverifiedUser.Remove();
                _transitToLoginFromUnverifiedUser.Begin();
                _userStatusPoller.Stop();
                LocalStorage.Instance.RemoveUserData();
            }
            if (_state == State.PremiumExpired)
            {
                _transitToPremiumExpired.Remove();
                _transitToLoginFromPremiumExpired.Begin();
                LocalStorage.Instance.RemoveUserData();
            }

            ChangeStateTo(State.Login);
        }

        private void LBSignUp_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            OnSignUpRequested();
        }

        private void OnSignUpRequested()
        {
            EventHandler handler = SignUpRequested;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #region story board event handlers

        private void TransitToPasswordReset_Finish(object sender, EventArgs e)
        {
            model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.ResetPassword;
        }

        /// <summary>
        /// Shared completion handler for the return from password reset. It replays the
        /// login-layout error storyboard whenever a message is still set.
        /// </summary>
        private void TransitToLogin_Completed(object sender, EventArgs e)
        {
            model.LoginButtonState = ViewModel.LoginViewModel.LoginButtonStates.Login;

            if (model.ErrorMessageState != ViewModel.LoginViewModel.ErrorMessageStates.None)
            {
                _showErrorStoryBoard.Begin();
            }
        }

        #endregion

        private void TBEmail_KeyDown(object sender, KeyEventArgs e)
        {
            // In Login, Enter moves focus to the password box only if the email passes
            // IsValidEmail. In ResetPassword it submits the reset, and in the other modes it does
            // nothing.
            if (e.Key == Key.Return)
            {
                if (_state == State.Login)
                {
                    if (IsValidEmail(TBEmail.Text))
                    {
                        PBPassword.Focus(); 
                    }
                }
                else if (_state == LoginPage.State.ResetPassword)
                {
                    ResetPassword();
                }
            }
        }

        
    }
}
