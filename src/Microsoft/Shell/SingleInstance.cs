/*
 * Lets only one copy run per Windows user. The first start takes a named mutex and serves a named
 * pipe of the same name on a background thread. A later start writes its command line into that
 * pipe, one argument per line. The listener collects the lines of each connection and posts them
 * to the running application's dispatcher, so the application's handler runs on its UI thread.
 * Cleanup closes the mutex handle after InitializeAsFirstInstance has taken it.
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
    /// Keeps a second start of the application out: it hands its command line to the first
    /// instance, whose SignalExternalCommandLineArgs runs on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // Appending the user name gives each Windows user a separate mutex and pipe. For
            // example, uniqueName "MyApp" and user name "u1" give "MyAppu1".
            string channelName = uniqueName + Environment.UserName;
            bool firstInstance;
            // The out flag is true only when this call created the mutex, and that marks the first
            // instance.
            singleInstanceMutex = new Mutex(true, channelName, out firstInstance);
            if (firstInstance)
            {
                // The thread is a background thread, so the endless listening loop does not keep
                // the process alive.
                new Thread(() => ListenForSignals(channelName)) { IsBackground = true }.Start();
            }
            else
            {
                // GetCommandLineArgs has the program path as its first element, so the first
                // instance receives that line too.
                SignalFirstInstance(channelName, Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            using (var pipe = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
            {
                try
                {
                    // Waits up to 3000 ms for the first instance's pipe. On timeout the arguments
                    // are dropped, and this instance still reports that it is not the first.
                    pipe.Connect(3000);
                }
                catch (TimeoutException)
                {
                    return;
                }
                // Disposing the writer flushes it and closes the pipe, which ends the ReadLine
                // loop on the listening side.
                using (var writer = new StreamWriter(pipe))
                {
                    foreach (string arg in args)
                        writer.WriteLine(arg);
                }
            }
        }

        private static void ListenForSignals(string channelName)
        {
            while (true)
            {
                var args = new List<string>();
                // A new server stream is made on each pass, and each stream serves one client, so
                // second instances are taken one at a time.
                using (var pipe = new NamedPipeServerStream(channelName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                }
                // args is a new list on each pass, so the posted call keeps its own arguments.
                // BeginInvoke returns at once and the loop goes back to waiting.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    ((ISingleInstanceApp)Application.Current).SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
