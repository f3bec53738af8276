/*
 * Holds the shared settings of one lighting effect: color, opacity, and speed with its interval
 * bounds. It also keeps two position-based lighting lists, one for the device's full layout and
 * one for the per-key selection. A private constructor sets the defaults, the keys constructor
 * fills both lists from a key map, and ChangeDevice rebuilds the layout for another device while
 * moving selection entries to their keys' new positions. Serialize and Deserialize handle the
 * fields in the same order; older stream versions lack the interval bounds and the layout list.
 * Subclasses provide Clone and may override the defaults, Duration, AllowSelection and
 * Description.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRex.Effects
{
    public abstract class EffectItemBase : IPersistObject
    {
        List<LightingItem> _lightings;  // All Keys if the effect allow select kyes to change its color.
        List<LightingItem> _selectedLightings; // All Selected Keys
        private bool _allowSelection;

        /// <summary>
        /// Defaults to 1000. After deserializing it is clamped into MinInterval to MaxInterval.
        /// </summary>
        public int Speed { get; set; }
        public Guid ID { get; set; }
        public bool Visible { get; set; }
        public int MinInterval { get; set; }
        public int MaxInterval { get; set; }
        public int DefaultInterval { get; set; }

        public ColorItem Color { get; set; }
        public int Opacity { get; set; }

        public virtual int Duration
        {
            get { return this.Speed; }
        }

        /// <summary>
        /// Returns the same list instance that InnerLightings gives subclasses, read-only for
        /// outside callers. SelectedLightings and InnerSelectedLightings share a list in the same
        /// way.
        /// </summary>
        public IReadOnlyList<LightingItem> Lightings
        {
            get
            {
                return this._lightings;
            }
        }

        public IReadOnlyList<LightingItem> SelectedLightings
        {
            get
            {
                return this._selectedLightings;
            }
        }

        protected List<LightingItem> InnerLightings
        {
            get
            {
                return this._lightings;
            }
        }

        protected List<LightingItem> InnerSelectedLightings
        {
            get
            {
                return this._selectedLightings;
            }
        }

        public abstract EffectItemBase Clone();


        public virtual bool AllowSelection
        {
            get { return this._allowSelection; }
            set
            {
                this._allowSelection = value;
            }
        }

        public bool AllowOpacity { get; protected set; }

        /// <summary>
        /// Returns the selection entry at (x, y). If there is none, it first creates one from
        /// Clone(true) of the layout item at that position. The entry is switched off either way.
        /// First throws when the layout has no item at (x, y). The work happens under a lock on the
        /// selection list.
        /// </summary>
        public virtual LightingItem AddLighting(int x, int y)
        {
            LightingItem item = null;
            lock (this._selectedLightings)
            {
                item = this._selectedLightings.FirstOrDefault(o => o.X == x && o.Y == y);
                if (item == null)
                {
                    item = this._lightings.First(o => o.X == x && o.Y == y).Clone(true);
                    this._selectedLightings.Add(item);
                }
                item.On = false;
            }
            return item;
        }

        /// <summary>
        /// Returns null when no selection entry sits at (x, y).
        /// </summary>
        public LightingItem GetSelectedKey(int x, int y)
        {
            LightingItem item = null;
            lock (this._selectedLightings)
            {
                item = this._selectedLightings.FirstOrDefault(o => o.X == x && o.Y == y);
            }
            return item;
        }

        /// <summary>
        /// Takes the same steps as AddLighting without returning the entry. A missing entry at (x,
        /// y) is created from the layout, and the entry is then switched off.
        /// </summary>
        public void RemoveLighting(int x, int y)
        {
            lock (this._selectedLightings)
            {
                var item = this._selectedLightings.FirstOrDefault(o => o.X == x && o.Y == y);
                if (item == null)
                {
                    item = this._lightings.First(o => o.X == x && o.Y == y).Clone(true);
                    this._selectedLightings.Add(item);
                }
                if(item != null)
                {
                    item.On = false;
                }
                
            }
        }
        

        ~EffectItemBase()
        {
            this._lightings.Clear();
            this._selectedLightings.Clear();
        }

        protected virtual void SetupDefaultValues()
        {
            this.SetupDefaultValues(SelviTecDeviceModel.Unknown);
        }

        public virtual void SetupDefaultValues(SelviTecDeviceModel model)
        {
            // Interval bounds in the same units as Speed, which Deserialize clamps against.
            // Streams of version 11 or lower keep these defaults.
            this.MinInterval = 500;
            this.MaxInterval = 3000;
            this.DefaultInterval = 1000;
        }

        private EffectItemBase()
        {
            this._lightings = new List<LightingItem>();
            this._selectedLightings = new List<LightingItem>();
            this.AllowOpacity = true;
            this.ID = Guid.NewGuid();
            this.Visible = true;
            this.Opacity = 100;
            this.Speed = 1000;
            this.Color = new ColorItem(ValriRex.Common.Color.ThemeColor);
            // Runs during base construction, so an override of SetupDefaultValues(model) executes
            // with SelviTecDeviceModel.Unknown before any derived constructor body.
            SetupDefaultValues();
        }
        
        /// <summary>
        /// Null keys leave both lists empty. Each key yields a layout item that is switched on and
        /// a selection item that is switched off in the theme color, both at X = Column and Y =
        /// Row.
        /// </summary>
        public EffectItemBase(IReadOnlyList<KeyMap> keys)
        : this()
        {
            if (keys != null)
            {
                foreach (var key in keys)
                {
                    this._lightings.Add(
                        new LightingItem() { X = key.Column, Y = key.Row, On = true, Key = key.Key });
                    var lighting = new LightingItem()
                    {
                        X = key.Column,
                        Y = key.Row,
                        On = false,
                        Color = ValriRex.Common.Color.ThemeColor,
                        Key = key.Key
                    };
                    this._selectedLightings.Add(lighting);
                }
            }
        }

        /// <summary>
        /// Rebuilds the layout from device.Keys. For keyboards, the selection is matched by key
        /// code so that an entry follows its key to a new position. Any other entry found at that
        /// position is moved to (255, 255) so it no longer matches there. A position held by a Void
        /// entry is left as it is.
        /// </summary>
        public virtual void ChangeDevice(SelviTecDevice device)
        {
            this._lightings.Clear();
            foreach (var key in device.Keys)
            {
                var lighting = new LightingItem() { X = key.Column, Y = key.Row, On = true, Key = key.Key };
                this._lightings.Add(lighting);

                if(device is SelviTecKeyboardDevice)
                {
                    var ltg = this._selectedLightings.FirstOrDefault(o => o.Key == lighting.Key);
                    var blank = this._selectedLightings.FirstOrDefault(o => o.X == lighting.X && o.Y == lighting.Y);
                    // No entry exists for this key. A new one is added, unless the position holds
                    // a Void entry, in which case the key gets no entry at all.
                    if(ltg == null)
                    {
                        if(blank != null)
                        {
                            if( blank.Key == KeyCode.Void)
                            {
                                continue;
                            }
                            blank.X = 255;
                            blank.Y = 255;

                        }
                        this._selectedLightings.Add(
                        new LightingItem()
                        {
                            X = key.Column,
                            Y = key.Row,
                            On = false,
                            Color = ValriRex.Common.Color.ThemeColor,
                            Key = key.Key
                        }); 
                    }
                    else
                    {
                        // When the key's entry already sits at this position, blank is that same
                        // entry, the keys match and nothing moves.
                        if(blank == null || blank.Key != KeyCode.Void)
                        {
                            if (ltg.Key != blank?.Key)
                            {
                                ltg.X = lighting.X;
                                ltg.Y = lighting.Y;
                                if (blank != null)
                                {
                                    blank.X = 255;
                                    blank.Y = 255;
                                }
                            }
                        }
                    }

                }
                else if (!this._selectedLightings.Contains(lighting))
                {
                    // For other devices, a selection entry is added whenever Contains does not
                    // report the new layout item as already in the list.
                    this._selectedLightings.Add(
                    new LightingItem()
                    {
                        X = key.Column,
                        Y = key.Row,
                        On = false,
                        Color = ValriRex.Common.Color.ThemeColor,
                        Key = key.Key
                    }); 
                }
                        
            }
        }



        /// <summary>
        /// Sets only the defaults. The stored values come from a separate Deserialize call.
        /// </summary>
        public EffectItemBase(BinaryReader reader, int version)
            :this()
        {
        }
          
        /// <summary>
        /// Reads fields in the order Serialize writes them. Streams of version 11 or lower have no
        /// interval bounds, and those below 19 have no layout list, which then keeps its current
        /// contents.
        /// </summary>
        public virtual void Deserialize(BinaryReader reader, int version)
        {
            this.ID = new Guid(reader.ReadBytes(16));
            this.Visible = reader.ReadBoolean();
            this.Opacity = reader.ReadInt32();
            this.Speed = reader.ReadInt32();
            this.AllowSelection = reader.ReadBoolean();

            if (version > 11)
            {
                this.MinInterval = (int)reader.ReadInt32();
                this.DefaultInterval = (int)reader.ReadInt32();
                this.MaxInterval = (int)reader.ReadInt32();
            }

            this.Color = new ColorItem(reader, version);

            if (version >= 19)
            {
                // Since version 19, we will also save all Keys.
                Utils.DeserializePersistObjects(this._lightings, reader, version);
            }

            Utils.DeserializePersistObjects(this._selectedLightings, reader, version);
            // Clamps Speed, checking the maximum first. With bounds of 500 and 3000, a stored 4000
            // becomes 3000 and 200 becomes 500.
            if (this.Speed > MaxInterval)
            {
                this.Speed = MaxInterval;
            }
            if(this.Speed < MinInterval)
            {
                this.Speed = MinInterval;
            }
            

        }

        /// <summary>
        /// Always writes the newest layout, including the interval bounds and both lists, so
        /// reading it back needs a version of 19 or later.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write(ID.ToByteArray());
            writer.Write(Visible);
            writer.Write(Opacity);
            writer.Write(Speed);
            writer.Write(AllowSelection);

            writer.Write(MinInterval);
            writer.Write(DefaultInterval);
            writer.Write(MaxInterval);

            Color.Serialize(writer);
            Utils.SerializePersistObjects(this._lightings, writer);
            Utils.SerializePersistObjects(this._selectedLightings, writer);
        }

        /// <summary>
        /// Returns the bytes Serialize produced, taken from the memory stream before the writer and
        /// the stream are disposed.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] bytes = null;
            using(var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    this.Serialize(writer);
                    bytes = ms.ToArray();
                }
            }
            return bytes;
        }

        /// <summary>
        /// Switches every selection entry off. Positions and colors stay unchanged.
        /// </summary>
        public void ClearSelectedKey()
        {
            lock (this._selectedLightings)
            {
                foreach (var ltg in this._selectedLightings)
                {
                    ltg.On = false;
                }
            }
        }

        public virtual  string Description
        {
            get
            {
                return string.Format("Color: {0} Speed: {1} Selection Mode: {2} Opacity: {3}", this.Color, this.Speed, this.AllowSelection, this.Opacity);
            }
        }
    }
}
