// Replacement of the native DORREZO core (stand-in, written in C#): the core's global functions,
// which the wrapper calls as Module1.*. Each takes the DORREZOCoreAPI block made by CreateCoreAPI.
using System;
using System.Runtime.InteropServices;
using dorrezo;

public static unsafe class Module1
{
    public const string VNC_CLIENT_LIBRARY = "DORREZOCore RFB client (C# replacement)";

    public static void* @new(uint theSize)
    {
        return (void*)Marshal.AllocHGlobal((int)theSize);
    }

    public static void delete(void* theBlock, uint theSize)
    {
        Marshal.FreeHGlobal((IntPtr)theBlock);
    }

    public static void CreateCoreAPI(DORREZOCoreAPI* theCoreAPI, string[] theArguments)
    {
        theCoreAPI->mCoreHandle = Core.Create(theArguments);
    }

    public static void DestroyCoreAPI(DORREZOCoreAPI* theCoreAPI)
    {
        Core.Destroy(theCoreAPI->mCoreHandle);
    }

    public static string CoreGetVNCClientLibrary(DORREZOCoreAPI* theCoreAPI, out EStatusType theStatus)
    {
        theStatus = Core.Find(theCoreAPI->mCoreHandle) != null ? EStatusType.eSuccess : EStatusType.eNoError;
        return VNC_CLIENT_LIBRARY;
    }

    public static bool CoreOpenDeviceClient(DORREZOCoreAPI* theCoreAPI, int theDeviceID, string theHostNameOrIP, string theHostTag)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        return aCore != null && aCore.OpenClient(theDeviceID, theHostNameOrIP, theHostTag);
    }

    /// <summary>
    /// Starts connecting the device's client; false when the device has no client open.
    /// </summary>
    public static bool CoreConnectToVNCDevice(DORREZOCoreAPI* theCoreAPI, int theDeviceID, int thePort, string thePassword)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        RfbClient aClient = aCore == null ? null : aCore.ClientForDevice(theDeviceID);
        if (aClient == null) { return false; }
        aClient.Connect(thePort, thePassword);
        return true;
    }

    /// <summary>
    /// The id that the close, pointer and key calls take for the device, from its first use on.
    /// </summary>
    public static int CoreGetConnectionID(DORREZOCoreAPI* theCoreAPI, int theDeviceID)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        return aCore == null ? 0 : aCore.ConnectionIDFor(theDeviceID);
    }

    public static void CoreDisconnectFromVNCDevice(DORREZOCoreAPI* theCoreAPI, int theConnectionID, EStatusType theStatus)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        if (aCore != null) { aCore.CloseConnection(theConnectionID, theStatus); }
    }

    public static void CoreSendPointerEvent(DORREZOCoreAPI* theCoreAPI, int theConnectionID, int theButtonMask, int x, int y)
    {
        RfbClient aClient = FindConnection(theCoreAPI, theConnectionID);
        if (aClient != null) { aClient.SendPointerEvent(theButtonMask, x, y); }
    }

    public static void CoreSendKeyEvent(DORREZOCoreAPI* theCoreAPI, int theConnectionID, int theKeySym, bool theIsKeyDown)
    {
        RfbClient aClient = FindConnection(theCoreAPI, theConnectionID);
        if (aClient != null) { aClient.SendKeyEvent(theKeySym, theIsKeyDown); }
    }

    public static void CoreStartBrowsingForServices(DORREZOCoreAPI* theCoreAPI, EServiceType theServiceType)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        if (aCore != null) { aCore.Browser(theServiceType).Start(); }
    }

    public static void CoreStopBrowsingForServices(DORREZOCoreAPI* theCoreAPI, EServiceType theServiceType)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        if (aCore != null) { aCore.Browser(theServiceType).Stop(); }
    }

    /// <summary>
    /// What the next version check compares against.
    /// </summary>
    public static void CoreSetSoftwareVersion(DORREZOCoreAPI* theCoreAPI, string theVersion, string theBuild, int theOSMajor, int theOSMinor)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        if (aCore != null)
        {
            aCore.mVersion = theVersion;
            aCore.mBuild = theBuild;
            aCore.mOSMajor = theOSMajor;
            aCore.mOSMinor = theOSMinor;
        }
    }

    public static void CoreGetLatestVersionOfSoftware(DORREZOCoreAPI* theCoreAPI)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        if (aCore != null) { VersionCheck.Start(aCore, aCore.mVersion, aCore.mBuild, aCore.mOSMajor, aCore.mOSMinor); }
    }

    /// <summary>
    /// The oldest queued message, or null; hand it back to CoreReleaseMessage once read.
    /// </summary>
    public static CoreMessage CoreGetNextMessage(DORREZOCoreAPI* theCoreAPI)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        return aCore == null ? null : aCore.NextMessage();
    }

    public static void CoreReleaseMessage(DORREZOCoreAPI* theCoreAPI, CoreMessage theMessage)
    {
        if (theMessage.mPixels != null)
        {
            Marshal.FreeHGlobal((IntPtr)theMessage.mPixels);
            theMessage.mPixels = null;
        }
    }

    static RfbClient FindConnection(DORREZOCoreAPI* theCoreAPI, int theConnectionID)
    {
        Core aCore = Core.Find(theCoreAPI->mCoreHandle);
        return aCore == null ? null : aCore.ClientForConnection(theConnectionID);
    }
}//end class Module1
