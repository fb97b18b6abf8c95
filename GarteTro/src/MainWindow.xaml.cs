/*
 * Code-behind for the main window of a viewer that discovers devices, keeps a user-chosen My Lab
 * list of them, and presents one or more device screens across the window. The constructor creates
 * the discovery and My Lab models and hands them, with the shared settings, to a
 * DORREZOConnectionModel. It then wraps the models in view models, hooks version checks and power
 * events, and restores saved window bounds. Loading My Lab itself is deferred to a dispatcher tick
 * after Loaded. Discovery clicks and manual host entry pass devices to the connection model.
 * Presenting builds a fresh MultiPresent view each time, animates it over the outgoing view, and
 * remembers the grid it zoomed from so zoom out can return there. Sharing snapshots whichever
 * screen mCurrentShareableScreen points to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Win32;
using GarteTro.Models;
using GarteTro.Behaviors;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GarteTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged, IShareable, IMultiPurposeButtonDelegate
    {
        #region Constants

        public const double WINDOW_WIDTH = 1020;
        public const double WINDOW_HEIGHT = 630;
        /// <summary>
        /// Lower limits applied in setWindowBounds, so restored bounds never make the window
        /// smaller than 710 by 580.
        /// </summary>
        public const double WINDOW_MIN_WIDTH = 710;
        public const double WINDOW_MIN_HEIGHT = 580;

        public const int DEVICE_ID_NOT_SET = -1;

        #endregion

        #region Private Members

        /// <summary>
        /// These model instances are created in the constructor and shared with mConnectionModel,
        /// which fills them; the view models wrap these same instances for binding.
        /// </summary>
        GarteTro.Models.DiscoveryListModel mDiscoveryListModel;
        DiscoveryListViewModel mDiscoveryListViewModel;

        GarteTro.Models.MyLabModel mMyLabModel;
        MyLabListViewModel mMyLabListViewModel;

        /// <summary>
        /// Replaced by a new view model each time MultiPresent runs, and swapped back on zoom out;
        /// ShowNextPrevButtons, CyclePresent and GoBack_Click read whichever one is current.
        /// </summary>
        MultiPresentViewModel mMultiPresentViewModel;

        GarteTro.Models.DORREZOConnectionModel mConnectionModel;

        /// <summary>
        /// Created on first use by GetShareModel and reused for every later share, with only its
        /// bitmap replaced each time.
        /// </summary>
        private Models.ShareModel mShareModel;

        AboutDlg mAboutDlg;
        
       
        MyLabSettings mMyLabSettings;
       
      
        /// <summary>
        /// Source for share snapshots: this window while browsing My Lab, or the current
        /// MultiPresent view while presenting.
        /// </summary>
        IShareable mCurrentShareableScreen;

        /// <summary>
        /// Non-null only while a single device has been zoomed in from a multi-device presentation.
        /// It holds the grid view and view model that zoom out returns to, and limits prev/next
        /// cycling to that grid's devices.
        /// </summary>
        MultiPresent zoomedFromMulti = null;
        MultiPresentViewModel zoomedFromMultiViewModel = null;

        private bool _isPresenting = false;

        /// <summary>
        /// Used as a one-shot timer so My Lab initialization runs after Loaded rather than inside
        /// it.
        /// </summary>
        private DispatcherTimer _myLabInitializationDelay;
        #endregion

        #region Public Members


        public static readonly double DISCOVERY_LIST_PANEL_WIDTH = 180;
        /// <summary>
        /// Items are 5 units narrower than the 180-unit panel, giving 175.
        /// </summary>
        public static readonly double DISCOVERY_LIST_ITEM_WIDTH = DISCOVERY_LIST_PANEL_WIDTH - 5;
        public static readonly double MYLAB_LIST_CELL_WIDTH = 245;
        public static readonly double MYLAB_LIST_CELL_HEIGHT = 280;

        public static readonly GridLength TOP_BAR_HEIGHT = new GridLength(44);

        /// <summary>
        /// Dependency property so XAML can bind to it; it is true from StartManualAddConnection
        /// until EndManualAddConnection is called back.
        /// </summary>
        public static readonly DependencyProperty ManualAddConnectingProperty = DependencyProperty.Register("ManualAddConnecting", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public bool ManualAddConnecting
        {
            get { return (bool)GetValue(ManualAddConnectingProperty); }
            set { SetValue(ManualAddConnectingProperty, value); }
        }

        /// <summary>
        /// Read through to the My Lab view, and false before that view exists. There is no setter:
        /// edit mode is changed through SetEditMode, which also raises the change notification.
        /// </summary>
        public bool EditMode
        {
            get
            {
                if (MyLabListView == null)
                {
                    return false;
                }
                return MyLabListView.EditMode;
            }
        }

        public bool IsPresenting
        {
            get
            {
                return _isPresenting;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so repeated sets with the same
                // value do not re-trigger bindings.
                if (_isPresenting != value)
                {
                    _isPresenting = value;
                    OnPropertyChanged("IsPresenting");
                }
            }
        }

        /// <summary>
        /// True only while presenting exactly one device. Nothing raises this automatically, so
        /// MultiPresent, zoom out and GoBack_Click raise it by hand after changing the
        /// presentation.
        /// </summary>
        public bool ShowNextPrevButtons
        {
            get { return (IsPresenting && mMultiPresentViewModel.NumBeingPresented == 1); }
        }

        public string WindowTitle
        {
            get
            {

                // Presenting wins over edit mode, which wins over the plain My Lab heading.
                // Callers raise WindowTitle after changing either state.
                if (IsPresenting)
                {
                    return mMultiPresentView.PresentViewWindowTitle;
                }
                else if (EditMode)
                {
                    return Localization.Resources.Strings.MyLabSetupWindowHeading;
                }
                else
                {
                    return Localization.Resources.Strings.MyLabWindowHeading;
                }
            }
        }

        public bool NoDevicesWarning
        {
            get
            {
                // True when the model is missing or empty. The constructor re-raises this property
                // on every change to the discovery view model's collection.
                if (mDiscoveryListModel == null || mDiscoveryListModel.DiscoveryListItems.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsMyLabEmpty
        {
            get
            {
                // Refreshed through MyLabListView_OnMyLabListChanged.
                if (mMyLabModel == null || mMyLabModel.MyLabListItems.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }

        public AboutDlg AboutViewerWindow
        {
            get { return mAboutDlg; }
        }

        #endregion

        #region Constructors

        public MainWindow()
        {
            this.InitializeComponent();

            DataContext = this;

            mCurrentShareableScreen = this;

            // Pass command line args to mConnectionModel
            List<string> sCommandLineArgsList = new List<string>(((App)App.Current).mCommandLineArgsList);
            // Slip in hidden command-line option.
            sCommandLineArgsList.Add("-showip");
            // Each setting value follows its switch name, so the pair reads as a flag and its
            // argument. These are appended after the real arguments, which were copied from App
            // into a new list.
            sCommandLineArgsList.Add(GarteTro.Properties.Settings.Default.showip);
            // The core fetches the latest-version document from this setting's address.
            sCommandLineArgsList.Add("-newVersionUri");
            sCommandLineArgsList.Add(GarteTro.Properties.Settings.Default.newVersionUri);
            // Shared settings instance. It supplies the saved window bounds and receives every
            // later size and location change.
            mMyLabSettings = MyLabSettings.Instance;

            // Setup The DataModel Containing Our List Of Devices Discovered So Far
            mMyLabModel = new GarteTro.Models.MyLabModel();
            // Both models exist before the connection model so it can populate them, and before
            // the view models that wrap them.
            mDiscoveryListModel = new GarteTro.Models.DiscoveryListModel();

            // Create Instance Of Our Interface-To-DORREZO-Connection
            mConnectionModel = new GarteTro.Models.DORREZOConnectionModel(sCommandLineArgsList, this, mMyLabSettings, mMyLabModel, mDiscoveryListModel);

            // Setup Our ViewModel
            mDiscoveryListViewModel = new DiscoveryListViewModel(mDiscoveryListModel);
            mMyLabListViewModel = new MyLabListViewModel(mMyLabModel);
            // The list view's own property changes are relayed through this window's
            // PropertyChanged, re-raised with this window as sender.
            MyLabListView.PropertyChanged += OnPropertyChanged;
            // The connection model's handler is added before this window's, so multicast order
            // runs it first on each list change.
            MyLabListView.OnMyLabListChanged += mConnectionModel.MyLabListView_OnMyLabListChanged;
            MyLabListView.OnMyLabListChanged += MyLabListView_OnMyLabListChanged;
            MyLabListView.ContainingScrollViewer = MyLabListViewScrollContainer;

            // Starts with no devices so there is a view model to read before the first
            // presentation replaces it.
            mMultiPresentViewModel = new MultiPresentViewModel(null);

            // Bind our ViewModel To Our View
            AvailableDevicesListBox.DataContext = mDiscoveryListViewModel;
            MyLabListView.DataContext = mMyLabListViewModel;
            mMultiPresentView.DataContext = mMultiPresentViewModel;

            // Create AboutViewerWindow
            mAboutDlg = new AboutDlg(mConnectionModel);

            // Tell Our Connection Model To Hook Up To Its Events
            mConnectionModel.OnVersionCheckResponse += new DORREZOConnectionModel.VersionCheckResponseHandler(mAboutDlg.HandleVersionCheckResponse);

            // OnVersionCheckResponse is subscribed just above this call, so the About dialog is
            // already listening when a response is raised.
            mConnectionModel.LatestVersionCheck();

            // Keeps the NoDevicesWarning binding current for every add, remove or reset of the
            // discovery list.
            mDiscoveryListViewModel.DiscoveryListItems.CollectionChanged += (sender, e) => { this.OnPropertyChanged("NoDevicesWarning"); };
            
            // Form the Operating System Version string, concatenating all of the Major and Minor numbers.  (Supply this info to other functions like Customer Support.)
            OSVersionUtilities OSVersionUtilitiesObj = new OSVersionUtilities();
            int IOperatingSystemVersionMajorNumber; // e.g. Windows 8.1 would be 6 here.
            int IOperatingSystemVersionMinorNumber; // e.g. Windows 8.1 would be 3 here. 
            OSVersionUtilities.GetOSMajorMinorNumbers( out IOperatingSystemVersionMajorNumber , out IOperatingSystemVersionMinorNumber ); // Get the OS version number components
            
            // FileVersion of the running assembly. When it is null or blank, neither the About
            // dialog nor the connection model is given a version.
            string appVersion = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).FileVersion;
            if (!string.IsNullOrWhiteSpace(appVersion))
            {
                int pointIndex = appVersion.LastIndexOf('.');
                string ViewerBuildNumber = appVersion.Substring(pointIndex + 1);
                string ViewerVersionNumber = appVersion.Substring(0, pointIndex);
                mAboutDlg.ViewerVersion = ViewerVersionNumber;
                mAboutDlg.ViewerBuild = ViewerBuildNumber;
                mAboutDlg.FormVersionDisplayText(appVersion);
                // Passes the split version together with the OS major and minor numbers gathered
                // above.
                mConnectionModel.SetAssemblyVersion(mAboutDlg.ViewerVersion, mAboutDlg.ViewerBuild, IOperatingSystemVersionMajorNumber, IOperatingSystemVersionMinorNumber);
            }

            // This is a static system event, so ViewerWindow_Closing unsubscribes it; otherwise
            // the event would keep a reference to this window after it closes.
            SystemEvents.PowerModeChanged += HandlePowerModeChange;

            MyLabListView.OnMyLabListAdded += MyLabListView_OnMyLabListAdded;

            SetupPersistantWindow();
        }

        #endregion

        #region Window Setup
        /// <summary>
        /// Raised by the My Lab view when its list changes; it refreshes bindings on IsMyLabEmpty.
        /// </summary>
        public void MyLabListView_OnMyLabListChanged()
        {
            OnPropertyChanged("IsMyLabEmpty");
        }

        public void MyLabListView_OnMyLabListAdded()
        {
            // Scrolls the container to its end after an item has been added.
            MyLabListViewScrollContainer.ScrollToBottom();
        }

        private void SetupPersistantWindow()
        {
            // Set to the restore bounds to accomadate possibly the window starts maximized so stuff doesn't look broken when window action changes to normal.
            Rect windowRestoreBounds = mMyLabSettings.GetMainWindowRestoreBounds();
            // The restore bounds are applied first, even when the window will be maximized, so the
            // window has sensible normal-state bounds when it is later restored. When it is not
            // maximized, the saved current bounds then overwrite them.
            setWindowBounds(windowRestoreBounds);
            if (mMyLabSettings.GetMaximized())
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                Rect windowBounds = mMyLabSettings.GetMainWindowBounds();
                setWindowBounds(windowBounds);
            }

            // Attached only after the bounds are applied, so restoring the saved bounds is not
            // written straight back to settings as a change.
            LocationChanged += new EventHandler(Window_LocationChanged);
            SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
        }

        /// <summary>
        /// Enforces lower limits only. For example, saved bounds with width 400 and height 900 give
        /// a width of 710 and a height of 900, and a top above VirtualScreenTop is moved down to
        /// it.
        /// </summary>
        private void setWindowBounds(Rect bounds)
        {
            Top = Math.Max(bounds.Top, SystemParameters.VirtualScreenTop);
            Left = Math.Max(bounds.Left, SystemParameters.VirtualScreenLeft);
            Width = Math.Max(bounds.Width, WINDOW_MIN_WIDTH);
            Height = Math.Max(bounds.Height, WINDOW_MIN_HEIGHT);
        }

        #endregion

        #region UI The Window Message Box
        public void ShowMessageBox(String message)
        {
            // Queued on the dispatcher so it can be called from any thread; the call returns
            // before the box is shown.
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                MessageBox.Show(message);
            }), DispatcherPriority.Normal);
        }
        #endregion

        #region Discovery List Callbacks

        private void ToggleMyLab(DiscoveryListItemViewModel theDeviceProxy)
        {
            // Null is ignored. A device already in My Lab is disconnected and removed; any other
            // device is handed to the connection model as a selection.
            if (theDeviceProxy != null)
            {
                if (theDeviceProxy.IsInMyLab)
                {
                    mConnectionModel.SilentlyDisconnectDevice(theDeviceProxy.InternalDeviceNumber);
                    RemoveItemFromMyLab(theDeviceProxy.InternalDeviceNumber);
                }
                else
                {
                    mConnectionModel.ProcessSelectedDevice(theDeviceProxy.InternalDeviceNumber);
                }
            }
        }

        private void DiscoveryListItem_Click(object theSource, MouseButtonEventArgs mouseClickArgs)
        {
            DiscoveryListItemViewModel theDeviceProxy = null;

            // Only a source whose exact type is Grid is handled, and its DataContext must be the
            // item's view model, otherwise the cast throws.
            if (theSource.GetType() == typeof(Grid))
            {
                Grid theGrid = (Grid)theSource;
                theDeviceProxy = (DiscoveryListItemViewModel)theGrid.DataContext;
                ToggleMyLab(theDeviceProxy);
            }
        }
        #endregion

        #region Manual Connection
        /// <summary>
        /// Parses the host and optional port, then reuses a tracked device for that host or adds a
        /// new one. It marks the device user-added, resets and reconnects it, and returns its
        /// internal ID. StartManualAddConnection uses the ID to find the My Lab item.
        /// </summary>
        public int ConnectToSpecifiedDevice(string inputHostNameOrIPWithOrWithoutPortNum)
        {
            int resultDeviceID;
            LabQuest foundDevice = null;
            string hostnameWithoutPort = inputHostNameOrIPWithOrWithoutPortNum;
            int connectionPortNumber = 0;
            mConnectionModel.ParseInputConnectionString(inputHostNameOrIPWithOrWithoutPortNum, ref hostnameWithoutPort, ref connectionPortNumber);
            // A port of 0 after parsing means none was given. The connection then uses 5900,
            // passed on below as the string "5900".
            if ( 0 == connectionPortNumber )	// If port number not specified, use the default.
            {
                connectionPortNumber = 5900;
            }
            string connectionPortNumberAsString = System.Convert.ToString(connectionPortNumber);
			// Is the IP we want already in our list?
            Boolean hostnameOrIPNotFound = !mConnectionModel.GetDeviceIDGivenHostnameOrIP(hostnameWithoutPort, true, out resultDeviceID);
            // The lookup uses the host without its port, so the same host entered with a different
            // port finds the same tracked device.
            if (hostnameOrIPNotFound)
            {
				// Then add the device
                foundDevice = mConnectionModel.AddUserEnteredDevice(hostnameWithoutPort, connectionPortNumber);
            }
            else
            {
                foundDevice = mConnectionModel.FindTrackedDevice(resultDeviceID);
            }
			// Mark as user-added.
            foundDevice.mIsUserAddedHost = true;

            // Disconnect from device (for reset).
            DisconnectFromDevice(foundDevice);

            // Reconnect to device.
            mConnectionModel.ConnectToDevice(foundDevice.mInternalDeviceID, connectionPortNumberAsString, false, null);

            // Return the device ID
            return foundDevice.mInternalDeviceID;
        }

		/// <summary>
		/// Interrupts the connection only when the device reports a lost connection. It then clears
		/// its non-connected status through the connection model and disconnects it silently.
		/// </summary>
		private void DisconnectFromDevice(LabQuest device)
		{
			if (device.HasLostConnection())
			{
				mConnectionModel.InterruptConnectionToSpecificDevice(device.mInternalDeviceID);
			}
			mConnectionModel.UpdateSpecificDeviceNonConnectedStatus(device.mInternalDeviceID, false);
			mConnectionModel.SilentlyDisconnectDevice(device.mInternalDeviceID);
		}

        public void StopSpecificConnectionAttempt(string hostnameOrIP)
        {
            // Stops all pending attempts first, then interrupts the one for this host or IP.
            mConnectionModel.StopCurrentConnectionAttempts();
            mConnectionModel.InterruptConnectionToSpecificDevice(hostnameOrIP);
        }

        #endregion

        #region Discovery list window mode handlers
        private void DiscoveryListOpen_Click(object sender, RoutedEventArgs e)
        {
            SetEditMode(true);
        }

        private void DiscoveryListClose_Click(object sender, RoutedEventArgs e)
        {
            SetEditMode(false);
        }

        private void DiscoveryListToggle_Click(object sender, RoutedEventArgs e)
        {
            // Flips whatever mode the list view currently reports.
            SetEditMode(!MyLabListView.EditMode);
        }

        /// <summary>
        /// Single place to change edit mode. It updates the list view, clears any manual-add text,
        /// and raises EditMode and WindowTitle, both of which depend on the mode.
        /// </summary>
        public void SetEditMode(bool editMode)
        {
            MyLabListView.SetEditMode(editMode);
            // reset manual add fields in case user had entered info
            ManualAddTextBox.Clear();
            OnPropertyChanged("EditMode");
            OnPropertyChanged("WindowTitle");
        }

        #endregion

        #region MultiPopover Button Handlers

        private void HelpBtn_Click(object sender, EventArgs e)
        {
            string path = GetHelpFilePath();
            // GetHelpFilePath returns null when no help file is found, and then nothing is shown.
            if (path != null)
            {
                System.Windows.Forms.Help.ShowHelp(null, path, System.Windows.Forms.HelpNavigator.TableOfContents);
            }
        }

        /// <summary>
        /// Looks for the help file beside the entry executable first, then in its Help subfolder;
        /// the first path that exists is returned.
        /// </summary>
        private static string GetHelpFilePath()
        {
            var exePath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var relHelpPath = Properties.Settings.Default.HelpFileName;
            string[] locations = new string[]
            {
                System.IO.Path.Combine(exePath, relHelpPath),
                System.IO.Path.Combine(exePath, "Help", relHelpPath),
            };
            foreach (string helpPath in locations)
            {
                if (System.IO.File.Exists(helpPath))
                {
                    return helpPath;
                }
            }
            return null;
        }

        private void AboutBtn_Click(object sender, EventArgs e)
        {
			// The dialog is asked to check for the latest version before it is shown modally.
			mAboutDlg.CheckForLatestJalmezaDORREZOViewer();
            mAboutDlg.ShowDialog();
        }

        private void RestartDiscovery_Click(object sender, EventArgs e)
        {
            // The displayed list is emptied before the connection model is asked to refresh
            // discovery.
            mDiscoveryListViewModel.RemoveAllDevicesFromList();
            mConnectionModel.DiscoveryRefresh();
        }

        private void ExitViewer(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Main Window Closing/Closed Callbacks

        private void ViewerWindow_Closing(object sender, EventArgs e)
        {
            // Every device is disconnected without notifications, and the static power-mode
            // handler is detached.
            mConnectionModel.SilentlyDisconnectAll();
            SystemEvents.PowerModeChanged -= HandlePowerModeChange;
        }

        public void HandlePowerModeChange(object sender, PowerModeChangedEventArgs e)
        {
            // Resume restarts the connection model. Suspend empties the discovery list, stops
            // pending connection attempts and suspends the model. Other modes fall through and are
            // ignored.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    Console.WriteLine("In HandlePowerModeChnage: Resume\n");
                    mConnectionModel.ResumeOperation();
                    break;

                case PowerModes.Suspend:
                    Console.WriteLine("In HandlePowerModeChnage: Suspend 1\n");
                    mDiscoveryListViewModel.RemoveAllDevicesFromList();
                    mConnectionModel.StopCurrentConnectionAttempts();
                    mConnectionModel.SuspendOperation(true);
                    Console.WriteLine("In HandlePowerModeChnage: Suspend 1a\n");
                    break;
            }
        }
        #endregion

        #region IMyLabListInteractor Implementation

        // Implement IMultiDeviceInteractorDelegate.ShowErrorMessageToUser
        public void ShowErrorMessageToUser(string errorMsg)
        {
            MessageBox.Show(errorMsg);
        }

        public void MyLabListItem_OnClickListItem(object sender, MouseButtonEventArgs e)
        {
            // Forwarded to the My Lab view, which handles item clicks.
            MyLabListView.HandleClickMyLabListItem(sender, e);
        }

        #endregion

        #region Persist Window Position/Size Change

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Settings receive the new size along with RestoreBounds and the current WindowState.
            mMyLabSettings.PersistMainWindowSizeChange(e.NewSize, RestoreBounds, WindowState);
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Passes the new position and WindowState on each move.
            mMyLabSettings.PersistMainWindowLocationChange(Left, Top, WindowState);
        }

        #endregion

        #region IMultiPurposeButtonDelegate

        public EnumMultiPurposeButtonStates newStateForAllSelected { get; set; }

        public void MultiPurposeButtonClick(LabQuestControl device, EnumMultiPurposeButtonStates stateWhenClicked)
        {
            // Trash removes the clicked device. With none or one device selected, the clicked
            // device is presented alone. With two to four selected, every device with focus in the
            // My Lab model is presented. Any other state does nothing here.
            switch (stateWhenClicked)
            {
                // All Devices State

                // Trash (have to do at device level due to databindings, but won't trash unless all selected button pressed)
                case EnumMultiPurposeButtonStates.TrashCan:
                    RemoveItemFromMyLab(device.DeviceId);
                    break;

                // Presentation States
                case EnumMultiPurposeButtonStates.OutFacingNoneSelected:
                case EnumMultiPurposeButtonStates.OutFacingOneSelected:
                    this.MultiPresent(new List<LabQuestControl>() { device }, EnumScreenTransitions.ZoomInFadeOut);
                    break;
                case EnumMultiPurposeButtonStates.OutFacingTwoSelected:
                case EnumMultiPurposeButtonStates.OutFacingThreeSelected:
                case EnumMultiPurposeButtonStates.OutFacingFourSelected:
                    this.MultiPresent(mMyLabModel.DevicesWithFocus, EnumScreenTransitions.ZoomInFadeOut);
                    break;
            }
        }

        /// <summary>
        /// The connection is dropped before the item leaves the view model.
        /// </summary>
        private void RemoveItemFromMyLab(int deviceId)
        {
            // kill comms
            mConnectionModel.DisconnectDevice(deviceId);

            // kill UI
            mMyLabListViewModel.RemoveItem(deviceId);
        }

        public void MyLabListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to DeviceState changes. Any state other than Connected deselects the
            // item, queued through the dispatcher so the deselect runs on the UI thread.
            if (e.PropertyName == "DeviceState")
            {
                LabQuestControl device = (LabQuestControl)sender;
                if (device.DeviceState != EnumDeviceViewState.Connected)
                {
                    Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        /* When the device state is changed to something other than connected
                         * the device should uncheck itself */
                        MyLabListView.DeselectMylabItem(device);
                    }));
                }
            }
        }

        public void MyLabListItem_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LabQuestControl device = (LabQuestControl)sender;
            // A double-click presents a device only when it is connected.
            if (device.DeviceState == EnumDeviceViewState.Connected)
            {
                 this.MultiPresent(new List<LabQuestControl>() { device }, EnumScreenTransitions.ZoomInFadeOut);
            }
        }

        #endregion

        #region Presentation

        /// <summary>
        /// Finds the presented device in the cycling list and presents its neighbour, wrapping at
        /// both ends. The list is the zoomed-from grid's devices if there is one, otherwise all of
        /// My Lab. SlideIn steps forward and any other transition steps back. With 3 devices,
        /// SlideIn at index 2 wraps to 0, and SlideInReverse at index 0 wraps to 2.
        /// </summary>
        private void CyclePresent(EnumScreenTransitions transition)
        {
            LabQuestControl currentDevice = mMultiPresentViewModel.PresentedDevices.First();
            if (currentDevice == null)
            {
                return;
            }
            // Stays 0 if the device is not found in the list, so the step is then taken from the
            // first entry.
            int currDeviceIdx = 0;
            List<LabQuestControl> devicesToCycle = mMyLabModel.MyLabListItems.ToList<LabQuestControl>();
            if (zoomedFromMultiViewModel != null)
            {
                devicesToCycle = zoomedFromMultiViewModel.PresentedDevices.ToList<LabQuestControl>();
            }
            for (int i = 0; i < devicesToCycle.Count(); i++)
            {
                if (devicesToCycle[i].DeviceId == currentDevice.DeviceId)
                {
                    currDeviceIdx = i;
                }
            }
            int nextDeviceIdx = currDeviceIdx;
            int direction = transition == EnumScreenTransitions.SlideIn ? 1 : -1;
            if (nextDeviceIdx + direction >= devicesToCycle.Count())
            {
                nextDeviceIdx = 0;
            }
            else if (nextDeviceIdx + direction < 0)
            {
                nextDeviceIdx = devicesToCycle.Count() - 1;
            }
            else
            {
                nextDeviceIdx = nextDeviceIdx + direction;
            }

            MultiPresent(new List<LabQuestControl>() { devicesToCycle.ElementAt(nextDeviceIdx) }, transition);
        }

        /// <summary>
        /// Leaves edit mode, then builds new controls for each item over the same underlying device
        /// and places them in a new MultiPresent view, which becomes current. It then animates from
        /// the outgoing view. When removeOutgoingView is false, the previous view stays in the
        /// panel so zoom out can fade it back in.
        /// </summary>
        private void MultiPresent(IEnumerable<LabQuestControl> itemsToPresent, EnumScreenTransitions transition, bool removeOutgoingView = true)
        {
            if (EditMode)
            {
                SetEditMode(false);
            }

            // The outgoing view is the My Lab panel unless a presentation is already showing.
            FrameworkElement outgoingView = PresentationDockPanel;
            if (IsPresenting)
            {
                outgoingView = mMultiPresentView;
            }

            List<LabQuestControl> newDevices = new List<LabQuestControl>();
            foreach (LabQuestControl itemToPresent in itemsToPresent)
            {
                // Each new control shares TheDevice and the connection model, and forwards
                // mouse-up to the connection model's locked-icon handler.
                LabQuestControl newDevice = new LabQuestControl(itemToPresent.TheDevice, mConnectionModel);
                newDevice.MouseUp += new MouseButtonEventHandler(mConnectionModel.MyLabListItem_OnClickLockedIcon);
                newDevices.Add(newDevice);
            }

            MultiPresentViewModel newMultiViewModel = new MultiPresentViewModel(newDevices);
            MultiPresent newMultiView = new MultiPresent(newMultiViewModel);
            newMultiView.OnZoomInInitiated += new EventHandler(MultiPresent_OnZoomInInitiated);
            newMultiView.OnZoomOutInitiated += new EventHandler(MultiPresent_OnZoomOutInitiated);
            // Added before the animations start, so both views are present during the transition.
            MultiPresentDockPanel.Children.Add(newMultiView);

            mMultiPresentViewModel = newMultiViewModel;
            mMultiPresentView = newMultiView;
            // Share snapshots now come from this view.
            mCurrentShareableScreen = mMultiPresentView;

            if (transition == EnumScreenTransitions.ZoomInFadeOut)
            {
                // The zoom origin defaults to the panel centre. With a single item, it is that
                // item's centre relative to PresentationDockPanel, so the view appears to grow
                // from the clicked tile.
                Point screenPos = MultiPresentDockPanel.TranslatePoint(new Point(MultiPresentDockPanel.ActualWidth / 2, MultiPresentDockPanel.ActualHeight / 2), MultiPresentDockPanel);
                if (itemsToPresent.Count() == 1)
                {
                    LabQuestControl itemToPresent = itemsToPresent.First();
                    screenPos = itemToPresent.TranslatePoint(new Point(itemToPresent.ActualWidth / 2, itemToPresent.ActualHeight / 2), PresentationDockPanel);
                }

                MultiPresentDockPanel.Visibility = Visibility.Visible;

                AnimationHelper.Fade(newMultiView, EnumFadeTypes.FadeIn, null, 0);
                AnimationHelper.Fade(outgoingView, EnumFadeTypes.FadeOut, null, 0);
                AnimationHelper.Zoom(newMultiView, screenPos, EnumZoomDirections.ZoomIn, delegate(object o, EventArgs s)
                {
                    // Runs when the zoom finishes. The Contains check means removal happens only
                    // if the outgoing view is a child of this panel.
                    if (removeOutgoingView && MultiPresentDockPanel.Children.Contains(outgoingView))
                    {
                        MultiPresentDockPanel.Children.Remove(outgoingView);
                    }
                });
            }
            else
            {
                // SlideIn enters from the right and pushes the old view out to the left;
                // SlideInReverse does the opposite.
                EnumSlideTransitions transitionIn = EnumSlideTransitions.SlideInFromRight;
                EnumSlideTransitions transitionOut = EnumSlideTransitions.SlideOutToLeft;
                if (transition == EnumScreenTransitions.SlideInReverse)
                {
                    transitionIn = EnumSlideTransitions.SlideInFromLeft;
                    transitionOut = EnumSlideTransitions.SlideOutToRight;
                }

                AnimationHelper.Slide(newMultiView, MultiPresentDockPanel, transitionIn, null);
                AnimationHelper.Slide(outgoingView, MultiPresentDockPanel, transitionOut, delegate(object o, EventArgs s)
                {
                    if (removeOutgoingView)
                    {
                        MultiPresentDockPanel.Children.Remove(outgoingView);
                    }
                });
            }

            // Set after the views are swapped, so bindings on IsPresenting see the new view and
            // view model.
            IsPresenting = true;
            // Clears the My Lab selection once a presentation starts.
            MyLabListView.DeselectAllDevicesInMyLab();
            OnPropertyChanged("WindowTitle");
            OnPropertyChanged("ShowNextPrevButtons");
        }

        /// <summary>
        /// Stores the grid view and view model before MultiPresent replaces them. It passes
        /// removeOutgoingView as false so the grid stays in the panel to return to.
        /// </summary>
        private void MultiPresent_OnZoomInInitiated(object sender, EventArgs e)
        {
            zoomedFromMulti = mMultiPresentView;
            zoomedFromMultiViewModel = mMultiPresentViewModel;
            LabQuestControl device = (LabQuestControl)sender;
            MultiPresent(new List<LabQuestControl>() { device }, EnumScreenTransitions.ZoomInFadeOut, false);
        }

        /// <summary>
        /// With no remembered grid, zoom out goes back to My Lab. Otherwise the single-device view
        /// zooms back toward its tile in the grid, and the grid becomes current again.
        /// </summary>
        private void MultiPresent_OnZoomOutInitiated(object sender, EventArgs e)
        {
            if (zoomedFromMulti == null)
            {
                GoBack_Click(sender, e);
            }
            else
            {
                LabQuestControl deviceToZoomOut = (LabQuestControl)sender;
                Point screenPos = MultiPresentDockPanel.TranslatePoint(new Point(MultiPresentDockPanel.ActualWidth / 2, MultiPresentDockPanel.ActualHeight / 2), MultiPresentDockPanel);
                // The zoom target is the matching tile in the grid, falling back to the panel
                // centre when no tile matches.
                LabQuestControl presentedDeviceToZoomOut = zoomedFromMultiViewModel.PresentedDevices.FirstOrDefault(d => d.DeviceId == deviceToZoomOut.DeviceId);
                if (presentedDeviceToZoomOut != null)
                {
                    screenPos = presentedDeviceToZoomOut.TranslatePoint(new Point(presentedDeviceToZoomOut.ActualWidth / 2, presentedDeviceToZoomOut.ActualHeight / 2), PresentationDockPanel);
                }

                MultiPresent outgoingMultipresentView = mMultiPresentView;

                AnimationHelper.Fade(zoomedFromMulti, EnumFadeTypes.FadeIn, null, 0);
                AnimationHelper.Fade(outgoingMultipresentView, EnumFadeTypes.FadeOut, null, 0);
                AnimationHelper.Zoom(outgoingMultipresentView, screenPos, EnumZoomDirections.ZoomOut, delegate(object o, EventArgs s)
                {
                    // The single-device view is removed only after its zoom-out finishes, so it
                    // stays visible while animating.
                    MultiPresentDockPanel.Children.Remove(outgoingMultipresentView);
                });

                mMultiPresentView = zoomedFromMulti;
                mMultiPresentViewModel = zoomedFromMultiViewModel;
                mCurrentShareableScreen = mMultiPresentView;
                // Focus is restored on the grid because it was already in the panel and is not
                // rebuilt.
                mMultiPresentView.ReapplyFocus();

                // Cleared so the next zoom out from the grid goes all the way back to My Lab.
                zoomedFromMulti = null;
                zoomedFromMultiViewModel = null;
                OnPropertyChanged("WindowTitle");
                OnPropertyChanged("ShowNextPrevButtons");
            }
        }

        /// <summary>
        /// Leaves presentation entirely. It clears the zoom state and shows My Lab, then zooms the
        /// current view out. When exactly one device was shown and it has a My Lab tile, the zoom
        /// aims at that tile.
        /// </summary>
        private void GoBack_Click(object sender, EventArgs e)
        {
            zoomedFromMulti = null;
            zoomedFromMultiViewModel = null;
            PresentationDockPanel.Visibility = Visibility.Visible;
            MultiPresentDockPanel.Visibility = Visibility.Hidden;

            Point screenPos = PresentationDockPanel.TranslatePoint(new Point(PresentationDockPanel.ActualWidth / 2, PresentationDockPanel.ActualHeight / 2), PresentationDockPanel);
            if (mMultiPresentViewModel.NumBeingPresented == 1)
            {
                LabQuestControl itemBeingPresented = mMyLabListViewModel.MyLabListItems.FirstOrDefault(dd => dd.DeviceId == mMultiPresentViewModel.PresentedDevices[0].DeviceId);
                if (itemBeingPresented != null)
                {
                    screenPos = itemBeingPresented.TranslatePoint(new Point(itemBeingPresented.ActualWidth / 2, itemBeingPresented.ActualHeight / 2), PresentationDockPanel);
                }
            }

            AnimationHelper.Fade(MultiPresentDockPanel, EnumFadeTypes.FadeOut, null, 0);
            AnimationHelper.Fade(PresentationDockPanel, EnumFadeTypes.FadeIn, null, 0);
            AnimationHelper.Zoom(mMultiPresentView, screenPos, EnumZoomDirections.ZoomOut, delegate(object o, EventArgs s)
            {
                // Clearing runs in the completion callback so the views stay visible during the
                // zoom-out.
                MultiPresentDockPanel.Children.Clear();
            });

            // Sharing goes back to snapshotting this window.
            mCurrentShareableScreen = this;

            IsPresenting = false;
            OnPropertyChanged("WindowTitle");
            OnPropertyChanged("ShowNextPrevButtons");
        }

        #endregion

        /// <summary>
        /// Does nothing when the device lies fully inside the viewport. If it is below, its bottom
        /// edge is aligned with the viewport bottom; otherwise its top is aligned with the viewport
        /// top. For example, with offset 100, viewport height 300, and a device at Y 500 with
        /// height 280, the new offset is 500 - 300 + 280 = 480.
        /// </summary>
        private void ScrollToVisibleDevice(LabQuestControl device)
        {
            Point translatedPoint = device.TranslatePoint(new Point(), MyLabListView);
            bool isAboveView = MyLabListViewScrollContainer.VerticalOffset <= translatedPoint.Y;
            bool isBelowView = MyLabListViewScrollContainer.VerticalOffset + MyLabListViewScrollContainer.ActualHeight >= translatedPoint.Y + device.ActualHeight;
            if (isAboveView && isBelowView)
            {
                return;
            }

            // Scroll to the bottom and include the full device if device is below, otherwise scroll to the top of the device. 
            double verticalOffset = (translatedPoint.Y > MyLabListViewScrollContainer.VerticalOffset)
                ? translatedPoint.Y - MyLabListViewScrollContainer.ActualHeight + device.ActualHeight
                : translatedPoint.Y;

            MyLabListViewScrollContainer.ScrollToVerticalOffset(verticalOffset);
        }

        #region Manual Add

        private void StartManualAddConnection()
        {
            // Blank text and the box's hint text are ignored. On a real entry the box is locked
            // and ManualAddConnecting stays true until EndManualAddConnection runs.
            if (!string.IsNullOrWhiteSpace(ManualAddTextBox.Text) && !Utilities.IsHintText(ManualAddTextBox))
            {
                int deviceId = ConnectToSpecifiedDevice(ManualAddTextBox.Text);
                // Scrolls only if the returned device already has a My Lab item.
                LabQuestControl device = mMyLabListViewModel.MyLabListItems.FirstOrDefault(dd => dd.DeviceId == deviceId);
                if (device != null)
                {
                    ScrollToVisibleDevice(device);
                }

                ManualAddConnecting = true;
                ManualAddTextBox.IsEnabled = false;
            }
        }

        public void EndManualAddConnection(bool success)
        {
            // Invoke runs synchronously on the UI thread, so a caller on another thread waits
            // until the box is unlocked. The text is cleared only on success, so a failed entry
            // stays in the box.
            Dispatcher.Invoke(new Action(() =>
            {
                ManualAddConnecting = false;
                ManualAddTextBox.IsEnabled = true;
                if (success)
                {
                    ManualAddTextBox.Clear();
                }
            }));
        }

        public void ManualAddProblem(string connectionString)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Inserts the connection string into the localized failure message.
                MessageBox.Show(String.Format(Localization.Resources.Strings.ProblemDialogFailedToConnect, connectionString), Localization.Resources.Strings.ProblemDialogWindowTitle);
            }));
        }

        private void ManualAddButton_Click(object sender, RoutedEventArgs e)
        {
            StartManualAddConnection();
        }

        private void ManualAddTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in the box acts like the add button.
            if (e.Key == Key.Return)
            {
                StartManualAddConnection();
            }
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string form builds the event args. The two-argument form also serves as the handler
        /// for the list view's PropertyChanged, and always re-raises with this window as sender.
        /// </summary>
        private void OnPropertyChanged(string propertyInfo)
        {
            this.OnPropertyChanged(this, new PropertyChangedEventArgs(propertyInfo));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region Mouse clicked to unselect remaining in my lab
        private void PresentationDockPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse-up on the browsing panel clears the My Lab selection.
            MyLabListView.DeselectAllDevicesInMyLab();
        }
        #endregion

        #region Sharing

        /// <summary>
        /// Opens the share control in a popover adorner on ShareButton. If a popover is already
        /// open, GetShareModel dismisses it and returns null, so a second click closes it instead
        /// of stacking another.
        /// </summary>
        private void Share_Click(object sender, RoutedEventArgs e)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(ShareButton);
            PopoverAdorner popoverAdorner = new PopoverAdorner(ShareButton);

            Models.ShareModel shareModel = GetShareModel();
            if (shareModel == null)
            {
                return;
            }

            Views.ShareControl shareControl = new Views.ShareControl(shareModel);
            // Closing the popover after a share completes goes through the same dismiss path.
            shareControl.OnShareComplete += ShareCompleteHandler;
            popoverAdorner.Content = shareControl;
            adornerLayer.Add(popoverAdorner);

            e.Handled = true;
        }

        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            Models.ShareModel shareModel = GetShareModel();
            if (shareModel == null)
            {
                return;
            }

            shareModel.Save();
        }

        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            Models.ShareModel shareModel = GetShareModel();
            if (shareModel == null)
            {
                return;
            }

            shareModel.Copy();
        }

        private void MenuItemEmail_Click(object sender, RoutedEventArgs e)
        {
            Models.ShareModel shareModel = GetShareModel();
            if (shareModel == null)
            {
                return;
            }

            shareModel.Email();
        }

        private void MenuItemPrint_Click(object sender, RoutedEventArgs e)
        {
            Models.ShareModel shareModel = GetShareModel();
            if (shareModel == null)
            {
                return;
            }

            shareModel.Print();
        }

        /// <summary>
        /// Returns null when no snapshot could be taken, or when an open popover was just
        /// dismissed, which makes share actions toggle the popover. Otherwise it reuses one
        /// ShareModel loaded with the new bitmap.
        /// </summary>
        private Models.ShareModel GetShareModel()
        {
            BitmapSource bitmapSource = mCurrentShareableScreen.TakeSnapshot();
            if (bitmapSource == null)
            {
                return null;
            }

            if (DismissSharePopoverIfActive())
            {
                return null;
            }

            if (mShareModel == null)
            {
                mShareModel = new Models.ShareModel();
            }

            mShareModel.SetBitmap(bitmapSource);
            return mShareModel;
        }

        public BitmapSource TakeSnapshot()
        {
            // Snapshot used for sharing while this window is the current shareable screen.
            return Utilities.CaptureScreen(this, 96, 96);
        }

        private void ShareCompleteHandler(object sender, EventArgs e)
        {
            this.DismissSharePopoverIfActive();
        }

        /// <summary>
        /// Removes every adorner on ShareButton and reports whether there were any.
        /// </summary>
        private bool DismissSharePopoverIfActive()
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(ShareButton);
            Adorner[] popoverAdorners = adornerLayer.GetAdorners(ShareButton);
            if (popoverAdorners != null && popoverAdorners.Length > 0)
            {
                for (int i = 0; i < popoverAdorners.Count(); i++)
                {
                    adornerLayer.Remove(popoverAdorners[i]);
                }

                return true;
            }

            return false;
        }

        private void Window_MouseButton(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button on the window closes an open share popover.
            this.DismissSharePopoverIfActive();
        }

        #endregion

        #region Prev / Next Controls

        private void PresentPrev_Click(object sender, RoutedEventArgs e)
        {
            this.CyclePresent(EnumScreenTransitions.SlideInReverse);
        }

        private void PresentNext_Click(object sender, RoutedEventArgs e)
        {
            this.CyclePresent(EnumScreenTransitions.SlideIn);
        }
        #endregion

        #region Remove All Functionality
        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked only when My Lab has items, and the devices are disconnected
            // before the list is cleared.
            if (mMyLabListViewModel.MyLabListItems.Count > 0 && MessageBox.Show(Localization.Resources.Strings.RemoveAllWarningMessage, Localization.Resources.Strings.RemoveAllWarningMessageWindowTitle, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                mConnectionModel.DisconnectMyLabDevices();
                mMyLabListViewModel.RemoveAllItems();
            }
        }
        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape leaves edit mode and is ignored otherwise.
            if ((e.Key == Key.Escape) && EditMode)
            {
                SetEditMode(false);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           // A zero-interval DispatcherTimer defers InitializeMyLab until the dispatcher processes
           // the timer tick, which comes after this Loaded handler has returned.
           _myLabInitializationDelay = new DispatcherTimer();
           _myLabInitializationDelay.Tick += new EventHandler(dispatcherTimer_Tick);
           _myLabInitializationDelay.Interval = TimeSpan.FromMilliseconds(0);
           _myLabInitializationDelay.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            mConnectionModel.InitializeMyLab();
		    // Stopped after the first tick so the timer acts as a one-shot and My Lab is
		    // initialized once per load.
		    _myLabInitializationDelay.Stop();
	    }
    }
}
