namespace ValriRex.Devices
{
    /// <summary>
    /// USB product ids of parts that are updated separately.
    /// </summary>
    public enum SelviTecProductId
    {
        /// <summary>
        /// The HID controller, flashed by DFU with 03F0098C.bin.
        /// </summary>
        Microphone_Duocast_Controller = 0x098C,
        /// <summary>
        /// The codec, flashed by CodecFWUpdater.exe -t 4.
        /// </summary>
        Microphone_Duocast_CODEC = 0x0A8C,
    }
}
