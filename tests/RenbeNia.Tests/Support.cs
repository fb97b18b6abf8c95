/*
 * Child starts a process whose output is drained and kills it on disposal. Device runs the display
 * server script through a Child and waits until its port accepts connections. CoreEvents starts a
 * core and queues every event it raises so tests can take them in order. The assembly attribute
 * runs tests one at a time, since they use fixed ports, change a global route and stop the core
 * through a static call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using RenbeNia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenbeNia.Tests
{
    /// <summary>
    /// A process started for a test and killed when the test is done.
    /// </summary>
    public sealed class Child : IDisposable
    {
        /// <summary>
        /// Computed once at type load by walking up from the test binary folder to the first one
        /// holding Directory.Build.props; if none exists, GetDirectoryName reaches null,
        /// Path.Combine throws and Child's type initialization fails.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        readonly Process mProcess;

        public Child(string theFile, string theArguments)
        {
            ProcessStartInfo anInfo = new ProcessStartInfo(theFile, theArguments);
            anInfo.UseShellExecute = false;
            anInfo.RedirectStandardOutput = true;
            anInfo.RedirectStandardError = true;
            mProcess = Process.Start(anInfo);
            // Both streams are redirected and read asynchronously with empty handlers so the child
            // never blocks on a full pipe; the handlers are attached before reading begins.
            mProcess.OutputDataReceived += (s, e) => { };
            mProcess.ErrorDataReceived += (s, e) => { };
            mProcess.BeginOutputReadLine();
            mProcess.BeginErrorReadLine();
        }

        public void Dispose()
        {
            Kill();
        }

        public void Kill()
        {
            try
            {
                if (!mProcess.HasExited) { mProcess.Kill(); }
                // The wait is capped at 5 s and nothing is reported if the process outlives it.
                mProcess.WaitForExit(5000);
            }
            catch (Exception)
            {
                //it ended on its own meanwhile
            }
        }

        /// <summary>
        /// Ends it with SIGTERM, so it can say goodbye first.
        /// </summary>
        public void Terminate()
        {
            Signal("TERM");
            // WaitForExit returns false after 10 s without throwing, so a process that ignores
            // SIGTERM keeps running until Kill.
            mProcess.WaitForExit(10000);
        }

        public void Signal(string theSignal)
        {
            // The signal is passed to the kill command by name, so TERM becomes kill -TERM
            // followed by the process ID.
            Run("kill", "-" + theSignal + " " + mProcess.Id);
        }

        public static string Run(string theFile, string theArguments, string theDisplay = null)
        {
            ProcessStartInfo anInfo = new ProcessStartInfo(theFile, theArguments);
            anInfo.UseShellExecute = false;
            anInfo.RedirectStandardOutput = true;
            // EnvironmentVariables starts as a copy of this process's environment, so only DISPLAY
            // changes, pointing X clients at a device's display.
            if (theDisplay != null) { anInfo.EnvironmentVariables["DISPLAY"] = theDisplay; }
            using (Process aProcess = Process.Start(anInfo))
            {
                // All output is read before waiting so a large output cannot fill the pipe and
                // stall the exit; standard error is not redirected.
                string anOutput = aProcess.StandardOutput.ReadToEnd();
                aProcess.WaitForExit();
                return anOutput;
            }
        }

        static string FindRepoRoot()
        {
            string aFolder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(aFolder, "Directory.Build.props"))) { aFolder = Path.GetDirectoryName(aFolder); }
            return aFolder;
        }
    }//end class Child

    /// <summary>
    /// The device stand-in: Xvnc on 127.0.0.1, started by stubs/device/start-device.sh.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public readonly int mPort;
        public readonly string mDisplay;
        public readonly Child mXvnc;

        public Device(int theNumber, string thePassword = null)
        {
            // For theNumber 3 the port is 5903 and the display is ":3".
            mPort = 5900 + theNumber;
            mDisplay = ":" + theNumber;
            // Without a password the command line ends in a space, which yields no extra argument,
            // so the script gets two arguments.
            mXvnc = new Child("sh", Path.Combine(Child.RepoRoot, "stubs/device/start-device.sh") + " " + theNumber + " " + mPort + " " + (thePassword ?? ""));
            // Polls up to 100 times, 100 ms apart, about 10 s plus connect time, and returns on
            // the first accepted connection; a refused connect throws SocketException and is
            // retried.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient aProbe = new TcpClient("127.0.0.1", mPort)) { return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("device stand-in did not start");
        }

        /// <summary>
        /// Runs an X command on this device's display and returns its standard output.
        /// </summary>
        public string X(string theCommand, string theArguments)
        {
            return Child.Run(theCommand, theArguments, mDisplay);
        }

        /// <summary>
        /// The script execs Xvnc, so killing the child kills the device.
        /// </summary>
        public void Kill()
        {
            mXvnc.Kill();
        }

        public void Dispose()
        {
            Kill();
        }
    }//end class Device

    /// <summary>
    /// A core started as DORREZOConnectionModel starts it, with every event it raises queued.
    /// </summary>
    public sealed class CoreEvents : IDisposable
    {
        public readonly CoreInterface mCore;
        /// <summary>
        /// Unbounded thread-safe queue, filled by the handlers below and drained by Next.
        /// </summary>
        public readonly BlockingCollection<EventArgs> mEvents = new BlockingCollection<EventArgs>();

        public CoreEvents(params string[] theArguments)
        {
            // The argument list is passed to the core as given, such as the version check's
            // -newVersionUri pair.
            mCore = CoreDotNetInterface.InitializeCore(15, 15, new List<string>(theArguments));
            // Every event is queued so Next can wait for any of them; an event with no handler
            // here could never be awaited.
            mCore.OnOpenClientResponse += mEvents.Add;
            mCore.OnConnectToDeviceResponse += mEvents.Add;
            mCore.OnImageChanged += mEvents.Add;
            mCore.OnImagePartialUpdate += mEvents.Add;
            mCore.mDeviceDisconnectedEvent += mEvents.Add;
            mCore.mLQServiceAddedEvent += mEvents.Add;
            mCore.mLQServiceRemovedEvent += mEvents.Add;
            mCore.mDiscoveryActivationChangedEvent += mEvents.Add;
            mCore.mVersionStatusCheckedEvent += mEvents.Add;
        }

        /// <summary>
        /// The next event of type T that matches, passing over the others; fails after 15 s.
        /// </summary>
        public T Next<T>(Func<T, bool> theMatch = null) where T : EventArgs
        {
            // One deadline covers the whole call, so passed-over events do not extend it; the
            // remaining time is clamped at zero, and a false TryTake means it ran out.
            DateTime anEnd = DateTime.UtcNow.AddSeconds(15);
            EventArgs anEvent;
            while (mEvents.TryTake(out anEvent, (int)Math.Max(0, (anEnd - DateTime.UtcNow).TotalMilliseconds)))
            {
                // Events that are not T or fail the match are discarded, not requeued: with a
                // DiscoveryArgs and then a ServiceAddArgs queued, Next<ServiceAddArgs> removes
                // both, and a later Next<DiscoveryArgs> waits for a new one.
                T aMatch = anEvent as T;
                if (aMatch != null && (theMatch == null || theMatch(aMatch))) { return aMatch; }
            }
            throw new TimeoutException("no " + typeof(T).Name);
        }

        /// <summary>
        /// Opens and connects a device as DORREZOConnectionModel does, and returns the response.
        /// </summary>
        public ConnectionRespArgs Connect(int theDeviceID, int thePort, string thePassword)
        {
            // If OpenDeviceHost returns false, no open response is awaited and connecting goes
            // ahead directly; if it returns true, the open must report SUCCESS for this device ID.
            if (mCore.OpenDeviceHost(theDeviceID, "127.0.0.1", "device" + theDeviceID))
            {
                Assert.Equal(EnumStatusFromCore.SUCCESS, Next<OpenClientRespArgs>(a => a.DeviceID == theDeviceID).ResponseStatus);
            }
            Assert.True(mCore.ConnectToDevice(theDeviceID, thePort, thePassword));
            // Responses for other device IDs are passed over and dropped.
            return Next<ConnectionRespArgs>(a => a.DeviceID == theDeviceID);
        }

        public void Dispose()
        {
            // Stops the core's timer through the static StopTimer call.
            CoreDotNetInterface.StopTimer();
        }
    }//end class CoreEvents

}//end namespace RenbeNia.Tests
