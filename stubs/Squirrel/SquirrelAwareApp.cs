// Stand-in for the Squirrel installer/updater library, which is not served: hands the installer's
// command-line events to the program.
using System;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Calls onAppUninstall when the program was started with "--squirrel-uninstall VERSION",
        /// then exits as the installer expects.
        /// </summary>
        public static void HandleEvents(Action<Version> onAppUninstall = null)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 2 && args[1] == "--squirrel-uninstall")
            {
                if (onAppUninstall != null)
                    onAppUninstall(new Version(args[2]));
                Environment.Exit(0);
            }
        }
    }
}
