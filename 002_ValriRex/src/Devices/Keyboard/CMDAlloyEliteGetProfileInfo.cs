using System;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Reads the profile image that CMDAlloyEliteSetProfileInfo writes: the request goes out with
    /// byte 1 GetProfileInfo, and the image comes back from offset 8 of the next feature report.
    /// </summary>
    public sealed class CMDAlloyEliteGetProfileInfo : CMDAlloyEliteBase
    {
        public ProfileAlloyElite Profile { get; private set; }

        public CMDAlloyEliteGetProfileInfo()
        {
            Type = AlloyEliteCommandType.GetProfileInfo;
            ProfileID = 3;
            Profile = new ProfileAlloyElite();
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte)Type;
            buffer[2] = BoardProfileID;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            buffer = device.GetFeatureReport();
            // Without a reply the profile keeps its defaults.
            if (buffer == null || buffer.Length <= 8)
            {
                return;
            }

            byte[] data = new byte[buffer.Length - 8];
            Array.Copy(buffer, 8, data, 0, data.Length);
            Profile.LoadBuffer(data);
        }
    }
}
