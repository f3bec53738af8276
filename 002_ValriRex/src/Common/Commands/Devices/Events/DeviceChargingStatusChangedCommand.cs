/*
 * Forwards charging-status changes of the device named by DeviceId, recording the sender's ID and
 * the new status under a lock before calling the base handler.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceChargingStatusChangedCommand:EventCommandBase<DeviceChargingStatusChangedCommand, object, ChargingStatus>{public DeviceChargingStatusChangedCommand(){ChargingStatus=ChargingStatus.NoCharging;
}
public DeviceChargingStatusChangedCommand(string deviceId):this(){DeviceId=deviceId;
}
public string DeviceId{get; set;
}
public ChargingStatus ChargingStatus{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.ChargingStatusChanged+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.ChargingStatusChanged-=SubscribedObject.Event;
}
}
/// <summary>
/// Removes the handler from all devices in the center, whatever DeviceId currently holds.
/// </summary>
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.ChargingStatusChanged-=SubscribedObject.Event);
}
/// <summary>
/// DeviceId is overwritten with the sender's ID and becomes null when the sender is not a
/// SelviTecDevice.
/// </summary>
protected override void Event(object sender, ChargingStatus chargingStatus){lock(this){DeviceId=(sender as SelviTecDevice)?.DeviceID;
ChargingStatus=chargingStatus;
base.Event(sender, chargingStatus);
}
}
}
}
