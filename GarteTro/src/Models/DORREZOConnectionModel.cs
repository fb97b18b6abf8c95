/*
 * Tracks remote devices found by service discovery, typed in by the user or restored from saved
 * settings, drives their connections through a core interface, and turns the core's frame-buffer
 * events into WPF bitmaps. The constructor creates the core, subscribes to its events, starts
 * discovery and starts two timers. The core's callbacks then update each tracked LabQuest's
 * DeviceState, password and connection flags, and hand devices to the MyLab and discovery list
 * models on the main window's dispatcher. Flags on each device (mConnectionIsInterruptedbyGUI,
 * mDisconnectSilently, mIsUserAddedHost) decide how a later core response is read. Pixel updates
 * are queued by the callbacks in mPVUpdateList and drained by a 5 ms dispatcher tick that builds
 * the bitmaps.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Media.Imaging;
using RenbeNia;
using System.Linq;
using System.Threading;
using System.Timers;
using Localization.Resources;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;

namespace GarteTro.Models {
    /// <summary>
    /// Device IDs come from GetNextAvailableNewDeviceID, which starts at 1 and only counts upward,
    /// so 0 never names a tracked device and serves as "no device" in IsDeviceAlreadyInList and
    /// GetDeviceIDGivenHostnameOrIP. This object is passed as the delegate to the password dialog
    /// in PromptForPassword.
    /// </summary>
    public class DORREZOConnectionModel : ILabQuestInteractionDelegate {
        /// <summary>
        /// Raised from HandleLatestVersionCheckResponse with the core's status already mapped to
        /// the EnumVersionStatusSW form.
        /// </summary>
        public delegate void VersionCheckResponseHandler(SLatestVersionInfo versionInfo);
        public event DORREZOConnectionModel.VersionCheckResponseHandler OnVersionCheckResponse;

        /// <summary>
        /// Used for dispatcher access and for the manual-add dialog transitions that the connection
        /// handlers trigger.
        /// </summary>
        private MainWindow mMainWindow;

        /// <summary>
        /// Every device this model knows of, whether discovered, user-entered or restored from
        /// MyLab settings; the shown code adds entries but never removes them. Several methods lock
        /// on this list while walking or adding to it.
        /// </summary>
        private List<LabQuest> mListOfDevices;

        private MyLabModel mMyLabModel;
        private DiscoveryListModel mDiscoveryListModel;

        private MyLabSettings mMyLabSettings;
        /// <summary>
        /// Frame updates queued by core callbacks and drained by PresentationViewTimer_Tick; both
        /// sides lock the list itself, so callbacks may run on any thread.
        /// </summary>
        private List<SUpdateDeviceData> mPVUpdateList;
        /// <summary>
        /// Created in the constructor, so it ticks on that thread's dispatcher; the tick reads
        /// DeviceBitmap and posts new bitmaps back to the main window's dispatcher.
        /// </summary>
        private DispatcherTimer mPresentationViewTimer;
        /// <summary>
        /// Gates both the subscription in the constructor and the removal in UnloadEventHandlers,
        /// so the two always see the same value and stay paired.
        /// </summary>
        bool enableDiscovery = true;
        /// <summary>
        /// Fires every 5 seconds on a thread-pool thread while running; HandleLabQuestServiceAdded
        /// stops it and HandleLabQuestServiceRemoved restarts it when the discovery list becomes
        /// empty.
        /// </summary>
        System.Timers.Timer mEmptyRefreshTimer;
        private int mNextAvailableDeviceID;

        /// <summary>
        /// DiscoveryRefresh sets this to true so that, when the core reports discovery inactive,
        /// HandleDiscoveryActivationChange starts it again; SuspendOperation sets it to false so
        /// disabling discovery for sleep does not restart it.
        /// </summary>
        private bool waitingToRestartNewDiscovery;

        /// <summary>
        /// Any core status not added here is reported as VER_NOT_VERIFIABLE by
        /// HandleLatestVersionCheckResponse.
        /// </summary>
        protected Dictionary<EnumVersionStatus, EnumVersionStatusSW> mVersionStatusMap;

        private CoreInterface mTheCoreInterface = null;
        private MessageTimer mTheMessageTimer = null;
        private VNCClientLibraryInfo mVNCClientLibraryInfo;

        /// <summary>
        /// Defaults sent by LatestVersionCheck until SetAssemblyVersion replaces them.
        /// </summary>
        string mAssemblyVersion = "1.1.0.0";
        string mAssemblyBuild = "";
        int mOSMajorVersion = 0;
        int mOSMinorVersion = 0;

        /// <summary>
        /// The steps run in order: the version map, then the core, which every later call needs,
        /// then the event subscriptions, and only then the discovery start, so that services found
        /// by discovery reach handlers that are already attached.
        /// </summary>
        public DORREZOConnectionModel(List<string> commandLineArgs, MainWindow mainWindow, MyLabSettings settings, MyLabModel myLabModel, DiscoveryListModel discoveryListModel) {
            mMainWindow = mainWindow;
            mMyLabModel = myLabModel;
            mDiscoveryListModel = discoveryListModel;

            mVersionStatusMap = new Dictionary<EnumVersionStatus, EnumVersionStatusSW>();
            mVersionStatusMap.Add(EnumVersionStatus.VER_IN_SYNC, EnumVersionStatusSW.VER_IN_SYNC);
            mVersionStatusMap.Add(EnumVersionStatus.VER_NEW_AVAILABLE, EnumVersionStatusSW.VER_NEW_AVAILABLE);
            mVersionStatusMap.Add(EnumVersionStatus.VER_NOT_VERIFIABLE, EnumVersionStatusSW.VER_NOT_VERIFIABLE);
            mVersionStatusMap.Add(EnumVersionStatus.VER_TERMINAL, EnumVersionStatusSW.VER_TERMINAL);


            // The core instance, its VNC library info and the message timer all come from the
            // static CoreDotNetInterface and are kept for the life of this object.
            mTheCoreInterface = CoreDotNetInterface.InitializeCore(15, 15, commandLineArgs);
            mVNCClientLibraryInfo = mTheCoreInterface.GetVNCClientLibraryInfo();
            mTheMessageTimer = CoreDotNetInterface.GetMessageTimer();
            mListOfDevices = new List<LabQuest>();
            mNextAvailableDeviceID = 1;

            mMyLabSettings = settings;

            // Each handler attached here is removed in UnloadEventHandlers; adding a subscription
            // means adding its removal there.
            mTheCoreInterface.mDeviceDisconnectedEvent += HandleDeviceDisconnectedMessageFromCore;
            mTheCoreInterface.OnConnectToDeviceResponse += HandleConnectToDeviceResponse;
            mTheCoreInterface.OnOpenClientResponse += HandleOpenClientResponse;
            mTheCoreInterface.OnImageChanged += HandleFrameBufferResize;
            mTheCoreInterface.OnImagePartialUpdate += HandleFrameBufferPartialUpdate;
            mTheCoreInterface.mVersionStatusCheckedEvent += HandleLatestVersionCheckResponse;

            if (enableDiscovery) {
                mTheCoreInterface.mLQServiceAddedEvent += HandleLabQuestServiceAdded;
                mTheCoreInterface.mLQServiceRemovedEvent += HandleLabQuestServiceRemoved;
                mTheCoreInterface.mDiscoveryActivationChangedEvent += HandleDiscoveryActivationChange;
                mTheCoreInterface.DiscoverLabQuestDevices();
            }

            // for the presentation bitmap	
            mPVUpdateList = new List<SUpdateDeviceData>();
            // A 5 ms interval keeps screen updates flowing; each tick takes everything queued
            // since the previous tick, not one entry per tick.
            mPresentationViewTimer = new DispatcherTimer();
            mPresentationViewTimer.Tick += PresentationViewTimer_Tick;
            mPresentationViewTimer.Interval = TimeSpan.FromMilliseconds(5);
            mPresentationViewTimer.Start();

            // in case network connection not avail with current network
            mEmptyRefreshTimer = new System.Timers.Timer(5000);
            mEmptyRefreshTimer.Elapsed += RefreshIfEmpty;
            mEmptyRefreshTimer.Start();
        }

        /// <summary>
        /// On finalization, the core event subscriptions are dropped and the core's static timer is
        /// stopped.
        /// </summary>
        ~DORREZOConnectionModel() {
            UnloadEventHandlers();
            CoreDotNetInterface.StopTimer();
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions one for one, including the discovery events that
        /// depend on enableDiscovery.
        /// </summary>
        protected void UnloadEventHandlers() {
            if (enableDiscovery) {
                mTheCoreInterface.mLQServiceAddedEvent -= HandleLabQuestServiceAdded;
                mTheCoreInterface.mLQServiceRemovedEvent -= HandleLabQuestServiceRemoved;
                mTheCoreInterface.mDiscoveryActivationChangedEvent -= HandleDiscoveryActivationChange;
            }
            mTheCoreInterface.OnConnectToDeviceResponse -= HandleConnectToDeviceResponse;
            mTheCoreInterface.OnOpenClientResponse -= HandleOpenClientResponse;
            mTheCoreInterface.OnImageChanged -= HandleFrameBufferResize;
            mTheCoreInterface.OnImagePartialUpdate -= HandleFrameBufferPartialUpdate;
            mTheCoreInterface.mVersionStatusCheckedEvent -= HandleLatestVersionCheckResponse;


            mTheCoreInterface.mDeviceDisconnectedEvent -= HandleDeviceDisconnectedMessageFromCore;
        }

        /// <summary>
        /// Restores the saved MyLab: each saved device reuses the tracked entry with the same host
        /// name or gets a new one, is marked ConnectionAttempted and has a connection started. All
        /// of them are then added to MyLab in one batch. A null or empty saved list instead
        /// switches the main window into edit mode.
        /// </summary>
        public void InitializeMyLab() {
            List<LabQuest> theLabQuests = mMyLabSettings.GetMyLab();
            if (theLabQuests != null && theLabQuests.Count > 0) {
                List<LabQuest> aListOfDeviceParams = new List<LabQuest>();
                foreach (LabQuest aDiscoveredDevice in theLabQuests) {
                    LabQuest foundIdentifiers = null;
                    // Matches by host name only, because checkAgainstIPAsWell is left false.
                    if (IsDeviceAlreadyInList(aDiscoveredDevice.HostName, out foundIdentifiers) == false) {
                        foundIdentifiers = addDevice(new ServiceAddArgs(aDiscoveredDevice.HostName, aDiscoveredDevice.mIPAddress, aDiscoveredDevice.mPortString), false);
                    }
                    foundIdentifiers.DeviceState = EnumDeviceViewState.ConnectionAttempted;
                    string devicePassword = aDiscoveredDevice.GetPassword();
                    // A saved password is stored and then marked as succeeded straight away, so it
                    // counts as confirmed before any connection result arrives.
                    if (!string.IsNullOrWhiteSpace(devicePassword)) {
                        foundIdentifiers.SetUnconfirmedPassword(devicePassword);
                        foundIdentifiers.SetPasswordSucceeded();
                    }
                    ConnectToLabQuest(foundIdentifiers);
                    aListOfDeviceParams.Add(foundIdentifiers);
                }
                AddDevicesToMyLab(aListOfDeviceParams);
            }
            else {
                mMainWindow.SetEditMode(true);
            }
        }

        /// <summary>
        /// Rebuilds IsInMyLab from scratch by clearing it on every tracked device and then setting
        /// it for each device in MyLabListItems, then persists the MyLab devices. A MyLab device is
        /// left out of the saved list when any other tracked device with a different ID, whether it
        /// is in MyLab or not, has a host name that CleanHostnamesMatch reports as matching.
        /// </summary>
        public void MyLabListView_OnMyLabListChanged() {
            foreach (var aDevice in mListOfDevices) {
                aDevice.IsInMyLab = false;
            }
            foreach (LabQuestControl aLabQuest in mMyLabModel.MyLabListItems) {
                aLabQuest.TheDevice.IsInMyLab = true;
            }
            List<LabQuest> deduplicatedList = new List<LabQuest>();
            foreach (LabQuestControl aLabQuestItem in mMyLabModel.MyLabListItems) {
                if (!isDuplicateInList(aLabQuestItem.TheDevice)) {
                    deduplicatedList.Add(aLabQuestItem.TheDevice);
                }
            }
            mMyLabSettings.PersistMyLab(deduplicatedList);
        }

        /// <summary>
        /// Linear search under the list lock that returns the first match. Host names compare
        /// case-insensitively under the invariant culture, so "LQ-1" matches "lq-1". The IP address
        /// is compared exactly and only when checkAgainstIPAsWell is true. A null or empty search
        /// string returns false with a null out value.
        /// </summary>
        protected bool IsDeviceAlreadyInList(string theDeviceHostNameOrIP, out LabQuest foundDeviceParams, bool checkAgainstIPAsWell = false, int theDeviceIDToIgnore = 0) {
            foundDeviceParams = null;

            if (!string.IsNullOrEmpty(theDeviceHostNameOrIP)) {
                lock (mListOfDevices) {
                    foreach (LabQuest aDeviceParams in mListOfDevices) {
                        // theDeviceIDToIgnore of 0 skips nothing, since no tracked device has ID
                        // 0; any other value excludes that one device from the match.
                        if (theDeviceIDToIgnore == 0 || aDeviceParams.mInternalDeviceID != theDeviceIDToIgnore) {
                            bool found = false;
                            if (aDeviceParams.HostName.Equals(theDeviceHostNameOrIP, StringComparison.InvariantCultureIgnoreCase)) {
                                found = true;
                            }
                            if ((found == false) && checkAgainstIPAsWell) {
                                if (aDeviceParams.mIPAddress == theDeviceHostNameOrIP) {
                                    found = true;
                                }
                            }
                            if (found) {
                                foundDeviceParams = aDeviceParams;
                                return true;
                            }
                        }
                    }
                }
            }		
            return false;
        }

        /// <summary>
        /// Returns null for an ID that is not tracked; the search runs under the list lock.
        /// </summary>
        public LabQuest FindTrackedDevice(int theDeviceID) {
            LabQuest foundDeviceParams = null;

            lock (mListOfDevices) {
                foundDeviceParams = mListOfDevices.Find(delegate(LabQuest aDeviceParams) {
                    return aDeviceParams.mInternalDeviceID == theDeviceID;
                });
            }
            return foundDeviceParams;
        }

        /// <summary>
        /// An unknown ID does nothing. The port actually used is read from the device's mPortString
        /// further down the call chain.
        /// </summary>
        public void ConnectToDevice(int deviceId, string thePort, bool isNewPasswordInput = false, string newPassword = null) {
            LabQuest foundDeviceParams = FindTrackedDevice(deviceId);
            if (foundDeviceParams != null) {
                foundDeviceParams.DeviceState = EnumDeviceViewState.ConnectionAttempted;
                ConnectOnlyIfNotAlreadyConnected(foundDeviceParams, isNewPasswordInput, newPassword);
            }
        }

        /// <summary>
        /// Connects by the device's internal ID, which is how every connection path looks the
        /// device up again.
        /// </summary>
        public void ConnectToLabQuest(LabQuest labQuest, bool isNewPasswordInput = false, string newPassword = null) {
            ConnectToDevice(labQuest.mInternalDeviceID, labQuest.mPortString, isNewPasswordInput, newPassword);
        }

        //must use user-entered hostname text, not DNS-resolved IP address, because password may only accept authorization for one or the other and because
        // sometimes the IP address doesn't resolve but the host name does
        public LabQuest AddUserEnteredDevice(string theDeviceHostNameOrIP, int portNumToConnectTo) {
            // The entered text is used both as host name and as IP address, and the device is
            // flagged as user-added so that the connection handlers drive the manual-add dialog.
            // If addDevice finds an entry with that address and host name, the existing entry is
            // returned instead.
            return addDevice(new ServiceAddArgs(theDeviceHostNameOrIP, theDeviceHostNameOrIP, portNumToConnectTo.ToString()), true);
        }

        /// <summary>
        /// Clears the interruption flag first so that a previous cancel cannot undo this new
        /// attempt. A new password is stored as unconfirmed and used for this attempt; otherwise
        /// the stored password is used. Convert.ToInt32 returns 0 for a null mPortString and throws
        /// FormatException for non-numeric text.
        /// </summary>
        protected void ConnectOnlyIfNotAlreadyConnected(LabQuest matchingDeviceParams, bool isNewPasswordInput = false, string newPassword = null) {
            int deviceID = matchingDeviceParams.mInternalDeviceID;
            matchingDeviceParams.mConnectionIsInterruptedbyGUI = false;
            int portNum = Convert.ToInt32(matchingDeviceParams.mPortString);

            string currentPasswordForThisDevice;
            if (isNewPasswordInput) {
                matchingDeviceParams.SetUnconfirmedPassword(newPassword);
                currentPasswordForThisDevice = newPassword;
            } else {
                currentPasswordForThisDevice = matchingDeviceParams.GetPassword();
            }

            if (matchingDeviceParams.mIsUserAddedHost) {
                matchingDeviceParams.DeviceState = EnumDeviceViewState.ConnectionAttempted;
            }

            // A known IP address is preferred over the host name as the connect target, while the
            // host name is still passed as the tag.
            string hostNameOrIP = matchingDeviceParams.HostName;
            if (!string.IsNullOrEmpty(matchingDeviceParams.mIPAddress)) {
                hostNameOrIP = matchingDeviceParams.mIPAddress;
            }

            InternalConnectToDevice(deviceID, hostNameOrIP, matchingDeviceParams.HostName, portNum, currentPasswordForThisDevice);
        }

        /// <summary>
        /// Runs the first of two steps. When OpenDeviceHost returns true, the device is marked
        /// ConnectionAttempted and ConnectToDevice is issued later from HandleOpenClientResponse.
        /// When it returns false, ConnectToDevice is called right away and a false result there is
        /// only logged.
        /// </summary>
        protected void InternalConnectToDevice(int deviceID, string theDeviceHostNameOrIP, string hostNameTag, int portNum, string password = null) {
            Console.WriteLine($"internal connect {deviceID} {theDeviceHostNameOrIP} {hostNameTag}");
            if (mTheCoreInterface.OpenDeviceHost(deviceID, theDeviceHostNameOrIP, hostNameTag) == false) {
                if (mTheCoreInterface.ConnectToDevice(deviceID, portNum, password) == false) {
                    Console.WriteLine("Unable to connect to device " + theDeviceHostNameOrIP + "\n");
                }
            } else {
                // First() needs the ID to be in mListOfDevices; every caller in this class passes
                // the ID of a tracked device.
                var deviceParams = mListOfDevices.Where((LabQuest dd) => { return dd.mInternalDeviceID == deviceID; }).First();
                deviceParams.DeviceState = EnumDeviceViewState.ConnectionAttempted;
            }
        }

        /// <summary>
        /// Post-increment hands out the current value, so the first call returns 1, the next 2, and
        /// so on.
        /// </summary>
        protected int GetNextAvailableNewDeviceID() {
            return mNextAvailableDeviceID++;
        }

        #region Board Interaction

        /// <summary>
        /// Sets the interrupted flag so that any open or connect response still on its way is
        /// undone, closes the connection silently so no disconnect message is shown, and then shows
        /// the device as having a connection problem.
        /// </summary>
        public void CancelConnectionAttempt(int deviceID) {
            if (deviceID != MainWindow.DEVICE_ID_NOT_SET) {
                LabQuest foundDeviceParams = FindTrackedDevice(deviceID);
                if (foundDeviceParams != null) {
                    InternalInterrupt(foundDeviceParams);
                    //radio obscura device to device connection lock up, trying reset of app core
                    SilentlyDisconnectDevice(foundDeviceParams);

                    foundDeviceParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;
                }
            }
        }

        /// <summary>
        /// Returns true whatever happens; an untracked ID reaches the private overload as null and
        /// does nothing.
        /// </summary>
        public bool SilentlyDisconnectDevice(int deviceID) {
            LabQuest foundDeviceParams = FindTrackedDevice(deviceID);
            SilentlyDisconnectDevice(foundDeviceParams);
            return true;
        }

        /// <summary>
        /// mDisconnectSilently must be set before the close call, so that
        /// HandleDeviceDisconnectedMessageFromCore reads the resulting disconnect as intended and
        /// clears the flag.
        /// </summary>
        private void SilentlyDisconnectDevice(LabQuest aDeviceParams) {
            if (aDeviceParams != null) {
                aDeviceParams.mDisconnectSilently = true;
                mTheCoreInterface.CloseDeviceConnection(aDeviceParams.mInternalDeviceID);
                // have to let core know button is released in case we disconnect while it is still pressed down, and further button releases are
                //  thus not seen/setn by user
                mTheCoreInterface.SendMouseButtonEventToCore(aDeviceParams.mInternalDeviceID, (int)EnumButtonMask.BtnUp, 0, 0);
            }
        }

        /// <summary>
        /// Closes the connection silently, returns the device to HostDiscovered (not an error
        /// state) and clears its displayed bitmap.
        /// </summary>
        public void DisconnectDevice(int deviceId) {
            SilentlyDisconnectDevice(deviceId);
            UpdateSpecificDeviceNonConnectedStatus(deviceId, false);

            FindTrackedDevice(deviceId).DeviceBitmap=null;
            
        }

        /// <summary>
        /// Disconnects each device in MyLab by its list item's DeviceId.
        /// </summary>
        public void DisconnectMyLabDevices() {
            foreach (LabQuestControl aConnectedDeviceItem in mMyLabModel.MyLabListItems) {
                DisconnectDevice(aConnectedDeviceItem.DeviceId);
            }
        }

        /// <summary>
        /// Only flags the device; the actual undo happens when the core's open or connect response
        /// arrives.
        /// </summary>
        public void InterruptConnectionToSpecificDevice(int deviceID) {
            LabQuest foundDeviceParams = FindTrackedDevice(deviceID);
            if (foundDeviceParams != null) {
                InternalInterrupt(foundDeviceParams);
            }
        }

        /// <summary>
        /// Looks the device up by host name, or by exact IP address because checkAgainstIPAsWell is
        /// true here.
        /// </summary>
        public void InterruptConnectionToSpecificDevice(string deviceNameOrIP) {
            LabQuest foundDeviceParams;
            if (IsDeviceAlreadyInList(deviceNameOrIP, out foundDeviceParams, true) == true) {
                InternalInterrupt(foundDeviceParams);
            }
        }

        /// <summary>
        /// HandleOpenClientResponse and HandleConnectToDeviceResponse both check this flag before
        /// any other handling and clear it once acted on.
        /// </summary>
        private void InternalInterrupt(LabQuest theDeviceParameters) {
            if (theDeviceParameters != null) {
                theDeviceParameters.mConnectionIsInterruptedbyGUI = true;
            }
        }

        /// <summary>
        /// errorOccurred false gives HostDiscovered; errorOccurred true gives
        /// ProblemWithConnection.
        /// </summary>
        public void UpdateSpecificDeviceNonConnectedStatus(int deviceID, bool errorOccurred = false) {
            LabQuest foundDeviceParams = FindTrackedDevice(deviceID);
            if (foundDeviceParams != null) {
                EnumDeviceViewState newConnectState = errorOccurred ? EnumDeviceViewState.ProblemWithConnection : EnumDeviceViewState.HostDiscovered;
                foundDeviceParams.DeviceState = newConnectState;
            }
        }

        /// <summary>
        /// Clears mIsUserAddedHost before connecting, so the flag passed as isNewPasswordInput is
        /// false here and the stored password is used. A device whose host name duplicates another
        /// tracked device's gets a warning, yet it is still added to MyLab.
        /// </summary>
        public void ProcessSelectedDevice(int deviceID) {
            LabQuest foundDeviceParams = FindTrackedDevice(deviceID);
            if (foundDeviceParams != null) {	
                foundDeviceParams.mIsUserAddedHost = false;
                if (!foundDeviceParams.IsConnected) {
                    SilentlyDisconnectDevice(foundDeviceParams.mInternalDeviceID);
                    foundDeviceParams.DeviceState = EnumDeviceViewState.ConnectionAttempted;
                    ConnectToLabQuest(foundDeviceParams, foundDeviceParams.mIsUserAddedHost);
                }

                if (isDuplicateInList(foundDeviceParams)) {
                    MessageBox.Show(string.Format(Strings.MyLabDuplicateHostnameWarning, foundDeviceParams.HostName.CleanHostname()), Strings.MyLabDuplicateHostnameWarningDialogTitle, MessageBoxButton.OK);
                }

                AddDevicesToMyLab(new List<LabQuest> { foundDeviceParams });
            }
        }

        /// <summary>
        /// True when another tracked device with a different ID has a host name that the
        /// CleanHostnamesMatch extension reports as matching; the device itself is never counted.
        /// </summary>
        private bool isDuplicateInList(LabQuest device) {
            return mListOfDevices.Any((d) => d.mInternalDeviceID != device.mInternalDeviceID && d.HostName.CleanHostnamesMatch(device.HostName));
        }

        /// <summary>
        /// Input reaches the core only for tracked, connected devices; the cast truncates
        /// coordinates toward zero, so x = 12.7 is sent as 12.
        /// </summary>
        public void ProcessMouseEvent(int presentedDeviceID, int buttonMask, double x, double y) {
            LabQuest foundDeviceParams = FindTrackedDevice(presentedDeviceID);
            if (foundDeviceParams != null && foundDeviceParams.IsConnected) {
                mTheCoreInterface.SendMouseButtonEventToCore(presentedDeviceID, buttonMask, (int)x, (int)y);
            }
        }

        /// <summary>
        /// Key events follow the same rule as mouse events: they are dropped unless the device is
        /// tracked and connected.
        /// </summary>
        public void ProcessKeyEvent(int presentedDeviceID, int key, bool isKeyDown) {
            LabQuest foundDeviceParams = FindTrackedDevice(presentedDeviceID);
            if (foundDeviceParams != null && foundDeviceParams.IsConnected) {
                mTheCoreInterface.SendKeyEventToCore(presentedDeviceID, key, isKeyDown);
            }
        }

        /// <summary>
        /// Disables discovery only. The restart happens in HandleDiscoveryActivationChange once the
        /// core reports discovery inactive, because this flag is set.
        /// </summary>
        public void DiscoveryRefresh() {
            waitingToRestartNewDiscovery = true;
            mTheCoreInterface.DisableLabQuestDevicesDiscovery();
        }

        /// <summary>
        /// Every tracked device is shown as having a connection problem and is closed silently, so
        /// the disconnects raise no messages. The flag is cleared so that disabling discovery
        /// afterwards does not restart it.
        /// </summary>
        public void SuspendOperation(bool keepUserEnteredHostsInList) {
            lock (mListOfDevices) {
                Console.WriteLine("about to suspend devices \n");
                foreach (LabQuest aDevicedParams in mListOfDevices) {
                    // this both closes and tags the disconnect to happen silently so battery sleep doesn't trigger popup message
                    Console.WriteLine($"disconnect device {aDevicedParams.HostName} \n");
                    aDevicedParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;
                    SilentlyDisconnectDevice(aDevicedParams);
                }
            }
            waitingToRestartNewDiscovery = false;
            mTheCoreInterface.DisableLabQuestDevicesDiscovery();  // this both disables and will flag to enable when done
        }

        /// <summary>
        /// Reconnects only devices flagged IsInMyLab, then starts discovery directly instead of
        /// waiting for an activation change.
        /// </summary>
        public void ResumeOperation() {
            lock (mListOfDevices) {
                for (int nDevice = 0; nDevice < mListOfDevices.Count(); nDevice++) {
                    LabQuest aDeviceParams = mListOfDevices[nDevice];
                    if (aDeviceParams.IsInMyLab) {
                        Console.WriteLine("Wake: About to connect to " + aDeviceParams.HostName + "\n");
                        ConnectToLabQuest(aDeviceParams);
                    }
                }
            }
            DiscoverDevices();
        }

        /// <summary>
        /// Clears the restart flag before starting, so a later inactive report does not start
        /// discovery a second time.
        /// </summary>
        private void DiscoverDevices() {
            waitingToRestartNewDiscovery = false;
            mTheCoreInterface.DiscoverLabQuestDevices();
        }

        /// <summary>
        /// foundDeviceID stays 0 when nothing matches, and 0 is never a tracked ID.
        /// </summary>
        public bool GetDeviceIDGivenHostnameOrIP(string hostnameOrIP, bool checkAgainstIPAsWell, out int foundDeviceID) {
            foundDeviceID = 0;
            LabQuest foundDeviceParams;
            bool foundIt = IsDeviceAlreadyInList(hostnameOrIP, out foundDeviceParams, checkAgainstIPAsWell);
            if (foundIt && foundDeviceParams != null) {
                foundDeviceID = foundDeviceParams.mInternalDeviceID;
            }
            return foundIt;
        }

        public void ResetToNoReconnectionAttemptIfNeeded(int deviceID) {
            LabQuest foundDeviceParams = FindTrackedDevice(deviceID);
            if (foundDeviceParams != null) {
                //since user has taken some form of action, we shall zero out any sense of needing to reconnect in future
                foundDeviceParams.SetHasLostConnection(false);
            }
        }
        #endregion

        #region Callback Handlers

        /// <summary>
        /// Second step of a connection that OpenDeviceHost started: the stored password and the
        /// port parsed from mPortString go to ConnectToDevice, and the result comes back through
        /// HandleConnectToDeviceResponse.
        /// </summary>
        public void HandleOpenClientResponse(OpenClientRespArgs theArgs) {
            if (theArgs != null) {
                LabQuest foundDeviceParams = FindTrackedDevice(theArgs.DeviceID);
                if (foundDeviceParams != null) {
                    // The open step has already completed, so the flag is cleared, the connect
                    // step is never issued, and the opened host is closed silently; the attempt
                    // ends as an interrupted connect does.
                    if (foundDeviceParams.mConnectionIsInterruptedbyGUI) {
                        foundDeviceParams.mConnectionIsInterruptedbyGUI = false;
                        SilentlyDisconnectDevice(foundDeviceParams);
                        foundDeviceParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;
                        return;
                    }
                    string password = foundDeviceParams.GetPassword();
                    int port = Convert.ToInt32(foundDeviceParams.mPortString);
                    mTheCoreInterface.ConnectToDevice(theArgs.DeviceID, port, password);
                }
            }
        }

        /// <summary>
        /// Size changes with a zero width or height are dropped; others are queued without pixel
        /// data for the presentation tick.
        /// </summary>
        public void HandleFrameBufferResize(FrameBufferChangedArgs theArgs) {
            if (theArgs != null) {
                if (theArgs.Width != 0 && theArgs.Height != 0) {
                    SUpdateDeviceData updateImageStruct = new SUpdateDeviceData(theArgs.Width, theArgs.Height, theArgs.DeviceID);
                    UpdatePresentationPane(updateImageStruct);
                }
            }
        }

        /// <summary>
        /// Can be called from core callback threads; the lock pairs with the drain in
        /// PresentationViewTimer_Tick.
        /// </summary>
        public void UpdatePresentationPane(SUpdateDeviceData updateImageStruct) {
            lock (mPVUpdateList) {
                mPVUpdateList.Add(updateImageStruct);
            }
        }

        /// <summary>
        /// Partial updates are queued only when they carry pixel data and have a non-zero size,
        /// together with the target position on the device's bitmap.
        /// </summary>
        public void HandleFrameBufferPartialUpdate(FrameBufferPartialUpdateArgs theArgs) {
            if (theArgs != null) {
                if (theArgs.PixelData != null && theArgs.Width != 0 && theArgs.Height != 0) {
                    SUpdateDeviceData updateFrameStruct = new SUpdateDeviceData(theArgs.PixelData, theArgs.TargetX, theArgs.TargetY, theArgs.Width, theArgs.Height, theArgs.DeviceID);
                    UpdatePresentationPane(updateFrameStruct);
                }
            }
        }

        /// <summary>
        /// A status not in mVersionStatusMap becomes VER_NOT_VERIFIABLE. The event is raised only
        /// when it has subscribers.
        /// </summary>
        public virtual void HandleLatestVersionCheckResponse(VersionStatusArgs theArgs) {
            EnumVersionStatusSW newVersionStatus = EnumVersionStatusSW.VER_NOT_VERIFIABLE;
            if (mVersionStatusMap.ContainsKey(theArgs.VersionStatus)) {
                newVersionStatus = mVersionStatusMap[theArgs.VersionStatus];
            }
            SLatestVersionInfo versionInfo = new SLatestVersionInfo(newVersionStatus, theArgs.Version, theArgs.Build, theArgs.DownloadURL);
            if (OnVersionCheckResponse != null) {
                OnVersionCheckResponse(versionInfo);
            }
        }

        /// <summary>
        /// Undoes an attempt that the user cancelled after it was already sent: the flags are
        /// cleared, and if the connection succeeded anyway, the password is marked good and the
        /// connection is closed silently. Either way the device ends in ProblemWithConnection.
        /// </summary>
        private void TakeCareOfInterruptedConnection(LabQuest foundDeviceParams, ConnectionRespArgs theArgs) {
            if (theArgs != null) {
                if (foundDeviceParams != null && foundDeviceParams.mConnectionIsInterruptedbyGUI == true) {
                    // too late to stop here, walk the message back
                    foundDeviceParams.mConnectionIsInterruptedbyGUI = false;
                    foundDeviceParams.SetHasLostConnection(false);  // so no reconnection next wake
                    if (theArgs.IsConnected == true) {
                        foundDeviceParams.SetPasswordSucceeded();
                        SilentlyDisconnectDevice(foundDeviceParams.mInternalDeviceID);
                    }
                    foundDeviceParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;
                }
            }
        }

        /// <summary>
        /// Marks the password good, clears lost-connection, sets Connected and stores any resolved
        /// IP address. Since ConnectOnlyIfNotAlreadyConnected prefers mIPAddress, later reconnects
        /// go to that address.
        /// </summary>
        private void TakeCareOfSuccessfulConnection(LabQuest foundDeviceParams, ConnectionRespArgs theArgs) {
            if (theArgs != null && theArgs.IsConnected) {
                if (foundDeviceParams != null) {
                    foundDeviceParams.SetPasswordSucceeded();
                    foundDeviceParams.SetHasLostConnection(false);
                    foundDeviceParams.DeviceState = EnumDeviceViewState.Connected;

                    if (!(string.IsNullOrWhiteSpace(theArgs.ResolvedIPAddress))) {
                        foundDeviceParams.mIPAddress = theArgs.ResolvedIPAddress;
                    }

                    // The user-added flag is cleared here only after the main window has been told
                    // the manual add succeeded.
                    if (foundDeviceParams.mIsUserAddedHost) {
                        // had to wait for FIND after ADD for user manually added machines so now that we have the details, refresh MyLab
                        AddDevicesToMyLab(new List<LabQuest> { foundDeviceParams });
                        mMainWindow.EndManualAddConnection(true);
                        foundDeviceParams.mIsUserAddedHost = false;
                    }
                    //bug fix, save password back to MyLab setting (used in case of auto-resume after device falls asleep)
                    MyLabListView_OnMyLabListChanged();
                }
            }
        }

        /// <summary>
        /// Runs asynchronously on the main window's dispatcher at Background priority. For a
        /// user-added device, a password failure (invalid or timed out) still adds it to MyLab and
        /// ends the manual add as a success, so the user can unlock it later. Any other failure
        /// closes the connection and ends the manual add as a failure.
        /// </summary>
        private void TakeCareOfFailedConnection(LabQuest foundDeviceParams, ConnectionRespArgs theArgs) {
            if (foundDeviceParams != null && theArgs != null && theArgs.IsConnected == false) {
                // ugly copy and true core UI message implementation, because VNCSharp demands same even running message in UI thread
                mMainWindow.Dispatcher.BeginInvoke(new Action(() => {
                    Console.WriteLine("failed handler start");
                    if (foundDeviceParams.mIsUserAddedHost) {
                        if (theArgs.ConnectionStatusDetail == EnumStatusFromCore.STATUS_INVALID_PASSWORD || theArgs.ConnectionStatusDetail == EnumStatusFromCore.STATUS_PASSWORD_ATTEMPT_TIMEOUT) {
                            AddDevicesToMyLab(new List<LabQuest> { foundDeviceParams });
                            mMainWindow.EndManualAddConnection(true);  // treat like success for UI transition
                        } else {
                            // was keeping you in redundant PasswordEntry dialog limbo after user Add failed, closing connection returns to AddManual dialog
                            mTheCoreInterface.CloseDeviceConnection(foundDeviceParams.mInternalDeviceID);
                            mMainWindow.EndManualAddConnection(false);
                        }
                    }

                    // Set first and then refined below: the two password statuses turn it into
                    // Locked, while any other failure keeps ProblemWithConnection and, for a
                    // user-added host, reports the problem by host name.
                    foundDeviceParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;

                    if (theArgs.ConnectionStatusDetail == EnumStatusFromCore.STATUS_INVALID_PASSWORD || theArgs.ConnectionStatusDetail == EnumStatusFromCore.STATUS_PASSWORD_ATTEMPT_TIMEOUT) {
                        foundDeviceParams.DeviceState = EnumDeviceViewState.Locked;
                    }
                    else {
                        foundDeviceParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;
                        if (foundDeviceParams.mIsUserAddedHost) {
                            mMainWindow.ManualAddProblem(foundDeviceParams.HostName);
                        }
                    }

                    // Cleared last, because every earlier branch in this handler reads the flag.
                    if (foundDeviceParams.mIsUserAddedHost) {
                        foundDeviceParams.mIsUserAddedHost = false;
                    }
                    Console.WriteLine("failed handler end");
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// A cancelled attempt is checked before the IsConnected result, so a connection the user
        /// cancelled is undone even when it succeeded.
        /// </summary>
        public void HandleConnectToDeviceResponse(ConnectionRespArgs theArgs) {
            if (theArgs != null) {
                LabQuest foundDeviceParams = FindTrackedDevice(theArgs.DeviceID);
                if (foundDeviceParams != null) {
                    if (foundDeviceParams.mConnectionIsInterruptedbyGUI == true) {
                        TakeCareOfInterruptedConnection(foundDeviceParams, theArgs);
                        return;
                    } else if (theArgs.IsConnected == true) {	
                        TakeCareOfSuccessfulConnection(foundDeviceParams, theArgs);
                        return;
                    } else {
                        TakeCareOfFailedConnection(foundDeviceParams, theArgs);
                        return;
                    } 
                }
            }
        }

        /// <summary>
        /// Stops the empty-list timer, then does all list work synchronously on the UI dispatcher.
        /// A host that is not yet known by name or IP is added and listed. A known one has its list
        /// item refreshed and its IP and port updated when given, and is reconnected when it is in
        /// MyLab, not connected and has an IP address.
        /// </summary>
        public void HandleLabQuestServiceAdded(ServiceAddArgs theArgs) {
            mEmptyRefreshTimer.Stop();

            mMainWindow.Dispatcher.Invoke(new Action(() => {
                LabQuest newLabQuest;
                if (IsDeviceAlreadyInList(theArgs.Hostname, out newLabQuest, true) == false) {
                    // normal Bonjour discovery or service discovered before address was resolved
                    newLabQuest = addDevice(theArgs, false);

                    // add to discovery list on UI thread
                    mDiscoveryListModel.CreateOrUpdateDeviceDiscoveryListItem(newLabQuest);
                }
                else {
                    mDiscoveryListModel.CreateOrUpdateDeviceDiscoveryListItem(newLabQuest);

                    // if device is already discovered and needs to be re-connected 
                    if (string.IsNullOrWhiteSpace(theArgs.IPAddress) == false) {
                        newLabQuest.mIPAddress = theArgs.IPAddress;
                    }
                    if (string.IsNullOrWhiteSpace(theArgs.Port) == false) {
                        newLabQuest.mPortString = theArgs.Port;
                    }

                    if (newLabQuest.IsInMyLab && !newLabQuest.IsConnected) {
                        if (!string.IsNullOrWhiteSpace(newLabQuest.mIPAddress)) {
                            SilentlyDisconnectDevice(newLabQuest.mInternalDeviceID);
                            newLabQuest.DeviceState = EnumDeviceViewState.ConnectionAttempted;
                            ConnectToLabQuest(newLabQuest);
                            MyLabListView_OnMyLabListChanged();
                        }
                    }
                }
                Console.WriteLine($"bonjour service added {theArgs.Hostname} {theArgs.IPAddress} {theArgs.Port}");

                // The latest discovery arguments are kept on the device whether or not it was new.
                newLabQuest.DiscoveredServiceAddArgs = theArgs;
            }));
        }

        /// <summary>
        /// Looks for an existing device by IP address first. That match only counts when some
        /// tracked device also has the same host name; for example, "lq-a" and "lq-b" reported with
        /// the same address still get two entries. An empty address never matches, so a new device
        /// is created.
        /// </summary>
        private LabQuest addDevice(ServiceAddArgs theArgs, bool didUserManuallyAddThisHost) {
            LabQuest newLabQuest;
            bool deviceIsAlreadyInDiscoveryList = IsDeviceAlreadyInList(theArgs.IPAddress, out newLabQuest);
            if (deviceIsAlreadyInDiscoveryList && !mListOfDevices.Any((dd) => dd.HostName.Equals(theArgs.Hostname, StringComparison.InvariantCultureIgnoreCase))) {
                // have to check by name, too, avail address aliases could match mpty if multiple LQ hosts on a WLAN use DHCP addressing
                // otherwise two entries added to discovery list
                deviceIsAlreadyInDiscoveryList = false;
            }

            if (deviceIsAlreadyInDiscoveryList == false) {
                // Each new device takes the next ID and is added under the list lock.
                int newDeviceID = GetNextAvailableNewDeviceID();
                LabQuest aNewDevice = new LabQuest(newDeviceID, theArgs.Hostname, theArgs.Port, didUserManuallyAddThisHost, theArgs.IPAddress);

                lock (mListOfDevices) {
                    mListOfDevices.Add(aNewDevice);
                }

                return aNewDevice;
            }
            return newLabQuest;
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher and builds one LabQuestControl per device before
        /// handing them all to the MyLab model in a single call.
        /// </summary>
        void AddDevicesToMyLab(List<LabQuest> devices) {
            mMainWindow.Dispatcher.Invoke(new Action(() => {
                List<LabQuestControl> newLabQuests = new List<LabQuestControl>();
                foreach(LabQuest device in devices) {
                    LabQuestControl aNewMyLabListItem = new LabQuestControl(device, null);
                    aNewMyLabListItem.PropertyChanged += mMainWindow.MyLabListItem_PropertyChanged;
                    // MyLabListItem_OnClickLockedIcon is attached before the window's click
                    // handler, so when it marks a click on a Locked item as handled, WPF skips the
                    // window's MouseUp handler for that click.
                    aNewMyLabListItem.MouseUp += MyLabListItem_OnClickLockedIcon;
                    aNewMyLabListItem.MouseUp += mMainWindow.MyLabListItem_OnClickListItem;
                    aNewMyLabListItem.MouseDoubleClick += mMainWindow.MyLabListItem_OnDoubleClick;
                    aNewMyLabListItem.MultiPurposeButtonDelegate = mMainWindow;
                    aNewMyLabListItem.ScreenBufferImage.Focusable = false;
                    newLabQuests.Add(aNewMyLabListItem);
                }
                mMyLabModel.AddItemsToMyLab(newLabQuests);
            }));
        }

        /// <summary>
        /// A click on a Locked item opens the password prompt. A click on an item in a problem or
        /// discovered state only shows the "attempting to connect" message and leaves the click
        /// unhandled.
        /// </summary>
        public void MyLabListItem_OnClickLockedIcon(object sender, MouseButtonEventArgs e) {
            LabQuestControl theLabQuest = (LabQuestControl)sender;
            if (theLabQuest.DeviceState == EnumDeviceViewState.Locked) {
                PromptForPassword(theLabQuest.TheDevice);
                e.Handled = true;
            }
            else if (theLabQuest.DeviceState == EnumDeviceViewState.ProblemWithConnection || theLabQuest.DeviceState == EnumDeviceViewState.HostDiscovered) {
                MessageBox.Show(string.Format(Strings.AttemptingToConnectDialogText, theLabQuest.HostName), Strings.AttemptingToConnectDialogTitle);
            }
        }

        /// <summary>
        /// The dialog's handler is subscribed to the core's connect responses so that it sees the
        /// result of the password it submits; it opens as a non-modal dialog centred on the main
        /// window.
        /// </summary>
        private void PromptForPassword(LabQuest lockedDevice) {
            PasswordEntry passwordEntry = PasswordEntry.PromptForPassword(this, lockedDevice);
            passwordEntry.Owner = mMainWindow;
            mTheCoreInterface.OnConnectToDeviceResponse += passwordEntry.HandleConnectToDeviceResponse;
            passwordEntry.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            passwordEntry.Show();
        }

        /// <summary>
        /// Only the discovery list entry is removed; the device stays in mListOfDevices with its
        /// ID. When the list is left empty, the empty-list timer starts again.
        /// </summary>
        public virtual void HandleLabQuestServiceRemoved(ServiceArgs theArgs) {
            mMainWindow.Dispatcher.Invoke(new Action(() => {
                LabQuest foundDeviceParams;
                if (IsDeviceAlreadyInList(theArgs.Hostname, out foundDeviceParams, true) == true) {
                    mDiscoveryListModel.RemoveDeviceFromListAndResort(foundDeviceParams.HostName);
                }
            }));

            if (mDiscoveryListModel.DiscoveryListItems.Count == 0) {
                mEmptyRefreshTimer.Start();
            }
        }

        /// <summary>
        /// Called on a timer thread every 5 seconds while the timer runs, and it refreshes
        /// discovery only while the discovery list has no items.
        /// </summary>
        private void RefreshIfEmpty(object sender, EventArgs eventArgs) {
            if (mDiscoveryListModel.DiscoveryListItems.Count == 0) {
                Console.WriteLine("Refreshing because device list is empty");
                DiscoveryRefresh();
            }
        }

        /// <summary>
        /// A disconnect this class asked for is recognised by mDisconnectSilently: it records the
        /// lost connection, clears the flag and leaves the state alone. A timeout records the lost
        /// connection and shows a problem. Other reasons change nothing.
        /// </summary>
        public virtual void HandleDeviceDisconnectedMessageFromCore(DeviceDisconnectedEventArgs theArgs) {
            if (theArgs != null) {
                LabQuest foundDeviceParams = FindTrackedDevice(theArgs.DeviceID);

                if (foundDeviceParams != null) {
                    if (foundDeviceParams.mDisconnectSilently) {
                        // should be the response from an intended code disconnect
                        foundDeviceParams.SetHasLostConnection(true);
                        foundDeviceParams.mDisconnectSilently = false;
                        return;
                    } else if (theArgs.Reason == EnumDisconnectReason.DISCONNECTED_DUE_TO_TIMEOUT) {
                        foundDeviceParams.SetHasLostConnection(true);
                        foundDeviceParams.DeviceState = EnumDeviceViewState.ProblemWithConnection;
                    }
                }
            }
        }

        /// <summary>
        /// Discovery is restarted only when the core reports it inactive and a refresh requested
        /// the restart.
        /// </summary>
        public virtual void HandleDiscoveryActivationChange(DiscoveryArgs theArgs) {
            if (theArgs.StateOfDiscoveryActivation == EnumDiscoveryStatus.DISCOVERY_NOT_ACTIVE) {
                // do the disable/enable toggling as a means to clear the cached discovery list in nsnetservicebrowser object
                if (waitingToRestartNewDiscovery) {
                    DiscoverDevices();
                }
            }
        }

        /// <summary>
        /// Sends the stored version, build and OS numbers; the response arrives through
        /// HandleLatestVersionCheckResponse.
        /// </summary>
        public void LatestVersionCheck() {
            mTheCoreInterface.DoLatestVersionCheck(mAssemblyVersion, mAssemblyBuild, mOSMajorVersion, mOSMinorVersion);
        }

        /// <summary>
        /// A null or empty version keeps the current one, and a null build keeps the current build
        /// while an empty string replaces it. The OS numbers are always overwritten.
        /// </summary>
        public void SetAssemblyVersion(string assemblyVersion, string buildNumString, int osMajorNum, int osMinorNum) {
            if (string.IsNullOrEmpty(assemblyVersion) == false) {
                mAssemblyVersion = assemblyVersion;
            }
            if (buildNumString != null) {
                mAssemblyBuild = buildNumString;
            }
            mOSMajorVersion = osMajorNum;
            mOSMinorVersion = osMinorNum;
        }

        /// <summary>
        /// Parsing is done entirely by the core, which fills hostName and portNum through the ref
        /// parameters.
        /// </summary>
        public void ParseInputConnectionString(string hostNameOrIPWithOrWithoutPortNum, ref string hostName, ref int portNum) {
            mTheCoreInterface.ParseConnectionString(hostNameOrIPWithOrWithoutPortNum, ref hostName, ref portNum);
        }

        /// <summary>
        /// Returns the library string read from the core once, in the constructor.
        /// </summary>
        public virtual string GetLibVNCClientLibraryString() {
            return mVNCClientLibraryInfo.vncClientLibrarySetInCore;
        }

        #endregion

        #region PresentationViewUpdates

        /// <summary>
        /// Moves every queued update into a local list under the lock, so callbacks can keep
        /// queuing while bitmaps are built, and then processes them in arrival order. Updates for
        /// untracked IDs are skipped.
        /// </summary>
        private void PresentationViewTimer_Tick(object sender, EventArgs e) {
            List<SUpdateDeviceData> workList = new List<SUpdateDeviceData>();
            
            lock (mPVUpdateList) {
                while (mPVUpdateList.Count > 0) {
                    workList.Add(mPVUpdateList.ElementAt(0));
                    mPVUpdateList.RemoveAt(0);
                }
            }

            if (workList != null && workList.Count() > 0) {
                // The posts below run after this tick, so a later update in the same tick reads
                // the bitmap an earlier one made from here, not the device's old one.
                Dictionary<int, ImageSource> bitmapsThisTick = new Dictionary<int, ImageSource>();
                foreach (SUpdateDeviceData updateFrame in workList) {
                    var matchingDevices = mListOfDevices.Where((d) => { return d.mInternalDeviceID == updateFrame.mDeviceID; });
                    if (matchingDevices.Any()) {
                        WriteableBitmap theNewWB = null;
                        LabQuest matchedDevice = matchingDevices.First();
                        // A resize makes a fresh bitmap, records the new size on the device and
                        // posts a reset of DeviceBitmap to null. Because posts at the same
                        // priority run in order, the property passes through null before the new
                        // bitmap is posted below.
                        if (updateFrame.mIsResize) {
                            theNewWB = ResizeUpdate(updateFrame.mWidth, updateFrame.mHeight);
                            SetResizeDimensionsForDevice(matchedDevice, updateFrame.mHeight, updateFrame.mWidth);
                            if (theNewWB != null) {
                                mMainWindow.Dispatcher.BeginInvoke(new Action(() => {
                                    matchedDevice.DeviceBitmap = null;
                                }), DispatcherPriority.Background);
                            }
                        }
                        else {
                            // A partial update with no current bitmap yields null, so a null
                            // bitmap is posted for the device.
                            ImageSource currentBitmap = bitmapsThisTick.ContainsKey(matchedDevice.mInternalDeviceID) ? bitmapsThisTick[matchedDevice.mInternalDeviceID] : matchedDevice.DeviceBitmap;
                            if (currentBitmap != null) {
                                theNewWB = BitmapUpdate(currentBitmap, updateFrame.mImageData, updateFrame.mtargetX, updateFrame.mtargetY, updateFrame.mWidth, updateFrame.mHeight);
                            }
                        }
                        // Recorded even when null, so later updates in this tick see the same
                        // result.
                        bitmapsThisTick[matchedDevice.mInternalDeviceID] = theNewWB;

                            mMainWindow.Dispatcher.BeginInvoke(new Action(() => {
                            matchedDevice.DeviceBitmap = theNewWB;
                        }), DispatcherPriority.Background);
                    }
                }
            }
        }

        /// <summary>
        /// Takes height before width, the reverse of ResizeUpdate's parameter order.
        /// </summary>
        protected void SetResizeDimensionsForDevice(LabQuest theDevice, int newResizeHeight, int newResizeWidth) {
            theDevice.ResizeHeight = newResizeHeight;
            theDevice.ResizeWidth = newResizeWidth;
        }

        /// <summary>
        /// Caps the longer side at 800. A landscape size wider than 800 becomes 800×480, a portrait
        /// size taller than 800 becomes 480×800, and a square size counts as landscape: 1024×768
        /// gives 800×480, 600×1024 gives 480×800, and 640×480 is kept. If the default image loader
        /// returns null, so does this method.
        /// </summary>
        protected WriteableBitmap ResizeUpdate(int theNewWidth, int theNewHeight) {
            WriteableBitmap presentationBitmap = null;
            bool landscape = true; // just a placeholder to make nested structure
            if (theNewHeight > theNewWidth) {
                landscape = false;
            }
            // limit for now arbitrarily so that pane doesn't become unwieldy
            if (landscape == true) {
                if (theNewWidth > 800) {
                    theNewWidth = 800;
                    theNewHeight = 480;
                }
            }
            else {
                if (theNewHeight > 800) {
                    theNewHeight = 800;
                    theNewWidth = 480;
                }
            }

			byte[] rawArray = Utilities.UtilityLoadDefaultImage(theNewWidth, theNewHeight, PixelFormats.Bgr32.BitsPerPixel);
            if (rawArray != null) {
                presentationBitmap = new WriteableBitmap(theNewWidth, theNewHeight, 96, 96, PixelFormats.Bgr32, null);
                Int32Rect rawImageRect = new Int32Rect(0, 0, theNewWidth, theNewHeight);
				// The stride is the width times 32 bits per pixel divided by 8; for an
				// 800-pixel-wide bitmap that is 3200 bytes.
				presentationBitmap.WritePixels(rawImageRect, rawArray, (presentationBitmap.PixelWidth * presentationBitmap.Format.BitsPerPixel) / 8, 0);
            }
            return presentationBitmap;
        }

        /// <summary>
        /// Writes into the current bitmap in place when it is already a WriteableBitmap; otherwise
        /// it makes a writable copy of the BitmapImage. The stride is the update width times 4
        /// bytes, so a 100-pixel-wide update uses 400 bytes per row.
        /// </summary>
        protected WriteableBitmap BitmapUpdate(ImageSource currentImageSource, byte[] pixelUpdateData, int destX, int destY, int widthUpdateRect, int heightUpdateRect) {
            WriteableBitmap presentationBitmap = null;
            int currPVWidth, currPVHeight;
            if (currentImageSource is WriteableBitmap) {
                presentationBitmap = (WriteableBitmap)currentImageSource;
                currPVWidth = (int)presentationBitmap.Width;
                currPVHeight = (int)presentationBitmap.Height;
            }
            else {
                var bi = (BitmapImage)currentImageSource;
                presentationBitmap = new WriteableBitmap(bi);
                currPVWidth = (int)bi.Width;
                currPVHeight = (int)bi.Height;
            }
            
            byte[] updateDataArray = Utilities.UtilityLoadImageFromRawData(widthUpdateRect, heightUpdateRect, PixelFormats.Bgr32.BitsPerPixel, pixelUpdateData);
            int updateStride = (widthUpdateRect * PixelFormats.Bgr32.BitsPerPixel) / 8;
            
            Int32Rect updateRect = new Int32Rect(0, 0, widthUpdateRect, heightUpdateRect);
            // screen fuzz because in pipeline to update LQ core may be queued up a bunch of stuff set for full VT 150% during transition back to 100%
            if (presentationBitmap.Width < updateRect.Width) {
                updateRect.Width = currPVWidth;
            }
            if (presentationBitmap.Height < updateRect.Height) {
                updateRect.Height = currPVHeight;
            }
            try {
                presentationBitmap.WritePixels(updateRect, updateDataArray, updateStride, destX, destY);
            }
            catch (Exception) {
            }
            return presentationBitmap;
        }
        #endregion

        /// <summary>
        /// Closes every tracked device silently, so none of the resulting disconnects shows a
        /// message.
        /// </summary>
        public void SilentlyDisconnectAll() {
            if (mListOfDevices != null) {
                foreach (LabQuest aDeviceParams in mListOfDevices) {
                    SilentlyDisconnectDevice(aDeviceParams.mInternalDeviceID);					
                }
            }
        }

        /// <summary>
        /// Only flags each device in ConnectionAttempted as interrupted; the undo happens when its
        /// response arrives. Returns true when at least one device was in that state.
        /// </summary>
        public bool StopCurrentConnectionAttempts() {
            var attemptingDevices = mListOfDevices.Where((dd) => dd.DeviceState == EnumDeviceViewState.ConnectionAttempted);
            if (attemptingDevices != null && attemptingDevices.Count() > 0) {
                foreach (LabQuest attemptingDevice in attemptingDevices) {
                    InterruptConnectionToSpecificDevice(attemptingDevice.mInternalDeviceID);
                }
                return true;
            }
            return false;
        }
    }

}
