/*
 * Forwards function-lock changes of the device named by DeviceId, packing the on/off flag and the
 * device's lock color into a single Status word under a lock.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceFunctionLockStatusChangedCommand:EventCommandBase<DeviceFunctionLockStatusChangedCommand, object, bool>{public string DeviceId{get; set;
}
public uint Status{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.FunctionLockStatusChanged+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.FunctionLockStatusChanged-=SubscribedObject.Event;
}
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.FunctionLockStatusChanged-=SubscribedObject.Event);
}
protected override void Event(object sender, bool on){var device=sender as SelviTecDevice;
lock(this){DeviceId = device?.DeviceID;
// Bit 24 holds the on flag, and R, G and B fill bits 23-16, 15-8 and 7-0. For example, on with
// R=255, G=128 and B=0 gives 0x01FF8000.
uint status=0;
if (on) status |= 1U << 24;
status |= (uint)device.FunctionLockColor.R << 16;
status |= (uint) device.FunctionLockColor.G << 8;
status |= device.FunctionLockColor.B;
Status=status;
base.Event(device, on);
}
}
}
}
