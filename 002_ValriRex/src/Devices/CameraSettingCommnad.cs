/*
 * Applies one camera setting to a UVC device. The device with DeviceId is looked up, Target
 * decides whether the first argument is a camera-control or a video-processing property, and the
 * second argument is the value passed to SetValue.
 */
using ValriRex.Common.Commands.Devices;
using ValriRex.Devices.UVC.DirectShow;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace ValriRex.Devices
{
    class CameraSettingCommnad : SelviTecDeviceCommand
    {
        protected override Task<ValueSet> RunAsync()
        {
            var device = SelviTecCenter.Center.FindDevice(DeviceId) as UVCDeviceBase;
            // If no device is found, or the device is not a UVCDeviceBase, nothing is set and the
            // base result is returned.
            if (device == null)
                return base.RunAsync();

            switch (Target)
            {
                case SelviTecDeviceCommandType.CameraValSetting:
                    device.SetValue((Win32API.CameraControlProperty)Args.ElementAt(0), (int)Args.ElementAt(1));
                    break;
                case SelviTecDeviceCommandType.VideoValSetting:
                    device.SetValue((Win32API.VideoProcAmpProperty)Args.ElementAt(0), (int)Args.ElementAt(1));
                    break;
                default:
                    break;
            }
            return base.RunAsync();
        }
    }
}
