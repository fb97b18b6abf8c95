using System;
using System.Collections.Generic;
using RenbeNia.CommonCoreTypes;


namespace RenbeNia
{
    //generic wrapper around the core. 
    public class DORREZOCoreAPICPPCLIWrapper : IDisposable
    {
        /// <summary>
        /// Raw pointer to the native core. It is only used while mProperlyInitialized is true, and
        /// ReleaseResources sets it to null after freeing.
        /// </summary>
        unsafe dorrezo.DORREZOCoreAPI* mNativeCoreAPI;
        bool mProperlyInitialized;

#region Constructor and Dispose
        /// <summary>
        /// Creates the core in its 72-byte block and hands it the start arguments.
        /// </summary>
        public unsafe DORREZOCoreAPICPPCLIWrapper(List<string> theArguments)
        {
            dorrezo.DORREZOCoreAPI* coreAPI = (dorrezo.DORREZOCoreAPI*)Module1.@new(72u);
            Module1.CreateCoreAPI(coreAPI, theArguments == null ? null : theArguments.ToArray());
            mNativeCoreAPI = coreAPI;
            mProperlyInitialized = true;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Destroys the core first and frees its 72-byte block second, so the core can tear down
        /// before its memory is released. Nulling the pointer makes a second call do nothing.
        /// </summary>
        unsafe void ReleaseResources()
        {            
            if (mProperlyInitialized){
                dorrezo.DORREZOCoreAPI* coreAPI = mNativeCoreAPI;
                if (coreAPI != null) {                    
                    Module1.DestroyCoreAPI(coreAPI);
                    Module1.delete(coreAPI, 72u);
                    mNativeCoreAPI = null;
                }
            }// mProperlyInitialized            
            // Keeps this object alive until the native calls above return, so the finalizer cannot
            // run during them. The same reason applies to every KeepAlive in this class.
            GC.KeepAlive(this);
        }


#endregion //constructors                

        /// <summary>
        /// Returns null once the object is disposed; callers must not keep the pointer past
        /// Dispose.
        /// </summary>
        public unsafe dorrezo.DORREZOCoreAPI* GetNativeCoreAPI() {
            return mNativeCoreAPI;
        }


#region Public Methods
        //------------------------------------------------------    
        public static unsafe void ConvertNativeByteArrayToManagedArray(byte* thePixels, int length, ref byte[] byteArray)
        {
            int index;
            if (length > 0)
            {
                byteArray = new byte[length];
                index = 0;
                do
                {
                    byteArray[index] = thePixels[index];
                    index++;
                }
                while (index < length);
            }
            else
            {
                byteArray = null;
            }

        }//end ConvertNativeByteArrayToManagedArray


        //------------------------------------------------------    
        public unsafe void DisconnectFromVNCDevice(int theConnectionID)
        {
            // Each call here is skipped silently when the core was not set up, so callers get no
            // error.
            if (mProperlyInitialized)
            {
                Module1.CoreDisconnectFromVNCDevice(this.mNativeCoreAPI, theConnectionID, dorrezo.EStatusType.eSuccess);
            }
            GC.KeepAlive(this);
        }//end DisconnectFromVNCDevice

        //------------------------------------------------------    
        //starts looking for labquest Services on the local network
        public unsafe void StartingBrowsingForLabQuestServices()
        {
            if (mProperlyInitialized)
            {
                Module1.CoreStartBrowsingForServices(this.mNativeCoreAPI, dorrezo.EServiceType.eLabQuestService);
            }
            GC.KeepAlive(this);
        }//end StartingBrowsingForLabQuestServices


        //------------------------------------------------------    
        //stop looking for LabQuests
        public unsafe void DisableLabQuestDiscovery()
        {
            if (mProperlyInitialized)
            {
                Module1.CoreStopBrowsingForServices(this.mNativeCoreAPI, dorrezo.EServiceType.eLabQuestService);
            }
            GC.KeepAlive(this);
        }//end DisableLabQuestDiscovery

        //------------------------------------------------------    
        public unsafe void SendPointerEvent(int connectionID, int buttonMask, int x, int y)
        {
            if (mProperlyInitialized)
            {
                Module1.CoreSendPointerEvent(this.mNativeCoreAPI, connectionID, buttonMask, x, y);
            }
            GC.KeepAlive(this);
        }//end SendPointerEvent

        //------------------------------------------------------    
        public unsafe void SendKeyEvent(int connectionID, int unicodeKey, bool isKeyDown)
        {
            if (mProperlyInitialized)
            {
                Module1.CoreSendKeyEvent(this.mNativeCoreAPI, connectionID, unicodeKey, isKeyDown);
            }
            GC.KeepAlive(this);
        }//end SendKeyEvent

        //------------------------------------------------------    
        //tells the core the version the next GetLatestVersionOfSoftware compares against
        public unsafe void SetSoftwareVersion(string theVersion, string theBuild, int theOSMajor, int theOSMinor)
        {
            if (mProperlyInitialized)
            {
                Module1.CoreSetSoftwareVersion(mNativeCoreAPI, theVersion, theBuild, theOSMajor, theOSMinor);
            }
            GC.KeepAlive(this);
        }//end SetSoftwareVersion

        //------------------------------------------------------    
        //asks the core whether a new version of the software is available
        public unsafe void GetLatestVersionOfSoftware()
        {
            if (mProperlyInitialized)
            {
                Module1.CoreGetLatestVersionOfSoftware(mNativeCoreAPI);
            }
            GC.KeepAlive(this);
        }//end GetLatestVersionOfSoftware

        //------------------------------------------------------    
        //names the VNC client library the core was built with
        public unsafe VNCClientLibraryInfo GetVNCClientLibraryInfo()
        {
            VNCClientLibraryInfo info = new VNCClientLibraryInfo();
            if (mProperlyInitialized)
            {
                dorrezo.EStatusType status;
                string library = Module1.CoreGetVNCClientLibrary(mNativeCoreAPI, out status);
                info = new VNCClientLibraryInfo(((EnumStatusFromCore)status).ToString(), library);
            }
            GC.KeepAlive(this);
            return info;
        }//end GetVNCClientLibraryInfo

        //------------------------------------------------------    
        //returns true when the core starts opening a client for the device, false when it has one
        public unsafe bool OpenDeviceClient(int theDeviceClientID, string theHostNameOrIP, string theHostNameTag)
        {
            bool opening = false;
            if (mProperlyInitialized)
            {
                opening = Module1.CoreOpenDeviceClient(mNativeCoreAPI, theDeviceClientID, theHostNameOrIP, theHostNameTag);
            }
            GC.KeepAlive(this);
            return opening;
        }//end OpenDeviceClient

        //------------------------------------------------------    
        //the id the core takes for the device in DisconnectFromVNCDevice, SendPointerEvent and
        //SendKeyEvent, the same from its first use on, open or not
        public unsafe int GetConnectionID(int theDeviceClientID)
        {
            int connectionID = 0;
            if (mProperlyInitialized)
            {
                connectionID = Module1.CoreGetConnectionID(mNativeCoreAPI, theDeviceClientID);
            }
            GC.KeepAlive(this);
            return connectionID;
        }//end GetConnectionID

        //------------------------------------------------------    
        public unsafe bool ConnectToVNCDevice(int theDeviceClientID, int thePort, string thePassword)
        {
            bool started = false;
            if (mProperlyInitialized)
            {
                started = Module1.CoreConnectToVNCDevice(mNativeCoreAPI, theDeviceClientID, thePort, thePassword);
            }
            GC.KeepAlive(this);
            return started;
        }//end ConnectToVNCDevice

        //------------------------------------------------------    
        //takes the core's oldest message: a ViewerCoreDispatch for open, connect and disconnect,
        //else the event arguments it carries; null when none is waiting
        public unsafe object GetNextMessageFromCore()
        {
            object message = null;
            // The message timer may tick once more after Dispose has freed the core.
            if (mProperlyInitialized && mNativeCoreAPI != null)
            {
                dorrezo.CoreMessage coreMessage = Module1.CoreGetNextMessage(mNativeCoreAPI);
                if (coreMessage != null)
                {
                    message = ConvertCoreMessage(coreMessage);
                    Module1.CoreReleaseMessage(mNativeCoreAPI, coreMessage);
                }
            }
            GC.KeepAlive(this);
            return message;
        }//end GetNextMessageFromCore

        //------------------------------------------------------    
        static unsafe object ConvertCoreMessage(dorrezo.CoreMessage theMessage)
        {
            EnumMessageFromCoreType type = (EnumMessageFromCoreType)theMessage.mType;
            switch (type)
            {
                case EnumMessageFromCoreType.OPEN_CLIENT_RESPONSE:
                case EnumMessageFromCoreType.CONNECT_RESPONSE:
                case EnumMessageFromCoreType.DEVICE_DISCONNECTED:
                    ViewerCoreDispatch dispatch = new ViewerCoreDispatch(theMessage.mDeviceID, type);
                    dispatch.connectionID = theMessage.mConnectionID;
                    dispatch.status = (EnumStatusFromCore)theMessage.mStatus;
                    dispatch.isConnected = type == EnumMessageFromCoreType.CONNECT_RESPONSE && dispatch.status == EnumStatusFromCore.SUCCESS;
                    dispatch.resolvedHostName = theMessage.mHostName;
                    dispatch.resolvedIPAddress = theMessage.mIPAddress;
                    return dispatch;
                case EnumMessageFromCoreType.FRAME_BUFFER_RESIZED:
                    return new FrameBufferChangedArgs(theMessage.mDeviceID, theMessage.mWidth, theMessage.mHeight);
                case EnumMessageFromCoreType.FRAME_BUFFER_UPDATED:
                    byte[] pixels = null;
                    ConvertNativeByteArrayToManagedArray(theMessage.mPixels, theMessage.mPixelLength, ref pixels);
                    return new FrameBufferPartialUpdateArgs(theMessage.mDeviceID, theMessage.mX, theMessage.mY, theMessage.mWidth, theMessage.mHeight, pixels);
                case EnumMessageFromCoreType.SERVICE_ADDED:
                    return new ServiceAddArgs(theMessage.mHostName, theMessage.mIPAddress, theMessage.mPort);
                case EnumMessageFromCoreType.SERVICE_REMOVED:
                    return new ServiceArgs(theMessage.mHostName);
                case EnumMessageFromCoreType.DISCOVERY_STATUS_CHANGED:
                    return new DiscoveryArgs(theMessage.mDiscoveryActive ? EnumDiscoveryStatus.DISCOVERY_ACTIVE : EnumDiscoveryStatus.DISCOVERY_NOT_ACTIVE);
                case EnumMessageFromCoreType.VERSION_STATUS:
                    return new VersionStatusArgs((EnumVersionStatus)theMessage.mVersionStatus, theMessage.mVersion, theMessage.mBuild, theMessage.mDownloadURL);
                default:
                    return null;
            }
        }//end ConvertCoreMessage

#endregion //public methods

#region Dispose and Finalize

        //------------------------------------------------------    
        //Protected implementation of Dispose pattern, as recommended.
        //for disposable objects.  See Framework Design Guidelines, 
        //3-rd Edition, and Customizing Finalize Methods.
        protected virtual void Dispose(bool disposing)
        {
            // Disposed or finalized, the native core is released; the wrapper holds nothing
            // managed of its own to release only when disposing.
            ReleaseResources();
        }//end Dispose

        //------------------------------------------------------
        //a wrapper that is never disposed releases the core when it is collected
        ~DORREZOCoreAPICPPCLIWrapper()
        {
            Dispose(false);
        }//end finalizer

        //------------------------------------------------------
        //public implementation from Disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after release, so the native core is never freed twice.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }//end Dispose

#endregion //Dispose and Finalize

    }//end class DORREZOCoreAPICPPCLIWrapper

}//end namespace
