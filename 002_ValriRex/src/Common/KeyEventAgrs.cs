/*
 * Pairs a key code with an integer state for one key event.
 */
namespace ValriRex.Common
{
	public class KeyEventAgrs
	{
		public KeyCode KeyCode { get; set; }

		public int State { get; set; }

		public KeyEventAgrs(KeyCode key, int state)
		{
			KeyCode = key;
			State = state;
		}
	}
}
