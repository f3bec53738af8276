using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValriRex.VideoCaptureForms
{
    /// <summary>
    /// A dimmed cover over the screens. Dragging with the left button marks the area and
    /// raises RecordStarting with it in screen coordinates; the next click or Enter ends the
    /// recording with RecordCompleted(true). Escape ends with RecordCompleted(false) when nothing
    /// was recorded, and with true otherwise.
    /// </summary>
    public class CaptureForm : Form
    {
        public event Action<Rectangle> RecordStarting;

        public event Action<bool> RecordCompleted;

        private Point? dragStart;
        private Rectangle area;
        private bool recording;

        public CaptureForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = SystemInformation.VirtualScreen;
            TopMost = true;
            ShowInTaskbar = false;
            Cursor = Cursors.Cross;
            BackColor = Color.Black;
            TransparencyKey = Color.Magenta;
            Opacity = 0.4;
            DoubleBuffered = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (recording)
            {
                Finish(true);
            }
            else if (e.Button == MouseButtons.Left)
            {
                dragStart = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragStart.HasValue)
            {
                var start = dragStart.Value;
                area = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragStart.HasValue)
            {
                return;
            }
            dragStart = null;
            // A click without a drag marks no area.
            if (area.Width > 0 && area.Height > 0)
            {
                recording = true;
                RecordStarting?.Invoke(new Rectangle(PointToScreen(area.Location), area.Size));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter && recording)
            {
                Finish(true);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Finish(recording);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The marked area is left clear, so the recorded frames do not show the cover.
            using (var brush = new SolidBrush(TransparencyKey))
            {
                e.Graphics.FillRectangle(brush, area);
            }
            using (var pen = new Pen(recording ? Color.Red : Color.White, 2))
            {
                e.Graphics.DrawRectangle(pen, area);
            }
        }

        private void Finish(bool recorded)
        {
            recording = false;
            Close();
            RecordCompleted?.Invoke(recorded);
        }
    }
}
