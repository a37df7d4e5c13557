/*
 * Drives the account page. On load it shows the stored email and premium days, then refreshes them
 * through UserStatusPoller.GetUserStatus and applies the result on the dispatcher. The back icon
 * and sign-out raise NavigateToMainPage or LogOut for the host page, and the other links open
 * external pages through Api.OpenUrl. Going back becomes a logout when the stored user flags are
 * expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvoNia.Localization;
using NorvoNia.Logging;
using NorvoNia.ViewModel;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for UserPage.xaml
    /// </summary>
    public partial class UserPage : Page
    {
        /// <summary>
        /// Becomes the DataContext in UpdateUserInfo, and DaysOfPremium is copied into it from each
        /// non-null set of flags.
        /// </summary>
        public NorvoNia.ViewModel.UserPageViewModel model = new ViewModel.UserPageViewModel();

        public event EventHandler NavigateToMainPage = null;
        public event EventHandler LogOut = null;

        private AppWindow _appWindow = null;

        public UserPage()
        {
            InitializeComponent();
        }

        private void OnNavigateToMainPage()
        {
            // An expired account is logged out through App, and NavigateToMainPage is not raised
            // in that case.
            if (LocalStorage.Instance.UserFlags.IsExpired)
            {
                (Application.Current as App).Logout();
            }
            else
            {
                if (NavigateToMainPage != null)
                {
                    this.NavigateToMainPage(this, EventArgs.Empty);
                }
            }
        }

        private void OnLogOut()
        {
            if (LogOut != null)
            {
                this.LogOut(this, EventArgs.Empty);
            }
        }

        #region GUI Events

        private void BackIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnNavigateToMainPage();
        }

        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _appWindow = Window.GetWindow(this) as AppWindow;
            this.RefreshUserInfo();
        }

        /// <summary>
        /// Expects the stored "user" dictionary to hold an "email" key; a null userFlags keeps the
        /// previous DaysOfPremium.
        /// </summary>
        private void UpdateUserInfo(Api.LoginUserFlags userFlags)
        {
            Dictionary<string, object> userInfo = LocalStorage.Instance["user"] as Dictionary<string, object>;
            if (userInfo != null)
            {
                this.Email.Text = userInfo["email"].ToString();
            }

            if (userFlags != null)
            {
                this.model.DaysOfPremium = userFlags.DaysOfPremium;
            }

            // Clearing DataContext before assigning the same model again makes WPF re-evaluate the
            // bindings, because assigning the identical object raises no change.
            this.DataContext = null;
            this.DataContext = this.model;

            // The cutoff is 0.5 days. With 0.4 days the icon dims to 0.3 and premiumText2 shows;
            // with 0.5 or more the icon is opaque and premiumText1 shows.
            this.premiumDaysIcon.Opacity = (this.model.DaysOfPremium >= 0.5 ? 1.0 : 0.3);
            this.premiumText1.Visibility = (this.model.DaysOfPremium >= 0.5 ? Visibility.Visible : Visibility.Collapsed);
            this.premiumText2.Visibility = (this.model.DaysOfPremium < 0.5 ? Visibility.Visible : Visibility.Collapsed);
        }

        // Shows the stored user information, then updates it with the user status from the server.
        public void RefreshUserInfo()
        {
            // update the user flags with content from the server
            this.UpdateUserInfo(LocalStorage.Instance.UserFlags);
            // GetUserStatus may answer at once with stored flags or later from the server. Either
            // way the update is queued on the dispatcher, so it runs after the stored values shown
            // above.
            UserStatusPoller.GetUserStatus((Api.LoginUserFlags flags) =>
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                    UpdateUserInfo(flags);
                }));
            });
        }

        private void SignOut_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Log the user out.
            this.OnLogOut();
        }

        private void ChangePassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.ChangePasswordLink);
        }

        private void ExtendPremium_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.ExtendPremiumLink);
        }

        private void AccountDetails_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.AccountDetailsLink);
        }

        private void PremiumSupport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.NorvoniaSupportLink);
        }

        private void EditYourAccount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the same link as AccountDetails.
            Api.OpenUrl(ExternalLinks.AccountDetailsLink);
        }
    }
}
