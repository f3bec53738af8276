/*
 * Forwards game-mode switches of the device named by DeviceId, storing the sender's ID and the new
 * mode under a lock before calling the base handler.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceGameModeChangedCommand:EventCommandBase<DeviceGameModeChangedCommand, object, bool>{public DeviceGameModeChangedCommand(){}
public DeviceGameModeChangedCommand(string deviceId){DeviceId=deviceId;
}
public string DeviceId{get; set;
}
public bool GameMode{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.GameModeChanged+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.GameModeChanged-=SubscribedObject.Event;
}
}
/// <summary>
/// Clears the handler from every device, regardless of DeviceId.
/// </summary>
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.GameModeChanged-=SubscribedObject.Event);
}
protected override void Event(object sender, bool gameMode){lock(this){DeviceId=(sender as SelviTecDevice)?.DeviceID;
GameMode=gameMode;
base.Event(sender, gameMode);
}
}
}
}
