using System.Collections.Generic;

namespace RenbeNia
{
    /// <summary>
    /// Starts the one core the viewer uses and the timer that takes its messages.
    /// </summary>
    public static class CoreDotNetInterface
    {
        static DORREZOCoreAPICPPCLIWrapper mCoreWrapper;
        static CoreInterface mCoreInterface;
        static MessageTimer mMessageTimer;

        //------------------------------------------------------    
        //theDueTimeMS and thePeriodMS time the message timer; the arguments are the core's to read
        public static CoreInterface InitializeCore(int theDueTimeMS, int thePeriodMS, List<string> theArguments)
        {
            StopTimer();
            mCoreWrapper = new DORREZOCoreAPICPPCLIWrapper(theArguments);
            mCoreInterface = new CoreInterface(mCoreWrapper);
            mMessageTimer = new MessageTimer(mCoreWrapper, mCoreInterface, theDueTimeMS, thePeriodMS);
            return mCoreInterface;
        }//end InitializeCore

        //------------------------------------------------------    
        public static MessageTimer GetMessageTimer()
        {
            return mMessageTimer;
        }//end GetMessageTimer

        //------------------------------------------------------    
        //stops taking messages and releases the core
        public static void StopTimer()
        {
            if (mMessageTimer != null)
            {
                mMessageTimer.Stop();
                mMessageTimer.Dispose();
                mMessageTimer = null;
            }
            if (mCoreWrapper != null)
            {
                mCoreWrapper.Dispose();
                mCoreWrapper = null;
            }
        }//end StopTimer

    }//end class CoreDotNetInterface

}//end namespace RenbeNia
