/*
 * A mouse device object that writes to no hardware. It always reports itself opened and lays out
 * LED key positions for the Raid or Surge model. It then hands the model to the effect engine,
 * starts it and marks itself connected. Its LED methods are empty, so any effect output stays in
 * the program.
 */
using ValriRex.Common;
using ValriRex.Common.Devices;
using System.Collections.Generic;

namespace ValriRex.Devices.Mouse
{
    public class VirtualMouse : SelviTecMouseDevice
    {
        /// <summary>
        /// Model is set first because the key setup and Engine.DeviceModel both depend on it; any
        /// other model gets no keys added by this constructor.
        /// </summary>
        public VirtualMouse(SelviTecDeviceModel mode)
        {
            Model = mode;
            if(Model == SelviTecDeviceModel.MousePulsefireRaid)
            {
                SetupRaidKeys();
            }

            if (Model == SelviTecDeviceModel.MousePulsefireSurge)
            {
                SetupSurgeKeys();
            }

            // The engine must know the model before StartEffectEngine runs, and Connected is set
            // only once the engine has started.
            Engine.DeviceModel = Model;
            StartEffectEngine();
            Connected = true;
        }

        public override bool IsOpened => true;

        /// <summary>
        /// Surge has 33 entries. TopLed1 has its own rectangle, and TopLed2 to TopLed32 share one
        /// rectangle, with the fifth argument counting 1 to 31. TopLogo has a fifth argument of 0
        /// and is the only entry with a sixth argument of 1.
        /// </summary>
        private void SetupSurgeKeys()
        {
            Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 29, 24, 49, 0, 0));

            Keys.Add(new KeyMap(KeyCode.TopLed2, 410, 223, 56, 30, 1, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed3, 410, 223, 56, 30, 2, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed4, 410, 223, 56, 30, 3, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed5, 410, 223, 56, 30, 4, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed6, 410, 223, 56, 30, 5, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed7, 410, 223, 56, 30, 6, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed8, 410, 223, 56, 30, 7, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed9, 410, 223, 56, 30, 8, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed10, 410, 223, 56, 30, 9, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed11, 410, 223, 56, 30, 10, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed12, 410, 223, 56, 30, 11, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed13, 410, 223, 56, 30, 12, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed14, 410, 223, 56, 30, 13, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed15, 410, 223, 56, 30, 14, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed16, 410, 223, 56, 30, 15, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed17, 410, 223, 56, 30, 16, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed18, 410, 223, 56, 30, 17, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed19, 410, 223, 56, 30, 18, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed20, 410, 223, 56, 30, 19, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed21, 410, 223, 56, 30, 20, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed22, 410, 223, 56, 30, 21, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed23, 410, 223, 56, 30, 22, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed24, 410, 223, 56, 30, 23, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed25, 410, 223, 56, 30, 24, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed26, 410, 223, 56, 30, 25, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed27, 410, 223, 56, 30, 26, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed28, 410, 223, 56, 30, 27, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed29, 410, 223, 56, 30, 28, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed30, 410, 223, 56, 30, 29, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed31, 410, 223, 56, 30, 30, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed32, 410, 223, 56, 30, 31, 0));

            Keys.Add(new KeyMap(KeyCode.TopLogo, 409, 211, 60, 37, 0, 1));
        }
        /// <summary>
        /// Raid has only two entries, TopLed1 and TopLogo, with fifth arguments 0 and 1 and a sixth
        /// argument of 0 for both; the logo uses the rectangle Surge's LEDs share.
        /// </summary>
        private void SetupRaidKeys()
        {
            Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 29, 24, 49, 0, 0));
            Keys.Add(new KeyMap(KeyCode.TopLogo, 410, 223, 56, 30, 1, 0));
        }

        /// <summary>
        /// This method and SetLightings are empty, so LED requests are accepted and do nothing.
        /// </summary>
        public override void SetAllLEDOff()
        {
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
        }
    }
}
