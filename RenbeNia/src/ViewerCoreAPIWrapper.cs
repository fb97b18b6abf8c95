/*
 * Holds the event argument types that carry what the core reports about devices, connections,
 * frame buffers, service discovery and version checks.
 * DORREZOCoreAPICPPCLIWrapper.ConvertCoreMessage builds FrameBufferChangedArgs,
 * FrameBufferPartialUpdateArgs, ServiceAddArgs, ServiceArgs, DiscoveryArgs and VersionStatusArgs
 * straight from a native core message, and GetNextMessageFromCore hands them back. Open, connect
 * and disconnect results come back instead as a ViewerCoreDispatch, which carries the device ID,
 * connection ID, status and resolved names that OpenClientRespArgs and ConnectionRespArgs hold.
 * Apart from ConnectionRespArgs deriving IsConnected, constructors only store their arguments.
 */
using System;
using RenbeNia.CommonCoreTypes;



namespace RenbeNia
{
    #region Listener Response Objects
    /**************************************/
    /*  Listener response objects         */
    /**************************************/
    public class OpenClientRespArgs : EventArgs
    {
        int mIntDeviceID;
        EnumStatusFromCore mStatus;

        public int DeviceID {
            get { return mIntDeviceID; }
            set { mIntDeviceID = value; }
        }

        public EnumStatusFromCore ResponseStatus {
            get { return mStatus; }
            set { mStatus = value; }
        }

        /// <summary>
        /// ResponseStatus keeps the status exactly as given; unlike ConnectionRespArgs, no
        /// connected flag is derived from it.
        /// </summary>
        public OpenClientRespArgs(int theDeviceClientID, EnumStatusFromCore theStatus)
        {
            this.DeviceID = theDeviceClientID;
            this.ResponseStatus = theStatus;
        }

    }//end class OpenClientRespArgs



    /// <summary>
    /// Holds what a connect attempt returned: device, connection ID, status, and the host name and
    /// IP address the device resolved to; IsConnected is derived from the status rather than passed
    /// in.
    /// </summary>
    public class ConnectionRespArgs : EventArgs {
        int mIntDeviceID;
        int mConnectionID;
        bool mIsConnected;
        EnumStatusFromCore mStatusDetail;
        string mResolvedHostname;
        string mResolvedIPAddress;

        public int DeviceID {
            get { return mIntDeviceID; }
            set { mIntDeviceID = value; }
        }

        public int ConnectionID {
            get { return mConnectionID; }
            set { mConnectionID = value; }
        }

        public bool IsConnected {
            get { return mIsConnected; }
            set { mIsConnected = value; }
        }

        public EnumStatusFromCore ConnectionStatusDetail {
            get { return mStatusDetail; }
            set { mStatusDetail = value; }
        }

        public string ResolvedHostName {
            get { return mResolvedHostname; }
            set { mResolvedHostname = value; }
        }

        public string ResolvedIPAddress {
            get { return mResolvedIPAddress; }
            set { mResolvedIPAddress = value; }
        }


        public ConnectionRespArgs(int theDeviceClientID, 
                                    int theConnectID, 
                                    EnumStatusFromCore theStatus,
                                    string theResolvedHostName,
                                    string theResolvedIP)
        {
            // Sets the shared fields first, then the two resolved names that only this constructor
            // takes.
            AssignEventArgumentFields(   theDeviceClientID, theConnectID, theStatus);
            this.ResolvedHostName = theResolvedHostName;
            this.ResolvedIPAddress = theResolvedIP;
        }


        public ConnectionRespArgs(int theDeviceClientID, int theConnectID, EnumStatusFromCore theStatus)
        {
            // Leaves ResolvedHostName and ResolvedIPAddress null, whereas a ViewerCoreDispatch
            // starts them as empty strings.
            AssignEventArgumentFields(theDeviceClientID, theConnectID, theStatus);
        }

