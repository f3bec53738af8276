/*
 * Polls the Wi-Fi interfaces every five seconds on a background thread by running netsh wlan show
 * interfaces and parsing its text. Each poll that finds at least one interface raises
 * OnWifiInfoUpdated with one WifiInterfaceInfo per interface, on the monitor thread. Start and
 * Stop share _isRequestStop, which the loop checks under _lock at the top of each pass, and Stop
 * waits for the thread to exit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValriRexGeneralHelper.Models.Monitors;

namespace ValriRexGeneralHelper.Monitors
{
    public class WiFiInterfaceMonitor
    {
        public delegate void WifiMonitorEventHandler(List<WifiInterfaceInfo> infos);
        public event WifiMonitorEventHandler OnWifiInfoUpdated;
        /// <summary>
        /// Delay in milliseconds between polls, including after a poll that finds no adapter.
        /// </summary>
        const int MONITOR_PERIOD = 5000;

        private Object _lock = new Object();

        private Thread _monitorThread = null;
        /// <summary>
        /// Set by Stop and read by the monitor loop, both under _lock.
        /// </summary>
        private bool _isRequestStop = false;

        /// <summary>
        /// Any running monitor is stopped first, so at most one thread polls at a time.
        /// </summary>
        public void Start()
        {
            if (_monitorThread != null)
            {
                Stop();
            }
            _monitorThread = new Thread(WifiChannelMonitorProc);
            _monitorThread.Start();
        }

        /// <summary>
        /// Expects Start to have run. Join can block for up to one poll plus MONITOR_PERIOD, since
        /// the flag is only read at the top of the loop; the flag is then cleared so Start can run
        /// again.
        /// </summary>
        public void Stop() 
        {
            lock(_lock)
            {
                _isRequestStop = true;
            }
            _monitorThread.Join();
            _isRequestStop = false;
            _monitorThread = null;
        }

        private void WifiChannelMonitorProc() 
        {
            while (true)
            {
                lock (_lock)
                {
                    if (_isRequestStop)
                    {
                        break;
                    }
                }

                try
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = "C:\\Windows\\System32\\cmd.exe"; 
                    process.StartInfo.Arguments = "/c chcp 936 & netsh wlan show interfaces";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();

                    // All output is read before WaitForExit, so the child does not block on a full
                    // pipe while this thread waits.
                    string output = process.StandardOutput.ReadToEnd();
                    // Blank lines separate blocks of netsh output; only blocks holding Name,
                    // Description, GUID and Physical address lines are treated as interfaces.
                    string[] interfaceStrings = output.Split(new[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    process.WaitForExit();

                    var allInterfaceStrings = new List<string>();
                    foreach (var item in interfaceStrings)
                    {
                        if (item.Contains("Name") && item.Contains("Description") && item.Contains("GUID") && item.Contains("Physical address"))
                        {
                            allInterfaceStrings.Add(item);
                        }
                    }

                    if (allInterfaceStrings.Count == 0)
                    {
                        Console.WriteLine("No Wi-Fi adapter found.");
                        Thread.Sleep(MONITOR_PERIOD);
                        continue;
                    }

                    var infos = new List<WifiInterfaceInfo>();
                    foreach (var interfaceString in allInterfaceStrings)
                    {
                        var additionalInfo = new WifiInterfaceInfo();
                        // Each line is matched in the order Name, Description, State, Band,
                        // Channel and takes the text after the first colon; for example "Channel :
                        // 6" gives 6. A non-numeric channel makes int.Parse throw, dropping the
                        // whole poll into the catch below.
                        string[] lines = interfaceString.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                        {
                            if (line.Contains("Name"))
                            {
                                additionalInfo.Name = line.Split(':')[1].Trim();
                            }
                            else if (line.Contains("Description"))
                            {
                                additionalInfo.Description = line.Split(':')[1].Trim();
                            }
                            else if (line.Contains("State"))
                            {
                                additionalInfo.State = line.Split(':')[1].Trim();
                            }
                            else if (line.Contains("Band"))
                            {
                                additionalInfo.Band = line.Split(':')[1].Trim();
                            }
                            else if (line.Contains("Channel"))
                            {
                                additionalInfo.Channel = int.Parse(line.Split(':')[1].Trim());
                            }
                        }

                        infos.Add(additionalInfo);
                    }

                    GC.Collect();
                    // Handlers run on this monitor thread.
                    OnWifiInfoUpdated?.Invoke(infos);
                }
                catch (Exception e)
                {
                    // Errors are written out and the loop goes on after the usual wait.
                    Console.WriteLine(e.ToString());
                }

                Thread.Sleep(MONITOR_PERIOD);
            }


        }
    }
}
