using ValriRex.Common;
using ValriRex.Common.Monitors.Models;
using ValriRex.Monitors;
using System;
using System.Threading;

namespace ValriRex.Devices.Monitors
{
    /// <summary>
    /// A monitor driven over DDC/CI. The OSD settings are read once at construction; OsdData is
    /// null when the monitor does not answer, and the center then drops it. Settings are written
    /// by VCP code and OsdData is read back after them, and a poll of the OSD-open code tells the center when
    /// the monitor's own menu opens.
    /// </summary>
    public abstract class SelviTecMonitorBase
    {
        /// <summary>
        /// Vendor VCP code (MCCS range E0-FF) that reads 1 while the monitor's OSD menu is open.
        /// </summary>
        protected const byte VCP_OSD_OPEN = 0xEC;

        const int OSD_POLL_INTERVAL = 1000;

        private readonly object vcpLocker = new object();
        private Timer osdPoll;
        private bool osdOpen;

        public PhysicalMonitorInfo PhysicalData { get; private set; }

        public OsdConfig OsdData { get; private set; }

        protected SelviTecMonitorBase(PhysicalMonitorInfo physicalMonitorInfo)
        {
            PhysicalData = physicalMonitorInfo;
            OsdData = ReadOsdData();
            if (OsdData != null)
            {
                osdPoll = new Timer(o => PollOsdOpen(), null, OSD_POLL_INTERVAL, OSD_POLL_INTERVAL);
            }
        }

        /// <summary>
        /// Reads every OSD setting; null when the monitor gives no answer over DDC/CI.
        /// </summary>
        protected abstract OsdConfig ReadOsdData();

        /// <summary>
        /// Writes the members of update that are not null.
        /// </summary>
        protected abstract void WriteOsdData(OsdConfig update);

        protected abstract void WriteOsdReset(OsdReset reset);

        public void SetOsdData(OsdConfig update)
        {
            if (update == null || OsdData == null)
            {
                return;
            }
            WriteOsdData(update);
            // Read back: a value the monitor refused keeps the one it holds.
            OsdData = ReadOsdData() ?? OsdData;
            SelviTecCenter.Center.RequestFreshOsd(this);
        }

        /// <summary>
        /// After a reset the monitor holds its defaults, so the settings are read again.
        /// </summary>
        public void ResetOsdData(OsdReset reset)
        {
            if (reset == null || OsdData == null)
            {
                return;
            }
            WriteOsdReset(reset);
            var osd = ReadOsdData();
            if (osd != null)
            {
                OsdData = osd;
            }
            SelviTecCenter.Center.RequestFreshOsd(this);
        }

        /// <summary>
        /// The physical monitor handle changes whenever the displays are listed again.
        /// </summary>
        public void UpdateVCPHandle(PhysicalMonitorInfo physicalMonitorInfo)
        {
            lock (vcpLocker)
            {
                PhysicalData.VCP_Handle = physicalMonitorInfo.VCP_Handle;
            }
        }

        /// <summary>
        /// Null when the code can't be read.
        /// </summary>
        protected OsdValue GetVCP(byte code)
        {
            lock (vcpLocker)
            {
                if (!MonitorWatcher.GetVCPFeatureAndVCPFeatureReply(PhysicalData.VCP_Handle, code, out _, out uint current, out uint max))
                {
                    return null;
                }
                return new OsdValue(current, max);
            }
        }

        protected bool SetVCP(byte code, uint value)
        {
            lock (vcpLocker)
            {
                if (!MonitorWatcher.SetVCPFeature(PhysicalData.VCP_Handle, code, value))
                {
                    Logger.WriteLine($"Monitor {PhysicalData.DeviceID}: VCP 0x{code:X2} write failed");
                    return false;
                }
                return true;
            }
        }

        private void PollOsdOpen()
        {
            var open = GetVCP(VCP_OSD_OPEN)?.CurrentValue == 1;
            if (open && !osdOpen)
            {
                SelviTecCenter.Center.NotifyOsdOn(PhysicalData.DeviceID);
            }
            osdOpen = open;
        }
    }
}
