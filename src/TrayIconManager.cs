/*
 * Keeps a Windows Forms tray icon and its context menu in step with a NorvoNiaController. The
 * constructor subscribes to status changes, sets the icon for the current status, and refreshes
 * the menu text on every language change. AddContextMenuItems attaches the menu items and wires
 * their clicks. Until it runs, the items exist but are not on the icon. Connect and disconnect
 * actions are queued on the app window's dispatcher. The icon set can be swapped at run time.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using NorvoNia.Logging;
using NorvoNia.Model;
using System.Windows;
using NorvoNia.Vpn;
using TranslationByMarkupExtension;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace NorvoNia
{
    class TrayIconManager : IDisposable
    {
        /// <summary>
        /// Stored in the Tag of the connect/disconnect item. The click handler reads the tag to
        /// decide which controller call to make.
        /// </summary>
        private enum ConnectTagValues
        {
            Connect,
            Disconnect
        }

        private TrayIconSet _iconSet;
        private System.Windows.Forms.MenuItem _ConnectDisconnectMenuItem = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem _ChangeLocationMenuItem = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem _Connect_Separator = new System.Windows.Forms.MenuItem("-");
        private System.Windows.Forms.MenuItem _QuitMenuItem = new System.Windows.Forms.MenuItem();

        /// <summary>
        /// Set by the constructor, so it refers to the most recently built manager.
        /// </summary>
        public static TrayIconManager Instance;

        private NorvoNiaController _norvoNiaController;
        private NotifyIcon _trayIcon;
        public TrayIconManager(NotifyIcon trayIcon, NorvoNiaController norvoNiaController, TrayIconSet iconSet)
        {
            _trayIcon = trayIcon;
            _norvoNiaController = norvoNiaController;
            _iconSet = iconSet;
            // The icon is set from the current status right after subscribing, so it is correct
            // before the first event arrives.
            _norvoNiaController.StatusChanged += NorvoNiaController_StatusChanged;
            HandleConnectionStatus(_norvoNiaController.CurrentStatus);
            // Rebuilds the menu texts and the translated location names whenever the language
            // changes.
            TranslationManager.Instance.LanguageChanged += (sender, args) => {
                RefreshContextMenuItems(_norvoNiaController.CurrentStatus);
                RefreshLocations(_norvoNiaController.Locations);
            };
            Instance = this;
        }

        /// <summary>
        /// Call this once. Each call creates a new ContextMenu and adds another set of click and
        /// PropertyChanged handlers.
        /// </summary>
        public void AddContextMenuItems()
        {
            _trayIcon.ContextMenu = new ContextMenu();
            _trayIcon.ContextMenu.MenuItems.Add(_ConnectDisconnectMenuItem);
            _trayIcon.ContextMenu.MenuItems.Add(_ChangeLocationMenuItem);
            _trayIcon.ContextMenu.MenuItems.Add(_Connect_Separator);
            _trayIcon.ContextMenu.MenuItems.Add(_QuitMenuItem);

            // The cast needs a ConnectTagValues in the Tag. RefreshContextMenuItems below sets it
            // before the menu can be used.
            _ConnectDisconnectMenuItem.Click += (sender, args) =>
            {
                ConnectDisconnect((ConnectTagValues)_ConnectDisconnectMenuItem.Tag);
            };

            _QuitMenuItem.Click += (sender, args) =>
            {
                ((App)Application.Current).QuitApplication();
            };

            RefreshContextMenuItems(_norvoNiaController.CurrentStatus);
            RefreshLocations(_norvoNiaController.Locations);

            // Rebuilds the location submenu when the location list changes. When LocationToConnect
            // changes, it only updates which entries are enabled.
            _norvoNiaController.PropertyChanged += (sender, e) =>
            {
                NorvoNiaController controller = (NorvoNiaController)sender;
                if (e.PropertyName == "Locations")
                {
                    RefreshLocations(controller.Locations);
                }
                if (e.PropertyName == "LocationToConnect") {
                    RefreshLocationsState();
                }
            };
        }

        /// <summary>
        /// Disables the submenu entry for the location to connect and enables all the others.
        /// Entries are matched by CountryName, so two locations in the same country are both
        /// disabled.
        /// </summary>
        private void RefreshLocationsState() {
            if (_norvoNiaController.LocationToConnect == null)
                return;
            foreach (var item in _ChangeLocationMenuItem.MenuItems) {
                if (((MenuItem)item).Tag != null && (((MenuItem)item).Tag as NorvoNiaLocation).CountryName == _norvoNiaController.LocationToConnect.CountryName) {
                    ((MenuItem)item).Enabled = false;
                }
                else {
                    ((MenuItem)item).Enabled = true;
                }
            }
        }
        /// <summary>
        /// Clears and rebuilds the location submenu with one entry per controller location. Each
        /// entry is tagged with its NorvoNiaLocation and shares one click handler.
        /// </summary>
        private void RefreshLocations(NorvoNiaLocation[] locations) {

            if (locations == null)
                return;

            _ChangeLocationMenuItem.MenuItems.Clear();
            // A click passes the tagged location straight to the controller. Entries with no
            // location tag do nothing.
            EventHandler handleSwitch = (sender, args) =>
            {
                NorvoNiaLocation location = (sender as System.Windows.Forms.MenuItem).Tag as NorvoNiaLocation;
                if (location != null) {
                    _norvoNiaController.SwitchLocation(location);
                }
            };
            foreach (var location in _norvoNiaController.Locations) {
                var menu = _ChangeLocationMenuItem.MenuItems.Add(location.TranslatedLocation);
                menu.Tag = location;
                menu.Click += handleSwitch;
            }
            RefreshLocationsState();
        }

        /// <summary>
        /// Queued on the app window's dispatcher, so the controller call runs on that window's
        /// thread and not inside the tray menu's click handler.
        /// </summary>
        private void ConnectDisconnect(ConnectTagValues tag)
        {
            (Application.Current as App).AppWindow.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    switch (tag)
                    {
                        case ConnectTagValues.Connect:
                            _norvoNiaController.Reconnect();
                            break;
                        case ConnectTagValues.Disconnect:
                            _norvoNiaController.Disconnect();
                            break;
                    }
                }));
        }

        /// <summary>
        /// Queues the location switch on the app window's dispatcher, the same way
        /// ConnectDisconnect does.
        /// </summary>
        private void SwitchLocation(NorvoNiaLocation location)
        {
            (Application.Current as App).AppWindow.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    _norvoNiaController.SwitchLocation(location);
                }));
        }

        /// <summary>
        /// Only the Connected status offers Disconnect. Every other status offers Connect, which
        /// calls Reconnect. Example: after an Error the item reads Connect, is enabled, and a click
        /// reconnects.
        /// </summary>
        public void RefreshContextMenuItems(ConnectionStatus newStatus)
        {
            if (newStatus == ConnectionStatus.Connected)
            {
                _ConnectDisconnectMenuItem.Text = TranslationManager.Instance.Translate("NotifyIcon_Disconnect") as string;
                _ConnectDisconnectMenuItem.Tag = ConnectTagValues.Disconnect;
            }
            else
            {
                _ConnectDisconnectMenuItem.Text = TranslationManager.Instance.Translate("NotifyIcon_Connect") as string;
                _ConnectDisconnectMenuItem.Tag = ConnectTagValues.Connect;
            }
            _ChangeLocationMenuItem.Text = TranslationManager.Instance.Translate("NotifyIcon_ChangeLocation") as string;
            _QuitMenuItem.Text = TranslationManager.Instance.Translate("NotifyIcon_Quit") as string;

            // Statuses not listed, such as Disconnecting or NoInternet, fall to default and
            // disable both items.
            switch (newStatus)
            {
                case ConnectionStatus.Disconnected:
                case ConnectionStatus.Connected:
                case ConnectionStatus.Error:
                    _ConnectDisconnectMenuItem.Enabled = true;
                    _ChangeLocationMenuItem.Enabled = true;
                    break;
                case ConnectionStatus.PreparingToConnect:
                case ConnectionStatus.Connecting:
                default:
                    _ConnectDisconnectMenuItem.Enabled = false;
                    _ChangeLocationMenuItem.Enabled = false;
                    break;
            }
            // The connect item, the separator and the location item are all hidden while the
            // controller is not active. Quit stays visible.
            _ConnectDisconnectMenuItem.Visible = _norvoNiaController.IsActive;
            _Connect_Separator.Visible = _norvoNiaController.IsActive;
            _ChangeLocationMenuItem.Visible = _norvoNiaController.IsActive;
        }

        /// <summary>
        /// The icon follows the status carried by the event. The menu is rebuilt from the
        /// controller's CurrentStatus.
        /// </summary>
        private void NorvoNiaController_StatusChanged(object sender, EventArgs<ConnectionStatus> e)
        {
            HandleConnectionStatus(e.Argument);
            RefreshContextMenuItems(_norvoNiaController.CurrentStatus);
        }

        /// <summary>
        /// A status with no case here, such as PreparingToConnect or Disconnecting, keeps the icon
        /// that was shown before.
        /// </summary>
        private void HandleConnectionStatus(ConnectionStatus connectionStatus)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.Disconnected:
                    _trayIcon.Icon = _iconSet.IconDisconnected;
                    break;
                case ConnectionStatus.Connecting:
                    _trayIcon.Icon = _iconSet.IconConnecting;
                    break;
                case ConnectionStatus.Connected:
                    _trayIcon.Icon = _iconSet.IconConnected;
                    break;
                case ConnectionStatus.NoInternet:
                    _trayIcon.Icon = _iconSet.IconNoInternet;
                    break;
                case ConnectionStatus.Error:
                    _trayIcon.Icon = _iconSet.IconError;
                    break;
            }
        }

        public void Dispose() { }

        /// <summary>
        /// Does nothing when no tray icon was supplied.
        /// </summary>
        public void AttachToClickEvent(MouseEventHandler handler)
        {
            if (_trayIcon != null)
            {
                _trayIcon.MouseClick += handler;
            }
        }

        public void DetachClickEvent(MouseEventHandler handler)
        {
            if (_trayIcon != null)
            {
                _trayIcon.MouseClick -= handler;
            }
        }

        /// <summary>
        /// Queues the icon update on the application dispatcher. The catch only logs exceptions
        /// from queuing, not from the update itself, which runs later.
        /// </summary>
        private void UpdateAppTrayIcon()
        {
            try
            {
                ZenDebugger.Log("Updating application tray icon...");
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    HandleConnectionStatus(NorvoNiaController.Instance.CurrentStatus);
                }));
            }
            catch (Exception ex)
            {
                ZenDebugger.Log(ex);
            }
        }

        public void SetTrayIconSet(TrayIconSet set)
        {
            // A null set is ignored, and the current icon set stays in use.
            if (set == null) return;
            ZenDebugger.Log("Changing tray icon set to :" + set.Name);
            _iconSet = set;

            UpdateAppTrayIcon();
        }

        public void ResetTrayIconSet()
        {
            ZenDebugger.Log("Changing tray icon set to :" + TrayIconSet.Default.Name);
            _iconSet = TrayIconSet.Default;
            // Applies the default set right away on the calling thread and queues a second update
            // on the dispatcher.
            HandleConnectionStatus(NorvoNiaController.Instance.CurrentStatus);
            UpdateAppTrayIcon();
        }
    }
}
