namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Carries a memory request; this side sends no response when it runs.
    /// </summary>
    public class MemoryCommand : Command
    {
        public MemoryCommandType CommandType { get; set; }
        public object Parameter { get; set; }
    }
}
