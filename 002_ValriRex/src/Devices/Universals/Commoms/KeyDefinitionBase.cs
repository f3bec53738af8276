/*
 * Builds the 4-byte records that describe what a physical key is mapped to. Each subclass passes
 * its destination function and a PhysicalTrigger to the base constructor; InitFuntionBuffers puts
 * the function in byte 0 and the trigger's source key in byte 1. GetBuffers then fills bytes 2 and
 * 3 by kind: mouse code and section, keyboard code, consumer code and its second byte, extra code,
 * or nothing for Default. Both fields are readonly, so a definition's bytes are fixed once it is
 * constructed.
 */
using ValriRex.Devices.Universals.Models.KeyAssigns;

namespace ValriRex.Devices.Universals.Commoms
{
    abstract class KeyDefinitionBase
    {
        public readonly KeyDestinationFunction _keyFuntion;
        public readonly PhysicalTrigger _sourceKeyCode;
        public KeyDefinitionBase(KeyDestinationFunction keyFuntion, PhysicalTrigger sourceKeyCode)
        {
            _sourceKeyCode = sourceKeyCode;
            _keyFuntion = keyFuntion;
        }
        /// <summary>
        /// Returns a new array on every call, so subclasses can write bytes 2 and 3 without
        /// affecting other results; the layout is {function, source key, 0, 0}.
        /// </summary>
        protected byte[] InitFuntionBuffers()
        {
            // A null trigger throws NullReferenceException here.
            return new byte[4] { (byte)_keyFuntion, _sourceKeyCode.GetSourceKeyByte(), 0, 0 };
        }
        public abstract byte[] GetBuffers();
    }

    class DefaultDefinition : KeyDefinitionBase
    {
        public DefaultDefinition(PhysicalTrigger sourceKeyCode) : base(KeyDestinationFunction.Default, sourceKeyCode)
        {

        }

        /// <summary>
        /// Bytes 2 and 3 stay 0.
        /// </summary>
        public override byte[] GetBuffers()
        {
            return InitFuntionBuffers();
        }
    }
    class MouseDefinition : KeyDefinitionBase
    {
        public readonly MouseKeyCodes _destinationKeyCode;
        public readonly MouseSection _section;
        internal MouseDefinition(PhysicalTrigger sourceKeyCode, MouseKeyCodes destinationKeyCode, MouseSection section) : base(KeyDestinationFunction.Mouse, sourceKeyCode)
        {
            _destinationKeyCode = destinationKeyCode;
            _section = section;
        }

        /// <summary>
        /// Byte 2 carries the mouse code and byte 3 the section, each cast down to one byte.
        /// </summary>
        public override byte[] GetBuffers()
        {
            var functions = InitFuntionBuffers();
            functions[2] = (byte)_destinationKeyCode;
            functions[3] = (byte)_section;
            return functions;
        }
    }
    class KeyboardDefinition : KeyDefinitionBase
    {
        public readonly KeyboardKeyCodes _destinationKeyCode;

        internal KeyboardDefinition(PhysicalTrigger sourceKeyCode, KeyboardKeyCodes destinationKeyCode) : base(KeyDestinationFunction.Keyboard, sourceKeyCode)
        {
            _destinationKeyCode = destinationKeyCode;
        }

        /// <summary>
        /// Byte 3 stays 0.
        /// </summary>
        public override byte[] GetBuffers()
        {
            var functions = InitFuntionBuffers();
            functions[2] = (byte)_destinationKeyCode;
            return functions;
        }

    }
    class ConsumerDefinition : KeyDefinitionBase
    {
        public readonly ConsumerKeyCodes _destinationKeyCode;
        internal ConsumerDefinition(PhysicalTrigger sourceKeyCode, ConsumerKeyCodes destinationKeyCode) : base(KeyDestinationFunction.ConsumerKey, sourceKeyCode)
        {
            _destinationKeyCode = destinationKeyCode;
        }

        /// <summary>
        /// Both bytes come from ToBytes, so byte 3 follows the consumer key table there.
        /// </summary>
        public override byte[] GetBuffers()
        {
            var functions = InitFuntionBuffers();
            var buffers = _destinationKeyCode.ToBytes();
            functions[2] = buffers.Item1;
            functions[3] = buffers.Item2;
            return functions;
        }

    }
    class ExtraDefinition : KeyDefinitionBase
    {
        public readonly ExtraKeyCodes _destinationKeyCode;
        internal ExtraDefinition(PhysicalTrigger sourceKeyCode, ExtraKeyCodes destinationKeyCode) : base(KeyDestinationFunction.Extra, sourceKeyCode)
        {
            _destinationKeyCode = destinationKeyCode;
        }

        /// <summary>
        /// Byte 3 stays 0.
        /// </summary>
        public override byte[] GetBuffers()
        {
            var functions = InitFuntionBuffers();
            functions[2] = (byte)_destinationKeyCode;
            return functions;
        }
    }
}
