/*
 * Shows the program, OS and runtime versions in the About window and reports the result of an
 * online version check. CheckForLatestJalmezaDORREZOViewer sets a "checking" status and asks the
 * connection model for a check. HandleVersionCheckResponse later turns the reported status into a
 * text and, for newer or terminal results, a download link. Both paths go through
 * ShowVersionStatus, which owns the status text and the link's visibility.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using GarteTro.Models;
using Localization.Resources;

namespace GarteTro
{
    /// <summary>
    /// The About window: made once at start, shown with ShowDialog on each About click, and
    /// hidden, not closed, between uses.
    /// </summary>
    public partial class AboutDlg : Window
    {
        private DORREZOConnectionModel mConnectionModel;

        public string ViewerVersion { get; set; }
        public string ViewerBuild { get; set; }

        public AboutDlg(DORREZOConnectionModel connectionModel)
        {
            InitializeComponent();
            mConnectionModel = connectionModel;
        }

        public void FormVersionDisplayText(string appVersion)
        {
            // The format gets the app version, the OS string and the CLR version as arguments 0, 1
            // and 2.
            VersionText.Text = string.Format(Strings.AboutWindowText, appVersion, OSVersionUtilities.GetOSVersionString(), Environment.Version);
        }

        public void CheckForLatestJalmezaDORREZOViewer()
        {
            // Passing null also collapses any link left over from an earlier check while the new
            // one runs.
            ShowVersionStatus(Strings.AboutVersionChecking, null);
            mConnectionModel.LatestVersionCheck();
        }

        /// <summary>
        /// Arrives off the UI thread.
        /// </summary>
        public void HandleVersionCheckResponse(SLatestVersionInfo versionInfo)
        {
            // The controls belong to the UI thread and throw InvalidOperationException when
            // touched from another one, so all work is queued there.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A response with no URL falls back to the configured download address, so a link
                // can still be offered.
                string downloadURL = string.IsNullOrEmpty(versionInfo.mDownloadURL) ? Properties.Settings.Default.jalmezaDownloadUri : versionInfo.mDownloadURL;
                switch (versionInfo.mResultFromCheckingWithLatestVerionFromJalmeza)
                {
                    case EnumVersionStatusSW.VER_CHECK:
                        ShowVersionStatus(Strings.AboutVersionChecking, null);
                        break;
                    case EnumVersionStatusSW.VER_IN_SYNC:
                        ShowVersionStatus(Strings.AboutVersionStatusUpToDate, null);
                        break;
                    case EnumVersionStatusSW.VER_NEW_AVAILABLE:
                        ShowVersionStatus(string.Format(Strings.AboutVersionStatusNewerAvailableStringFormat, versionInfo.mLatestVersion), downloadURL);
                        break;
                    // Fully updated still passes the URL, so a link is shown alongside this text.
                    case EnumVersionStatusSW.VER_TERMINAL:
                        ShowVersionStatus(Strings.AboutVersionFullyUpdated, downloadURL);
                        break;
                    // Any other status, including values outside the enum, shows "unable to
                    // verify" with no link.
                    default:
                        ShowVersionStatus(Strings.AboutVersionUnableToVerify, null);
                        break;
                }
            }));
        }

        private void ShowVersionStatus(string statusText, string downloadURL)
        {
            VersionStatusText.Text = statusText;
            Uri downloadUri;
            // A null, relative or malformed URL collapses the link instead of throwing; for
            // example, "downloads/viewer" fails the Absolute check.
            if (downloadURL != null && Uri.TryCreate(downloadURL, UriKind.Absolute, out downloadUri))
            {
                UpdateLink.NavigateUri = downloadUri;
                UpdateLinkBlock.Visibility = Visibility.Visible;
            }
            else
            {
                UpdateLinkBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the shell so it opens in the default browser;
            // without it, Process.Start would try to run the URL as a program.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the Hyperlink from also trying to navigate the
            // window itself.
            e.Handled = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the instance alive for the next ShowDialog.
            Hide();
        }

        private void AboutDlg_Closing(object sender, CancelEventArgs e)
        {
            // Hidden rather than closed while the main window is up, so the next About click can
            // show it again; once the main window has gone it closes with the program.
            Window mainWindow = Application.Current.MainWindow;
            // The check against this covers the case where this window is itself the main window.
            // When the main window is gone or hidden, the close goes through.
            if (mainWindow != null && mainWindow != this && mainWindow.IsVisible)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
