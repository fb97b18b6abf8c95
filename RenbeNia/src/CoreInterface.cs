using System;
using RenbeNia.CommonCoreTypes;

namespace RenbeNia
{
    /// <summary>
    /// Handlers of the core's events take their arguments object alone.
    /// </summary>
    public delegate void CoreEventHandler<TArgs>(TArgs theArgs) where TArgs : EventArgs;

    /// <summary>
    /// The viewer's face of the core: calls take the viewer's device id, and the events are raised
    /// by the MessageTimer, off the UI thread.
    /// </summary>
    public class CoreInterface
    {
        /// <summary>
        /// The wrapper is owned and disposed by CoreDotNetInterface, not by this class.
        /// </summary>
        DORREZOCoreAPICPPCLIWrapper mCoreWrapper;

        public event CoreEventHandler<OpenClientRespArgs> OnOpenClientResponse;
        public event CoreEventHandler<ConnectionRespArgs> OnConnectToDeviceResponse;
        public event CoreEventHandler<FrameBufferChangedArgs> OnImageChanged;
        public event CoreEventHandler<FrameBufferPartialUpdateArgs> OnImagePartialUpdate;
        public event CoreEventHandler<DeviceDisconnectedEventArgs> mDeviceDisconnectedEvent;
        public event CoreEventHandler<ServiceAddArgs> mLQServiceAddedEvent;
        public event CoreEventHandler<ServiceArgs> mLQServiceRemovedEvent;
        public event CoreEventHandler<DiscoveryArgs> mDiscoveryActivationChangedEvent;
        public event CoreEventHandler<VersionStatusArgs> mVersionStatusCheckedEvent;

        public CoreInterface(DORREZOCoreAPICPPCLIWrapper theCoreWrapper)
        {
            mCoreWrapper = theCoreWrapper;
        }

#region Connections
        //------------------------------------------------------    
        //true when the core starts opening the device's client (OnOpenClientResponse follows),
        //false when that client is open already and ConnectToDevice may follow at once
        public bool OpenDeviceHost(int theDeviceID, string theHostNameOrIP, string theHostNameTag)
        {
            return mCoreWrapper.OpenDeviceClient(theDeviceID, theHostNameOrIP, theHostNameTag);
        }//end OpenDeviceHost

        //------------------------------------------------------    
        public bool ConnectToDevice(int theDeviceID, int thePort, string thePassword)
        {
            // The outcome of the attempt arrives later as OnConnectToDeviceResponse, carrying the
            // core's status.
            return mCoreWrapper.ConnectToVNCDevice(theDeviceID, thePort, thePassword);
        }//end ConnectToDevice

        //------------------------------------------------------    
        //mDeviceDisconnectedEvent follows once, in order with the core's other messages, whether the
        //device was never opened, is opening, connecting or connected; an attempt under way ends
        public void CloseDeviceConnection(int theDeviceID)
        {
            // Each call maps the viewer's device id to the core's connection id, which stays the
            // same for that device.
            mCoreWrapper.DisconnectFromVNCDevice(mCoreWrapper.GetConnectionID(theDeviceID));
        }//end CloseDeviceConnection

        //------------------------------------------------------    
        public void SendMouseButtonEventToCore(int theDeviceID, int theButtonMask, int x, int y)
        {
            // The button mask and coordinates are passed to the core unchanged.
            mCoreWrapper.SendPointerEvent(mCoreWrapper.GetConnectionID(theDeviceID), theButtonMask, x, y);
        }//end SendMouseButtonEventToCore

        //------------------------------------------------------    
        public void SendKeyEventToCore(int theDeviceID, int theKey, bool theIsKeyDown)
        {
            mCoreWrapper.SendKeyEvent(mCoreWrapper.GetConnectionID(theDeviceID), theKey, theIsKeyDown);
        }//end SendKeyEventToCore

        //------------------------------------------------------    
        //splits "host:port"; a bare host leaves the port at 0
        public void ParseConnectionString(string theConnectionString, ref string theHostName, ref int thePort)
        {
            string text = (theConnectionString ?? "").Trim();
            int colon = text.LastIndexOf(':');
            int port;
            // The text is split only when it has exactly one colon, not at the start, followed by
            // an integer. "host:5900" gives host and 5900. "fe80::1", ":5900" and "host:abc" stay
            // whole with port 0, and null gives an empty host.
            if (colon > 0 && colon == text.IndexOf(':') && int.TryParse(text.Substring(colon + 1), out port))
            {
                theHostName = text.Substring(0, colon);
                thePort = port;
            }
            else
            {
                theHostName = text;
                thePort = 0;
            }
        }//end ParseConnectionString

