using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Effects;
using ValriRex.Model;

namespace ValriRex.Devices
{
    /// <summary>
    /// Light sync: one lighting surface made of the linked devices. The centre device sits in the
    /// middle and every other device is placed on its side (Auto places it on the right). The
    /// composite plays Preset.Composite's effects over that surface and hands each frame back to
    /// the linked devices, whose own effects stop while they are linked.
    /// </summary>
    public partial class SelviTecCompositeDevice : SelviTecDevice
    {
        /// <summary>
        /// Linked devices other than the centre, in link order. This order decides placement and
        /// which device becomes the next centre.
        /// </summary>
        private readonly List<KeyValuePair<SelviTecDevice, CompositeDeviceDirection>> _links = new List<KeyValuePair<SelviTecDevice, CompositeDeviceDirection>>();

        /// <summary>
        /// For each key of the surface, the keys of the linked devices it lights.
        /// </summary>
        private readonly Dictionary<KeyMap, List<KeyValuePair<SelviTecDevice, KeyMap>>> _keyLinks = new Dictionary<KeyMap, List<KeyValuePair<SelviTecDevice, KeyMap>>>();

        private SelviTecDevice _centerDevice;

        public SelviTecCompositeDevice()
        {
            Model = SelviTecDeviceModel.Composite;
            DeviceType = SelviTecDeviceType.Composite;
            DeviceID = "composite";
            Name = Model.GetDisplayName();
            CanLink = false;
            Engine.DeviceModel = Model;
            Connected = true;
        }

        public override bool IsOpened
        {
            get { return true; }
        }

        public SelviTecDevice CenterDevice
        {
            get { return _centerDevice; }
            set
            {
                // The centre and the links change under this lock. Rebuild runs after it, as it
                // takes the lock itself.
                lock (_links)
                {
                    // Setting the same centre again does not release it. A device that is already
                    // linked is moved from its side to the centre.
                    if (_centerDevice != null && _centerDevice != value)
                    {
                        Release(_centerDevice);
                    }
                    _centerDevice = value;
                    _links.RemoveAll(o => o.Key == value);
                    if (value != null)
                    {
                        Take(value);
                    }
                }
                Rebuild();
            }
        }

        /// <summary>
        /// Links a device on the given side of the centre. The first device linked becomes the
        /// centre.
        /// </summary>
        public void LinkDevice(SelviTecDevice device, CompositeDeviceDirection direction)
        {
            // The composite cannot be linked into itself.
            if (device == null || device == this)
            {
                return;
            }
            lock (_links)
            {
                // A device already linked is ignored, and its direction is not changed.
                if (device == _centerDevice || _links.Any(o => o.Key == device))
                {
                    return;
                }
                if (_centerDevice == null)
                {
                    _centerDevice = device;
                }
                else
                {
                    _links.Add(new KeyValuePair<SelviTecDevice, CompositeDeviceDirection>(device, direction));
                }
                Take(device);
            }
            Rebuild();
        }

        /// <summary>
        /// Gives the device its own lighting back. When the centre leaves, the next linked device
        /// becomes the centre.
        /// </summary>
        public void UnlinkDevice(SelviTecDevice device)
        {
            if (device == null)
            {
                return;
            }
            bool found;
            lock (_links)
            {
                found = _links.RemoveAll(o => o.Key == device) > 0;
                if (device == _centerDevice)
                {
                    found = true;
                    _centerDevice = null;
                    if (_links.Count > 0)
                    {
                        // The first linked device moves to the origin. The other devices keep
                        // their sides.
                        _centerDevice = _links[0].Key;
                        _links.RemoveAt(0);
                    }
                }
            }
            if (found)
            {
                // Release runs outside the lock because it reapplies the device's preset and
                // restarts its engine.
                Release(device);
                Rebuild();
            }
        }

        public int GetSubDeviceCount(SelviTecDeviceModel model)
        {
            lock (_links)
            {
                return _links.Count(o => o.Key.Model == model) + (_centerDevice != null && _centerDevice.Model == model ? 1 : 0);
            }
        }

        public override void ApplyEffects()
        {
            base.ApplyEffects();

            var preset = GetSafePreset();
            if (preset == null)
            {
                return;
            }
            // The effects are cloned, then bound to this device. Only visible ones are played.
            foreach (var effect in preset.Composite.Effects.SafeClone())
            {
                effect.ChangeDevice(this);
                if (effect.Visible)
                {
                    Engine.AddEffect(CreateEffect(effect));
                }
            }
        }

        /// <summary>
        /// Colours the surface, then the linked devices' keys, and sends each device its keys.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            var devices = new HashSet<SelviTecDevice>();
            // Rebuild replaces Keys and _keyLinks under this lock, so a frame never reads a
            // half-built map.
            lock (Keys)
            {
                foreach (var link in _keyLinks)
                {
                    foreach (var target in link.Value)
                    {
                        // Where grids overlap, one surface key lights keys of several devices in
                        // the same colour.
                        target.Value.Color = link.Key.Color;
                        devices.Add(target.Key);
                    }
                }
            }
            // Each device is sent its keys once per frame, outside the lock.
            foreach (var device in devices)
            {
                device.SetLightings(device.Keys);
            }
        }

