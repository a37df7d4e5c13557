/*
 * Shows the onboarding page resource in MainFrame and re-raises its GoToWindow, GoToPopup,
 * SignedUpAccount and ScriptError events with this window as sender, so callers subscribe here
 * without touching the page. Reset forwards to the page's Reset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using NorvoNia.Vpn;

namespace NorvoNia
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class OnBoardingWindow : Window
    {
        public OnBoardingWindow()
        {
            InitializeComponent();
            // The as cast yields null if the resource is not an OnBoardingPage, and the next line
            // would then throw NullReferenceException.
            OnBoardingPage onBoardingPage = FindResource("OnBoardingPage") as OnBoardingPage;
            onBoardingPage.GoToWindow += OnBoardingPage_GoToWindow;
            onBoardingPage.GoToPopup += OnBoardingPage_GoToPopup;
            onBoardingPage.SignedUpAccount += OnBoardingPage_SignedUpAccount;
            onBoardingPage.ScriptError += OnBoardingPage_ScriptError;
            // Subscriptions come before navigation, so events from the first document already
            // reach this window.
            this.MainFrame.Navigate(onBoardingPage);
        }

        public event EventHandler<EventArgs<IDictionary<string, object>>> SignedUpAccount;
        private void OnBoardingPage_SignedUpAccount(object sender, EventArgs<IDictionary<string, object>> e)
        {
            // Each relay swaps in this window as sender but passes the same event arguments object
            // on.
            if (this.SignedUpAccount != null)
                this.SignedUpAccount(this, e);
        }

        public event EventHandler GoToPopup;
        private void OnBoardingPage_GoToPopup(object sender, EventArgs e)
        {
            if (this.GoToPopup != null)
                this.GoToPopup(this, e);
        }

        public event EventHandler GoToWindow;
        private void OnBoardingPage_GoToWindow(object sender, EventArgs e)
        {
            if (this.GoToWindow != null)
                this.GoToWindow(this, e);
        }

        public event EventHandler<EventArgs<ScriptErrorDetails>> ScriptError;
        private void OnBoardingPage_ScriptError(object sender, EventArgs<ScriptErrorDetails> e)
        {
            if (this.ScriptError != null)
                this.ScriptError(this, e);
        }

        /// <summary>
        /// Navigates back to page 1 of the onboarding window
        /// </summary>
        public void Reset()
        {
            (FindResource("OnBoardingPage") as OnBoardingPage).Reset();
        }
    }
}
