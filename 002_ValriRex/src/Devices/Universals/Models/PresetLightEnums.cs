namespace ValriRex.Devices.Universals.Models
{
    /// <summary>
    /// These enums are byte-backed and numbered from 0 in declaration order, so reordering changes
    /// the stored values.
    /// </summary>
    public enum PresetLightModes : byte
    {
        FrameLightingMode,
    }

    public enum PresetLightDirections : byte
    {
        None,
    }

    public enum PresetLightLevelColorTypes : byte
    {
        Level1,
        Level2,
        Random,
    }

    public enum PresetLightTriggerEffects : byte
    {
        TriggerMode,
    }
}
