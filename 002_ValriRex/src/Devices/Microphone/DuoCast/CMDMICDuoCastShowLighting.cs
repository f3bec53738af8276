using ValriRex.Common;
using System.Linq;

namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Shows one colour on each of the two LEDs (top, then bottom), as R G B pairs.
    /// </summary>
    public class CMDMICDuoCastShowLighting : CMDMICDuoCastCommandBase
    {
        public Color[] Colors { get; } = new Color[2];

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendLights(device, LightsShow, Colors.SelectMany(o => o == null ? new byte[3] : new[] { o.R, o.G, o.B }).ToArray());
        }
    }
}
