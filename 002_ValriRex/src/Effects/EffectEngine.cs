/*
 * Runs a background loop that renders a list of lighting effects, merges their per-key output into
 * one frame and passes each frame to the callback given to Start. The effect list is shared
 * between callers and the loop, and access to it is guarded by locking the list itself. The loop
 * copies the list on each pass so that the effects run outside the lock. TriggerEffect and
 * TriggerKey put one-shot trigger effects at the front of the list, and the loop removes keyboard
 * and mouse triggers once they report Triggered. Sync pre-renders a fixed number of frames,
 * PlayRecordedFrames makes the loop replay such frames, and AddEffect returns it to live
 * compositing.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Effects.Keyboard;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.System.Threading;

namespace ValriRex.Effects
{
    public class EffectEngine
    {
        public SelviTecDeviceModel DeviceModel { get; set; }

        /// <summary>
        /// Ordered effect list. Index 0 is the item the others are attached to when positions
        /// overlap. Every read and write is done while holding a lock on this list.
        /// </summary>
        private List<EffectImplBase> _effects;
        public int FPS { get; set; }
        /// <summary>
        /// Receives each composed or replayed frame. Start sets it, and it is invoked on the worker
        /// thread.
        /// </summary>
        private Action<List<LightingItem>> _lightingItemFilledCallback;

        /// <summary>
        /// Frames replayed while _playRecorededFrames is set. PlayRecordedFrames writes this field,
        /// _playbackInterval and both flags together under lock(this).
        /// </summary>
        List<List<LightingItem>> _recordedFrames;
        private bool _playRecorededFrames;
        /// <summary>
        /// Set when new frames arrive, so that a replay in progress breaks off and restarts with
        /// them. The loop clears it when it takes its snapshot.
        /// </summary>
        private bool _RecorededFramesUpdated;
        /// <summary>
        /// True from Start until the loop exits. A second Start while the loop is still finishing
        /// therefore returns without starting another loop.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Checked once per pass, so setting it does not interrupt a pass already under way.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Milliseconds slept after each replayed frame.
        /// </summary>
        private int _playbackInterval = 30;
            

        internal EffectEngine()
        {
            this._effects = new List<EffectImplBase>();
        }

        /// <summary>
        /// Stops every effect before dropping it, all under the list lock, so the worker's next
        /// snapshot sees an empty list.
        /// </summary>
        public void ClearEffects()
        {
            lock (this._effects)
            {
                this._effects.ForEach(o => o.Stop());
                this._effects.Clear();
            }
        }

        public void AddEffect(EffectImplBase effect)
        {

            if (effect == null)
            {
                return;
            }

            lock (this._effects)
            {
                this._effects.Add(effect);
            }

            // Adding any effect leaves replay mode, so the loop composes live effects again on its
            // next pass. A null effect changes nothing.
            this._playRecorededFrames = false;
        }

        public void RemoveEffectAt(int index)
        {
            lock (this._effects)
            {
                // An index at or past Count is ignored. A matching effect is stopped before it is
                // removed.
                if (index < this._effects.Count)
                {
                    this._effects[index].Stop();
                    this._effects.RemoveAt(index);                    
                }
            }
        }

        public bool IsRunning
        {
            get { return this._running; }
        }

        /// <summary>
        /// Worker loop queued by Start. Each pass either replays the recorded frames or composes
        /// one live frame. Any exception inside a pass is caught and discarded, and the next pass
        /// begins until _stopped is set.
        /// </summary>
        void CompositeEffects()
        {
            // Reused copy of _effects, refilled on every live pass so that RunEffect and
            // compositing happen without holding the list lock.
            List<EffectImplBase> effects = new List<EffectImplBase>();
            var now = DateTime.Now;


            double alpha = 0.0;


            List<List<LightingItem>> frames = null;
            while (!this._stopped)
            {
                try
                {
                    List<LightingItem> ltgs;
                    if (this._playRecorededFrames)
                    {
                        // Takes the frame list and clears the update flag in one step under the
                        // lock PlayRecordedFrames uses, so a list set after this point is noticed
                        // inside the replay.
                        lock (this)
                        {
                            frames = this._recordedFrames;
                            this._RecorededFramesUpdated = false;
                        }

                        // Each pass replays the whole list once, so the frames loop until replay
                        // mode ends. A null list plays nothing.
                        foreach (var frame in frames ?? Enumerable.Empty<List<LightingItem>>())
                        {
                            // Leaving replay mode through AddEffect, or receiving new frames, cuts
                            // the replay off in the middle of the list.
                            if (!this._playRecorededFrames )
                            {
                                break;
                            }
                            if( this._RecorededFramesUpdated)
                            {
                                break;
                            }

                            // The callback receives a new list built from Clone of each recorded
                            // item, not the recorded list itself.
                            var ls2 = new List<LightingItem>();
                            foreach (var ltg in frame)
                            {
                                ls2.Add(ltg.Clone());
                            }

                            if (this._lightingItemFilledCallback != null)
                            {
                                this._lightingItemFilledCallback.Invoke(ls2);
                            }
                            System.Threading.Thread.Sleep(this._playbackInterval);
                        }

                        // Without frames the loop still sleeps one interval, so it does not spin
                        // while waiting.
                        if(frames == null)
                        {
                            System.Threading.Thread.Sleep(this._playbackInterval);
                        }
                    }
                    else
                    {
                        lock (this._effects)
                        {
                            effects.Clear();
                            effects.AddRange(this._effects);
                        }

                        ltgs = new List<LightingItem>();
                        // Effects run from the last in the list down to index 0, and all of them
                        // run before any result is read.
                        for (int i = effects.Count - 1; i >= 0; i--)
                        {
                            effects[i].DeviceModel = DeviceModel;
                            effects[i].RunEffect();
                        }

                        for (int i = 0; i < effects.Count; ++i)
                        {
                            foreach (var ltg in effects[i].Result)
                            {
                                if (ltg.On)
                                {
                                    if (i == 0)
                                    {
                                        ltg.ClearSubItems();
                                    }

                                    var item = ltg.Clone();
                                    // Opacity scales the color's alpha into a fraction passed to
                                    // ColorWithAlpha. For example, alpha 255 at opacity 50 gives
                                    // 255 × 50 / 100 / 255 = 0.5. At opacity 100 the color is left
                                    // unchanged.
                                    if (effects[i].Item.Opacity != 100)
                                    {
                                        alpha = item.Color.A;
                                        alpha = alpha * effects[i].Item.Opacity / 100.0 / 255.0;
                                        item.Color = item.Color.ColorWithAlpha(alpha);
                                    }

                                    // The first item found at an X,Y position becomes the base,
                                    // and items from later effects at that position are added to
                                    // it as sub-items. This makes the item from the lowest effect
                                    // index the one that collects the others. The search through
                                    // the list is linear for every item.
                                    LightingItem ltgItem = ltgs.FirstOrDefault(o => o.X == item.X && o.Y == item.Y);
                                    if (ltgItem != null)
                                    {
                                        ltgItem.AddSubItem(item);
                                    }
                                    else
                                    {
                                        ltgs.Add(item);
                                    }
                                }
                            }
                        }

                        // Each position's item calls BlendColors over its attached sub-items,
                        // which are then cleared, leaving one item per position in the frame.
                        foreach (var ltg in ltgs)
                        {
                            ltg.BlendColors();
                            ltg.ClearSubItems();
                        }

                        // Keyboard and mouse trigger effects whose state has reached Triggered are
                        // stopped and removed from the shared list. The local copy is refilled on
                        // the next pass.
                        lock (this._effects)
                        {
                            foreach (var effect in effects)
                            {
                                if (effect is KeyboardTriggerEffectImplBase)
                                {
                                    if (((KeyboardTriggerEffectImplBase)effect).TriggerState == TriggerState.Triggered)
                                    {
                                        effect.Stop();
                                        this._effects.Remove(effect);
                                    }
                                }

                                if (effect is MouseTriggerImplBase)
                                {
                                    if (((MouseTriggerImplBase)effect).TriggerState == TriggerState.Triggered)
                                    {
                                        effect.Stop();
                                        this._effects.Remove(effect);
                                    }
                                }
                            }
                        }

                        // With effects present, a frame goes out roughly every 5 ms plus render
                        // time. With none, the loop waits 100 ms and then sends an empty frame.
                        // The DebugDisableLighting setting suppresses both sends.
                        if (effects.Count > 0)
                        {

                            if (this._lightingItemFilledCallback != null && !Settings.Instance.DebugDisableLighting)
                            {
                                this._lightingItemFilledCallback.Invoke(ltgs);
                            }
                            System.Threading.Thread.Sleep(5);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                            if (this._lightingItemFilledCallback != null && !Settings.Instance.DebugDisableLighting)
                            {
                                ltgs.Clear();
                                this._lightingItemFilledCallback.Invoke(ltgs);
                            }
                        }
                    }                    
                }
                catch(Exception)
                {
                    
                }
            }
            // Cleared only after the loop ends, so IsRunning stays true while the last pass
            // finishes.
            this._running = false;
        }

        /// <summary>
        /// Marks the effect as Triggering and places it at index 0, ahead of every existing effect
        /// in compositing order.
        /// </summary>
        public void TriggerEffect(TriggerEffectImplBase impl)
        {
            impl.TriggerState = TriggerState.Triggering;
            lock (this._effects)
            {
                this._effects.Insert(0, impl);
            }
        }

        /// <summary>
        /// Stores the callback and queues CompositeEffects on the Windows thread pool. The method
        /// returns once the work item is queued, not when the loop ends. A call made while a loop
        /// is still running keeps the earlier callback.
        /// </summary>
        public async Task Start(Action<List<LightingItem>> lightingItemFilledAction)
        {
            if (this._running)
            {
                return;
            }
            this._lightingItemFilledCallback = lightingItemFilledAction;

            this._running = true;
            this._stopped = false;

            ThreadPool.RunAsync(workitem =>
            {
                CompositeEffects();
            });
            
        }

        /// <summary>
        /// Only requests the end. IsRunning turns false after the worker finishes its current pass.
        /// </summary>
        public void Stop()
        {
            this._stopped = true;
        }

        /// <summary>
        /// Renders effects offline into a list of frames that PlayRecordedFrames can replay.
        /// effects must not be empty, because Max throws on an empty sequence. Here the
        /// framesPerSecond variable holds the total number of frames to render, not a rate.
        /// </summary>
        public List<List<LightingItem>> Sync(List<EffectImplBase>effects, int fps, int maxFrames)
        {
            int frames = 999;
            int framesPerSecond = 0;
            var recorededFrames = new List<List<LightingItem>>();

            for (int i = 0; i < effects.Count; i++)
            {
                effects[i].DeviceModel = DeviceModel;
                effects[i].FramesPerSecond = fps;
                effects[i].SyncMode = true;
                effects[i].Reset();
            }

            // The starting total is the longest effect's frame count, FramesPerCycle × CycleCount,
            // capped at maxFrames.
            framesPerSecond = effects.Max(o => o.FramesPerCycle * o.CycleCount);
            if (framesPerSecond > maxFrames)
            {
                framesPerSecond = maxFrames;
            }

            float coeff = 0.0f;
            bool sensitive = true;
            // If the ratio of the total to any effect's length lies strictly between 1.2 and 2.0,
            // the total is recalculated below.
            for (int i = 0; i < effects.Count; i++)
            {
                coeff = (float)framesPerSecond / (float)(effects[i].FramesPerCycle * effects[i].CycleCount);
                if(coeff < 2.0f && coeff > 1.2)
                {
                    sensitive = false;
                    break;
                }
            }

            // Worked example with maxFrames 300, effect A of 100 frames and B of 60. The first
            // total is 100, and B's ratio of 1.67 leads here. A gives 300 / 100 = 3, the smallest
            // multiple, so the total becomes 3 × 100 = 300. B gives 5, which is not smaller, so
            // the total stays 300.
            if (!sensitive)
            {
                for (int i = 0; i < effects.Count; i++)
                {
                    effects[i].DeviceModel = DeviceModel;
                    effects[i].FramesPerSecond = fps;
                    effects[i].SyncMode = true;
                    effects[i].Reset();
                    if ((maxFrames / (effects[i].FramesPerCycle * effects[i].CycleCount)) < frames)
                    {
                        frames = (maxFrames / (effects[i].FramesPerCycle * effects[i].CycleCount));
                        if (frames == 0)
                        {
                            framesPerSecond = maxFrames;
                        }
                        else
                        {
                            framesPerSecond = frames * effects[i].FramesPerCycle * effects[i].CycleCount;
                        }
                    }
                }                
            }

            // Fits a whole number of each effect's runs into the total. Continuing the example
            // with CycleCount 1, A gets 300 / 3 = 100 frames per cycle and B gets 300 / 5 = 60.
            // Had the total stayed 100, B would get 100 / 1 = 100 frames per cycle. An effect
            // longer than the total gives frames 0, and its cycles are squeezed into total /
            // CycleCount. ReferFramesPerCycle keeps the unrounded value.
            foreach (var effect in effects)
            {
                frames = framesPerSecond / (effect.FramesPerCycle * effect.CycleCount);
                if(frames == 0)
                {
                    effect.FramesPerCycle = framesPerSecond / effect.CycleCount;
                    effect.ReferFramesPerCycle = (float)framesPerSecond / (float)effect.CycleCount;
                }
                else
                {
                    effect.FramesPerCycle = framesPerSecond / frames / effect.CycleCount;
                    effect.ReferFramesPerCycle = (float)framesPerSecond / (float)(frames * effect.CycleCount);
                }
                
            }

            // Each frame runs every effect once in list order and composes the results the same
            // way as the live loop.
            for (int i = 0; i < framesPerSecond; i++)
            {
                var ltgs = new List<LightingItem>();
                double alpha = 0.0;
                foreach (var effect in effects)
                {
                    effect.RunEffect();

                    foreach (var ltg in effect.Result)
                    {
                        if (ltg.On)
                        {
                            if (i == 0)
                            {
                                ltg.ClearSubItems();
                            }
                            var item = ltg.Clone();

                            if (effect.Item.Opacity != 100)
                            {
                                alpha = item.Color.A;
                                alpha = alpha * effect.Item.Opacity / 100.0 / 255.0;
                                item.Color = item.Color.ColorWithAlpha(alpha);
                            }

                            var exist = ltgs.FirstOrDefault(o => o.X == item.X && o.Y == item.Y);
                            if (exist != null)
                            {
                                exist.AddSubItem(item);
                            }
                            else
                            {
                                ltgs.Add(item);
                            }
                        }
                    }
                }

                foreach (var ltg in ltgs)
                {
                    ltg.BlendColors();
                    ltg.ClearSubItems();
                }

                recorededFrames.Add(ltgs);
            }

            return recorededFrames;
        }

        /// <summary>
        /// For each trigger effect in the None state, adds a clone marked Triggering with the given
        /// coordinates. The originals stay in the list, so each call starts another set of
        /// triggered copies.
        /// </summary>
        internal void TriggerKey(int x, int y)
        {
            lock (this._effects)
            {
                var newEffects = new List<EffectImplBase>();
                foreach (var effect in this._effects)
                {
                    if (effect is TriggerEffectImplBase)
                    {
                        if (((TriggerEffectImplBase)effect).TriggerState == TriggerState.None)
                        {
                            var ntEffect = (TriggerEffectImplBase)effect.Clone();
                            ntEffect.TriggerState = TriggerState.Triggering;
                            ntEffect.TriggerX = x;
                            ntEffect.TriggerY = y;
                            newEffects.Add(ntEffect);
                        }
                    }
                }

                // Inserting at index 0 from the last clone down to the first keeps the clones in
                // the same order as their source effects, ahead of everything else.
                for(int i=newEffects.Count - 1; i > -1; i--)
                {
                    this._effects.Insert(0, newEffects[i]);
                }
            }
        }


        /// <summary>
        /// Replaces the replay frames and the per-frame interval in milliseconds, then enters
        /// replay mode. The update flag makes any ongoing replay restart with the new list. Live
        /// compositing resumes only after AddEffect is called.
        /// </summary>
        public void PlayRecordedFrames(List<List<LightingItem>> frames, int interval=30)
        {
            lock (this)
            {
                this._recordedFrames = frames;
                this._playbackInterval = interval;
                this._RecorededFramesUpdated = true;
                this._playRecorededFrames = true;
            }
        }

    }
}
