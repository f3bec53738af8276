namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// The Cloud Stinger S is driven like the wired Cloud Stinger Core: no device handshake, and
    /// its audio effects go through the NGenious APO of its endpoint.
    /// </summary>
    public class HeadsetCloudStingerS : HeadsetCloudStingerCore
    {
        public HeadsetCloudStingerS()
        {
            Model = SelviTecDeviceModel.Headset_StingerS;
        }
    }
}
