/*
 * A KeyMap entry that also records a mouse button.
 */
namespace ValriRex.Common
{
	public class MouseMap : KeyMap
	{
		public MouseButton MouseButton { get; set; }
	}
}
