/*
 * Groups the five tray icons for the connection states under a display name, with two ready-made
 * sets built from embedded icon resources.
 */
using System.Drawing;
using NorvoNia.Properties;

namespace NorvoNia
{
    class TrayIconSet
    {
        public string Name { get; set; }
        public Icon IconConnecting { get; set; }
        public Icon IconError { get; set; }
        public Icon IconConnected { get; set; }
        public Icon IconDisconnected { get; set; }
        public Icon IconNoInternet { get; set; }

        public TrayIconSet(string name, Icon iconDisconnected, Icon iconConnecting, Icon iconConnected, Icon iconError, Icon iconNoInternet)
        {
            Name = name;
            IconDisconnected = iconDisconnected;
            IconConnecting = iconConnecting;
            IconConnected = iconConnected;
            IconError = iconError;
            IconNoInternet = iconNoInternet;
        }

        /// <summary>
        /// Arguments bind by position to disconnected, connecting, connected, error and
        /// no-internet, so iconConnected fills IconConnecting, iconEnabled fills IconConnected, and
        /// iconDisabled serves as both the error and the no-internet icon.
        /// </summary>
        public static TrayIconSet Default = new TrayIconSet(
            "Default Icon Set",
            Properties.IconResources.iconNotConnected,
            Properties.IconResources.iconConnected,
            Properties.IconResources.iconEnabled,
            Properties.IconResources.iconDisabled,
            Properties.IconResources.iconDisabled
        );

        /// <summary>
        /// Uses the same positional mapping as Default, built from the tabspawn_ resources.
        /// </summary>
        public static TrayIconSet TabSpawn = new TrayIconSet(
            "TabSpawn Icon Set",
            Properties.IconResources.tabspawn_iconNotConnected,
            Properties.IconResources.tabspawn_iconConnected,
            Properties.IconResources.tabspawn_iconEnabled,
            Properties.IconResources.tabspawn_iconDisabled,
            Properties.IconResources.tabspawn_iconDisabled
        );
    }
}
