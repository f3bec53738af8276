/*
 * Forwards changes in which software controls the device named by DeviceId, copying the device's
 * ID and its ControlBy value before calling the base handler.
 */
using System.Linq;using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceControlByUpdateUICommand:EventCommand<DeviceControlByUpdateUICommand>{public string DeviceId{get; set;
}
public SelviTecDevice.ControlBySoftware ControlBy{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.ControlByUpdateUI+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
// Unsubscribing looks the device up by a direct ID comparison on the device list rather than
// through FindDevice.
var device=SelviTecCenter.Center.Devices.FirstOrDefault(x =>x.DeviceID==DeviceId);
if(device!=null){device.ControlByUpdateUI-=SubscribedObject.Event;
}
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.ControlByUpdateUI-=SubscribedObject.Event);
}
/// <summary>
/// Both values are read from the event argument, not the sender. ControlBy is read through
/// Nullable.Value, so when e is not a SelviTecDevice an InvalidOperationException is thrown before
/// the base handler runs.
/// </summary>
protected override void Event(object sender, object e){lock(this){DeviceId=(e as SelviTecDevice)?.DeviceID;
ControlBy=((e as SelviTecDevice)?.ControlBy).Value;
base.Event(sender, e);
}
}
}
}
