/*
 * Writes timestamped log messages to a file from one background thread. The single instance starts
 * that thread when the class is first used. The static Write and WriteLine calls record the
 * caller's file and line, queue the message and signal an event, and the thread drains the queue
 * into a new file under Utils.LocalFolder/Logs. StopLogging ends the loop, after which the thread
 * appends a stop message and closes the file.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace ValriRex.Common
{
	public class Logger
    {
		private static readonly Logger instance = new Logger();
        /// <summary>
        /// Static and set only by StopLogging; the writer thread checks it after each drain.
        /// </summary>
        private static bool stopped = false;
        public string LogPath { get; set; }

        private readonly ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        private readonly ConcurrentQueue<LogMessage> queue = new ConcurrentQueue<LogMessage>();

        private class LogMessage
        {
            public object Info { get; }
            public DateTime DateTime { get; }
            public bool HasNewLine { get; }
            public string File { get; }
            public int Line { get; }

            public LogMessage(object info, DateTime dateTime, bool hasNewLine, string file, int line)
            {
                Info = info;
                DateTime = dateTime;
                HasNewLine = hasNewLine;
                File = file;
                Line = line;
            }

            public override string ToString()
            {
                return ToString(true);
            }

            public string ToString(bool complete, bool fullFilePath = false)
            {
                string res = complete ? $"{DateTime:yyyy-MM-dd HH:mm:ss.fff} (file: {(fullFilePath ? File : Path.GetFileName(File))}; line: {Line}): {Info}" : Info.ToString();
                if (HasNewLine) res += Environment.NewLine;
                return res;
            }
        }

        private Logger()
        {
            Run();
        }

        public static void Write(object info, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            instance.Write(new LogMessage(info, DateTime.Now, false, file, line));
        }

        public static void WriteLine(object info, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            instance.Write(new LogMessage(info, DateTime.Now, true, file, line));
        }

        /// <summary>
        /// Messages with null Info are dropped without signalling.
        /// </summary>
        private void Write(LogMessage msg)
        {
            if (msg.Info != null)
            {
                queue.Enqueue(msg);
                manualResetEvent.Set();
            }
        }

        private void Run()
        {
            Thread trd = new Thread(() =>
            {
                var currentProcess = Process.GetCurrentProcess();
                string dllFileName = Path.GetFileNameWithoutExtension(currentProcess.MainModule.ModuleName);
                dllFileName += ".win32";
                string logsPath = Path.Combine(Utils.LocalFolder, "Logs");
                if (!Directory.Exists(logsPath)) Directory.CreateDirectory(logsPath);
                // The file name joins the main module name, ".win32" and the start time to the
                // second; OpenOrCreate with the position moved to the end appends if that name
                // already exists.
                string path = Path.Combine(logsPath, $"{dllFileName}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
                // LogPath is assigned on the writer thread, so it is null until that thread
                // reaches here.
                LogPath = path;
                // Tracks whether the previous message ended its line, and only then does the next
                // one get the date, file and line prefix: Write("a") then WriteLine("b") gives one
                // prefixed line ending in ": ab".
                bool hasNewLine = true; // first line
                using (FileStream fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    fs.Position = fs.Length;
                    while (!stopped)
                    {
                        manualResetEvent.WaitOne();
                        // Reset comes before draining, so a message queued during the drain sets
                        // the event again and is picked up on the next pass.
                        manualResetEvent.Reset();
                        while (queue.TryDequeue(out var msg))
                        {
                            string str = msg.ToString(hasNewLine);
                            byte[] buffer = new UTF8Encoding(true).GetBytes(str);
                            fs.Write(buffer, 0, buffer.Length);
                            fs.Flush();
                            hasNewLine = msg.HasNewLine;
                        }
                    }
                    string dispose = new LogMessage("Logger stopped!", DateTime.Now, false, null, 0).ToString();
                    byte[] disposeBuffer = Encoding.UTF8.GetBytes(dispose);
                    fs.Write(disposeBuffer, 0, disposeBuffer.Length);
                    fs.Flush();
                }
            });
            // As a background thread it does not keep the process alive.
            trd.IsBackground = true;
            trd.Start();
        }

        public static void StopLogging()
        {
            stopped = true;
            instance?.manualResetEvent.Set();
        }
    }
}
