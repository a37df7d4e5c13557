/*
 * Shows a toast for the current CRM notification and keeps it placed relative to the main
 * application window. The constructor starts it at zero opacity in the top right of the work area.
 * It then subscribes to main-window focus, size and move events and to display changes, each of
 * which leads to AdjustWindow. Display rebinds the text, positions the window, shows it and runs
 * the show storyboard; CloseToast runs the hide storyboard. The click handler and AdjustWindow
 * read Crm.Instance.Notification and the main window's state when they run.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using NorvoNia.Crm.Models;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;

namespace NorvoNia.Crm
{
    /// <summary>
    /// Interaktionslogik für CrmNotifWindow.xaml
    /// </summary>
    public partial class CrmNotifWindow : Window
    {
        /// <summary>
        /// Both storyboards come from the window's resources and stay null in the designer, because
        /// the lookup sits inside the design-mode check.
        /// </summary>
        Storyboard _displayWindowSB;
        Storyboard _closeWindowSB;
        /// <summary>
        /// Captured when the window is created and read again when the display settings change,
        /// before the toast is repositioned.
        /// </summary>
        Rect desktopWorkingArea = SystemParameters.WorkArea;
        /// <summary>
        /// Keeps the last repositioning storyboard so AdjustWindow can remove it before starting
        /// another.
        /// </summary>
        Storyboard _AdjustNotificationPosition;
        AppWindow mainWindow;

        public CrmNotifWindow(AppWindow mainWindow)
        {
            this.InitializeComponent();

            this.mainWindow = mainWindow;

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                //set start conditions
                this.Opacity = 0;//make transparent so it can popup in
                
                // A click anywhere on the toast opens the notification's link only if it parses as
                // an absolute http or https address; otherwise the click does nothing.
                this.MouseUp += (sender, e) =>
                {
                    //if we have an url we start with our url
                    Uri notifUri;
                    if (Models.Crm.Instance.Notification != null && TryGetWebUri(Models.Crm.Instance.Notification.Url, out notifUri))
                    {
                        System.Diagnostics.Process.Start(notifUri.AbsoluteUri);
                    }
                };

                //place window to top right, within the work area
                Left = desktopWorkingArea.Right - this.Width;
                // With a work area right edge of 1920 and a width of 300, the toast starts at Left
                // 1620, Top 50.
                Top = 50;

                this.DataContext = Models.Crm.Instance.Notification;

                _displayWindowSB = this.FindResource("ShowNotificationStoryboard") as Storyboard;
                _closeWindowSB = this.FindResource("HideNotificationStoryboard") as Storyboard;
            }

            // Focus, size and location changes of the main window each hand AdjustWindow to
            // Util.SetTimeout with 200, so the toast follows the main window.
            mainWindow.Activated += (sender, e) =>
            {
                Util.SetTimeout(AdjustWindow, 200);
            };
            mainWindow.Deactivated += (sender, e) =>
            {
                Util.SetTimeout(AdjustWindow, 200);
            };
            mainWindow.SizeChanged += (sender, e) =>
            {
                Util.SetTimeout(AdjustWindow, 200);
            };
            mainWindow.LocationChanged += (sender, e) =>
            {
                Util.SetTimeout(AdjustWindow, 200);
            };
            SystemEvents.DisplaySettingsChanged += (sender, e) =>
            {
                Util.SetTimeout(() =>
                {
                    //execute on dispatcher since we are on a seperate thread
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The work area is refreshed first so the fallback position in
                        // AdjustWindow uses the new screen size.
                        desktopWorkingArea = SystemParameters.WorkArea;
                        AdjustWindow();
                    }));
                }, 200);
            };
        }

        private static bool TryGetWebUri(string url, out Uri uri)
        {
            // A string without a scheme fails the absolute parse, and a file or mailto address
            // parses but fails the scheme check.
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void AdjustWindow()
        {
            // Moves only when the toast's bottom lies below the main window's top: Top 50 and
            // Height 100 give 150, so a main window at Top 300 leaves it alone and one at Top 100
            // triggers a move.
            if(this.Height + Top > mainWindow.Top)
            {
                //determine the position where we need to move
                double targetPosY;
                double targetPosX;

                //window top if the main window is active and visible
                if(mainWindow.IsActive && mainWindow.WindowState == WindowState.Normal)
                {
                    // Docks against the main window's left edge, top-aligned: a main window at
                    // Left 800 and a toast 300 wide give Left 500.
                    targetPosY = mainWindow.Top;
                    targetPosX = mainWindow.Left - Width;
                }
                else
                {
                    targetPosY = 50;
                    targetPosX = desktopWorkingArea.Right - this.Width;
                }

                //remove any running storyboard
                if (_AdjustNotificationPosition != null)
                {
                    // Removing the previous storyboard keeps two moves from animating Left and Top
                    // at once.
                    _AdjustNotificationPosition.Remove();
                }

                _AdjustNotificationPosition = new Storyboard();
                Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 50));

                DoubleAnimation _animateLeft = new DoubleAnimation();
                _animateLeft.From = Left;
                _animateLeft.To = targetPosX;
                _animateLeft.Duration = duration;
                Storyboard.SetTarget(_animateLeft, this);
                Storyboard.SetTargetProperty(_animateLeft, new PropertyPath(Window.LeftProperty));

                DoubleAnimation _animateTop = new DoubleAnimation();
                _animateTop.From = Top;
                _animateTop.To = targetPosY;
                // Left moves during the first 50 ms and Top starts at 60 ms, so the toast slides
                // sideways, then vertically, finishing after 110 ms.
                _animateTop.BeginTime = new TimeSpan(0, 0, 0, 0, 60);
                _animateTop.Duration = duration;
                Storyboard.SetTarget(_animateTop, this);
                Storyboard.SetTargetProperty(_animateTop, new PropertyPath(Window.TopProperty));

                _AdjustNotificationPosition.Children.Add(_animateLeft);
                _AdjustNotificationPosition.Children.Add(_animateTop);

                _AdjustNotificationPosition.Begin();
            }
        }

        public void ResetBindings()
        {
            // Binds to whichever Notification object the CRM instance holds now, so a replaced
            // notification shows its own Text.
            tbNotif.SetBinding(CrmTextUserControl.TextProperty,
                          new System.Windows.Data.Binding("Text")
                          {
                              Source = Models.Crm.Instance.Notification,
                              Mode = System.Windows.Data.BindingMode.TwoWay
                          });
        }

        /// <summary>
        /// close toast window
        /// </summary>
        /// <param name="dismiss"></param>
        public void CloseToast(bool dismiss = false)
        {

            //only on dismiss
            if (dismiss && Models.Crm.Instance.Notification != null)
                Models.Crm.Instance.Notification.IsDismissed = true;

            _closeWindowSB.Begin();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button counts as a dismissal and also shows the application's main window.
            CloseToast(true);
            (System.Windows.Application.Current as App).AppWindow.Show();
        }
        internal void Display()
        {
            // Bindings and position are set before Show so the window never appears at a stale
            // place; the show storyboard then runs on a window that starts at zero opacity.
            ResetBindings();

            AdjustWindow();

            Show();

            _displayWindowSB.Begin();
        }
    }
}
