/*
 * Serves a small key=value version document from a local HttpListener and reads the
 * VersionStatusArgs the core raises after checking app version 1.1.0 build 7 on OS 6.1. The cases
 * are a newer version with its download URL, an equal one, a higher build, one needing a newer OS
 * and no server at all.
 */
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace RenbeNia.Tests
{
    public class VersionCheckTests
    {
        /// <summary>
        /// Must match the listener prefix below in host and port, or the core's request would not
        /// reach the listener.
        /// </summary>
        const string URI = "http://127.0.0.1:8931/latest.txt";

        /// <summary>
        /// Serves the version document once from 127.0.0.1, and checks version 1.1.0 build 7 on
        /// OS 6.1 against it.
        /// </summary>
        static VersionStatusArgs Check(string theDocument)
        {
            using (HttpListener aServer = new HttpListener())
            using (CoreEvents aCore = new CoreEvents("-showip", "true", "-newVersionUri", URI))
            {
                // A null document starts no server, so the request to URI fails and the result
                // shows the unreachable case.
                if (theDocument != null)
                {
                    aServer.Prefixes.Add("http://127.0.0.1:8931/");
                    aServer.Start();
                    // Serves exactly one request and ends; as a background thread it cannot keep
                    // the test process alive if no request arrives.
                    new Thread(() =>
                    {
                        HttpListenerContext aContext = aServer.GetContext();
                        byte[] aBody = Encoding.ASCII.GetBytes(theDocument);
                        aContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
                        aContext.Response.Close();
                    }) { IsBackground = true }.Start();
                }
                aCore.mCore.DoLatestVersionCheck("1.1.0", "7", 6, 1);
                return aCore.Next<VersionStatusArgs>();
            }
        }

        [Fact]
        public void NewerVersionIsOfferedWithItsDownload()
        {
            // Version 1.2.0 beats 1.1.0, so the status is new and carries the document's build and
            // url.
            VersionStatusArgs aStatus = Check("version=1.2.0\nbuild=3\nos=6.1\nurl=http://127.0.0.1/get\n");
            Assert.Equal(EnumVersionStatus.VER_NEW_AVAILABLE, aStatus.VersionStatus);
            Assert.Equal("1.2.0", aStatus.Version);
            Assert.Equal("3", aStatus.Build);
            Assert.Equal("http://127.0.0.1/get", aStatus.DownloadURL);
        }

        [Fact]
        public void SameNewerForNewerOSAndUnreachableAreToldApart()
        {
            Assert.Equal(EnumVersionStatus.VER_IN_SYNC, Check("version=1.1.0\nbuild=7\n").VersionStatus);
            // The same version with build 8 over build 7 counts as newer.
            Assert.Equal(EnumVersionStatus.VER_NEW_AVAILABLE, Check("version=1.1.0\nbuild=8\n").VersionStatus);
            // Version 2.0.0 requires OS 10.0, above the 6.1 passed in, which gives VER_TERMINAL
            // rather than VER_NEW_AVAILABLE.
            Assert.Equal(EnumVersionStatus.VER_TERMINAL, Check("version=2.0.0\nbuild=1\nos=10.0\n").VersionStatus);
            Assert.Equal(EnumVersionStatus.VER_NOT_VERIFIABLE, Check(null).VersionStatus);
        }
    }//end class VersionCheckTests

}//end namespace RenbeNia.Tests
