using ValriRex.Common.Commands;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Command objects for working with UWP's Colorpicker.
    /// </summary>
    public enum EyeDropperCommandTarget
    {
        Show,

        GetColor
    }

    /// <summary>
    /// Cancelled is 0, so an unset status reads as Cancelled.
    /// </summary>
    public enum EyeDropperResponseStatus
    {
        Cancelled,

        InProgress,

        Selected,
    }
}
