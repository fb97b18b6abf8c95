/*
 * Runs the connection tests against a live device process and a listening core. Each test builds a
 * Device, controls its display through the X command-line tools via X, and drives a CoreEvents.
 * Connect and Next on the CoreEvents wait for the core's answers: Next skips events until one of
 * the asked type, and optionally matching a filter, arrives. Tests that use mCore directly call
 * the core's API themselves and check its return value and the events that follow. One test
 * instead stands up a minimal RFB server on a TcpListener to control the exact refusal.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

namespace RenbeNia.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectShowsTheDeviceScreen()
        {
            using (Device aDevice = new Device(11))
            using (CoreEvents aCore = new CoreEvents())
            {
                // xsetroot -solid fills the root window with #336699, so the pixel checked at the
                // end has a known colour.
                aDevice.X("xsetroot", "-solid #336699");
                ConnectionRespArgs aResponse = aCore.Connect(1, aDevice.mPort, null);
                Assert.True(aResponse.IsConnected);
                Assert.Equal("127.0.0.1", aResponse.ResolvedIPAddress);
                // The first size event after connecting gives the device's starting screen size of
                // 800x480; the size-change test relies on this width.
                FrameBufferChangedArgs aSize = aCore.Next<FrameBufferChangedArgs>();
                Assert.Equal(1, aSize.DeviceID);
                Assert.Equal(800, aSize.Width);
                Assert.Equal(480, aSize.Height);
                // Updates of at most one pixel are skipped, so the pixel check below reads a real
                // region of the screen.
                FrameBufferPartialUpdateArgs anUpdate = aCore.Next<FrameBufferPartialUpdateArgs>(a => a.Width * a.Height > 1);
                // Pixel data is three bytes per pixel with no row padding, so its length is width
                // times height times 3.
                Assert.Equal(anUpdate.Width * anUpdate.Height * 3, anUpdate.PixelData.Length);
                // Byte offset of the middle pixel. For a full 800x480 update it is (240*800 + 400)
                // * 3 = 577200, and the next three bytes are expected to be red 0x33, green 0x66
                // and blue 0x99.
                int aMiddle = (anUpdate.Height / 2 * anUpdate.Width + anUpdate.Width / 2) * 3;
                Assert.Equal(new byte[] { 0x33, 0x66, 0x99 }, new[] { anUpdate.PixelData[aMiddle], anUpdate.PixelData[aMiddle + 1], anUpdate.PixelData[aMiddle + 2] });

                // The client is open now, so a second open asks the caller to connect at once.
                Assert.False(aCore.mCore.OpenDeviceHost(1, "127.0.0.1", "device1"));
            }
        }

        [Fact]
        public void DeviceScreenSizeChangeIsReported()
        {
            using (Device aDevice = new Device(16))
            using (CoreEvents aCore = new CoreEvents())
            {
                Assert.True(aCore.Connect(1, aDevice.mPort, null).IsConnected);
                // The first update shows the device has taken the client's encodings.
                aCore.Next<FrameBufferPartialUpdateArgs>();
                // xrandr -s asks the device's X server to switch to a 1920x1080 screen.
                aDevice.X("xrandr", "-s 1920x1080");
                // The device may first restate its old size; the new one follows.
                FrameBufferChangedArgs aSize = aCore.Next<FrameBufferChangedArgs>(a => a.Width != 800);
                Assert.Equal(1920, aSize.Width);
                Assert.Equal(1080, aSize.Height);
                // Only an update reaching past the old 800-pixel width proves that pixels of the
                // enlarged area are sent.
                FrameBufferPartialUpdateArgs anUpdate = aCore.Next<FrameBufferPartialUpdateArgs>(a => a.TargetX + a.Width > 800);
                Assert.Equal(anUpdate.Width * anUpdate.Height * 3, anUpdate.PixelData.Length);
            }
        }

        [Fact]
        public void PasswordIsAskedForAndChecked()
        {
            using (Device aDevice = new Device(12, "secret"))
            using (CoreEvents aCore = new CoreEvents())
            {
                // A missing password gives the same status as a wrong one, and the same core can
                // retry on that device with the right password afterwards.
                ConnectionRespArgs aMissing = aCore.Connect(1, aDevice.mPort, null);
                Assert.False(aMissing.IsConnected);
                Assert.Equal(EnumStatusFromCore.STATUS_INVALID_PASSWORD, aMissing.ConnectionStatusDetail);

                ConnectionRespArgs aWrong = aCore.Connect(1, aDevice.mPort, "wrong");
                Assert.False(aWrong.IsConnected);
                Assert.Equal(EnumStatusFromCore.STATUS_INVALID_PASSWORD, aWrong.ConnectionStatusDetail);

                Assert.True(aCore.Connect(1, aDevice.mPort, "secret").IsConnected);
            }
        }

        [Fact]
        public void TooManyTriesIsReportedAsAttemptTimeout()
        {
            // Xvnc options that lock a client out after 3 failed tries for 60 seconds. They are
            // set before the Device is made so it can take them up, and are cleared in finally so
            // later tests start without a lockout.
            Environment.SetEnvironmentVariable("XVNC_OPTIONS", "-BlacklistThreshold 3 -BlacklistTimeout 60");
            try
            {
                using (Device aDevice = new Device(13, "secret"))
                using (CoreEvents aCore = new CoreEvents())
                {
                    Assert.Equal(EnumStatusFromCore.STATUS_INVALID_PASSWORD, aCore.Connect(1, aDevice.mPort, "wrong").ConnectionStatusDetail);
                    EnumStatusFromCore aStatus = EnumStatusFromCore.STATUS_INVALID_PASSWORD;
                    // After one wrong try, at most four more are made, stopping once the status is
                    // no longer an invalid password.
                    for (int i = 0; i < 4 && aStatus == EnumStatusFromCore.STATUS_INVALID_PASSWORD; i++)
                    {
                        aStatus = aCore.Connect(1, aDevice.mPort, "wrong").ConnectionStatusDetail;
                    }
                    Assert.Equal(EnumStatusFromCore.STATUS_PASSWORD_ATTEMPT_TIMEOUT, aStatus);
                    // During the lockout even the right password is refused with the timeout
                    // status.
                    Assert.Equal(EnumStatusFromCore.STATUS_PASSWORD_ATTEMPT_TIMEOUT, aCore.Connect(1, aDevice.mPort, "secret").ConnectionStatusDetail);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XVNC_OPTIONS", null);
            }
        }

        [Fact]
        public void RefusalForAnotherReasonIsAConnectingError()
        {
            // A device speaking RFB 3.8 that refuses before authentication, for no lockout.
            TcpListener aListener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // when connecting.
            aListener.Start();
            Thread aRefuser = new Thread(() =>
            {
                using (TcpClient aClient = aListener.AcceptTcpClient())
                {
                    NetworkStream aStream = aClient.GetStream();
                    // The 12-byte RFB 3.8 version greeting.
                    aStream.Write(Encoding.ASCII.GetBytes("RFB 003.008\n"), 0, 12);
                    // Consumes the client's 12-byte version reply before refusing.
                    aStream.Read(new byte[12], 0, 12);
                    byte[] aReason = Encoding.ASCII.GetBytes("Connection rejected by user");
                    // In RFB 3.8 a zero count of security types means failure. It is followed by a
                    // big-endian 4-byte reason length (0,0,0,len) and the reason text, whose 27
                    // bytes fit in the last length byte.
                    aStream.Write(new byte[] { 0, 0, 0, 0, (byte)aReason.Length }, 0, 5);
                    aStream.Write(aReason, 0, aReason.Length);
                }
            });
            aRefuser.Start();
            using (CoreEvents aCore = new CoreEvents())
            {
                ConnectionRespArgs aResponse = aCore.Connect(1, ((IPEndPoint)aListener.LocalEndpoint).Port, null);
                // A refusal that is not a lockout is reported as AUTHENTICATION_FAILED rather than
                // as a password status.
                Assert.Equal(EnumStatusFromCore.AUTHENTICATION_FAILED, aResponse.ConnectionStatusDetail);
            }
            aListener.Stop();
        }

        [Fact]
        public void PointerAndKeyEventsReachTheDevice()
        {
            using (Device aDevice = new Device(14))
            using (CoreEvents aCore = new CoreEvents())
            {
                Assert.True(aCore.Connect(1, aDevice.mPort, null).IsConnected);
                aCore.mCore.SendMouseButtonEventToCore(1, 0, 123, 234);
                // xdotool prints "x:123 y:234 " followed by screen and window. The trailing space
                // keeps a position such as x:1234 from matching.
                Assert.True(WaitFor(() => aDevice.X("xdotool", "getmouselocation").StartsWith("x:123 y:234 ")));

                string aKeyboard = "\"TigerVNC keyboard\"";
                // Checks first that no key on that keyboard is down, so the next check can only
                // pass because of the sent key.
                Assert.DoesNotContain("=down", aDevice.X("xinput", "query-state " + aKeyboard));
                aCore.mCore.SendKeyEventToCore(1, 0x61, true);   // the X keysym of 'a'
                // xinput query-state lists each key state as key[n]=up or =down.
                Assert.True(WaitFor(() => aDevice.X("xinput", "query-state " + aKeyboard).Contains("=down")));
                aCore.mCore.SendKeyEventToCore(1, 0x61, false);
                Assert.True(WaitFor(() => !aDevice.X("xinput", "query-state " + aKeyboard).Contains("=down")));
            }
        }

        [Fact]
        public void EveryCloseIsReportedInOrderAndALaterLossIsATimeout()
        {
            using (Device aDevice = new Device(15))
            using (CoreEvents aCore = new CoreEvents())
            {
                // Filters out framebuffer events, so only link events are compared and their order
                // can be checked.
                Func<EventArgs, bool> aLinkEvent = a => a is DeviceDisconnectedEventArgs || a is OpenClientRespArgs || a is ConnectionRespArgs;
                // As ProcessSelectedDevice does: a close of a device never opened, then its connect.
                aCore.mCore.CloseDeviceConnection(1);
                Assert.True(aCore.mCore.OpenDeviceHost(1, "127.0.0.1", "device1"));
                // The close of a device never opened is still reported as a request disconnect,
                // and before the open's response.
                Assert.Equal(EnumDisconnectReason.DISCONNECTED_BY_REQUEST, Assert.IsType<DeviceDisconnectedEventArgs>(aCore.Next(aLinkEvent)).Reason);
                Assert.IsType<OpenClientRespArgs>(aCore.Next(aLinkEvent));
                Assert.True(aCore.mCore.ConnectToDevice(1, aDevice.mPort, null));
                Assert.True(Assert.IsType<ConnectionRespArgs>(aCore.Next(aLinkEvent)).IsConnected);

                // A close of a connected device ends its client: a connect then needs a new open.
                aCore.mCore.CloseDeviceConnection(1);
                Assert.Equal(EnumDisconnectReason.DISCONNECTED_BY_REQUEST, Assert.IsType<DeviceDisconnectedEventArgs>(aCore.Next(aLinkEvent)).Reason);
                // The core refuses the connect after the close, because the client ended with it;
                // Connect on CoreEvents then performs the new open.
                Assert.False(aCore.mCore.ConnectToDevice(1, aDevice.mPort, null));
                Assert.True(aCore.Connect(1, aDevice.mPort, null).IsConnected);

                aDevice.Kill();
                DeviceDisconnectedEventArgs aLost = Assert.IsType<DeviceDisconnectedEventArgs>(aCore.Next(aLinkEvent));
                Assert.Equal(1, aLost.DeviceID);
                // A device that goes away without a request close is reported as lost by timeout.
                Assert.Equal(EnumDisconnectReason.DISCONNECTED_DUE_TO_TIMEOUT, aLost.Reason);
            }
        }

        [Fact]
        public void CoreLetGoOfWithoutDisposeIsDestroyed()
        {
            // Only the core's handle escapes, so nothing in this method keeps the wrapper alive.
            int aHandle = MakeCoreAndLetGo();
            // Up to ten collect-and-finalize rounds, stopping as soon as the core can no longer be
            // found by its handle.
            for (int i = 0; i < 10 && dorrezo.Core.Find(aHandle) != null; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.Null(dorrezo.Core.Find(aHandle));
        }

        /// <summary>
        /// NoInlining keeps the wrapper in this method's own frame, so the caller holds no
        /// reference to it after the return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static unsafe int MakeCoreAndLetGo()
        {
            return new DORREZOCoreAPICPPCLIWrapper(null).GetNativeCoreAPI()->mCoreHandle;
        }

        [Fact]
        public void DeviceThatStopsAnsweringIsLost()
        {
            using (Device aDevice = new Device(17))
            using (CoreEvents aCore = new CoreEvents())
            {
                Assert.True(aCore.Connect(1, aDevice.mPort, null).IsConnected);
                // SIGSTOP freezes the device process while its socket stays open, so the core can
                // only find the loss by a timeout.
                aDevice.mXvnc.Signal("STOP");
                try
                {
                    Assert.Equal(EnumDisconnectReason.DISCONNECTED_DUE_TO_TIMEOUT, aCore.Next<DeviceDisconnectedEventArgs>().Reason);
                }
                finally
                {
                    // Resumes the process even if the assert fails, so it is not left stopped.
                    aDevice.mXvnc.Signal("CONT");
                }
            }
        }

        [Fact]
        public void UnreachableDeviceFailsAsAConnectingError()
        {
            using (CoreEvents aCore = new CoreEvents())
            {
                // Nothing is expected to listen on port 5999. A failed TCP connect gives the same
                // status as a refusal.
                ConnectionRespArgs aResponse = aCore.Connect(1, 5999, null);
                Assert.False(aResponse.IsConnected);
                Assert.Equal(EnumStatusFromCore.AUTHENTICATION_FAILED, aResponse.ConnectionStatusDetail);
            }
        }

        [Fact]
        public void ParseConnectionStringSplitsOffThePort()
        {
            using (CoreEvents aCore = new CoreEvents())
            {
                string aHost = null;
                int aPort = -1;
                aCore.mCore.ParseConnectionString("device.local:5901", ref aHost, ref aPort);
                Assert.Equal("device.local", aHost);
                Assert.Equal(5901, aPort);
                // aHost and aPort still hold the first call's results, so these asserts show both
                // are overwritten, with 0 when no port is given.
                aCore.mCore.ParseConnectionString("127.0.0.1", ref aHost, ref aPort);
                Assert.Equal("127.0.0.1", aHost);
                Assert.Equal(0, aPort);
            }
        }

        static bool WaitFor(Func<bool> theCondition)
        {
            // Polls up to 50 times, 100 ms apart, giving the device about 5 seconds to apply an
            // event.
            for (int i = 0; i < 50; i++)
            {
                if (theCondition()) { return true; }
                Thread.Sleep(100);
            }
            return false;
        }
    }//end class ConnectionTests

}//end namespace RenbeNia.Tests
