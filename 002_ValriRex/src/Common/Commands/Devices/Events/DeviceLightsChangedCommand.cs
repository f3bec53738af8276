/*
 * Forwards key-lighting changes of one device as a binary blob. Each accepted event converts the
 * KeyMap list to KeyLight objects, serializes them into Data and passes the event to the base
 * handler. A busy flag drops events while an earlier one is pending.
 */
using System.Collections.Generic;using System.IO;using System.Threading;using Windows.ApplicationModel.AppService;using Windows.Foundation;using ValriRex.Common.RPCFunctions;using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceLightsChangedCommand:EventCommandBase<DeviceLightsChangedCommand, string, List<KeyMap>>{private volatile int busy;
public DeviceLightsChangedCommand(){}
public DeviceLightsChangedCommand(string deviceId){DeviceId=deviceId;
}
public string DeviceId{get; set;
}
public byte[] Data{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){SubscribedObject.completed=(r, s) =>Interlocked.Exchange(ref SubscribedObject.busy, 0);
device.LightsChanged+=SubscribedObject.Event;
}
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
var device=SelviTecCenter.Center.FindDevice(DeviceId);
if(device!=null){device.LightsChanged-=SubscribedObject.Event;
completed = null;
}
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.Devices.ForEach(o =>o.LightsChanged-=SubscribedObject.Event);
}
/// <summary>
/// While AppFunctions.Sleeping is set, events are ignored and busy is left as it was.
/// </summary>
protected override void Event(string deviceId, List<KeyMap> keys){if(AppFunctions.Sleeping){return;
}
// Exchange sets busy to 1 and returns the previous value, so only a caller that saw 0 proceeds.
// Later events are discarded, not queued, until completed resets the flag.
if(Interlocked.Exchange(ref busy, 1) == 0){var lights=new List<KeyLight>();
byte[] data = null;
keys.ForEach(o =>lights.Add(o.ToKeyLight()));
using(var stream=new MemoryStream()){using(var writer=new BinaryWriter(stream)){Utils.SerializePersistObjects(lights, writer);
data=stream.ToArray();
}
}
lock(this){DeviceId=deviceId;
Data=data;
base.Event(deviceId, keys);
}
}
}
}
}
