/*
 * Runs the sign-up step of onboarding. Key handlers and the button copy entries into the shared
 * SignUpModel.Instance, which is also the page's data context, and SignIn validates it before
 * calling Api.Instance.SignUpUser. While the request runs, the sign-in button is swapped for a
 * signing-in button through helpers queued on the dispatcher. On success the returned user and
 * device are stored on the model and MoveNext fires. On failure an error state is set on the
 * model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvoNia.Onboarding.Models;

namespace NorvoNia.Onboarding
{
    /// <summary>
    /// Interaction logic for SignInPage.xaml
    /// </summary>
    public partial class SignInPage : Page
    {
        public EventHandler MoveNext;

        public SignInPage()
        {
            InitializeComponent();

            this.DataContext = SignUpModel.Instance;
        }

        public void FocusEmail()
        {
            tbEmail.Focus();
        }

        /// <summary>
        /// Clears only the controls; values already copied into SignUpModel.Instance stay until
        /// they are overwritten.
        /// </summary>
        public void Reset()
        {
            tbEmail.Text = null;
            tbPassword.Password = null;
            tbConfirmPassword.Password = null;
        }


        private void HideSignInButton()
        {
            // The change is queued on the application dispatcher, so the API callbacks can call
            // this method. It runs later, not before the method returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SignInButton.Visibility = Visibility.Hidden;
                SigningInButton.Visibility = Visibility.Visible;
            }));
        }

        private void ShowSignInButton()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SigningInButton.Visibility = Visibility.Hidden;
                SignInButton.Visibility = Visibility.Visible;
                // Re-enables the button that SignIn disabled before sending the request.
                SignInButton.IsEnabled = true;
            }));
        }

        private void SignIn()
        {
            SignUpModel.Instance.Validate();

            if (!SignUpModel.Instance.HasValidationErrors)
            {
                // A model that is not dirty sends no request; the page advances and the button is
                // restored.
                if (!SignUpModel.Instance.IsDirty)
                {
                    if (MoveNext != null)
                    {
                        MoveNext(this, EventArgs.Empty);
                    }

                    ShowSignInButton();

                    return;
                }

                // Set directly, so the button is disabled at once rather than waiting for the
                // queued swap in HideSignInButton.
                SignInButton.IsEnabled = false;

                // A null campaign name becomes an empty string, which is what SignUpUser receives.
                string campaignName = !string.IsNullOrEmpty(ExternalSettings.Instance.CampaignName) ? ExternalSettings.Instance.CampaignName : string.Empty;

                // With a campaign set and no stored status, NeedPartnerId is recorded and saved
                // before the request. An existing status is left as it is, and without a campaign
                // nothing is written.
                if (!string.IsNullOrEmpty(campaignName) && LocalStorage.Instance["CampaignRegistrationStatus"] == null)
                {
                    LocalStorage.Instance["CampaignRegistrationStatus"] = "NeedPartnerId";
                    LocalStorage.Instance.Save();
                }

                HideSignInButton();

                // The first callback reports the outcome with user and device dictionaries. The
                // second gets an array whose first element, if present, is the server's error key.
                Api.Instance.SignUpUser(campaignName, SignUpModel.Instance.Email, SignUpModel.Instance.Password, (bool success, System.Collections.Generic.Dictionary<string, object> user, System.Collections.Generic.Dictionary<string, object> device) =>
                {
                    if (success)
                    {
                        SignUpModel.Instance.User = user;
                        SignUpModel.Instance.Device = device;
                        SignUpModel.Instance.HasValidationErrors = false;
                        // With IsDirty cleared, a later SignIn on unchanged data advances without
                        // another request.
                        SignUpModel.Instance.IsDirty = false;

                        if (MoveNext != null)
                        {
                            MoveNext(this, EventArgs.Empty);
                        }

                        ShowSignInButton();
                    }
                    else
                    {
                        // A call that completes with success false is shown as a network error.
                        SignUpModel.Instance.ValidationError = SignUpModel.ValidationErrorStates.NetworkError;
                        SignUpModel.Instance.HasValidationErrors = true;

                        ShowSignInButton();
                    }
                },
                (object[] resp) =>
                {
                    string error = null;

                    if (resp != null && resp.Length > 0)
                    {
                        error = resp[0] != null ? resp[0].ToString() : null;
                    }

                    // Known keys map to specific validation states. A null or empty array, a null
                    // first element or an unknown key falls back to NetworkError.
                    switch(error)
                    {
                        case "errors.user.email.taken":
                            SignUpModel.Instance.ValidationError = SignUpModel.ValidationErrorStates.EmailTaken;
                            break;
                        case "errors.user.email.must_be_valid":
                            SignUpModel.Instance.ValidationError = SignUpModel.ValidationErrorStates.ValidationErrorEmail;
                            break;
                        case "errors.user.password.must_be_present":
                            SignUpModel.Instance.ValidationError = SignUpModel.ValidationErrorStates.ValidationErrorPassword;
                            break;
                        default:
                            SignUpModel.Instance.ValidationError = SignUpModel.ValidationErrorStates.NetworkError;
                            break;
                    }

                    SignUpModel.Instance.HasValidationErrors = true;

                    ShowSignInButton();
                });
            }
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            // Password box values are copied into the model by hand before SignIn validates.
            SignUpModel.Instance.Password = tbPassword.Password;
            SignUpModel.Instance.ConfirmPassword = tbConfirmPassword.Password;

            SignIn();
        }

        private void tbEmail_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handles Enter, or Tab without Shift; Shift+Tab keeps its normal backward move.
            // Marking the event handled cancels Tab's default move, so focus leaves only when the
            // email validates.
            if (e.Key == Key.Return || (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == 0))
            {
                e.Handled = true;

                SignUpModel.Instance.Email = tbEmail.Text;

                if (SignUpModel.Instance.ValidateEmail())
                {
                    tbPassword.Focus();
                }
            }
        }

        private void tbPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Same key rule as the email box; focus moves on only if the password validates.
            if (e.Key == Key.Return || (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == 0))
            {
                e.Handled = true;

                SignUpModel.Instance.Password = tbPassword.Password;

                if (SignUpModel.Instance.ValidatePassword())
                {
                    tbConfirmPassword.Focus();
                }
            }
        }

        private void tbConfirmPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return || (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == 0))
            {
                e.Handled = true;

                // The password field may have been left by mouse, so both values are copied.
                SignUpModel.Instance.Password = tbPassword.Password;
                SignUpModel.Instance.ConfirmPassword = tbConfirmPassword.Password;

                // Submits only when the whole model validates; otherwise focus stays in this box.
                if (SignUpModel.Instance.Validate())
                {
                    SignIn();
                }
            }
        }
    }
}
