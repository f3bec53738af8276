/*
 * Declares an internal class with only an empty constructor and no effect logic.
 */
namespace ValriRex.Effects.Keyboard
{
	class KeyboardRoyalEffectImpl
	{
		public KeyboardRoyalEffectImpl()
		{
		}
	}
}
