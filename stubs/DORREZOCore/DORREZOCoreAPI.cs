// Replacement of the native DORREZO core (stand-in, written in C#): the dorrezo types that
// RenbeNia's wrapper uses. The core keeps one message queue that the viewer drains through
// Module1.CoreGetNextMessage; its device links are RfbClient, its discovery ServiceBrowser.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorrezo
{
    public enum EStatusType
    {
        eSuccess = 0,
        eNoError,
        eInvalidPassword,
        ePasswordAttemptTimeout,
        eConnectFailed,
        eBluetoothConnectFailed,
        eConnectionLost
    }//end enum EStatusType

    public enum EServiceType
    {
        eLabQuestService = 0
    }//end enum EServiceType

    public enum EMessageType
    {
        eOpenClientResponse = 0,
        eConnectResponse,
        eDeviceDisconnected,
        eFrameBufferResized,
        eFrameBufferUpdated,
        eServiceAdded,
        eServiceRemoved,
        eDiscoveryStatusChanged,
        eVersionStatus
    }//end enum EMessageType

    /// <summary>
    /// The 72-byte block the wrapper allocates; it holds only the handle of its Core.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    public struct DORREZOCoreAPI
    {
        public int mCoreHandle;
    }//end struct DORREZOCoreAPI

    /// <summary>
    /// One queued message. mPixels is unmanaged memory, packed RGB, freed by CoreReleaseMessage.
    /// </summary>
    public unsafe class CoreMessage
    {
        public EMessageType mType;
        public int mDeviceID;
        public int mConnectionID;
        public EStatusType mStatus;
        public string mHostName;
        public string mIPAddress;
        public string mPort;
        public int mX, mY, mWidth, mHeight;
        public byte* mPixels;
        public int mPixelLength;
        public bool mDiscoveryActive;
        public int mVersionStatus;
        public string mVersion, mBuild, mDownloadURL;

        public CoreMessage(EMessageType theType, int theDeviceID)
        {
            mType = theType;
            mDeviceID = theDeviceID;
        }
    }//end class CoreMessage

    /// <summary>
    /// The state behind one DORREZOCoreAPI block.
    /// </summary>
    public class Core
    {
        static readonly Dictionary<int, Core> mCores = new Dictionary<int, Core>();
        static int mNextHandle = 1;

        readonly ConcurrentQueue<CoreMessage> mMessages = new ConcurrentQueue<CoreMessage>();
        readonly Dictionary<int, RfbClient> mClients = new Dictionary<int, RfbClient>();
        readonly Dictionary<int, int> mConnectionIDs = new Dictionary<int, int>();   //by device id
        int mNextConnectionID = 1;
        ServiceBrowser mBrowser;
        public readonly List<string> mArguments;
        public string mVersion = "0", mBuild = "";   //what a version check compares against
        public int mOSMajor, mOSMinor;

        Core(string[] theArguments)
        {
            mArguments = new List<string>(theArguments ?? new string[0]);
        }

        public static int Create(string[] theArguments)
        {
            lock (mCores)
            {
                int aHandle = mNextHandle++;
                mCores[aHandle] = new Core(theArguments);
                return aHandle;
            }
        }

        public static Core Find(int theHandle)
        {
            lock (mCores)
            {
                Core aCore;
                return mCores.TryGetValue(theHandle, out aCore) ? aCore : null;
            }
        }

        public static void Destroy(int theHandle)
        {
            Core aCore;
            lock (mCores)
            {
                if (!mCores.TryGetValue(theHandle, out aCore)) { return; }
                mCores.Remove(theHandle);
            }
            foreach (RfbClient aClient in aCore.AllClients()) { aClient.Close(); }
            if (aCore.mBrowser != null) { aCore.mBrowser.Stop(); }
        }

        public ServiceBrowser Browser(EServiceType theServiceType)
        {
            lock (mClients)
            {
                if (mBrowser == null) { mBrowser = new ServiceBrowser(this, ServiceBrowser.ServiceTypeName(theServiceType)); }
                return mBrowser;
            }
        }

        public void Post(CoreMessage theMessage)
        {
            mMessages.Enqueue(theMessage);
        }

        public CoreMessage NextMessage()
        {
            CoreMessage aMessage;
            return mMessages.TryDequeue(out aMessage) ? aMessage : null;
        }

        /// <summary>
        /// Returns true when a client is made for the device (its open response follows), false
        /// when the device has one already; that one takes the new host.
        /// </summary>
        public bool OpenClient(int theDeviceID, string theHost, string theHostTag)
        {
            lock (mClients)
            {
                RfbClient aClient;
                if (mClients.TryGetValue(theDeviceID, out aClient))
                {
                    aClient.mHost = theHost;
                    return false;
                }
                aClient = new RfbClient(this, theDeviceID, ConnectionIDFor(theDeviceID), theHost, theHostTag);
                mClients[theDeviceID] = aClient;
                CoreMessage aMessage = new CoreMessage(EMessageType.eOpenClientResponse, theDeviceID);
                aMessage.mConnectionID = aClient.mConnectionID;
                aMessage.mStatus = EStatusType.eSuccess;
                Post(aMessage);
                return true;
            }
        }

        /// <summary>
        /// The device's connection id, given on its first use and kept while the core lives.
        /// </summary>
        public int ConnectionIDFor(int theDeviceID)
        {
            lock (mClients)
            {
                int anID;
                if (!mConnectionIDs.TryGetValue(theDeviceID, out anID)) { anID = mConnectionIDs[theDeviceID] = mNextConnectionID++; }
                return anID;
            }
        }

        /// <summary>
        /// A close asked for by the viewer: whatever the device's client is doing ends with it, a
        /// connect then needs a new open, and the close is reported with the status it was given.
        /// </summary>
        public void CloseConnection(int theConnectionID, EStatusType theStatus)
        {
            lock (mClients)
            {
                foreach (KeyValuePair<int, int> anEntry in mConnectionIDs)
                {
                    if (anEntry.Value != theConnectionID) { continue; }
                    RfbClient aClient;
                    if (mClients.TryGetValue(anEntry.Key, out aClient))
                    {
                        aClient.Close();
                        mClients.Remove(anEntry.Key);
                    }
                    CoreMessage aMessage = new CoreMessage(EMessageType.eDeviceDisconnected, anEntry.Key);
                    aMessage.mConnectionID = theConnectionID;
                    aMessage.mStatus = theStatus;
                    Post(aMessage);
                    return;
                }
            }
        }

        public RfbClient ClientForDevice(int theDeviceID)
        {
            lock (mClients)
            {
                RfbClient aClient;
                return mClients.TryGetValue(theDeviceID, out aClient) ? aClient : null;
            }
        }

        public RfbClient ClientForConnection(int theConnectionID)
        {
            lock (mClients)
            {
                foreach (RfbClient aClient in mClients.Values)
                {
                    if (aClient.mConnectionID == theConnectionID) { return aClient; }
                }
                return null;
            }
        }

        List<RfbClient> AllClients()
        {
            lock (mClients) { return new List<RfbClient>(mClients.Values); }
        }
    }//end class Core

}//end namespace dorrezo