        //private method for setting the internal fields from the arguments.
        protected void AssignEventArgumentFields(   int theDeviceClientID, 
                                                    int theConnectID, 
                                                    EnumStatusFromCore theStatus )
        {
            this.DeviceID = theDeviceClientID;
            this.ConnectionID = theConnectID;
            this.ConnectionStatusDetail = theStatus;      
          
            // Any SUCCESS status marks the connection as up, whatever message produced it;
            // ConvertCoreMessage sets ViewerCoreDispatch.isConnected more narrowly, only for a
            // CONNECT_RESPONSE whose status is SUCCESS.
            if ( theStatus == EnumStatusFromCore.SUCCESS ){
                this.IsConnected = true;
            }else{
                this.IsConnected = false;
            }          

        }//end AssignEventArgumentFields
        

    }//end class ConnectionRespArgs

    /// <summary>
    /// Carries the reason a device dropped as an EnumDisconnectReason; ViewerCoreDispatch has no
    /// such field, so a DEVICE_DISCONNECTED dispatch carries only its status.
    /// </summary>
    public class DeviceDisconnectedEventArgs : EventArgs
    {
        int mIntDeviceID;
        EnumDisconnectReason mReason;

        public int DeviceID { 
            get { return mIntDeviceID; }
            set { mIntDeviceID = value; }
        }

        public EnumDisconnectReason Reason {
            get { return mReason; }
            set { mReason = value; }
        }

        public DeviceDisconnectedEventArgs(int theDeviceClientID, EnumDisconnectReason theReason){
            this.DeviceID = theDeviceClientID;
            this.Reason = theReason;
        }

    }//end class DeviceDisconnectedEventArgs

    /// <summary>
    /// Built for FRAME_BUFFER_RESIZED messages: Width and Height are the new frame buffer size for
    /// that device, and no pixels come with it.
    /// </summary>
    public class FrameBufferChangedArgs : EventArgs
    {
        int mIntDeviceID;
        int mWidth;
        int mHeight;

        public int DeviceID {
            get { return mIntDeviceID; }
            set { mIntDeviceID = value; }
        }

        public int Width{
            get { return mWidth; }
            set { mWidth = value; }
        }

        public int Height {
            get { return mHeight; }
            set { mHeight = value; }
        }



        public FrameBufferChangedArgs(int theDeviceClientID, int width, int height){
            this.DeviceID = theDeviceClientID;
            this.Width = width;
            this.Height = height;
        }


    }//end class FrameBufferChangedArgs

    /// <summary>
    /// Built for FRAME_BUFFER_UPDATED messages: a rectangle of Width by Height placed at TargetX,
    /// TargetY in the device's frame buffer, together with its pixel bytes.
    /// </summary>
    public class FrameBufferPartialUpdateArgs : EventArgs 
    {
        int mIntDeviceID;

        int mTargetX;
        int mTargetY;
        int mWidth;       //dimensions of the data itself
        int mHeight;       //dimensions of the data itself
        /// <summary>
        /// ConvertNativeByteArrayToManagedArray copies this out of native memory byte by byte
        /// before the core message is released, so it stays valid afterwards; a reported pixel
        /// length of zero or less, e.g. mPixelLength 0, gives PixelData null.
        /// </summary>
        byte[] mPixelData;


        public int DeviceID {
            get { return mIntDeviceID; }
            set { mIntDeviceID = value; }
        }

        public int TargetX {
            get { return mTargetX; }
            set { mTargetX = value; }
        }

        public int TargetY {
            get { return mTargetY; }
            set { mTargetY = value; }
        }

