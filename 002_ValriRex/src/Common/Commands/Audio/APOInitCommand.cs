using Libs.NGeniousAudio.Toolbox;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;

namespace ValriRex.Common.Commands.Audio
{
	/// <summary>
	/// Holds only request data and does not override RunAsync.
	/// </summary>
	public class APOInitCommand : Command
	{
		public string DeviceId { get; set; }
		public ushort ProductID { get; set; }
		public string DriverPath { get; set; }
	}
}
