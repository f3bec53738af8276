/*
 * Memory-module commands: None is 0, then 1 to 3 by position.
 */
namespace ValriRex.Common.Commands
{
    public enum MemoryCommandType
    {
        None = 0,
        GetMemoryStatus,
        ApplyDRAMEffects,
        UnloadMemoryModule

    }

}
