/*
 * Applies the Gains list as EQ settings to the device found by DeviceId, and does nothing if no
 * device matches or it isn't a SelviTecHeadsetDevice; either way the base result is returned.
 */
using Windows.UI.Notifications;
using global::System.Threading.Tasks;
using global::Windows.Foundation.Collections;
using ValriRex.Model.Headset;
using Libs.NGeniousAudio.Toolbox;
using System.Collections.Generic;
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Audio
{
	public class ApplyEQCommand : Command
	{
		public string DeviceId { get; set; }
		public List<EQSetting> Gains { get; set; }
		protected override Task<ValueSet> RunAsync()
		{
			((SelviTecCenter.Center.FindDevice(DeviceId)) as SelviTecHeadsetDevice)?.ApplyEQSettings(Gains);
			return base.RunAsync();
		}
	}
}
