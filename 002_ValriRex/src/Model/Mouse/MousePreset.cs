/*
 * Mouse preset holding DPI stages, polling rate, lift-off distance, lighting effects, key
 * assignments and macros, with binary persistence. Unlike the other presets, its constructor does
 * not call Reset, so the lists start empty until Reset or Deserialize fills them. Reset walks
 * every device in SelviTecCenter.Center.Devices and lets each mouse device rewrite the DPI list,
 * polling rate and lift-off distance through InitDPIs, InitPollingRate and InitLiftOffDistance,
 * then resets keys and lights. Device-specific defaults come from switches on SelviTecDeviceModel,
 * with universal models detected through Utils.IsUniversalDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Effects.Mouse;
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Devices.Universals.Mouses;

namespace ValriRex.Model.Mouse
{
    public class MousePreset : IPersistObject
    {
        private const int HEADER = 441057433;
        public Guid ID { get; set; }

        public List<MouseEffect> Effects { get; private set; }

        public List<DPI> DPIs { get; private set; }
        public int DPIStage { get; set; }
        public List<KeyAssignment> Assignments { get; private set; }
        public List<Macro> Macros { get; private set; }
        public bool UseBaseEffects { get; set; }
        public bool UseBaseKeyAssignments { get; set; }
        public bool NoNeedWorkaround { get; set; }

        public byte PollingRate { get; set; }
        public byte LiftOffDistance { get; set; }

        public MousePreset()
        {
            Effects = new List<MouseEffect>();
            Assignments = new List<KeyAssignment>();
            Macros = new List<Macro>();
            DPIs = new List<DPI>();
            ID = Guid.NewGuid();

            if (SelviTecCenter.Center.FindDevice<SelviTecMouseDevice>() != null)
            {
                NoNeedWorkaround = true;
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray()); //16 bytes = 4 + 4 + 4 + 4
            writer.Write(UseBaseEffects);
            writer.Write(UseBaseKeyAssignments);
            writer.Write(NoNeedWorkaround);
            writer.Write(DPIStage);
            writer.Write(PollingRate);
            writer.Write(LiftOffDistance);

            // DPIs are written first, then effects, assignments and macros; Deserialize expects
            // this exact order.
            DPIs.SerializePersistObjects(writer);
            Effects.SerializePersistObjects(writer);
            Assignments.SerializePersistObjects(writer);
            Macros.SerializePersistObjects(writer);
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            // The lists are cleared before the header check, so a FormatException leaves them
            // empty rather than holding the previous data.
            DPIs.Clear();
            Effects.Clear();
            Assignments.Clear();
            Macros.Clear();

            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("MousePreset.Deserialize");
            }

            // Before version 15 no ID is stored, so the constructor's Guid stays.
            if (version >= 15)
            {
                ID = new Guid(reader.ReadBytes(16));
            }

            UseBaseEffects = reader.ReadBoolean();
            UseBaseKeyAssignments = reader.ReadBoolean();
            if (version > 12)
            {
                NoNeedWorkaround = reader.ReadBoolean();
            }
            DPIStage = reader.ReadInt32();
            PollingRate = reader.ReadByte();

            // Lift-off distance is stored only from version 26 on; older data keeps the current
            // value.
            if (version > 25)
            {
                LiftOffDistance = reader.ReadByte();
            }

            DPIs.DeserializePersistObjects(reader, version);
            // Effects are read as an Int32 count followed by that many MouseEffect.CreateEffect
            // results, placed between the DPI list and the assignments.
            int effects = reader.ReadInt32();
            for (int i = 0; i < effects; i++)
            {
                Effects.Add(MouseEffect.CreateEffect(reader, version));
            }
            Assignments.DeserializePersistObjects(reader, version);
            Macros.DeserializePersistObjects(reader, version);
        }

        public void InitLights()
        {
            UseBaseEffects = false;
            Effects.Clear();

            // The wave effect is used only when a MousePulsefireSurge device exists; any other
            // setup gets the color cycle effect.
            if (SelviTecCenter.Center.IsDeviceExist(SelviTecDeviceModel.MousePulsefireSurge))
            {
                Effects.Add(new MouseWaveEffect(null));
            }
            else
            {
                Effects.Add(new MouseColorCycleEffect(null));
            }

        }

        /// <summary>
        /// Three stages at 800, 1600 and 3200, with DPIStage 0.
        /// </summary>
        private void InitDefualtDPI()
        {
            DPIStage = 0;
            DPIs.Clear();
            DPIs.Add(new DPI { Dpi = 800, Color = Common.Color.FromRGB(0, 0, 0xff) });
            DPIs.Add(new DPI { Dpi = 1600, Color = Common.Color.FromRGB(0xff, 0xff, 0) });
            DPIs.Add(new DPI { Dpi = 3200, Color = Common.Color.FromRGB(0, 0xff, 0) });
        }

        /// <summary>
        /// Four stages at 800, 1600, 2400 and 3200, with DPIStage 1.
        /// </summary>
        private void InitMousePulsefireCoreDPI()
        {
            DPIStage = 1;
            DPIs.Clear();
            DPIs.Add(new DPI { Dpi = 800, Color = Common.Color.FromRGB(0, 0, 0xff) });
            DPIs.Add(new DPI { Dpi = 1600, Color = Common.Color.FromRGB(0xff, 0xff, 0) });
            DPIs.Add(new DPI { Dpi = 2400, Color = Common.Color.FromRGB(0, 0xff, 0) });
            DPIs.Add(new DPI { Dpi = 3200, Color = Common.Color.FromRGB(0xff, 0xff, 0xff) });
        }

        // MousePulsefireDart, MousePulsefireRaidRGB and universal devices
        private void InitNextgenDeviceDPI()
        {
            DPIStage = 1;
            DPIs.Clear();
            DPIs.Add(new DPI { Dpi = 400, Color = Common.Color.FromRGB(0xff, 0, 0) });
            DPIs.Add(new DPI { Dpi = 800, Color = Common.Color.FromRGB(0, 0, 0xff) });
            DPIs.Add(new DPI { Dpi = 1600, Color = Common.Color.FromRGB(0xff, 0xff, 0) });
            DPIs.Add(new DPI { Dpi = 3200, Color = Common.Color.FromRGB(0, 0xff, 0) });
        }

        public void InitDPIs(SelviTecDeviceModel deviceModel)
        {
            switch (deviceModel)
            {
                case SelviTecDeviceModel.MousePulsefireCore:
                    InitMousePulsefireCoreDPI();
                    break;
                case SelviTecDeviceModel.MousePulsefireDart:
                case SelviTecDeviceModel.MousePulsefireRaid:
                    InitNextgenDeviceDPI();
                    break;
                default:
                    // Models other than Core, Dart and Raid fall through to here. Universal models
                    // get the four-stage list from 400 to 3200 and LiftOffDistance 0; all other
                    // models get the three-stage default.
                    if (Utils.IsUniversalDevice(deviceModel))
                    {
                        LiftOffDistance = 0;
                        InitNextgenDeviceDPI();
                    }
                    else
                    {
                        InitDefualtDPI();
                    }
                    break;
            }
        }

        public void InitPollingRate(SelviTecDeviceModel deviceModel)
        {
            // Only the three Haste 2 universal models get 8. Other universal models leave
            // PollingRate as it was, and non-universal models get 1.
            if (Utils.IsUniversalDevice(deviceModel))
            {
                switch (deviceModel)
                {
                    case SelviTecDeviceModel.UniversalMousePulsefireHaste2:
                    case SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless:
                    case SelviTecDeviceModel.UniversalMousePulsefireHaste2MiniWireless:
                        PollingRate = 8;
                        break;
                }
            }
            else
            {
                PollingRate = 1;
            }
        }

        public void InitLiftOffDistance(SelviTecDeviceModel deviceModel)
        {
            // Same split as InitPollingRate: the three Haste 2 universal models get 0 and
            // non-universal models get 1. Other universal models keep the current value, which
            // InitDPIs has just set to 0 when this runs from ResetDynamicConfig.
            if (Utils.IsUniversalDevice(deviceModel))
            {
                switch (deviceModel)
                {
                    case SelviTecDeviceModel.UniversalMousePulsefireHaste2:
                    case SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless:
                    case SelviTecDeviceModel.UniversalMousePulsefireHaste2MiniWireless:
                        LiftOffDistance = 0;
                        break;
                }
            }
            else
            {
                LiftOffDistance = 1;
            }
        }

        /// <summary>
        /// Clears assignments and macros and turns off the base key assignments; DPI and lighting
        /// are not touched.
        /// </summary>
        public void InitKeys()
        {
            UseBaseKeyAssignments = false;
            Assignments.Clear();
            Macros.Clear();
        }

        public void Reset()
        {
            // Each mouse device clears and replaces DPIs and resets the related values, so with
            // several mice the last matching device in Devices decides them. With no mouse device,
            // DPIs and both rates keep their current values.
            foreach (var device in SelviTecCenter.Center.Devices)
            {
                ResetDynamicConfig(device);
            }
            InitKeys();
            InitLights();
        }

        internal void ResetDynamicConfig(SelviTecDevice device)
        {
            // Both SelviTecMouseDevice and UniversalMouseBase count as mice; any other device is
            // ignored.
            if (device is SelviTecMouseDevice || device is UniversalMouseBase)
            {
                InitDPIs(device.Model);
                InitPollingRate(device.Model);
                InitLiftOffDistance(device.Model);
            }
        }

    }
}
