using System;
using RenbeNia.CommonCoreTypes;
using System.Runtime.InteropServices;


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
        /// Destroys the core first and frees its 72-byte block second, so the core can tear down
        /// before its memory is released. Nulling the pointer makes a second call do nothing.
        /// </summary>
        unsafe void ReleaseResources()
        {            
            if (mProperlyInitialized){
                dorrezo.DORREZOCoreAPI* coreAPI = mNativeCoreAPI;
                if (coreAPI != null) {                    
                    Module1.DestroyCoreAPI(coreAPI);
                    Module1.delete((void*)coreAPI, 72u);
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
        public static unsafe void ConvertNativeByteArrayToManagedArray(byte* mPixels, int length, ref byte[] byteArray)
        {
            int index;
            if (length > 0)
            {
                byteArray = new byte[length];
                index = 0;
                if (0 < length)
                {
                    do
                    {
                        byteArray[index] = mPixels[index];
                        index++;
                    }
                    while (index < length);
                }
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
        public unsafe void SendKeyEvent(int connectionID, int unicodeKey, [MarshalAs(UnmanagedType.U1)] bool isKeyDown)
        {
            if (mProperlyInitialized)
            {
                Module1.CoreSendKeyEvent(this.mNativeCoreAPI, connectionID, unicodeKey, isKeyDown);
            }
            GC.KeepAlive(this);
        }//end SendKeyEvent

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

#endregion //public methods

#region Dispose and Finalize

        //------------------------------------------------------    
        //Protected implementation of Dispose pattern, as recommended.
        //for disposable objects.  See Framework Design Guidelines, 
        //3-rd Edition, and Customizing Finalize Methods.
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing)
        {

            if (disposing){
                ReleaseResources();
            }
        }//end Dispose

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
