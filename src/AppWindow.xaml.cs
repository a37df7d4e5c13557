/*
 * Hosts five pages in frames inside one window that sits in the bottom-right corner of the desktop
 * work area, and switches between the pages with storyboards taken from the window's resources.
 * AppWindowState records which page is in front. Each Navigate method removes the storyboard of
 * the current state before it begins the one for the target, so the state must be updated after
 * every switch for the next removal to undo the right animation. The pages send their navigation
 * and logout requests through events, and this window turns them into these methods or into its
 * own LogOut event. A CRM notification window is shown or replaced whenever
 * Crm.Models.Crm.Instance reports a new Notification, and the window hides itself when it loses
 * focus after its first few seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using static NorvoNia.Api;
using NorvoNia.Crm;
using NorvoNia.Crm.Models;
using NorvoNia.Properties;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for AppWindow.xaml
    /// </summary>
    public partial class AppWindow : Window
    {
        /// <summary>
        /// One value per page in front; MAIN has no storyboard of its own and is the state reached
        /// by removing the others.
        /// </summary>
        public enum AppWindowStates
        {
            MAIN,
            USER,
            SETTINGS,
            STATISTICS,
            NOTIFICATIONS
        }

        /// <summary>
        /// Switch animations looked up by key in the constructor; each is begun on entering its
        /// page and removed on leaving it.
        /// </summary>
        private Storyboard _switchToUserPage;
        private Storyboard _switchToSettingPage;
        private Storyboard _switchToStatisticsPage;
        private Storyboard _switchToNotificationsPage;

        /// <summary>
        /// Page instances come from the window's resources, so each frame shows the same object on
        /// every visit for the life of the window.
        /// </summary>
        private UserPage _userPage;
        private SettingPage _settingPage;
        private MainPage _mainPage;
        private StatisticsPage _statisticsPage;
        private NotificationsPage _notificationsPage;

        /// <summary>
        /// The single open notification window, or null; ShowCrmWindows and CloseCrmWindows close
        /// it before dropping the reference.
        /// </summary>
        private Crm.CrmNotifWindow _crmNotifWindow;

        public AppWindow()
        {
            InitializeComponent();

            // FindResource throws if a key is missing, while as yields null for a resource of
            // another type, which would then fail at its first use below.
            _switchToUserPage = FindResource("SwitchToUserPage") as Storyboard;
            _switchToSettingPage = FindResource("SwitchToSettingPage") as Storyboard;
            _switchToStatisticsPage = FindResource("SwitchToStatisticsPage") as Storyboard;
            _switchToNotificationsPage = FindResource("SwitchToNotificationsPage") as Storyboard;

            _userPage = FindResource("UserPage") as UserPage;
            _settingPage = FindResource("SettingPage") as SettingPage;
            _mainPage = FindResource("MainPage") as MainPage;
            _statisticsPage = FindResource("StatisticsPage") as StatisticsPage;
            _notificationsPage = FindResource("NotificationsPage") as NotificationsPage;

            // Each page's request to leave routes back to NavigateToMainPage, and the main page's
            // request carries the target page as its argument.
            _userPage.NavigateToMainPage += new EventHandler(UserPage_NavigateToMainPage);
            _userPage.LogOut += new EventHandler(UserPage_LogOut);
            _settingPage.NavigateToMainPage += new EventHandler(SettingPage_NavigateToMainPage);
            _statisticsPage.NavigateToMainPage += new EventHandler(StatisticsPage_NavigateToMainPage);
            _notificationsPage.NavigateToMainPage += new EventHandler(NotificationsPage_NavigateToMainPage);
            _mainPage.NavigateToPage += new EventHandler<EventArgs<NorvoNiaPageEnum>>(MainPage_NavigateToPage);

            // Every frame is loaded once here; later switches only run or remove storyboards and
            // never navigate the frames again.
            MainFrame.Navigate(_mainPage);
            UserFrame.Navigate(_userPage);
            SettingFrame.Navigate(_settingPage);
            StatisticsFrame.Navigate(_statisticsPage);
            NotificationsFrame.Navigate(_notificationsPage);

            // Starting at MAIN matches no storyboard having been begun, so the first
            // RemoveAnimations call has nothing to remove.
            AppWindowState = AppWindowStates.MAIN;

            // After a display change the work area can move, so the window is placed in the corner
            // again; the call goes through Util.SetTimeout with 200 instead of running at once.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += (_, __) => {
                Util.SetTimeout(() => {
                    this.ResetWindowLocation();
                }, 200);
            };
        }

        public AppWindowStates AppWindowState { get; set; }

        Rect desktopWorkingArea = SystemParameters.WorkArea;
        /// <summary>
        /// Set when the window object is created, because field initializers run before the
        /// constructor body; Window_Deactivated measures the hide grace period from here.
        /// </summary>
        DateTime _initTime = DateTime.Now;
        /// <summary>
        /// Seconds after creation during which losing focus does not hide the window.
        /// </summary>
        int _inhibitHideTime = 5;
        
        public event EventHandler LogOut;

        /// <summary>
        /// Guards InitializeCrm so the PropertyChanged handler is attached only once, however often
        /// Activate is called.
        /// </summary>
        bool crmInitialized = false;
        private void InitializeCrm()
        {
            if (crmInitialized) return;
            crmInitialized = true;
            Crm.Models.Crm.Instance.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Notification")
                {
                    // The window work is posted to the application's dispatcher so it runs on the
                    // UI thread whichever thread raises PropertyChanged.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowCrmWindows()));
                }
            };
            // A notification that exists before the handler is attached raises no change event, so
            // it is shown here directly.
            if(Crm.Models.Crm.Instance.Notification != null)
            {
                ShowCrmWindows();
            }
        }

        /// <summary>
        /// The previous notification window is closed first, so at most one is open; nothing new is
        /// shown when there is no notification or it is dismissed.
        /// </summary>
        public void ShowCrmWindows()
        {
            if (_crmNotifWindow != null)
            {
                _crmNotifWindow.Close();
                _crmNotifWindow = null;
            }
            if (Crm.Models.Crm.Instance.Notification == null || Crm.Models.Crm.Instance.Notification.IsDismissed) return;

            // Activation and window state are captured before Display and restored after it, so
            // showing the notification leaves this window as it was; a window that was not active
            // is not brought forward.
            var isActive = this.IsActive;
            var winState = this.WindowState;
            _crmNotifWindow = new Crm.CrmNotifWindow(this);
            _crmNotifWindow.Display();
            this.WindowState = winState;
            if (isActive)
            {
                this.Show();
                this.Activate();
            }
        }

        public void CloseCrmWindows()
        {
            if (_crmNotifWindow != null)
            {
                _crmNotifWindow.Close();
                _crmNotifWindow = null;
            }
        }

        /// <summary>
        /// Any other page value is ignored.
        /// </summary>
        void MainPage_NavigateToPage(object sender, EventArgs<NorvoNiaPageEnum> e)
        {
            switch (e.Argument)
            {
                case NorvoNiaPageEnum.SettingPage: this.NavigateToSettingPage(); break;
                case NorvoNiaPageEnum.UserPage: this.NavigateToUserPage(); break;
                case NorvoNiaPageEnum.StatisticsPage: this.NavigateToStatisticsPage(); break;
                case NorvoNiaPageEnum.NotificationsPage: this.NavigateToNotificationsPage(); break;
                default: break;
            }
        }

        /// <summary>
        /// Hides Window.Activate with new instead of overriding it, so only calls made through an
        /// AppWindow reference set up the CRM link and return to the main page; calls through a
        /// Window reference skip both.
        /// </summary>
        public new void Activate()
        {
            this.InitializeCrm();
            base.Activate();
            NavigateToMainPage();
        }

        private void SettingPage_NavigateToMainPage(object sender, EventArgs e)
        {
            NavigateToMainPage();
        }

        private void StatisticsPage_NavigateToMainPage(object sender, EventArgs e)
        {
            NavigateToMainPage();
        }

        private void NotificationsPage_NavigateToMainPage(object sender, EventArgs e)
        {
            NavigateToMainPage();
        }

        /// <summary>
        /// Raises LogOut with this window as sender; with no subscribers nothing happens.
        /// </summary>
        private void OnLogOut()
        {
            if (LogOut != null)
                LogOut(this, EventArgs.Empty);
        }

        private void UserPage_LogOut(object sender, EventArgs e)
        {
            this.OnLogOut();

        }

        private void UserPage_NavigateToMainPage(object sender, EventArgs e)
        {
            this.NavigateToMainPage();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // A state change can alter where the window sits, so it is pinned back to the corner.
            this.ResetWindowLocation();
        }

        /// <summary>
        /// Aligns the right and bottom edges with the work area, which excludes the taskbar; for a
        /// work area ending at 1920 by 1040 and a 400 by 600 window, Left becomes 1520 and Top 440.
        /// </summary>
        public void ResetWindowLocation()
        {
            var desktopWorkingArea = SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
        }

        /// <summary>
        /// Undoes the storyboard of the page now in front; in MAIN there is none, so nothing
        /// changes.
        /// </summary>
        private void RemoveAnimations()
        {
            switch (AppWindowState)
            {
                case AppWindowStates.SETTINGS:
                    _switchToSettingPage.Remove();
                    break;
                case AppWindowStates.USER:
                    _switchToUserPage.Remove();
                    break;
                case AppWindowStates.STATISTICS:
                    _switchToStatisticsPage.Remove();
                    break;
                case AppWindowStates.NOTIFICATIONS:
                    _switchToNotificationsPage.Remove();
                    break;
            }
        }

        #region Window Initial

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ResetWindowLocation();
        }

        #endregion

        #region switching pages

        public void NavigateToMainPage()
        {
            // While the login is expired the main page is never shown; the user page is put in
            // front instead.
            if(LocalStorage.Instance.UserFlags.IsExpired)
            {
                this.NavigateToUserPage();
                return;
            }

            //move the page to the original state
            switch (AppWindowState)
            {
                case AppWindowStates.SETTINGS:
                    _switchToSettingPage.Remove();
                    break;
                case AppWindowStates.USER:
                    _switchToUserPage.Remove();
                    break;
                case AppWindowStates.STATISTICS:
                    _switchToStatisticsPage.Remove();
                    break;
                case AppWindowStates.NOTIFICATIONS:
                    _switchToNotificationsPage.Remove();
                    break;
            }

            // Set only after the removal, since the switch above must read the state being left.
            AppWindowState = AppWindowStates.MAIN;
        }

        public void NavigateToUserPage()
        {
            // Unlike the other pages, a second request for the user page does nothing: the
            // storyboard is not replayed and the user info is not refreshed.
            if (AppWindowState == AppWindowStates.USER)
            {
                return;
            }
            else
            {
                RemoveAnimations();
                _switchToUserPage.Begin();
            }
            (UserFrame.Content as UserPage).RefreshUserInfo();

            AppWindowState = AppWindowStates.USER;
        }

        public void NavigateToSettingPage()
        {
            // Calling this while settings are already in front removes and begins the same
            // storyboard again and reloads the settings.
            RemoveAnimations();
            _switchToSettingPage.Begin();
            (SettingFrame.Content as SettingPage).LoadSettings();

            AppWindowState = AppWindowStates.SETTINGS;
        }

        public void NavigateToStatisticsPage()
        {
            RemoveAnimations();
            _switchToStatisticsPage.Begin();
            (StatisticsFrame.Content as StatisticsPage).Rebind();

            AppWindowState = AppWindowStates.STATISTICS;
        }

        public void NavigateToNotificationsPage()
        {
            RemoveAnimations();
            _switchToNotificationsPage.Begin();
            (NotificationsFrame.Content as NotificationsPage).Rebind();

            AppWindowState = AppWindowStates.NOTIFICATIONS;
        }

        #endregion

        #region WindowEvent

        /// <summary>
        /// The window is hidden, not closed, so it and its pages survive; focus lost 3 seconds
        /// after creation keeps it visible, while focus lost 6 seconds after creation hides it.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if ((DateTime.Now - _initTime).TotalSeconds > _inhibitHideTime)
            {
                this.Hide();
            }
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Tab handled in the preview stage stops it before any control sees it, so Tab
            // never moves keyboard focus inside the window.
            if (e.Key == Key.Tab) // Tab
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
