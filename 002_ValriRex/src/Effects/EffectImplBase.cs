/*
 * Drives one running lighting effect frame by frame. RunEffect turns either a frame counter (sync
 * mode) or elapsed wall-clock time (otherwise) into TimePosition, a 0-to-1 phase that subclasses
 * read while they build Result. Reset restarts the clock and counters, recomputes FramesPerCycle
 * from the item's Speed and FramesPerSecond, and looks up the device's sync frame limit. The
 * trigger subclasses gate RunEffect on TriggerState and the trigger coordinates, so an untriggered
 * effect returns false, while sync mode skips that gate.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects
{
    public abstract class EffectImplBase
    {
        private bool _syncMode;
        private int _framesPerCycle;
        /// <summary>
        /// Divisor for FramesPerSpeed; a Speed of 2000 gives 2000 / 5 = 400.
        /// </summary>
        public int MIN_INTERVAL = 5;

        public abstract EffectImplBase Clone();

        /// <summary>
        /// DateTime tick count at which the current timed cycle started; 0 means it has not
        /// started, which the trigger subclasses check.
        /// </summary>
        protected long Timing { get; set; }

        public int FramesPerSpeed { get; set; }

        public float TimePosition { get; protected set; }

        public float Speed { get; set; }

        public SelviTecDeviceModel DeviceModel { get; set; }

        public EffectItemBase Item { get; set; }

        /// <summary>
        /// Created once in the constructor; subclasses such as MatrixEffectBase clear and refill it
        /// on each frame.
        /// </summary>
        public List<LightingItem> Result { get; private set; }

        public EffectImplBase(EffectItemBase item)
        {
            this.Item = item;
            this.Result = new List<LightingItem>();

            // Setting false skips CalculateMaxFramesInCycle, so no frame count is derived while
            // the object is still being built.
            SyncMode = false;
        }

        public virtual bool RunEffect()
        {
            // When FramesPerCycle is 0, for example because FramesPerSecond is 0, sync mode falls
            // through to the timed path.
            if (this.SyncMode && FramesPerCycle > 0)
            {
                // A one-frame cycle always sits at its end; this path returns before FrameCount is
                // advanced.
                if (FramesPerCycle == 1)
                {
                    this.TimePosition = 1;
                    return true;
                }

                // The phase is the frame's place in the reference cycle. With 5 frames per cycle,
                // frames 0 to 4 give 0, 0.25, 0.5, 0.75 and 1, and frame 5 wraps to 0.
                var remainder = (int)(FrameCount % ReferFramesPerCycle);
                this.TimePosition = remainder / (float)(FramesPerCycle - 1);
                // Reachable only when ReferFramesPerCycle has been set above FramesPerCycle,
                // because the FramesPerCycle setter keeps the two equal.
                if (this.TimePosition > 1)
                {
                    this.TimePosition = 1;
                    // Before the last of CycleCount cycles ends, the frame just ahead of the end
                    // is held at 0.999. A frame that follows one which already reached 1 restarts
                    // at 0, so a longer reference cycle does not stay pinned at 1.
                    if (FrameCount < FramesPerCycle * CycleCount)
                    {
                        if (FrameCount + 1 == FramesPerCycle * CycleCount) this.TimePosition = 0.999f;
                        else
                        {
                            remainder = (int)((FrameCount - 1) % ReferFramesPerCycle);
                            if (remainder / (float)(FramesPerCycle - 1) >= 1f) this.TimePosition = 0;
                        }
                    }
                }
                this.FrameCount++;
                return true;
            }
            if (Item != null)
            {
                var speed = Item.Speed;
                // Milliseconds since Timing, capped at Speed so the phase cannot pass 1; Speed
                // 2000 with 500 ms elapsed gives 0.25.
                var difference = (DateTime.Now.Ticks - this.Timing) / TimeSpan.TicksPerMillisecond;
                FramesPerSpeed = Item.Speed / MIN_INTERVAL;

                if (difference > speed) difference = speed;

                this.TimePosition = (float)difference / speed;

                // At the end of a cycle the phase is reported as exactly 1 once, and the clock
                // restarts so the next call begins again near 0.
                if (this.TimePosition >= 1.0f)
                {
                    this.TimePosition = 1.0f;
                    this.Timing = DateTime.Now.Ticks;
                }
            }

            return true;
        }

        /// <summary>
        /// FramesPerCycle and CycleCount are reset before being recalculated. The limit of 120
        /// stays whenever no device of DeviceModel is found or the lookup throws.
        /// </summary>
        public virtual void Reset()
        {
            this.Timing = DateTime.Now.Ticks;
            this.FrameCount = 0;
            this.FramesPerCycle = 0;
            this.CycleCount = 1;
            this.MaxDeviceSyncFrameCount = 120;
            CalculateMaxFramesInCycle();

            try
            {
                var device =
                    SelviTecCenter.Center.Devices.FirstOrDefault(o => o.Model == this.DeviceModel);
                if (device != null) this.MaxDeviceSyncFrameCount = device.MaxSyncFrameCount;
            }
            catch (Exception)
            {
            }
        }

        public virtual void Stop()
        {
        }

        public bool SyncMode
        {
            get => _syncMode;
            set
            {
                _syncMode = value;
                if (value) CalculateMaxFramesInCycle();
            }
        }

        protected virtual void CalculateMaxFramesInCycle()
        {
            // Milliseconds become seconds and are multiplied by the frame rate: Speed 2250 at 30
            // frames per second gives 2.25 × 30 = 67.5, truncated to 67.
            var period = (float)Item.Speed / 1000;
            FramesPerCycle = (int)((float)this.FramesPerSecond * period);
        }

        /// <summary>
        /// Setting this also overwrites ReferFramesPerCycle, so a different reference length must
        /// be set after it.
        /// </summary>
        public int FramesPerCycle
        {
            get => _framesPerCycle;
            set
            {
                _framesPerCycle = value;
                ReferFramesPerCycle = value;
            }
        }

        public float ReferFramesPerCycle { get; set; }

        public int FramesPerSecond { get; set; }

        public int FrameCount { get; set; }

        public int CycleCount { get; set; }

        public int MaxDeviceSyncFrameCount { get; set; }
    }

    #region Extended EffectImplBase

    public abstract class ReactiveEffectImplBase : Keyboard.KeyboardTriggerEffectImplBase
    {
        public ReactiveEffectImplBase(EffectItemBase item) : base(item)
        {
        }

        /// <summary>
        /// Outside sync mode this repeats the timed phase logic itself rather than calling the base
        /// RunEffect, and it also runs while the trigger is None.
        /// </summary>
        public override bool RunEffect()
        {
            if (SyncMode) return base.RunEffect();

            if (TriggerState == TriggerState.Triggering)
                if (TriggerX < 0 || TriggerY < 0) return false;

            if (TriggerState == TriggerState.Triggered)
                return false;

            // Starts the clock on the first timed frame when Reset has not set it.
            if (Timing == 0)
                Timing = DateTime.Now.Ticks;

            if (Item != null)
            {
                var speed = Item.Speed;
                var difference = (DateTime.Now.Ticks - Timing)
                   / TimeSpan.TicksPerMillisecond;

                FramesPerSpeed = Item.Speed / MIN_INTERVAL;

                if (difference > speed) difference = speed;

                this.TimePosition = (float)difference / speed;
                if (this.TimePosition >= 1.0f)
                {
                    this.TimePosition = 1.0f;
                    Timing = DateTime.Now.Ticks;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Life of a trigger effect: None while idle, Triggering while it plays at a key, Triggered
    /// once it has finished and the engine may remove it.
    /// </summary>
    public enum TriggerState
    {
        None = 0,
        Triggering = 1,
        Triggered = 2,
    }

    /// <summary>
    /// Base class for effects with Trigger feature
    /// </summary>
    public abstract class TriggerEffectImplBase : EffectImplBase
    {
        /// <summary>
        /// -1 means no key position; RunEffect produces nothing until both coordinates are
        /// non-negative.
        /// </summary>
        public int TriggerX { get; set; }
        public int TriggerY { get; set; }
        public TriggerState TriggerState { get; set; }

        public TriggerEffectImplBase(EffectItemBase item) : base(item)
        {
            TriggerState = TriggerState.None;
            TriggerX = -1;
            TriggerY = -1;
        }

        public override bool RunEffect()
        {
            if (SyncMode) return base.RunEffect();

            // Outside sync mode, only an active trigger that has a position produces frames; None
            // and Triggered both return false.
            if (TriggerState != TriggerState.Triggering || TriggerX < 0 || TriggerY < 0)
                return false;

            if (TriggerState == TriggerState.Triggering && Timing == 0)
                Timing = DateTime.Now.Ticks;

            return base.RunEffect();
        }
    }

    #endregion Extended EffectImplBase
}
