/*
 * Backs the settings screen. The constructor sets the view model as data context, loads the XAML,
 * takes the language selector page and its slide-in storyboard from the resources, and restores
 * the two checkbox settings from LocalStorage. The checkbox handlers write each change back to
 * LocalStorage and save it at once. The auto-start handlers also call Util.ToggleAutoStart.
 * Opening the language selector starts the storyboard and blocks input to the settings grid. The
 * selector's LanguageChanged event removes the storyboard and unblocks the grid. A hidden label
 * turns on a debug-log button after a quick run of clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TranslationByMarkupExtension;
using NorvoNia.ViewModel;
using NorvoNia.LocationSelector;
using NorvoNia.DebugLog;
using System.Diagnostics;
using System.IO;
using NorvoNia.Localization;

namespace NorvoNia
{
    public partial class SettingPage : Page
    {
        /// <summary>
        /// The page does not navigate by itself. Whoever hosts it must subscribe to this event,
        /// which fires when the back icon is pressed.
        /// </summary>
        public event EventHandler NavigateToMainPage;

        private LanguageSelectorPage _languageSelectorPage;
        private Storyboard _switchToLanguageSelectorPage;

        /// <summary>
        /// The data context of the page. The debug handlers below switch the label and button
        /// visibility through its properties.
        /// </summary>
        public SettingsPageViewModel model = new SettingsPageViewModel();

        /// <summary>
        /// These two fields count quick clicks on the debug label. A gap of more than one second
        /// since the last click starts the count again.
        /// </summary>
        private DateTime lastClick = DateTime.Now;
        private int clicks = 1;

        /// <summary>
        /// Set to false just before the combo box is reverted in code. The SelectionChanged event
        /// raised by that revert then skips the confirmation prompt.
        /// </summary>
        private bool handleLocationChangedSelection = true;
        public SettingPage()
        {
            // Assigned before InitializeComponent, so bindings resolve against the model on their
            // first evaluation.
            DataContext = model;

            InitializeComponent();
            // These resources exist only after InitializeComponent has loaded the XAML. If
            // FindResource ran first, it would not find them.
            _languageSelectorPage = FindResource("LanguageSelectorPage") as LanguageSelectorPage;
            _switchToLanguageSelectorPage = FindResource("SwitchToLanguageSelectorPage") as Storyboard;

            LanguageSelectorFrame.Navigate(_languageSelectorPage);
            // Removing the storyboard puts the animated properties back to their base values,
            // which hides the selector. The settings grid then takes clicks again.
            _languageSelectorPage.LanguageChanged += (sender, e) =>
            {
                _switchToLanguageSelectorPage.Remove();
                SettingsContentGrid.IsHitTestVisible = true;
            };

            // LoadSettings calls Remove on the storyboard, so it has to run after the storyboard
            // field is set above.
            LoadSettings();


            VersionTextBox.Text = Util.GetApplicationVersionString();
            GitHashTextBox.Text = Properties.Settings.Default.GIT_HASH;
        }

        private void OnNavigateToMainPage()
        {
            if (NavigateToMainPage != null)
                NavigateToMainPage(this, EventArgs.Empty);
        }

        public void LoadSettings()
        {
            // The "as Boolean?" cast yields null when the key is missing or holds a non-bool. That
            // sets IsChecked to null, the indeterminate state.
            this.EverSecure.IsChecked = LocalStorage.Instance["everSecure"] as Boolean?;
            this.AutoStart.IsChecked = LocalStorage.Instance["autoStart"] as Boolean?;
            _switchToLanguageSelectorPage.Remove();
            SettingsContentGrid.IsHitTestVisible = true;
        }

        private void BackIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnNavigateToMainPage();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void TOS_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.TermsOfServiceLink);
        }

        private void PrivacyPolicy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.PrivacyPolicyLink);
        }

        private void Imprint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Api.OpenUrl(ExternalLinks.ImprintLink);
        }

        private void EverSecure_Unchecked(object sender, RoutedEventArgs e)
        {
            LocalStorage.Instance["everSecure"] = false;
            LocalStorage.Instance.Save();
        }

        private void EverSecure_Checked(object sender, RoutedEventArgs e)
        {
            LocalStorage.Instance["everSecure"] = true;
            LocalStorage.Instance.Save();
        }

        private void AutoStart_Checked(object sender, RoutedEventArgs e) {
            LocalStorage.Instance["autoStart"] = true;
            LocalStorage.Instance.Save();
            NorvoNia.Util.ToggleAutoStart(true);
        }

        private void AutoStart_Unchecked(object sender, RoutedEventArgs e) {
            LocalStorage.Instance["autoStart"] = false;
            LocalStorage.Instance.Save();
            NorvoNia.Util.ToggleAutoStart(false);
        }

        private void lblDebugActivator_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Worked example: the first click after a pause resets the count to 0, and each click
            // adds one. The sixth quick click then sees clicks equal to 5 and shows the button.
            if ((DateTime.Now - lastClick).TotalMilliseconds > 1000)
                clicks = 0;
            if (clicks >= 5) {
                model.DebugLabelActivatorVisibility = System.Windows.Visibility.Collapsed;
                model.SendDebugButtonVisibility = System.Windows.Visibility.Visible;
            }
            e.Handled = true;
            clicks++;
            lastClick = DateTime.Now;
        }

        private void btnSendDebugLog_Click(object sender, RoutedEventArgs e) {
            // The debug logger is given a file-system store and a callback. The callback receives
            // the path of the saved log.
            DebugLogger.Instance.Save(new DebugLogFileSystemStore(), this.AppDebugLogAvailable);

            clicks = 0;
            model.DebugLabelActivatorVisibility = System.Windows.Visibility.Visible;
            model.SendDebugButtonVisibility = System.Windows.Visibility.Collapsed;
        }

        private void AppDebugLogAvailable(string logPath)
        {
            // Opens the log in the browser first. Any exception from reading the file or copying
            // it to the clipboard shows the failure message.
            Process.Start("iexplore", logPath);
            try
            {
                using (StreamReader sr = new StreamReader(logPath))
                {
                    Clipboard.SetText(sr.ReadToEnd());
                }
            }
            catch
            {
                MessageBox.Show("NorvoNia could not save the debug log.");
            }
        }

        private void LocationSelection_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            // Skips the prompt while the page has no window or the combo box is hidden or
            // off-screen, for example while selections are set during loading.
            if (Window.GetWindow(this) == null || !IsUserVisible(LocationSelection))
                return;

            // An empty RemovedItems list means no earlier value existed, such as the first
            // selection, so no confirmation is asked.
            if (handleLocationChangedSelection && e.RemovedItems.Count > 0) {
                var newValue = e.AddedItems[0].ToString();
                var confirmation = MessageBox.Show(Window.GetWindow(this), string.Format(TranslationManager.Instance.Translate("SettingsPage_LanguageChangeConfirmation") as string, newValue), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirmation == MessageBoxResult.No) {
                    // Setting SelectedItem raises SelectionChanged again right away. Because the
                    // flag is now false, that nested call only resets the flag.
                    handleLocationChangedSelection = false;
                    (sender as ComboBox).SelectedItem = e.RemovedItems[0];
                }

                // Brings the owning window back to the front after the modal message box closes.
                Window.GetWindow(this).Show();
                Window.GetWindow(this).Activate();
            }
            handleLocationChangedSelection = true;
        }
        /// <summary>
        /// Returns true when the element is visible and its render bounds overlap its direct visual
        /// parent. It throws when the element has no FrameworkElement parent.
        /// </summary>
        public static bool IsUserVisible(UIElement element) {
            if (!element.IsVisible) {
                return false;
            }

            var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (container == null) {
                throw new ArgumentNullException("container");
            }

            // Example: an element 100×20 placed at y=300 inside a parent 250 high gets bounds from
            // y=300 to y=320. This does not meet the parent rectangle from 0 to 250, so the result
            // is false.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.RenderSize.Width, element.RenderSize.Height));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.IntersectsWith(bounds);
        }

        private void Language_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Turning off hit testing keeps clicks from reaching the settings controls under the
            // selector while it is shown.
            _switchToLanguageSelectorPage.Begin();
            SettingsContentGrid.IsHitTestVisible = false;
        }

        private void Support_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Api.OpenUrl(ExternalLinks.NorvoniaSupportLink);
        }
    }
}
