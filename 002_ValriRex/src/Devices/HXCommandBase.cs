/*
 * Base for device commands, carrying a delay, skip, force and lighting-reset flags, a profile byte
 * and a handler; Execute does nothing unless overridden.
 */
namespace ValriRex.Devices
{
    public abstract class HXCommandBase
    {
        public int Delay { get; set; }
        public bool Skip { get; set; }
        public byte ProfileID { get; set; }
        public bool ResetLighting { get; set; }
        public bool Force { get; set; }
        public HXCommandHandler Handler { get; set; }

        public virtual void Execute(SelviTecDevice device)
        {
        }
    }
}
