namespace ValriRex.Model
{
    public enum MacroType
    {
        /// <summary>
        /// Keyboard is 0, so an unset MacroType reads as Keyboard.
        /// </summary>
        Keyboard,
        Mouse
    }
}
