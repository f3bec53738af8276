/*
 * Wraps a single source key, which is a keyboard key, a mouse button or a mouse wheel, and turns
 * it into protocol bytes. Each constructor sets exactly one of three nullable fields, and the
 * getters test them in keyboard, mouse, wheel order. GetTriggerActionByte puts a kind code in the
 * high four bits, 3 for keyboard, 1 for mouse and 2 for wheel, and the press action in the low
 * bits.
 */
using ValriRex.Devices.Universals.Models;
using ValriRex.Devices.Universals.Models.KeyAssigns;
using System;

namespace ValriRex.Devices.Universals.Commoms
{

    class PhysicalTrigger
    {
        private readonly KeyboardKeyCodes? _keyboardCodes;
        private readonly MouseKeyCodes? _mouseCodes;
        private readonly MouseWheels? _mouseWheel;
        public PhysicalTrigger(KeyboardKeyCodes keyboardCodes)
        {
            _keyboardCodes = keyboardCodes;
        }
        public PhysicalTrigger(MouseKeyCodes mouseCodes)
        {
            _mouseCodes = mouseCodes;
        }
        public PhysicalTrigger(MouseWheels mouseWheel)
        {
            _mouseWheel = mouseWheel;
        }
        /// <summary>
        /// 获取物理源按键键值
        /// </summary>
        /// <returns></returns>
        public byte GetSourceKeyByte()
        {
            // The raw code is returned without its kind, so keyboard and mouse codes with the same
            // number give the same byte.
            if (_keyboardCodes != null) return (byte)_keyboardCodes;
            if (_mouseCodes != null) return (byte)_mouseCodes;
            if (_mouseWheel != null) return (byte)_mouseWheel;
            throw new ArgumentNullException("No assign the physical keys(KeyboardDestinationKeyCodes or MouseDestinationKeyCodes )");
        }
        /// <summary>
        /// 获取物理源按键的Action
        /// </summary>
        /// <param name="pressAction"></param>
        /// <returns></returns>
        public byte GetTriggerActionByte(PressActions pressAction)
        {
            // Example: a keyboard trigger with press action value 2 gives (3 << 4) | 2 = 0x32;
            // press action values must stay within 0 to 15 to leave the kind bits intact.
            if (_keyboardCodes != null) return (byte)((0b0011 << 4) | (byte)pressAction);
            if (_mouseCodes != null) return (byte)((0b0001 << 4) | (byte)pressAction);
            if (_mouseWheel != null) return (byte)((0b0010 << 4) | (byte)pressAction);
            throw new ArgumentNullException("No assign the physical keys(KeyboardDestinationKeyCodes or MouseDestinationKeyCodes )");
        }
        /// <summary>
        /// Lets callers tell a wheel trigger apart, which the source key byte alone does not show.
        /// </summary>
        public bool IsMouseWheel()
        {
            return _mouseWheel != null;
        }

    }
}
