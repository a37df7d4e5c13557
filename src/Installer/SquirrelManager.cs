using System;
using NorvoNia.Logging;
using Squirrel;

namespace NorvoNia.Installer
{
    /// <summary>
    /// Installer events and updates through Squirrel, from the SQUIRREL_URL setting.
    /// </summary>
    public static class SquirrelManager
    {
        public static void RegisterEvents()
        {
            SquirrelAwareApp.HandleEvents(onAppUninstall: version => Util.ToggleAutoStart(false));
        }

        /// <summary>
        /// An update URL that is not http(s) means no check.
        /// </summary>
        public static async void CheckForUpdates()
        {
            string updateUrl = Properties.Settings.Default.SQUIRREL_URL;
            if (!updateUrl.StartsWith("http://") && !updateUrl.StartsWith("https://"))
                return;
            try
            {
                using (var manager = new UpdateManager(updateUrl))
                {
                    ReleaseEntry release = await manager.UpdateApp();
                    ZenDebugger.Log(release == null ? "No update found." : "Update found: " + release.Version);
                }
            }
            catch (Exception ex)
            {
                ZenDebugger.Log("Update check failed.");
                ZenDebugger.Log(ex);
            }
        }
    }
}
