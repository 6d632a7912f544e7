// Stands in for the XDMessaging library: XDListener and XDBroadcast carry text messages between
// processes on named channels, with only the members that the dashboard calls.
//
// The mechanism is a folder per channel under the temporary folder (XDMessaging/<channel>). Each
// registered listener owns a subfolder named "<process id>-<guid>"; a sender writes one file per
// message into the only listener's subfolder and waits until the listener has taken it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace XDMessaging
{
    public class DataGram
    {
        public DataGram(string channel, string message)
        {
            Channel = channel;
            Message = message;
        }

        public string Channel { get; private set; }
        public string Message { get; private set; }
    }

    public class XDMessageEventArgs : EventArgs
    {
        public XDMessageEventArgs(DataGram dataGram)
        {
            DataGram = dataGram;
        }

        public DataGram DataGram { get; private set; }
    }

    public delegate void XDMessageHandler(object sender, XDMessageEventArgs e);

    internal static class ChannelFolder
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "XDMessaging"); //No I18N

        /// <summary>
        /// Channel names may hold characters that a folder name cannot, such as '\' and ':'.
        /// </summary>
        public static string For(string channel)
        {
            return Path.Combine(Root, Uri.EscapeDataString(channel));
        }
    }

    public class XDListener
    {
        private const int PollIntervalMs = 10;

        public event XDMessageHandler MessageReceived;

        /// <summary>
        /// Starts taking the messages sent to channel. They are raised in the order sent, on the
        /// caller's SynchronizationContext when it has one, else on the listener's own thread.
        /// </summary>
        public void RegisterChannel(string channel)
        {
            string inbox = Path.Combine(ChannelFolder.For(channel), Environment.ProcessId + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(inbox);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => DeleteFolder(inbox);

            SynchronizationContext context = SynchronizationContext.Current;
            Thread thread = new Thread(() => Listen(channel, inbox, context));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Listen(string channel, string inbox, SynchronizationContext context)
        {
            while (Directory.Exists(inbox))
            {
                string[] files = Directory.GetFiles(inbox, "*.msg");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string message;
                    try
                    {
                        message = Encoding.UTF8.GetString(File.ReadAllBytes(file));
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    XDMessageEventArgs args = new XDMessageEventArgs(new DataGram(channel, message));
                    if (context != null)
                        context.Post(state => Raise(args), null);
                    else
                        Raise(args);
                }
                Thread.Sleep(PollIntervalMs);
            }
        }

        private void Raise(XDMessageEventArgs args)
        {
            XDMessageHandler handler = MessageReceived;
            if (handler != null)
                handler(this, args);
        }

        internal static void DeleteFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public class XDBroadcast
    {
        private const int TimeoutMs = 5000;
        private static long sequence;

        /// <summary>
        /// Returns 1 when the message was delivered, -1 when nobody listens on the channel, -2 when
        /// more than one listener does, and 10 when the listener did not take it in time.
        /// </summary>
        public int SendToChannel(string channel, string message)
        {
            string[] listeners = LiveListeners(ChannelFolder.For(channel));
            if (listeners.Length == 0)
                return -1;
            if (listeners.Length > 1)
                return -2;

            // Names sort in the order sent: the time, then this process's own count.
            string name = string.Format("{0:D20}-{1:D10}-{2}", DateTime.UtcNow.Ticks, Interlocked.Increment(ref sequence), Environment.ProcessId);
            string path = Path.Combine(listeners[0], name + ".msg");
            string temporary = Path.Combine(listeners[0], name + ".tmp");
            try
            {
                File.WriteAllBytes(temporary, Encoding.UTF8.GetBytes(message));
                File.Move(temporary, path);
            }
            catch (IOException)
            {
                return -1;
            }

            Stopwatch waited = Stopwatch.StartNew();
            while (File.Exists(path))
            {
                if (waited.ElapsedMilliseconds > TimeoutMs)
                {
                    File.Delete(path);
                    return 10;
                }
                Thread.Sleep(2);
            }
            return 1;
        }

        /// <summary>
        /// The listener folders of the channel whose process still runs; the others are left
        /// behind by a process that ended without cleaning up, and are removed.
        /// </summary>
        private static string[] LiveListeners(string channelFolder)
        {
            if (!Directory.Exists(channelFolder))
                return new string[0];
            return Directory.GetDirectories(channelFolder).Where(folder =>
            {
                int processId;
                string owner = Path.GetFileName(folder).Split('-')[0];
                if (int.TryParse(owner, out processId) && IsRunning(processId))
                    return true;
                XDListener.DeleteFolder(folder);
                return false;
            }).ToArray();
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
