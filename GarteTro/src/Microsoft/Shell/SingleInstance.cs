/*
 * Lets only the first launch for a user name continue. The first launch creates and owns a named
 * mutex and starts a background listener on a pipe of the same name. A later launch writes its
 * arguments to that pipe and gets false back. The listener reads a count and then that many
 * strings, and posts them to the application's SignalExternalCommandLineArgs on the UI thread.
 * Cleanup closes the mutex at exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance per user: the first holds a named mutex and listens on a named pipe; a
    /// later one sends its arguments down the pipe, and the first hands them to the application.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex mSingleInstanceMutex;

        public static bool InitializeAsFirstInstance(string uniqueName, IList<string> commandLineArgs)
        {
            // Adding the user name gives each user their own mutex and pipe; for a user U the name
            // is uniqueName:U.
            string channelName = uniqueName + ":" + Environment.UserName;
            bool isFirstInstance;
            // isFirstInstance is true only when this call created the mutex.
            mSingleInstanceMutex = new Mutex(true, channelName, out isFirstInstance);
            if (isFirstInstance)
            {
                Thread listener = new Thread(() => ListenForArguments(channelName));
                // As a background thread, the endless listener loop does not keep the process
                // alive after the application exits.
                listener.IsBackground = true;
                listener.Start();
            }
            else
            {
                SendArgumentsToFirstInstance(channelName, commandLineArgs);
            }
            return isFirstInstance;
        }

        public static void Cleanup()
        {
            if (mSingleInstanceMutex != null)
            {
                mSingleInstanceMutex.Close();
                mSingleInstanceMutex = null;
            }
        }

        private static void SendArgumentsToFirstInstance(string channelName, IList<string> commandLineArgs)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    // Waits up to three seconds; a timeout throws into the catch below, and the
                    // later launch still ends.
                    pipe.Connect(3000);
                    BinaryWriter writer = new BinaryWriter(pipe);
                    // The count goes first, then each string with BinaryWriter's length prefix,
                    // which is the form the listener's ReadInt32 and ReadString expect.
                    writer.Write(commandLineArgs.Count);
                    foreach (string arg in commandLineArgs)
                    {
                        writer.Write(arg);
                    }
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not reach the running viewer: " + e.Message);
            }
        }

        private static void ListenForArguments(string channelName)
        {
            while (true)
            {
                try
                {
                    // Each pass serves one client and disposes the pipe before a fresh one waits
                    // for the next client.
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(channelName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        BinaryReader reader = new BinaryReader(pipe);
                        List<string> args = new List<string>();
                        // A count of zero or less reads no strings and signals an empty list.
                        for (int count = reader.ReadInt32(); count > 0; count--)
                        {
                            args.Add(reader.ReadString());
                        }
                        // The listener thread cannot touch WPF objects, so the call is queued on
                        // the UI dispatcher. Each connection gets its own args list.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
                        }));
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop goes on, so one broken connection does not
                    // end listening.
                    Console.WriteLine("Single-instance channel: " + e.Message);
                }
            }
        }
    }
}
