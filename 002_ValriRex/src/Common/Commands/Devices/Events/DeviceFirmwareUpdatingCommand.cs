/*
 * Forwards firmware-update progress from the center's single updater rather than from a device.
 * Each Updating callback stores the model, state and progress, then calls the base handler with a
 * null sender and a null argument.
 */
using ValriRex.Devices;
namespace ValriRex.Common.Commands.Devices.Events{public class DeviceFirmwareUpdatingCommand:EventCommand<DeviceFirmwareUpdatingCommand>{public SelviTecDeviceModel Model{get; set;
}
public UpdateFirmwareState State{get; set;
}
public int Progress{get; set;
}
protected override void SubscribeHandler(){base.SubscribeHandler();
SelviTecCenter.Center.Updater.Updating+=SubscribedObject.Updater_Updating;
}
/// <summary>
/// Attached through SubscribedObject, so SubscribedObject's fields are the ones that receive the
/// progress values.
/// </summary>
void Updater_Updating(SelviTecDeviceModel model, UpdateFirmwareState state, int progress){Model=model;
State=state;
Progress=progress;
base.Event(null, null);
}
protected override void UnsubscribeHandler(){base.UnsubscribeHandler();
SelviTecCenter.Center.Updater.Updating-=SubscribedObject.Updater_Updating;
}
protected override void CleanSubscriptions(){SelviTecCenter.Center.Updater.Updating-=SubscribedObject.Updater_Updating;
}
}
}
