/*
 * Mirrors a rectangle of the screen onto the key grid. Each frame it checks whether the monitor
 * layout differs from the stored configuration, and if it does it rebuilds and saves the
 * configuration. It then captures the configured monitor region and samples one pixel per grid
 * cell. A failed capture leaves the previous frame in place, which starts as all black. Sync mode
 * uses a fixed 120-frame cycle.
 */
using ValriRex.Common.Effects.MatrixConfigs.Commons;
using ValriRex.Common.Effects.MatrixConfigs.Devices;
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using ValriRex.Common.Monitors.Models;
using ValriRex.Devices;
using ValriRex.Model;
using System;
using System.Linq;
using Bitmap = System.Drawing.Bitmap;
using Color = ValriRex.Common.Color;
using Graphics = System.Drawing.Graphics;
using PixelFormat = System.Drawing.Imaging.PixelFormat;


namespace ValriRex.Effects.Matrix
{
    class ScreenMirror : MatrixEffectBase
    {
        private const int TOTAL_FRAMES = 120;
        /// <summary>
        /// Last good frame, returned again whenever a capture fails.
        /// </summary>
        protected Color[,] _previousFrames;

        public ScreenMirror(EffectItemBase item, int xAxisCount, int yAxisCount) : base(item, xAxisCount, yAxisCount)
        {
            _previousFrames = MatrixHelper.GetAllBlack(xAxisCount, yAxisCount);
        }

        internal override Color[,] Execute()
        {
            var deviceConfigs = (IDeviceConfigs)Item;
            var configs = deviceConfigs.GetConfigs();
            var mirrorConfig = (ScreenMirrorConfigs)configs;

            // A changed layout rebuilds the configuration around the monitor with the same device
            // path, saves the preset and asks the app to resync before capturing from the new
            // rectangle.
            if (IsMonitorChanged(mirrorConfig))
            {
                var currentMirror = SelviTecCenter.Center.AllMirrorInfo.FirstOrDefault(x => x.DevicePath == mirrorConfig.CurrentMirror.DevicePath);
                var currentConfigs = new ScreenMirrorConfigs(SelviTecCenter.Center.AllMirrorInfo, currentMirror);
                deviceConfigs.UpdateConfigs(currentConfigs);
                mirrorConfig = currentConfigs;
                Preset.CurrentPreset.Save();
                Common.Communication.CommandTransporter.SendCommandAsync(new Common.Commands.AppCommand { CommandType = Common.Commands.AppCommandType.RequestUWP_SyncScreenMirror });
            }


            var mirrorSize = mirrorConfig.CurrentMirror.Mirror;
            var colors = this.CaptureColors(mirrorSize, mirrorConfig.VividRate);
            if (colors is not null)
            {
                _previousFrames = colors;
            }
            return _previousFrames;
        }

        /// <summary>
        /// Reports a change when the monitor count differs, or when any current monitor is missing
        /// from the stored list by device path or differs in primary flag, position or size. When
        /// no monitor information is available it reports no change.
        /// </summary>
        private bool IsMonitorChanged(ScreenMirrorConfigs mirrorConfig)
        {
            var result = false;
            if (SelviTecCenter.Center.AllMirrorInfo is not null)
            {
                if (SelviTecCenter.Center.AllMirrorInfo.Count != mirrorConfig.AllMirrors.Count)
                {
                    result = true;
                }
                else
                {
                    foreach (var mirror in SelviTecCenter.Center.AllMirrorInfo)
                    {
                        var configMirror = mirrorConfig.AllMirrors.FirstOrDefault(x => x.DevicePath == mirror.DevicePath);
                        if (configMirror is null ||
                            configMirror.IsPrimary != mirror.IsPrimary ||
                            configMirror.Mirror.X != mirror.Mirror.X ||
                            configMirror.Mirror.Y != mirror.Mirror.Y ||
                            configMirror.Mirror.Width != mirror.Mirror.Width ||
                            configMirror.Mirror.Height != mirror.Mirror.Height)
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        protected Color[,] CaptureColors(MirrorRange mirrorSize, int vividRate)
        {
            // The bitmap has the size of the mirror rectangle, so the screen copy lands at its
            // origin.
            using (Bitmap myImage = new Bitmap(mirrorSize.Width, mirrorSize.Height, PixelFormat.Format32bppArgb))
            {
                // Any exception while copying or sampling yields null, and the caller keeps its
                // previous frame.
                try
                {
                    using (Graphics g = Graphics.FromImage(myImage))
                    {
                        g.CopyFromScreen(mirrorSize.X, mirrorSize.Y, 0, 0, new System.Drawing.Size(mirrorSize.Width, mirrorSize.Height));
                    }
                    return this.GetMatrixColors(myImage, vividRate);
                }
                catch
                {
                    return null;
                }
            }
        }

        private Color[,] GetMatrixColors(Bitmap image, int vividRate)
        {
            Color[,] result = new Color[_yAxisCount, _xAxisCount];

            // Cell size is computed with integer division before widening, so it is truncated: a
            // 1000-pixel width over 24 columns gives 41, not 41.67.
            double width = image.Width / _xAxisCount;
            double height = image.Height / _yAxisCount;

            double halfOfWidth = width / 2;
            double halfOfHeight = height / 2;

            for (int row = 0; row < _yAxisCount; row++)
            {
                for (int col = 0; col < _xAxisCount; col++)
                {
                    // Samples the centre pixel of each cell; with cells of 80 by 180 pixels, cell
                    // (row 0, column 0) reads pixel (40, 90).
                    var x = (int)(col * width + halfOfWidth);
                    var y = (int)(row * height + halfOfHeight);

                    var c = image.GetPixel(x, y);
                    result[row, col] = Color.FromRGB(c.R, c.G, c.B);
                    // A positive vivid rate adjusts the sampled colour; 0 leaves it as captured.
                    if (vividRate > 0)
                    {
                        result[row, col].ColorVivid(vividRate);
                    }
                }
            }

            return result;
        }

        internal override int GetTotalFrames()
        {
            return TOTAL_FRAMES;
        }

    }
}
