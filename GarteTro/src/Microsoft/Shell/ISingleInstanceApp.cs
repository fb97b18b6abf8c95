using System.Collections.Generic;

namespace Microsoft.Shell
{
    /// <summary>
    /// Implemented by an application that only allows a single running instance.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Receives the command line arguments passed to a second instance of the application.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns>True if the arguments were handled.</returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
