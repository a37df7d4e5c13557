/*
 * Hosts the LoginPage resource in a frame and re-raises its LoginSuccessful and SignUpRequested
 * events with this window as sender, so callers subscribe only to the window. The window title is
 * bound to the view model's LoginTitle through a translation converter. It switches between the
 * reset-password and login titles as the page reports state changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoNia.Binding;

namespace NorvoNia
{
    /// <summary>
    /// This window wraps the login page.
    /// </summary>
    public partial class LoginWindow
    {
        public event EventHandler<EventArgs<Api.LoginUserFlags>> LoginSuccessful;
        public event EventHandler SignUpRequested;
        public ViewModel.LoginViewModel model = new ViewModel.LoginViewModel();

        public LoginWindow()
        {
            InitializeComponent();
            DataContext = model;
            // The title binds to LoginTitle on the model set as DataContext just above, and its
            // value is passed through TranslationConverter.
            SetBinding(TitleProperty, new System.Windows.Data.Binding("LoginTitle") { Converter = new TranslationConverter() });
            model.LoginTitle = ViewModel.LoginViewModel.LoginTitleStates.Login;

            // GotoLogin looks up the same "LoginPage" key, so it acts on this page.
            LoginPage loginPage = FindResource("LoginPage") as LoginPage;
            loginPage.LoginSuccessful += LoginPage_LoginSuccessful;
            loginPage.SignUpRequested += LoginPage_SignUpRequested;
            loginPage.StateChanged += LoginPage_StateChanged;

            MainFrame.Navigate(loginPage);
        }

        private void LoginPage_StateChanged(object sender, EventArgs<LoginPage.State> e)
        {
            // Only ResetPassword has its own title; ActivateTrial and PremiumExpired show the
            // login title.
            if (e.Argument == LoginPage.State.ResetPassword)
            {
                model.LoginTitle = ViewModel.LoginViewModel.LoginTitleStates.ResetPassword;
            }
            else
            {
                model.LoginTitle = ViewModel.LoginViewModel.LoginTitleStates.Login;
            }
        }

        private void LoginPage_SignUpRequested(object sender, EventArgs e)
        {
            if (SignUpRequested != null)
            {
                SignUpRequested(this, e);
            }
        }

        private void LoginPage_LoginSuccessful(object sender, EventArgs<Api.LoginUserFlags> e)
        {
            if (LoginSuccessful != null)
            {
                LoginSuccessful(this, e);
            }
        }

        /// <summary>
        /// Lets the owner return the page to the login form, which clears the error message and
        /// leaves any trial or expired mode.
        /// </summary>
        public void GotoLogin()
        {
            (FindResource("LoginPage") as LoginPage).GotoLogin();
        }
    }
}
