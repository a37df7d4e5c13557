/*
 * Final onboarding step: the page binds to SignUpModel.Instance and raises MoveNext when the
 * start-trial button is clicked. The Android and iOS buttons look up their store link in the
 * translation table and open it with Process.Start.
 */
namespace NorvoNia.Onboarding
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using NorvoNia.Onboarding.Models;

    public partial class StartTrialPage : Page
    {
        public EventHandler MoveNext;

        public StartTrialPage()
        {
            InitializeComponent();
            this.DataContext = SignUpModel.Instance;
        }

        private void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.MoveNext != null)
            {
                this.MoveNext(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The link comes from the translation key, so each language can supply its own URL; a
        /// failure to launch is caught and ignored, leaving the page unchanged.
        /// </summary>
        private void Android_Click(object sender, RoutedEventArgs e)
        {
            var url = TranslationByMarkupExtension.TranslationManager.Instance.Translate("onboarding.enjoy.mobileLinks.android").ToString();
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        private void IOS_Click(object sender, RoutedEventArgs e)
        {
            var url = TranslationByMarkupExtension.TranslationManager.Instance.Translate("onboarding.enjoy.mobileLinks.ios").ToString();
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }
    }
}
