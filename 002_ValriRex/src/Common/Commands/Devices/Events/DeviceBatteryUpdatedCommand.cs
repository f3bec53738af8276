/*
 * Forwards battery updates for the device named by DeviceId, storing the reported level and, for
 * headsets, the left, right and case levels before calling the base handler under a lock.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceBatteryUpdatedCommand:EventCommandBase<DeviceBatteryUpdatedCommand, object, int>{public DeviceBatteryUpdatedCommand(){}
public DeviceBatteryUpdatedCommand(string deviceId){DeviceId=deviceId;
}
public string DeviceId{get; set;
}
public int Battery{get; set;
}
public int LeftBattery{get; set;
}
public int RightBattery{get; set;
}
public int CaseBattery{get; set;
}
/// <summary>
/// If DeviceId matches no device, no handler is attached, but the base subscription still runs.
/// </summary>
protected override void SubscribeHandler(){var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.BatteryUpdated+=SubscribedObject.Event;
}
base.SubscribeHandler();
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.BatteryUpdated-=SubscribedObject.Event;
}
}
/// <summary>
/// Detaches from every device known to the center, not only the one named by DeviceId.
/// </summary>
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.BatteryUpdated-=SubscribedObject.Event);
}
/// <summary>
/// The side fields are only written for headsets, so for other devices they keep whatever values
/// they held before.
/// </summary>
protected override void Event(object sender, int battery){lock(this){DeviceId=(sender as SelviTecDevice)?.DeviceID;
Battery=battery;
if(sender is SelviTecHeadsetDevice headset){LeftBattery=headset.LeftBattery;
RightBattery=headset.RightBattery;
CaseBattery=headset.CaseBattery;
}
base.Event(sender, battery);
}
}
}
}
