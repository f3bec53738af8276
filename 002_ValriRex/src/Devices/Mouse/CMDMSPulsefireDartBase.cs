namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Base of the Dart commands: output reports keyed by the command byte at index 1, answered by
    /// an input report with the same command byte.
    /// </summary>
    public class CMDMSPulsefireDartBase : HXMouseCommand
    {
        public CMDMSPulsefireDartBase()
        {
            Skip = true;
            ProfileID = 0;
        }

        /// <summary>
        /// Sends the report and reads back the input report with the same ID, up to 10 times with a
        /// 10 ms pause each. It returns the first non-null reply, or null if all ten attempts fail.
        /// </summary>
        protected byte[] Execute(SelviTecDevice device, byte[] buffer, bool debug = false)
        {
            for (int i = 0; i < 10; i++)
            {
                device.SetOutputReport((int)buffer[1], buffer);
                System.Threading.Thread.Sleep(10);

                byte[] resp = device.GetInputReport((int)buffer[1]);
                if (resp != null)
                {
                    return resp;
                }
            }

            return null;
        }
    }
}
