// Stand-in for the Realtek audio service COM interfaces (CLSID 615AC66B-72C3-4DEB-8F22-19B372142787)
// that the DuoCast microphone talks to: an in-memory service. Support queries answer 1, a set command
// stores its input for the endpoint and index, and the matching get command (set code - 1) reads it
// back. Calls before AllowAccess are refused with E_ACCESSDENIED.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>The coclass interface, as COM interop declares it: `new DuoCastAudUService()` creates the class.</summary>
    [ComImport, Guid("615AC66B-72C3-4DEB-8F22-19B372142787"), CoClass(typeof(DuoCastAudUServiceClass))]
    public interface DuoCastAudUService
    {
        void AllowAccess(int key);
        int ServiceCommandIntWithIndex(string endpointId, uint command, int index, int input, out int output);
    }

    /// <summary>Callbacks of the service, implemented by the microphone.</summary>
    public interface DuoCastServiceCOMNotification
    {
        void OnAudioDeviceEvent([In][MarshalAs(UnmanagedType.LPWStr)] string szPath, [In] uint nCommand);
        void OnServiceEvent([In] uint nCommand);
    }

    public class DuoCastAudUServiceClass : DuoCastAudUService
    {
        private const int S_OK = 0;
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);

        private static readonly HashSet<uint> SupportQueries = new HashSet<uint>
        {
            0x10000220, 0x10000221, 0x10000225, 0x1000022c, 0x20000008,
        };

        private static readonly HashSet<uint> Setters = new HashSet<uint>
        {
            0x10000223, 0x10000227, 0x10000229, 0x1000022b, 0x1000022e,
        };

        private readonly Dictionary<string, int> _values = new Dictionary<string, int>();
        private bool _allowed;

        public void AllowAccess(int key)
        {
            _allowed = true;
        }

        public int ServiceCommandIntWithIndex(string endpointId, uint command, int index, int input, out int output)
        {
            output = 0;
            if (!_allowed)
            {
                return E_ACCESSDENIED;
            }
            if (SupportQueries.Contains(command))
            {
                output = 1;
                return S_OK;
            }
            lock (_values)
            {
                if (Setters.Contains(command))
                {
                    _values[Key(endpointId, command - 1, index)] = input;
                    output = input;
                }
                else
                {
                    _values.TryGetValue(Key(endpointId, command, index), out output);
                }
            }
            return S_OK;
        }

        private static string Key(string endpointId, uint command, int index)
        {
            return (endpointId ?? string.Empty).ToLowerInvariant() + "|" + command.ToString("X8") + "|" + index;
        }
    }
}
