/*
 * Preset operations and the device category a preset payload targets. Both enums start at None = 0
 * and count by position, so SetBasePreset is 5 and FullPreset is 8.
 */
namespace ValriRex.Common.Commands.Presets
{
    public enum PresetCommandType
    {
        None = 0,
        Add,
        Remove,
        Update,
        SetCurrentPreset,
        SetBasePreset,
    }

    public enum PresetPayloadType
    {
        None = 0,
        Keyboard,
        Mouse,
        Headset,
        Microphone,
        Mousepad,
        Memory,
        Composite,
        FullPreset
    }


}