        public override void SetAllLEDOff()
        {
            base.SetAllLEDOff();
            foreach (var device in GetSubDevices())
            {
                device.SetAllLEDOff();
            }
        }

        private List<SelviTecDevice> GetSubDevices()
        {
            lock (_links)
            {
                var devices = _links.Select(o => o.Key).ToList();
                if (_centerDevice != null)
                {
                    devices.Insert(0, _centerDevice);
                }
                return devices;
            }
        }

        private static void Take(SelviTecDevice device)
        {
            device.Linked = true;
            // The device's own engine stops so that it does not overwrite the composite's frames.
            device.StopEffectEngine();
        }

        private static void Release(SelviTecDevice device)
        {
            device.Linked = false;
            device.ApplyPresetAndEffects(device.GetSafePreset());
            device.StartEffectEngine();
        }

        /// <summary>
        /// Lays the devices out on one grid and restarts the effects on it. A device uses its link
        /// grid (LinkColum, LinkRow) when it has one, else its columns and rows.
        /// </summary>
        private void Rebuild()
        {
            var placed = new List<Tuple<SelviTecDevice, int, int>>();
            lock (_links)
            {
                if (_centerDevice != null)
                {
                    // The centre sits at (0,0). Example: a centre 20 columns wide with two right
                    // links of 5 places them at columns 20 and 25, and a left link of 4 at column
                    // -4. Left and top devices align with the centre's top or left edge.
                    placed.Add(Tuple.Create(_centerDevice, 0, 0));
                    var center = GetSize(_centerDevice);
                    int right = center.Item1, left = 0, top = 0, bottom = center.Item2;
                    foreach (var link in _links)
                    {
                        var size = GetSize(link.Key);
                        switch (link.Value)
                        {
                            case CompositeDeviceDirection.Left:
                                left -= size.Item1;
                                placed.Add(Tuple.Create(link.Key, left, 0));
                                break;
                            case CompositeDeviceDirection.Top:
                                top -= size.Item2;
                                placed.Add(Tuple.Create(link.Key, 0, top));
                                break;
                            case CompositeDeviceDirection.Bottom:
                                placed.Add(Tuple.Create(link.Key, 0, bottom));
                                bottom += size.Item2;
                                break;
                            default:
                                placed.Add(Tuple.Create(link.Key, right, 0));
                                right += size.Item1;
                                break;
                        }
                    }
                }
            }

            // Everything is shifted so that the smallest column and row are 0. With a left link at
            // -4, the centre starts at column 4.
            int minX = placed.Count > 0 ? placed.Min(o => o.Item2) : 0;
            int minY = placed.Count > 0 ? placed.Min(o => o.Item3) : 0;
            lock (Keys)
            {
                Keys.Clear();
                _keyLinks.Clear();
                foreach (var place in placed)
                {
                    var device = place.Item1;
                    var useLink = UsesLinkGrid(device);
                    List<KeyMap> keys;
                    lock (device.Keys)
                    {
                        keys = device.Keys.ToList();
                    }
                    foreach (var key in keys)
                    {
                        int column = (useLink ? key.LinkColum : key.Column) + place.Item2 - minX;
                        int row = (useLink ? key.LinkRow : key.Row) + place.Item3 - minY;
                        // A cell already taken by an earlier device is shared. It keeps the clone
                        // of the first device's key.
                        var cell = Keys.FirstOrDefault(o => o.Column == column && o.Row == row);
                        if (cell == null)
                        {
                            cell = key.Clone();
                            cell.Column = column;
                            cell.Row = row;
                            Keys.Add(cell);
                            _keyLinks[cell] = new List<KeyValuePair<SelviTecDevice, KeyMap>>();
                        }
                        _keyLinks[cell].Add(new KeyValuePair<SelviTecDevice, KeyMap>(device, key));
                    }
                }
            }
            // With no centre the surface is empty, yet the effects are still restarted.
            ApplyEffects();
        }

        private static bool UsesLinkGrid(SelviTecDevice device)
        {
            lock (device.Keys)
            {
                // A device with all link positions at (0,0) uses its normal grid.
                return device.Keys.Any(o => o.LinkColum != 0 || o.LinkRow != 0);
            }
        }

        /// <summary>
        /// Columns and rows the device takes on the grid.
        /// </summary>
        private static Tuple<int, int> GetSize(SelviTecDevice device)
        {
            var useLink = UsesLinkGrid(device);
            lock (device.Keys)
            {
                if (device.Keys.Count == 0)
                {
                    // A device without keys still takes one column and one row, so it shifts its
                    // neighbours by one.
                    return Tuple.Create(1, 1);
                }
                // The size is the largest index plus 1, e.g. columns 0..21 give a width of 22.
                return Tuple.Create(device.Keys.Max(o => useLink ? o.LinkColum : o.Column) + 1, device.Keys.Max(o => useLink ? o.LinkRow : o.Row) + 1);
            }
        }
    }
}
