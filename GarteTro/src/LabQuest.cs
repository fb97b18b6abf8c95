/*
 * Holds one device's connection details (host name, IP address, port and password state) together
 * with its viewer display state, and raises PropertyChanged so bound UI can refresh. Most setters
 * raise the event only when the value actually changes. Passwords follow a set order:
 * SetUnconfirmedPassword stores one, SetPasswordSucceeded confirms it, and GetPassword hands it
 * out only once it is both required and valid. Serialization saves the host name, port, password
 * and IP. The deserializing constructor rebuilds the object through the main constructor and
 * treats a stored non-blank password as already confirmed.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Media;
using RenbeNia;

namespace GarteTro
{
    [Serializable]
    public class LabQuest : INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Everything has a hostname.
        /// </summary>
        public String HostName
        {
            get { return mHostName; }
            set
            {
                // Assigning the same host name again raises no event.
                if (mHostName != value)
                {
                    mHostName = value;
                    OnPropertyChanged("HostName");
                }
            }
        }
        
        public Int32 mInternalDeviceID;
        private String mHostName;
        public String mIPAddress;
        public String mPortString;

        private Boolean mIsPasswordRequired;
        private Boolean mIsPasswordValid;
        private String mPassword;

        private Boolean mHasLostConnection;
        public Boolean mDisconnectSilently;
        public Boolean mConnectionIsInterruptedbyGUI;
        public Boolean mIsUserAddedHost;
        
        private int mResizeWidth;
        private int mResizeHeight;
        private ImageSource mDeviceBitmap;
        private EnumDeviceViewState mDeviceState;   // physical state of the device: connected, disconnected, sensorsCollecting, etc.

        private bool _isInMyLab;

        public ServiceAddArgs DiscoveredServiceAddArgs;

        private const string KEY_HOSTNAME = "hostname";
        private const string KEY_PORT = "port";
        private const string KEY_PASSWORD = "password";
        private const string KEY_IP = "ipAddress";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sentinel value for device IDs that have not been assigned yet.
        /// </summary>
        private const int DEVICE_ID_NOT_SET = -1;

        /// <summary>
        /// Constructor for a device.
        /// </summary>
        public LabQuest(int theDeviceID, string theHostName, 
                        string thePort, bool didUserManuallyEnterThisHost,
                        string theIPAddress = "")
        {
            mInternalDeviceID = theDeviceID;
            mHostName = theHostName;
            mIPAddress = theIPAddress;
            // Whitespace counts as missing, so a port of "  " also becomes 5900, while a port of
            // "8080" is kept unchanged.
            if (string.IsNullOrWhiteSpace(thePort) || thePort == "0")
            {
                // Migrate missing or zero ports to the default port.
                thePort = "5900";
            }
            mPortString = thePort;

            // All connection and password flags start false and the password starts null, so
            // GetPassword returns null until a password is both set and confirmed.
            mHasLostConnection = false;
            mIsUserAddedHost = didUserManuallyEnterThisHost;

            mDisconnectSilently = false;
            mConnectionIsInterruptedbyGUI = false;
            mIsPasswordRequired = false;
            mIsPasswordValid = false;
            mPassword = null;
        }

        /// <summary>
        /// Flags a lost connection only while the device is not connected; clearing always resets the flag.
        /// </summary>
        public void SetHasLostConnection(bool newState)
        {
            if (newState == true)
            {
                // A request to set the flag while DeviceState is Connected is ignored, so a device
                // that is currently connected is never flagged as lost.
                if (IsConnected == false)
                    mHasLostConnection = true;
            }
            else
            {
                mHasLostConnection = false;
            }
        }


        public bool HasLostConnection()
        {
            return mHasLostConnection;
        }




        /// <summary>
        /// This marks a password as required but not yet valid, so GetPassword returns null until
        /// SetPasswordSucceeded is called.
        /// </summary>
        public void SetUnconfirmedPassword(string inputPassword)
        {
            mIsPasswordRequired = true;
            mIsPasswordValid = false;
            mPassword = inputPassword;
        }

        public void SetPasswordSucceeded()
        {            
            // This only sets the valid flag. It needs an earlier SetUnconfirmedPassword or
            // SetPasswordFailed to have set the required flag, otherwise GetPassword still returns
            // null.
            mIsPasswordValid = true;
        }

        public void SetPasswordFailed()
        {
            // The stored password is kept, but GetPassword returns null until a later success.
            mIsPasswordRequired = true;
            mIsPasswordValid = false;
        }

        public string GetPassword()
        {
            // For example, after SetUnconfirmedPassword("x") and then SetPasswordSucceeded, this
            // returns "x". After a further SetPasswordFailed, it returns null.
            if ((mIsPasswordRequired == true) && (mIsPasswordValid == true))
                return mPassword;
            return null;
        }

        public void ResetConnectionArgs()
        {
            // Without discovery data, only the password is cleared, and host, IP and port keep
            // their current values.
            if (DiscoveredServiceAddArgs != null)
            {
                var serviceAddArgs = DiscoveredServiceAddArgs;

                // Blank discovered values are skipped so they never overwrite known ones. The host
                // name goes through the HostName setter so that listeners are notified.
                if (!string.IsNullOrWhiteSpace(serviceAddArgs.Hostname))
                    HostName = serviceAddArgs.Hostname;

                if (!string.IsNullOrWhiteSpace(serviceAddArgs.IPAddress))
                    mIPAddress = serviceAddArgs.IPAddress;

                if (!string.IsNullOrWhiteSpace(serviceAddArgs.Port))
                    mPortString = serviceAddArgs.Port;
            }

            // The required and valid flags are left as they are, so if both were set, GetPassword
            // now returns an empty string rather than null.
            mPassword = "";
        }

        private void OnPropertyChanged(String propertyInfo)
        {
            // The event is raised only when at least one handler is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyInfo));                   
        }   // OnPropertyChanged


        #region DORREZOViewer Properties

        #region ViewBox size

        public int ResizeWidth
        {
            get { return mResizeWidth; }
            set {
                if (mResizeWidth != value)
                {
                    mResizeWidth = value;
                    OnPropertyChanged("ResizeWidth");
                }
            }
        }

        public int ResizeHeight
        {
            get { return mResizeHeight; }
            set {
                if (mResizeHeight != value)
                {
                    mResizeHeight = value;
                    OnPropertyChanged("ResizeHeight");
                }
            }
        }

        #endregion ViewBox size

        public ImageSource DeviceBitmap
        {
            get
            {
                return mDeviceBitmap;
            }
            set
            {
                // Unlike the other setters, this one raises the event even when the same image is
                // assigned again, and it also notifies ShowDeviceOverlay.
                mDeviceBitmap = value;
                OnPropertyChanged("DeviceBitmap");
                OnPropertyChanged("ShowDeviceOverlay");
            }
        }

        #region DORREZOViewer state management

        /// <summary>
        /// Read/Write property for the device state.
        /// Write this property to trigger some visual effect
        /// </summary>
        public EnumDeviceViewState DeviceState
        {
            get { return mDeviceState; }
            set
            {
                if (mDeviceState != value)
                {
                    mDeviceState = value;

                    // IsConnected is computed from the state and has no setter of its own, so its
                    // change is announced here alongside DeviceState.
                    OnPropertyChanged("DeviceState");
                    OnPropertyChanged("IsConnected");
                    OnPropertyChanged("ShowDeviceOverlay");
                }
            }
        }   // DeviceState

        /// <summary>
        /// True when the device state is Connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return mDeviceState == EnumDeviceViewState.Connected;
            }
        }

        #endregion DORREZOViewer state management

        public bool IsInMyLab
        {
            get { return _isInMyLab; }
            set {
                if (_isInMyLab != value)
                {
                    _isInMyLab = value;
                    OnPropertyChanged("IsInMyLab");
                }
            }
        }

        /// <summary>
        /// This deserializing constructor runs through the main constructor, so port migration
        /// applies to stored values as well. The ID is the -1 sentinel and the host counts as not
        /// user-added. The hostname, port and password keys must be present or GetString throws,
        /// while the IP key is optional.
        /// </summary>
        public LabQuest(SerializationInfo info, StreamingContext context)
            : this(DEVICE_ID_NOT_SET, 
                   info.GetString(KEY_HOSTNAME), 
                   info.GetString(KEY_PORT), 
                   false,
                   TryGetSerializedString(info, KEY_IP))
        {
            string deviceOptionalPassword = info.GetString(KEY_PASSWORD);
            if (!string.IsNullOrWhiteSpace(deviceOptionalPassword))
            {
                // A stored non-blank password is treated as already confirmed, so GetPassword
                // returns it straight away.
                SetUnconfirmedPassword(deviceOptionalPassword);
                SetPasswordSucceeded();
            }
        }

        private static string TryGetSerializedString(SerializationInfo info,
                                                     string key,
                                                     string defaultValue = "")
        {
            // If the key is missing, this returns defaultValue (an empty string unless one is
            // given), so data saved without an ipAddress entry still loads.
            try
            {
                return info.GetString(key);
            }
            catch (SerializationException)
            {
                return defaultValue;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The host name passes through Utilities.CleanHostname before it is saved. A null IP
            // is written as an empty string, so the IP key is always present.
            info.AddValue(KEY_HOSTNAME, Utilities.CleanHostname(mHostName));
            info.AddValue(KEY_PORT, mPortString);
            info.AddValue(KEY_PASSWORD, mPassword);
            info.AddValue(KEY_IP, mIPAddress ?? "");
        }

        #endregion DORREZOViewer Properties
    }   // LabQuest
}   // namespace GarteTro
