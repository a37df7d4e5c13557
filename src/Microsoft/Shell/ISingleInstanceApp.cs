using System.Collections.Generic;

namespace Microsoft.Shell
{
    /// <summary>
    /// Provides an interface that allows an application
    /// to interact with the single instance support.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Asks the application to handle the command-line of another invocation.
        /// </summary>
        /// <param name="args">Command-line arguments.</param>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
