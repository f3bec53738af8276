// Stand-in for the UI app, the host of 002's app-service channels. It listens on
// 127.0.0.1:VALRIREX_APPSERVICE_PORT (default 47811) for the channels 002 opens (the command
// channel "selvitec.ngenuity.service1", the lights channel "selvitec.ngenuity.service2" and the
// data channel "selvitec.ngenuity.data"), prints every message it receives and answers each with
// an empty reply. Each line typed, or read from the file given as argument, is one message for
// the command channel: "<full type name><TAB><Content>", Content being the XML text that
// AppServiceExtensions.Serialize makes; the reply is printed. Empty lines and lines starting
// with '#' are skipped.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace UiHost
{
    static class Program
    {
        const string CommandChannel = "selvitec.ngenuity.service1";

        static readonly object consoleLock = new object();
        static AppServiceConnection commands;
        static readonly ManualResetEvent commandsOpen = new ManualResetEvent(false);

        static int Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("VALRIREX_APPSERVICE_PORT"), out var p) ? p : 47811;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Print($"listening on 127.0.0.1:{port}");
            new Thread(() => AcceptChannels(listener)) { IsBackground = true }.Start();

            if (args.Length > 0)
            {
                foreach (var line in File.ReadLines(args[0]))
                {
                    Send(line);
                }
            }
            string typed;
            while ((typed = Console.ReadLine()) != null)
            {
                Send(typed);
            }
            // With no more input the host stays up, serving the channels, until it is stopped.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void AcceptChannels(TcpListener listener)
        {
            while (true)
            {
                var connection = AppServiceConnection.Accept(listener, (sender, e) =>
                    Print($"[{sender.AppServiceName}] {Describe(e.Request.Message)}"));
                Print($"[{connection.AppServiceName}] open ({connection.PackageFamilyName})");
                connection.ServiceClosed += (sender, e) =>
                {
                    Print($"[{sender.AppServiceName}] closed");
                    if (sender == commands)
                    {
                        commands = null;
                        commandsOpen.Reset();
                    }
                };
                if (connection.AppServiceName == CommandChannel)
                {
                    commands = connection;
                    commandsOpen.Set();
                }
            }
        }

        static void Send(string line)
        {
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                return;
            var tab = line.IndexOf('\t');
            if (tab < 0)
            {
                Print("a message is <full type name><TAB><Content>");
                return;
            }
            commandsOpen.WaitOne();
            var message = new ValueSet { { "Type", line.Substring(0, tab) }, { "Content", line.Substring(tab + 1) } };
            var response = commands.SendMessageAsync(message).GetAwaiter().GetResult();
            Print($"reply {response.Status}: {Describe(response.Message)}");
        }

        static string Describe(ValueSet message)
        {
            if (message == null || message.Count == 0)
                return "(empty)";
            return string.Join(" ", message.Select(kv => $"{kv.Key}={Describe(kv.Value)}"));
        }

        static string Describe(object value)
        {
            if (value is byte[] bytes)
                return $"byte[{bytes.Length}] " + BitConverter.ToString(bytes.Take(64).ToArray());
            if (value is IEnumerable items && !(value is string))
                return "[" + string.Join(",", items.Cast<object>()) + "]";
            return value?.ToString() ?? "null";
        }

        static void Print(string text)
        {
            lock (consoleLock)
            {
                Console.WriteLine(text);
            }
        }
    }
}
