/*
 * Declares four delegate types, one per mouse profile class, each taking that profile plus a
 * Dictionary of Macro values keyed by byte. The types are not interchangeable because their first
 * parameters differ.
 */
using ValriRex.Common;
using ValriRex.Model;
using System.Collections.Generic;

namespace ValriRex.Devices.Mouse
{
    public delegate void CMDMSPulsefireCoreSetProfileDataHandler(ProfilePulsefireCore profile,
        Dictionary<byte, Macro> macros);

    public delegate void CMDMSPulsefireFPSProSetProfileDataHandler(ProfilePulsefireFPSPro profile,
        Dictionary<byte, Macro> macros);

    public delegate void CMDMSPulsefireRaidSetProfileDataHandler(ProfilePulsefireRaid profile,
        Dictionary<byte, Macro> macros);

    public delegate void HXPulsefireSurgeSetProfileDataHandler(ProfilePulsefireSurge profile,
        Dictionary<byte, Macro> macros);
}
