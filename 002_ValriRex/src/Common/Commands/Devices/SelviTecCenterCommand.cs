/*
 * Runs a request against the global SelviTec center, dispatching on CommandType to the matching
 * center or updater call and reading its parameters from Args. The generic subclasses carry one to
 * three typed arguments and expose them in order through Args, so the cases index them by
 * position. Only HasNewerBuiltinFirmware returns its own serialized result; every other branch
 * ends in the base RunAsync.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Threading.Tasks;using Windows.Foundation.Collections;using ValriRex.Common.Communication;using ValriRex.Common.Monitors.Models;using ValriRex.Devices;using ValriRex.Model;using Newtonsoft.Json;
namespace ValriRex.Common.Commands.Devices{public class SelviTecCenterCommand:Command{public SelviTecCenterCommandType CommandType{get; set;
}
/// <summary>
/// The base form yields no arguments, so any case that reads Args on it throws when it asks for the
/// first element.
/// </summary>
public virtual IEnumerable<object>Args{get{yield break;
}
}
/// <summary>
/// Starts the upgrade on a thread-pool task and returns at once, so RunAsync does not wait for it.
/// The device ID is the first argument, and devices of a universal model take a separate upgrade
/// call.
/// </summary>
void UpdateFirmware(){Task.Run(() =>{var device=SelviTecCenter.Center.FindDevice(Args.ElementAt(0) as string);
if(device!=null){SelviTecCenter.Center.Updater.Device=device;
if(Utils.IsUniversalDevice(device.Model)){SelviTecCenter.Center.Updater.UpgradeUniversalDevice();
}
else{SelviTecCenter.Center.Updater.DoUpgrade();
}
}
}
);
}
protected override Task<ValueSet>RunAsync(){var center=SelviTecCenter.Center;
// The boolean result is boxed to object before Serialize, and that ValueSet is returned in place
// of the base result.
switch(CommandType){case SelviTecCenterCommandType.HasNewerBuiltinFirmware:return Task.FromResult(((object)center.HasNewerBuiltinFirmware(center.FindDevice(Args.First().ToString()))).Serialize());
case SelviTecCenterCommandType.ScanUnloadedDevices:center.ScanUnloadedDevices();
break;
case SelviTecCenterCommandType.ReloadDevice:center.ReloadDevice((string)Args.ElementAt(0));
break;
case SelviTecCenterCommandType.SetUpgradeMode:center.Updater.UpgradeMode=(bool)Args.First();
break;
case SelviTecCenterCommandType.LoadAllDevices:center.LoadAllDevices();
break;
// The first argument must be a boxed Guid, or the cast throws.
case SelviTecCenterCommandType.ApplyPresetToAllDevices_Args:var preset=Preset.FindPresetByID((Guid)Args.ElementAt(0));
center.ApplyPresetToAllDevices(preset);
break;
case SelviTecCenterCommandType.ClearDeviceNames:center.ClearDeviceNames();
break;
case SelviTecCenterCommandType.UpdateFirmware:UpdateFirmware();
break;
case SelviTecCenterCommandType.AddVirtualDevice_Args:center.AddVirtualDevice((SelviTecDeviceModel)Args.ElementAt(0));
break;
case SelviTecCenterCommandType.AddVirtualMemory_Args:center.AddVirtualMemory((byte[])Args.ElementAt(0));
break;
case SelviTecCenterCommandType.InstallDrivers:center.InstallDrivers();
break;
case SelviTecCenterCommandType.UninstallDTSDrivers:center.RemoveDTSDrivers();
break;
// OSD requests expect a device ID and a JSON string as the first two arguments; the string is
// parsed with Json.NET.
case SelviTecCenterCommandType.SendOsdData:var osdDeviceId=Args.ElementAt(0).ToString();
var config=JsonConvert.DeserializeObject<OsdConfig>(Args.ElementAt(1).ToString());
center.SetOsdData(osdDeviceId,config);
break;
case SelviTecCenterCommandType.SendResetOsdData:var resetDeviceId=Args.ElementAt(0).ToString();
var reset=JsonConvert.DeserializeObject<OsdReset>(Args.ElementAt(1).ToString());
center.ResetOsdData(resetDeviceId,reset);
break;
// RemoveDevice is accepted but takes no action here.
case SelviTecCenterCommandType.RemoveDevice:break;
}
return base.RunAsync();
}
}
public class SelviTecCenterCommand<T1>:SelviTecCenterCommand{public T1 Arg1{get; set;
}
/// <summary>
/// Yields Arg1 boxed, including when it is null.
/// </summary>
public override IEnumerable<object>Args{get{yield return Arg1;
}
}
}
public class SelviTecCenterCommand<T1, T2>:SelviTecCenterCommand<T1>{public T2 Arg2{get; set;
}
/// <summary>
/// Appends Arg2 after the base arguments, so ElementAt(0) is Arg1 and ElementAt(1) is Arg2. For
/// example, SendOsdData with a device ID and a JSON string reads them in that order.
/// </summary>
public override IEnumerable<object>Args=>base.Args.Concat(Enumerable.Repeat((object)Arg2, 1));
}
public class SelviTecCenterCommand<T1, T2, T3>:SelviTecCenterCommand<T1, T2>{public T3 Arg3{get; set;
}
/// <summary>
/// Extends the same chain, so Arg3 is always at position 2.
/// </summary>
public override IEnumerable<object>Args=>base.Args.Concat(Enumerable.Repeat((object)Arg3, 1));
}
}
