using System.Collections.Generic;

namespace RenbeNia
{
    /// <summary>
    /// Starts the one core the viewer uses and the timer that takes its messages.
    /// </summary>
    public static class CoreDotNetInterface
    {
        static DORREZOCoreAPICPPCLIWrapper sCoreWrapper;
        static CoreInterface sCoreInterface;
        static MessageTimer sMessageTimer;

        //------------------------------------------------------    
        //theDueTimeMS and thePeriodMS time the message timer; the arguments are the core's to read
        public static CoreInterface InitializeCore(int theDueTimeMS, int thePeriodMS, List<string> theArguments)
        {
            StopTimer();
            sCoreWrapper = new DORREZOCoreAPICPPCLIWrapper(theArguments);
            sCoreInterface = new CoreInterface(sCoreWrapper);
            sMessageTimer = new MessageTimer(sCoreWrapper, sCoreInterface, theDueTimeMS, thePeriodMS);
            return sCoreInterface;
        }//end InitializeCore

        //------------------------------------------------------    
        public static MessageTimer GetMessageTimer()
        {
            return sMessageTimer;
        }//end GetMessageTimer

        //------------------------------------------------------    
        //stops taking messages and releases the core
        public static void StopTimer()
        {
            if (sMessageTimer != null)
            {
                sMessageTimer.Stop();
                sMessageTimer.Dispose();
                sMessageTimer = null;
            }
            if (sCoreWrapper != null)
            {
                sCoreWrapper.Dispose();
                sCoreWrapper = null;
            }
        }//end StopTimer

    }//end class CoreDotNetInterface

}//end namespace RenbeNia
