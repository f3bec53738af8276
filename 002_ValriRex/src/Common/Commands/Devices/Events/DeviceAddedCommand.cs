/*
 * Relays the center's device-added notification by recording the added device's ID and a Base64
 * copy of its binary serialization in Payload, then passing the event on to the base handler.
 */
using System;using System.IO;using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceAddedCommand:EventCommand<DeviceAddedCommand>{public string DeviceId{get; set;
}
public string Payload{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
SelviTecCenter.Center.DeviceAdded+=SubscribedObject.Event;
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
SelviTecCenter.Center.DeviceAdded-=SubscribedObject.Event;
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.DeviceAdded-=SubscribedObject.Event;
}
protected override void Event(object o, object e){var device=e as SelviTecDevice;
// Events whose argument is not a SelviTecDevice are dropped. A failure while serializing is
// written to the console, and in that case the base handler is skipped.
if(device==null)return;
try{DeviceId=device.DeviceID;
using(var stream=new MemoryStream()){using(var writer=new BinaryWriter(stream)){device.Serialize(writer);
}Payload=stream.ToArray().ToBase64();
}
base.Event(o, e);
}
catch(Exception ex){Console.WriteLine(ex);
}
}
}
}
