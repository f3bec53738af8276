/*
 * Collects captured color frames during a recording and keeps named frame sets for each effect ID,
 * persisted as JSON in the application settings. StartRecording clears the buffer, gives it a new
 * GUID and raises Start. InsertFrame appends frames only between StartRecording and
 * RecordCompleted, and RecordCompleted raises Completed. SaveCurrentProfiles stores a copy of the
 * buffer under an effect ID together with that GUID. GetTargetFrames, DeleteFrames and
 * DeleteProfile find entries by effect ID and frames ID, and every change to the stored map is
 * written back through Save.
 */
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using ValriRex.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValriRex.Common
{
    public class RecordingHelper
    {
        public event Action<Rectangle> Start;

        public event Action Completed;

        /// <summary>
        /// A lazily created shared instance; the constructor reads the settings on first access.
        /// </summary>
        private static readonly Lazy<RecordingHelper> _lazy = new Lazy<RecordingHelper>(() => new RecordingHelper());
        public static RecordingHelper Instance { get { return _lazy.Value; } }

        /// <summary>
        /// Gate for InsertFrame, guarded by _locker.
        /// </summary>
        private bool _recording = false;

        private readonly List<Color[,]> _currentFrames = new List<Color[,]>();

        /// <summary>
        /// Maps each effect ID to its saved frame sets. It is loaded once in the constructor and
        /// rewritten in full by each Save.
        /// </summary>
        private readonly Dictionary<String, List<CaptureProfileCache>> _allProfilesFrames;

        /// <summary>
        /// GUID of the current buffer, renewed by every StartRecording. Saved sets keep it as their
        /// FramesID.
        /// </summary>
        private string _currentFramesID = string.Empty;

        private readonly object _locker = new object();

        private readonly object _saveLocker = new object();

        /// <summary>
        /// Incremented for each Save request. A queued write only runs if its number is still the
        /// latest.
        /// </summary>
        private long _saveVersion;

        public RecordingHelper()
        {
            Settings.Default.Reload();
            var records = Settings.Default.RecordingSettings;
            if (string.IsNullOrEmpty(records))
            {
                _allProfilesFrames = new Dictionary<String, List<CaptureProfileCache>>();
            }
            else
            {
                // An empty setting yields an empty map; otherwise the whole stored JSON is
                // deserialized.
                _allProfilesFrames = JsonConvert.DeserializeObject<Dictionary<String, List<CaptureProfileCache>>>(records);
            }
        }

        public void InsertFrame(Color[,] frame)
        {
            lock (_locker)
            {
                if (_recording)
                {
                    _currentFrames.Add(frame);
                }
            }
        }

        public List<Color[,]> GetCurrentFrames()
        {
            lock (_locker)
            {
                return _currentFrames.SafeClone();
            }
        }

        private void ResetRecords()
        {
            lock (_locker)
            {
                _currentFrames.Clear();
                _currentFramesID = $"{Guid.NewGuid()}";
            }
        }

        internal void StartRecording(Rectangle captureRect)
        {
            lock (_locker)
            {
                _recording = true;
                // Monitor locks are reentrant, so ResetRecords can take _locker again here. Start
                // is raised while the lock is still held.
                ResetRecords();
                if (Start == null)
                {
                    return;
                }
                Start(captureRect);
            }
        }

        internal void RecordCompleted()
        {
            lock (_locker)
            {
                _recording = false;
                if (Completed == null)
                {
                    return;
                }
                Completed();
            }
        }

        internal string GetCurrentFramesID()
        {
            return _currentFramesID;
        }

        internal void SaveCurrentProfiles(object received)
        {
            var effectId = (String)received;
            // The buffer is cloned so later recordings do not alter the saved set. Saving twice
            // with one FramesID adds two entries with the same ID, and lookups return the first of
            // them.
            var profileCache = new CaptureProfileCache
            {
                Frames = _currentFrames.SafeClone(),
                FramesID = _currentFramesID,
            };
            if (_allProfilesFrames.ContainsKey(effectId))
            {
                _allProfilesFrames[effectId].Add(profileCache);
            }
            else
            {
                _allProfilesFrames.Add(effectId, new List<CaptureProfileCache> { profileCache });
            }
            Save(_allProfilesFrames);
        }

        internal List<Color[,]> GetTargetFrames(VideoCaptureProfileInfo targetProfile)
        {
            var effectID = targetProfile.EffectID;
            // Uses the FramesID of the profile at SelectedIndex. Returns null when the effect or
            // that FramesID is missing; otherwise it returns the stored list itself, not a copy.
            var targetFramesID = targetProfile.Profiles[targetProfile.SelectedIndex].FramesID;
            if (_allProfilesFrames.ContainsKey(effectID))
            {
                var caches = _allProfilesFrames[effectID];
                var targetCache = caches.FirstOrDefault(x => x.FramesID == targetFramesID);
                if (targetCache != null)
                {
                    return targetCache.Frames;
                }
            }
            return null;
        }

        internal void DeleteFrames(object received)
        {
            // received is JSON that names an EffectID and a FramesID. Nothing is saved unless a
            // set was actually removed.
            var deleteCache = JsonConvert.DeserializeObject<CaptureDeleteCache>((string)received);
            if (_allProfilesFrames.ContainsKey(deleteCache.EffectID))
            {
                var caches = _allProfilesFrames[deleteCache.EffectID];
                var targetCache = caches.FirstOrDefault(x => x.FramesID == deleteCache.FramesID);
                if (targetCache != null)
                {
                    _allProfilesFrames[deleteCache.EffectID].Remove(targetCache);
                    Save(_allProfilesFrames);
                }
            }
        }

        internal void DeleteProfile(object received)
        {
            var effectID = (String)received;
            if (_allProfilesFrames.ContainsKey(effectID))
            {
                _allProfilesFrames.Remove(effectID);
                Save(_allProfilesFrames);
            }
        }

        internal void Reset()
        {
            _allProfilesFrames.Clear();
            Save(_allProfilesFrames);
        }

        private void Save(Dictionary<String, List<CaptureProfileCache>> allProfilesFrames)
        {
            // Serialization runs on the caller thread; the settings write runs on a thread-pool
            // thread, so the caller returns before the data is written.
            var caches = JsonConvert.SerializeObject(allProfilesFrames);
            // Example: saves 1 and 2 are queued in quick succession. When task 1 gets the lock,
            // _saveVersion is already 2, so it returns and only task 2 writes, which keeps the
            // newest JSON.
            var version = Interlocked.Increment(ref _saveVersion);
            Task.Run(() =>
            {
                lock (_saveLocker)
                {
                    if (version != Interlocked.Read(ref _saveVersion))
                    {
                        return;
                    }
                    // Store settings.
                    Settings.Default.RecordingSettings = caches;
                    Settings.Default.Save();
                }
            });
        }
    }
}
