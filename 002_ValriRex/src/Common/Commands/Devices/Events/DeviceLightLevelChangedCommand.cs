/*
 * Forwards brightness-level changes of the device named by DeviceId, storing the level in
 * LightLevel together with the sender's ID under a lock before calling the base handler.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceBrightnessLevelChangedCommand:EventCommandBase<DeviceBrightnessLevelChangedCommand, object, int>{public DeviceBrightnessLevelChangedCommand(){}
public DeviceBrightnessLevelChangedCommand(string deviceId){DeviceId=deviceId;
}
public string DeviceId{get; set;
}
public int LightLevel{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.BrightnessLevelChanged+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.BrightnessLevelChanged-=SubscribedObject.Event;
}
}
/// <summary>
/// Detaches from every device in the center, so a command whose DeviceId no longer resolves is
/// still cleared.
/// </summary>
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.BrightnessLevelChanged-=SubscribedObject.Event);
}
/// <summary>
/// The level is stored exactly as the device reported it, with no range check.
/// </summary>
protected override void Event(object sender, int lightLevel){lock(this){DeviceId=(sender as SelviTecDevice)?.DeviceID;
LightLevel=lightLevel;
base.Event(sender, lightLevel);
}
}
}
}
