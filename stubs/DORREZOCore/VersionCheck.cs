// Replacement of the native DORREZO core (stand-in, written in C#): the latest-version check. It
// fetches a version document over HTTP from the URI given in the start arguments after
// "-newVersionUri". The document is lines of key=value:
//   version=1.2.0      the latest version
//   build=45           its build number
//   os=6.2             the oldest OS version (major.minor) it runs on
//   url=https://...    where to download it
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace dorrezo
{
    public static class VersionCheck
    {
        public const string URI_ARGUMENT = "-newVersionUri";
        const int IN_SYNC = 0, NEW_AVAILABLE = 1, NOT_VERIFIABLE = 2, TERMINAL = 3;

        /// <summary>
        /// Runs the check on its own thread and posts one eVersionStatus message.
        /// </summary>
        public static void Start(Core theCore, string theVersion, string theBuild, int theOSMajor, int theOSMinor)
        {
            string aUri = null;
            int anIndex = theCore.mArguments.FindIndex(a => string.Equals(a, URI_ARGUMENT, StringComparison.OrdinalIgnoreCase));
            if (anIndex >= 0 && anIndex + 1 < theCore.mArguments.Count) { aUri = theCore.mArguments[anIndex + 1]; }
            Thread aThread = new Thread(() => theCore.Post(Check(aUri, theVersion, theBuild, theOSMajor, theOSMinor)));
            aThread.IsBackground = true;
            aThread.Start();
        }

        static CoreMessage Check(string theUri, string theVersion, string theBuild, int theOSMajor, int theOSMinor)
        {
            CoreMessage aMessage = new CoreMessage(EMessageType.eVersionStatus, 0);
            aMessage.mVersionStatus = NOT_VERIFIABLE;
            try
            {
                Dictionary<string, string> aDocument = Fetch(theUri);
                string aLatest = aDocument["version"];
                string aLatestBuild = aDocument.ContainsKey("build") ? aDocument["build"] : "0";
                int aComparison = new Version(aLatest).CompareTo(new Version(theVersion));
                if (aComparison == 0) { aComparison = ToNumber(aLatestBuild).CompareTo(ToNumber(theBuild)); }
                if (aComparison <= 0)
                {
                    aMessage.mVersionStatus = IN_SYNC;
                    return aMessage;
                }
                Version aNeededOS = aDocument.ContainsKey("os") ? new Version(aDocument["os"]) : new Version(0, 0);
                aMessage.mVersionStatus = aNeededOS > new Version(theOSMajor, theOSMinor) ? TERMINAL : NEW_AVAILABLE;
                aMessage.mVersion = aLatest;
                aMessage.mBuild = aLatestBuild;
                aMessage.mDownloadURL = aDocument.ContainsKey("url") ? aDocument["url"] : null;
            }
            catch (Exception)
            {
                aMessage.mVersionStatus = NOT_VERIFIABLE;
            }
            return aMessage;
        }

        static Dictionary<string, string> Fetch(string theUri)
        {
            HttpWebRequest aRequest = (HttpWebRequest)WebRequest.Create(theUri);
            aRequest.Timeout = 10000;
            aRequest.Proxy = null;
            Dictionary<string, string> aDocument = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (WebResponse aResponse = aRequest.GetResponse())
            using (StreamReader aReader = new StreamReader(aResponse.GetResponseStream()))
            {
                string aLine;
                while ((aLine = aReader.ReadLine()) != null)
                {
                    int anEquals = aLine.IndexOf('=');
                    if (anEquals > 0) { aDocument[aLine.Substring(0, anEquals).Trim()] = aLine.Substring(anEquals + 1).Trim(); }
                }
            }
            return aDocument;
        }

        static long ToNumber(string theBuild)
        {
            long aNumber;
            return long.TryParse(theBuild, out aNumber) ? aNumber : 0;
        }
    }//end class VersionCheck

}//end namespace dorrezo
