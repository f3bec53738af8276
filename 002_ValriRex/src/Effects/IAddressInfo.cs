using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects
{
    /// <summary>
    /// An object that addresses lightings of a device.
    /// </summary>
    public interface IAddressInfo
    {
        IReadOnlyList<LightingItem> Lightings { get; }
    }
}
