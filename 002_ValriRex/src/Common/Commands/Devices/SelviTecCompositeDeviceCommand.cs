using ValriRex.Common.Communication;
using ValriRex.Devices;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Commands.Devices
{
    public class SelviTecCompositeDeviceCommand : Command
    {
        public SelviTecCompositeDeviceCommandType CommandType { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// The base type has no arguments. CreateCompositeDevice needs the two-argument subclass,
        /// since ElementAt on fewer elements throws, and ExecuteAsync then only logs.
        /// </summary>
        public virtual IEnumerable<object> Args { get { yield break; } }

        protected override Task<ValueSet> RunAsync()
        {
            var center = SelviTecCenter.Center;

            switch (CommandType)
            {
                case SelviTecCompositeDeviceCommandType.CreateCompositeDevice:
                    // Both arguments must be strings or null, or the cast throws.
                    var device = center.CreateCompositeDevice((string)Args.ElementAt(0), (string)Args.ElementAt(1));
                    // An empty string is the reply when no device was created.
                    return Task.FromResult((device == null ? string.Empty : device.DeviceID).Serialize());
                case SelviTecCompositeDeviceCommandType.DismissCompositeDevice:
                    center.DismissCompositeDevice();
                    break;
            }

            return base.RunAsync();
        }
    }

    public class SelviTecCompositeDeviceCommand<T1> : SelviTecCompositeDeviceCommand
    {
        public T1 Arg1 { get; set; }

        public override IEnumerable<object> Args { get { yield return Arg1; } }
    }

    public class SelviTecCompositeDeviceCommand<T1, T2> : SelviTecCompositeDeviceCommand<T1>
    {
        public T2 Arg2 { get; set; }
        public override IEnumerable<object> Args
        {
            get
            {
                // Appends Arg2 after Arg1, so the order is Arg1 then Arg2.
                return base.Args.Concat(Enumerable.Repeat<object>(Arg2, 1));
            }
        }
    }
}
