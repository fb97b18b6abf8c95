using System.Collections.Generic;
using System.Windows;
using Microsoft.Shell;

namespace GarteTro
{
    /// <summary>
    /// The start: one viewer runs at a time; a second launch hands its arguments to it and ends.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string SINGLE_INSTANCE_NAME = "DORREZOViewer";

        /// <summary>
        /// The command-line arguments; MainWindow copies them for the core.
        /// </summary>
        public List<string> mCommandLineArgsList = new List<string>();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            mCommandLineArgsList = new List<string>(e.Args);
            if (!SingleInstance<App>.InitializeAsFirstInstance(SINGLE_INSTANCE_NAME, mCommandLineArgsList))
            {
                Shutdown();
                return;
            }
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            SingleInstance<App>.Cleanup();
        }

        /// <summary>
        /// Arguments of a later launch: the running window comes to the front.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (MainWindow == null)
            {
                return false;
            }
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.WindowState = WindowState.Normal;
            }
            MainWindow.Show();
            MainWindow.Activate();
            MainWindow.Topmost = true;
            MainWindow.Topmost = false;
            MainWindow.Focus();
            return true;
        }
    }
}
