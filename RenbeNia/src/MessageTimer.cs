using System;
using System.Threading;

namespace RenbeNia
{
    /// <summary>
    /// Takes the core's messages on a thread-pool timer and raises CoreInterface's events there.
    /// </summary>
    public class MessageTimer : IDisposable
    {
        DORREZOCoreAPICPPCLIWrapper mCoreWrapper;
        CoreInterface mCoreInterface;
        Timer mTimer;
        int mIsDraining;

        public MessageTimer(DORREZOCoreAPICPPCLIWrapper theCoreWrapper, CoreInterface theCoreInterface, int theDueTimeMS, int thePeriodMS)
        {
            mCoreWrapper = theCoreWrapper;
            mCoreInterface = theCoreInterface;
            mTimer = new Timer(OnTick, null, theDueTimeMS, thePeriodMS);
        }

        //------------------------------------------------------    
        //one tick drains the queue; a tick that comes while another drains leaves at once, so
        //the events keep the core's order
        void OnTick(object theState)
        {
            if (Interlocked.Exchange(ref mIsDraining, 1) == 1)
            {
                return;
            }
            try
            {
                object message;
                while ((message = mCoreWrapper.GetNextMessageFromCore()) != null)
                {
                    try
                    {
                        mCoreInterface.RaiseCoreEvent(message);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("core event handler failed: " + e);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref mIsDraining, 0);
            }
        }//end OnTick

        //------------------------------------------------------    
        public void Stop()
        {
            mTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }//end Stop

        //------------------------------------------------------    
        public void Dispose()
        {
            mTimer.Dispose();
        }//end Dispose

    }//end class MessageTimer

}//end namespace RenbeNia
