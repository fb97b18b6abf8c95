/*
 * Pairs the core's status name with its VNC client library string; GetVNCClientLibraryInfo leaves
 * both null when the core was never initialized.
 */
namespace RenbeNia
{
    public class VNCClientLibraryInfo
    {
        public string eSuccess;
        public string vncClientLibrarySetInCore;

        public VNCClientLibraryInfo() { }

        public VNCClientLibraryInfo(string theSuccessEnum, string libSetInCore)
        {
            this.eSuccess = theSuccessEnum;
            this.vncClientLibrarySetInCore = libSetInCore;
        }
    }//end class VNCClientLibraryInfo
}
