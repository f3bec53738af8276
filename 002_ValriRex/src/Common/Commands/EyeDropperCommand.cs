namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Reply data for an eye dropper request; Color is a packed int.
    /// </summary>
    public class EyeDropperResponse
    {
        public EyeDropperResponseStatus Status { get; set; }
        public int Color { get; set; }
    }

    /// <summary>
    /// No RunAsync override here, so running this command sends no response.
    /// </summary>
    public class EyeDropperCommand : Command
    {
        public EyeDropperCommandTarget Target { get; set; }
    }
}
