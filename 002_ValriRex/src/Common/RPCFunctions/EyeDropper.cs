using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValriRex.Common.RPCFunctions
{
    /// <summary>
    /// Covers the screens with a still picture of them. A click raises ColorPicked with the colour
    /// under the pointer and closes the picker; Escape closes it without a colour.
    /// </summary>
    public class EyeDropper : Form
    {
        public event EventHandler<System.Drawing.Color> ColorPicked;

        private readonly Bitmap screen;

        public EyeDropper()
        {
            var bounds = SystemInformation.VirtualScreen;
            screen = new Bitmap(bounds.Width, bounds.Height);
            using (var graphics = Graphics.FromImage(screen))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            TopMost = true;
            ShowInTaskbar = false;
            Cursor = Cursors.Cross;
            BackgroundImage = screen;
            BackgroundImageLayout = ImageLayout.None;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ColorPicked?.Invoke(this, screen.GetPixel(e.X, e.Y));
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            BackgroundImage = null;
            screen.Dispose();
        }
    }
}
