using ValriRex.Common.Monitors.Models;
using System;

namespace ValriRex.Devices.Monitors
{
    /// <summary>
    /// Both callbacks take a VCP code and a value and return an OsdValue. Only the second one also
    /// takes the password flag.
    /// </summary>
    public interface IColorStrategy
    {
        /// <summary>
        /// Get color mode via targeted color mode
        /// </summary>
        /// <param name="getCustomVCPCommands">According to input vcpCode and value of customRGB</param>
        /// <param name="getVCPCommands">According to input vcpCode, value and isPassword</param>
        /// <returns></returns>
        ColorModeConfig GetColorModeInfo(Func<uint, uint, OsdValue> getCustomVCPCommands,
            Func<uint, uint, bool, OsdValue> getVCPCommands);
    }
}
