/*
 * Forwards connect and disconnect changes of the device named by DeviceId, storing the device's ID
 * and the new state under a lock.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceConnectedStatusChangedCommand:EventCommandBase<DeviceConnectedStatusChangedCommand, object, bool>{public string DeviceId{get; set;
}
public bool Connected{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.ConnectedStatusChanged+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.ConnectedStatusChanged-=SubscribedObject.Event;
}
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.ConnectedStatusChanged-=SubscribedObject.Event);
}
/// <summary>
/// The sender is cast once, and the cast result, which may be null, is what the base handler
/// receives in place of the raw sender.
/// </summary>
protected override void Event(object sender, bool connected){var device=sender as SelviTecDevice;
lock(this){DeviceId=device?.DeviceID;
Connected=connected;
base.Event(device, connected);
}
}
}
}
