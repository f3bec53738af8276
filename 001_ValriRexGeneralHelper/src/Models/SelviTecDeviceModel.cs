namespace ValriRexGeneralHelper.Models
{
    /// <summary>
    /// The models this helper drives. HeadsetRalphie sets Ralphie; the Wi-Fi channel goes to the
    /// devices of that model.
    /// </summary>
    public enum SelviTecDeviceModel
    {
        Ralphie
    }
}
