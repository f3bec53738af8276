/*
 * Forwards key events of the device named by DeviceId, copying the key code and its integer state
 * into properties under a lock before calling the base handler.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceKeyReceivedCommand:EventCommandBase<DeviceKeyReceivedCommand, object, KeyEventAgrs>{public DeviceKeyReceivedCommand(){}
public DeviceKeyReceivedCommand(string deviceId){DeviceId=deviceId;
}
public string DeviceId{get; set;
}
public KeyCode keyCode{get; set;
}
public int args{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.KeyReceived+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.KeyReceived-=SubscribedObject.Event;
}
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.KeyReceived-=SubscribedObject.Event);
}
/// <summary>
/// The parameter args hides the property of the same name, so this.args is needed to store State on
/// the command. keyCode takes the key code.
/// </summary>
protected override void Event(object sender, KeyEventAgrs args){lock(this){DeviceId=(sender as SelviTecDevice)?.DeviceID;
keyCode=args.KeyCode;
this.args=args.State;
base.Event(sender, args);
}
}
}
}
