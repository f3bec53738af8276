/*
 * A keyboard device object that always reports itself opened, takes its DeviceID from ID wrapped
 * in braces, and does nothing when asked to switch LEDs off or set lighting.
 */
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices.Keyboard.Origins65;

namespace ValriRex.Devices.Keyboard
{
    public class VirtualKeyboard : SelviTecKeyboardDevice
    {
        public override bool IsOpened => true;
        public VirtualKeyboard(SelviTecDeviceModel mode)
        {
            DeviceID = '{' + ID.ToString() + '}';
            Model = mode;
        }

        public override void SetAllLEDOff()
        {
        }

        public override void SetLightings(IList<KeyMap> keys)
        {

        }

    }
}