        public int Width {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public int Height {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public byte[] PixelData {
            get { return mPixelData; }
            set { mPixelData = value; }
        }


        public FrameBufferPartialUpdateArgs(int theDeviceClientID,
                                            int xLoc,
                                            int yLoc,
                                            int widthRect,
                                            int heightRect,
                                            byte[] changedData)
        {
            this.DeviceID = theDeviceClientID;
            this.TargetX = xLoc;
            this.TargetY = yLoc;
            this.Width = widthRect;
            this.Height = heightRect;
            // Stores the array reference itself, so later changes a caller makes to the array show
            // through PixelData.
            this.PixelData = changedData;
        }

    }//end class FrameBufferPartialUpdateArgs


    /// <summary>
    /// Built for SERVICE_REMOVED messages with only the host name the core reported; also the base
    /// of ServiceAddArgs.
    /// </summary>
    public class ServiceArgs : EventArgs 
    {
        string mHostname;

        public string Hostname {
            get { return mHostname; }
            set { mHostname = value; }
        }

        /// <summary>
        /// Leaves Hostname null; ServiceAddArgs's constructor runs this one implicitly and then
        /// sets Hostname itself.
        /// </summary>
        public ServiceArgs(){

        }

        public ServiceArgs(string theHostname){
            this.Hostname = theHostname;
        }
    }//end class ServiceArgs

    public class ServiceAddArgs : ServiceArgs
    {
        string mIPAddress;
        /// <summary>
        /// The port stays the string the core message carried; nothing here parses it to a number.
        /// </summary>
        string mPort;

        public string IPAddress {
            get { return mIPAddress; }
            set { mIPAddress = value; }
        }

        public string Port {
            get { return mPort; }
            set { mPort = value; }
        }


        /// <summary>
        /// Built for SERVICE_ADDED messages with the host name, IP address and port of the service
        /// the core found.
        /// </summary>
        public ServiceAddArgs(string theHostname, 
                                string theIP,
                                string thePort)
        {
            this.Hostname = theHostname;
            this.IPAddress = theIP;
            this.Port = thePort;
        }


    }//end class ServiceAddArgs

    /// <summary>
    /// Built for DISCOVERY_STATUS_CHANGED messages; ConvertCoreMessage maps the core's active flag,
    /// true to DISCOVERY_ACTIVE and false to DISCOVERY_NOT_ACTIVE.
    /// </summary>
    public class DiscoveryArgs : EventArgs
    {
        EnumDiscoveryStatus mStateOfDiscoveryActivation;

        public EnumDiscoveryStatus StateOfDiscoveryActivation
        {
            get { return mStateOfDiscoveryActivation; }
            set { mStateOfDiscoveryActivation = value; }
        }

        public DiscoveryArgs(EnumDiscoveryStatus theState)
        {
            this.StateOfDiscoveryActivation = theState;
        }
    }//end class DiscoveryArgs

    /// <summary>
    /// Version status event arguments
    /// </summary>
    public class VersionStatusArgs : EventArgs
    {
        /// <summary>
        /// Cast straight from the core's numeric status, so a value outside EnumVersionStatus's
        /// named members is kept as its bare number.
        /// </summary>
        EnumVersionStatus mVersionStatus;
        string mVersionString; //text version of the build
        string mBuildNumber; //internal build for appending comparison
        string mDownloadURL; //download url for update.

        //------------------------------------------------------    
        public EnumVersionStatus VersionStatus
        {
            get { return mVersionStatus; }
            set { mVersionStatus = value; }
        }

        //------------------------------------------------------    
        public string Version
        {
            get { return mVersionString; }
            set { mVersionString = value; }
        }

        //------------------------------------------------------    
        public string Build
        {
            get { return mBuildNumber; }
            set { mBuildNumber = value; }
        }

        //------------------------------------------------------    
        public string DownloadURL
        {
            get { return mDownloadURL; }
            set { mDownloadURL = value; }
        }


        //------------------------------------------------------    
        public VersionStatusArgs(EnumVersionStatus theStatus,
                                    string theVersion,
                                    string theBuild,
                                    string theDownloadURL)
        {
            // ConvertCoreMessage uses this form for VERSION_STATUS messages, passing whatever
            // download URL the core message holds.
            this.VersionStatus = theStatus;
            this.Version = theVersion;
            this.Build = theBuild;
            this.DownloadURL = theDownloadURL;
        }//end constructor


        //------------------------------------------------------    
        public VersionStatusArgs(EnumVersionStatus theStatus,
                            string theVersion,
                            string theBuild)
        {
            this.VersionStatus = theStatus;
            this.Version = theVersion;
            this.Build = theBuild;
            // With no URL argument, DownloadURL is null, and code that reads it needs to allow for
            // that.
            this.DownloadURL = null;
        }//end constructor

    }//end class VersionStatusArgs


#endregion

}//end namespace RenbeNia
