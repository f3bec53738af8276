using System.Threading.Tasks;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// A device driven by the universal command set.
    /// </summary>
    public interface IUniversalDevice
    {
        Task<DeviceInforPayload> GetDeviceInformationAsync();

        DeviceInforPayload GetDeviceInformation();

        void StopAllEngines();
    }
}
