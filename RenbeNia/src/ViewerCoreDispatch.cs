/*
 * Holds an open, connect or disconnect result as public fields, which ConvertCoreMessage
 * overwrites right after the two-argument constructor sets its defaults.
 */
using System.Runtime.CompilerServices;
using RenbeNia.CommonCoreTypes;

namespace RenbeNia
{
    public class ViewerCoreDispatch
    {
        public int deviceClientID;
        public bool isConnected;
        public int connectionID;
        public EnumMessageFromCoreType messageType;
        public EnumStatusFromCore status;
        public string resolvedHostName;
        public string resolvedIPAddress;

        /// <summary>
        /// Leaves every field at its type default, so the host strings here are null rather than
        /// empty.
        /// </summary>
        public ViewerCoreDispatch()
        {
        }

        public ViewerCoreDispatch(int theDeviceClientID, EnumMessageFromCoreType theType)
        {
            this.deviceClientID = theDeviceClientID;
            this.isConnected = false;
            this.connectionID = 0;
            this.messageType = theType;
            this.status = EnumStatusFromCore.SUCCESS;
            this.resolvedHostName = "";
            this.resolvedIPAddress = "";
        }
    }//end class ViewerCoreDispatch

}//end namespace RenbeNia
