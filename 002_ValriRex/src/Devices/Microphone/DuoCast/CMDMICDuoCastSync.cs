using ValriRex.Common;
using System;
using System.Collections.Generic;

namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Stores an animation on the lights controller so it plays without the program: a begin
    /// report (frame count little-endian, interval in ms), then the frames, 10 per report (2 LEDs
    /// of R G B each, 60 bytes), then an end report. Progress goes to Handler in thousandths.
    /// </summary>
    public class CMDMICDuoCastSync : CMDMICDuoCastCommandBase
    {
        private const int FramesPerReport = 10;

        private readonly Color[][] _frames;

        public CMDMICDuoCastSync(Color[][] frames)
        {
            _frames = frames;
        }

        public byte Interval { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            int reports = (_frames.Length + FramesPerReport - 1) / FramesPerReport;
            int total = reports + 2;
            int sent = 0;

            if (!SendLights(device, LightsSyncBegin, (byte)_frames.Length, (byte)(_frames.Length >> 8), Interval))
            {
                return;
            }
            Handler?.Invoke(this, (int)(++sent * 1000f / total));

            for (int r = 0; r < reports; r++)
            {
                var payload = new List<byte> { (byte)r, (byte)(r >> 8) };
                for (int f = r * FramesPerReport; f < Math.Min(_frames.Length, (r + 1) * FramesPerReport); f++)
                {
                    for (int led = 0; led < 2; led++)
                    {
                        var c = _frames[f][led];
                        payload.Add(c?.R ?? 0);
                        payload.Add(c?.G ?? 0);
                        payload.Add(c?.B ?? 0);
                    }
                }
                SendLights(device, LightsSyncFrame, payload.ToArray());
                Handler?.Invoke(this, (int)(++sent * 1000f / total));
            }

            SendLights(device, LightsSyncEnd);
            Handler?.Invoke(this, (int)(++sent * 1000f / total));
        }
    }
}
