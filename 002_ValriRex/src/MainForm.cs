using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ValriRex.Common;
using ValriRex.Common.Communication;
using ValriRex.Common.Native;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using ValriRex.Model;

namespace ValriRex
{
    /// <summary>
    /// The program's hidden window: it starts device detection, opens the channels to the UI app,
    /// takes the device arrival and removal messages, and watches the running processes for
    /// linked games and for the games the headsets have an EQ for.
    /// </summary>
    public class MainForm : Form
    {
        public const string LightsServiceName = "selvitec.ngenuity.service2";
        const int GameCheckInterval = 3000;

        public static MainForm CurrentForm { get; private set; }

        public IntPtr WindowHandle { get; private set; }

        System.Threading.Timer gameTimer;
        readonly object gameLock = new object();
        Dictionary<string, Guid> gamelinks = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        string linkedGame;
        bool headsetGameMonitoring;
        KnownGames knownGame = KnownGames.Unknown;

        public MainForm()
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            Text = "ValriRex";
        }

        /// <summary>
        /// The window is never shown; its handle is created on the first show.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
                Start();
            }
            base.SetVisibleCore(false);
        }

        void Start()
        {
            CurrentForm = this;
            WindowHandle = Handle;
            SelviTecCenter.Center.StartDeviceInitialization(Handle, Path.Combine(Utils.LocalFolder, "PublisherCache"));
            CommandsHandler.Connect();
            Task.Run(() =>
            {
                // The UI app may start after this program: retry until the command channel opens.
                while (!AppFunctions.Stopped && !ConnectionProvider.CurrentConnection.Open().Result)
                {
                    Thread.Sleep(1000);
                }
                ConnectionProvider.LightsConnection.Open(LightsServiceName).Wait();
            });
            UpdateGamelinks();
            gameTimer = new System.Threading.Timer(_ => CheckGames(), null, GameCheckInterval, GameCheckInterval);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Win32API.WM_DEVICECHANGE)
            {
                DeviceDetection.HandleMessage(m);
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            gameTimer?.Dispose();
            DeviceDetection.Stop();
            if (!AppFunctions.Stopped)
            {
                AppFunctions.Close();
            }
        }

        public void StartHeadsetGameMonitoring()
        {
            lock (gameLock)
            {
                headsetGameMonitoring = true;
                knownGame = KnownGames.Unknown;
            }
        }

        public void StopHeadsetGameMonitoring()
        {
            lock (gameLock)
            {
                headsetGameMonitoring = false;
            }
        }

        /// <summary>
        /// Reads the game links of every preset again: executable path to preset.
        /// </summary>
        public void UpdateGamelinks()
        {
            var links = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (var preset in Preset.Presets.ToList())
            {
                foreach (var link in preset.GameLinks.Where(l => !string.IsNullOrEmpty(l.Executable)))
                {
                    links[link.Executable] = preset.ID;
                }
            }
            lock (gameLock)
            {
                gamelinks = links;
            }
        }

        /// <summary>
        /// A linked game that starts activates its preset, and the previous one comes back when no
        /// linked game runs any more. With headset game monitoring on, a known game that starts
        /// or stops changes the headsets' game EQ.
        /// </summary>
        void CheckGames()
        {
            var running = new List<string>();
            foreach (var process in Process.GetProcesses())
            {
                var name = Utils.GetProcessName(process.Id);
                if (!string.IsNullOrEmpty(name))
                {
                    running.Add(name);
                }
            }

            string game;
            Guid presetId = Guid.Empty;
            KnownGames known;
            bool monitoring;
            lock (gameLock)
            {
                game = running.FirstOrDefault(gamelinks.ContainsKey);
                if (game != null)
                {
                    presetId = gamelinks[game];
                }
                known = running.Select(n => KnownGameUtil.CheckGame(Path.GetFileName(n))).FirstOrDefault(g => g != KnownGames.Unknown);
                monitoring = headsetGameMonitoring && known != knownGame;
                if (monitoring)
                {
                    knownGame = known;
                }
                if (string.Equals(game, linkedGame, StringComparison.OrdinalIgnoreCase))
                {
                    game = null;
                }
                else
                {
                    (game, linkedGame) = (game ?? linkedGame, game);
                }
            }

            if (game != null)
            {
                AppFunctions.ActivePreset(presetId, game);
            }
            if (monitoring)
            {
                AudioFunctions.NotifyKnownGameChanged(known);
            }
        }
    }
}