        //------------------------------------------------------    
        public VNCClientLibraryInfo GetVNCClientLibraryInfo()
        {
            return mCoreWrapper.GetVNCClientLibraryInfo();
        }//end GetVNCClientLibraryInfo
#endregion //Connections

#region Discovery and version
        //------------------------------------------------------    
        //mDiscoveryActivationChangedEvent follows, then a mLQServiceAddedEvent for each device found
        public void DiscoverLabQuestDevices()
        {
            mCoreWrapper.StartingBrowsingForLabQuestServices();
        }//end DiscoverLabQuestDevices

        //------------------------------------------------------    
        //mDiscoveryActivationChangedEvent follows with DISCOVERY_NOT_ACTIVE
        public void DisableLabQuestDevicesDiscovery()
        {
            mCoreWrapper.DisableLabQuestDiscovery();
        }//end DisableLabQuestDevicesDiscovery

        //------------------------------------------------------    
        //mVersionStatusCheckedEvent follows
        public void DoLatestVersionCheck(string theVersion, string theBuild, int theOSMajor, int theOSMinor)
        {
            // The version is set before the check, because the check compares against it.
            mCoreWrapper.SetSoftwareVersion(theVersion, theBuild, theOSMajor, theOSMinor);
            mCoreWrapper.GetLatestVersionOfSoftware();
        }//end DoLatestVersionCheck
#endregion //Discovery and version

#region Raising events
        //------------------------------------------------------    
        //called by the MessageTimer with each message it takes from the core
        internal void RaiseCoreEvent(object theMessage)
        {
            // Open, connect and disconnect messages arrive as a ViewerCoreDispatch. Every other
            // message is its own event arguments object.
            ViewerCoreDispatch dispatch = theMessage as ViewerCoreDispatch;
            if (dispatch != null)
            {
                // A dispatch of any other type raises nothing.
                switch (dispatch.messageType)
                {
                    case EnumMessageFromCoreType.OPEN_CLIENT_RESPONSE:
                        if (OnOpenClientResponse != null) OnOpenClientResponse(new OpenClientRespArgs(dispatch.deviceClientID, dispatch.status));
                        break;
                    case EnumMessageFromCoreType.CONNECT_RESPONSE:
                        if (OnConnectToDeviceResponse != null) OnConnectToDeviceResponse(new ConnectionRespArgs(dispatch.deviceClientID, dispatch.connectionID, dispatch.status, dispatch.resolvedHostName, dispatch.resolvedIPAddress));
                        break;
                    case EnumMessageFromCoreType.DEVICE_DISCONNECTED:
                        // A close the viewer asked for carries the status it was asked with.
                        EnumDisconnectReason reason = dispatch.status == EnumStatusFromCore.SUCCESS ? EnumDisconnectReason.DISCONNECTED_BY_REQUEST : EnumDisconnectReason.DISCONNECTED_DUE_TO_TIMEOUT;
                        if (mDeviceDisconnectedEvent != null) mDeviceDisconnectedEvent(new DeviceDisconnectedEventArgs(dispatch.deviceClientID, reason));
                        break;
                }
            }
            else if (theMessage is FrameBufferChangedArgs)
            {
                // A null message, or one of an unknown type, matches no test and is dropped.
                if (OnImageChanged != null) OnImageChanged((FrameBufferChangedArgs)theMessage);
            }
            else if (theMessage is FrameBufferPartialUpdateArgs)
            {
                if (OnImagePartialUpdate != null) OnImagePartialUpdate((FrameBufferPartialUpdateArgs)theMessage);
            }
            else if (theMessage is ServiceAddArgs)
            {
                if (mLQServiceAddedEvent != null) mLQServiceAddedEvent((ServiceAddArgs)theMessage);
            }
            else if (theMessage is ServiceArgs)
            {
                if (mLQServiceRemovedEvent != null) mLQServiceRemovedEvent((ServiceArgs)theMessage);
            }
            else if (theMessage is DiscoveryArgs)
            {
                if (mDiscoveryActivationChangedEvent != null) mDiscoveryActivationChangedEvent((DiscoveryArgs)theMessage);
            }
            else if (theMessage is VersionStatusArgs)
            {
                if (mVersionStatusCheckedEvent != null) mVersionStatusCheckedEvent((VersionStatusArgs)theMessage);
            }
        }//end RaiseCoreEvent
#endregion //Raising events

    }//end class CoreInterface

}//end namespace RenbeNia
