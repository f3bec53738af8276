/*
 * Extends screen mirroring with a record-and-replay mode driven by the recording helper's events.
 * While a recording runs, each frame is captured from the recorded rectangle and handed to the
 * helper. Otherwise a selected stored profile is replayed frame by frame in a loop, and with no
 * profile selected the grid is black. VideoCapturePlayInfo holds the loaded frames and the replay
 * position, and it is rebuilt when the selected profile or the number of profiles changes.
 */
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Communication;
using ValriRex.Common.Effects.MatrixConfigs.Commons;
using ValriRex.Common.Effects.MatrixConfigs.Devices;
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Matrix
{
    class VideoCapture : ScreenMirror
    {
        protected VideoCapturePlayInfo _playProfileInfo;
        /// <summary>
        /// Non-null only while a recording is in progress; RecordingStart sets it and
        /// RecordCompleted clears it.
        /// </summary>
        private Common.Monitors.Models.MirrorRange _mirrorRange;

        public VideoCapture(EffectItemBase item, int xAxisCount, int yAxisCount) : base(item, xAxisCount, yAxisCount)
        {
            // Removing each handler before adding it keeps this instance registered at most once
            // per event.
            RecordingHelper.Instance.Start -= RecordingStart;
            RecordingHelper.Instance.Start += RecordingStart;
            RecordingHelper.Instance.Completed -= RecordCompleted;
            RecordingHelper.Instance.Completed += RecordCompleted;
        }

        private void RecordCompleted()
        {
            _mirrorRange = null;
        }

        private void RecordingStart(System.Drawing.Rectangle captureRect)
        {
            _mirrorRange = new Common.Monitors.Models.MirrorRange
            {
                X = captureRect.X,
                Y = captureRect.Y,
                Width = captureRect.Width,
                Height = captureRect.Height
            };
        }

        internal override Color[,] Execute()
        {
            var configs = (VideoCaptureConfigs)((IDeviceConfigs)Item).GetConfigs();
            var profileInfo = (VideoCaptureProfileInfo)configs.ProfileInfo;

            if (_mirrorRange != null)
            {
                // Recording ignores the vivid rate, and the frame is passed to InsertFrame even
                // when the capture returned null.
                var colors = this.CaptureColors(_mirrorRange, 0);
                RecordingHelper.Instance.InsertFrame(colors);

                if (colors is not null)
                {
                    _previousFrames = colors;
                }
            }
            else if (profileInfo.SelectedIndex != -1 && profileInfo.Profiles.Count > 0)
            {
                _previousFrames = PlayProfile(profileInfo);
            }
            else
            {
                if (_playProfileInfo is not null)
                {
                    // Dropping the play info means a later selection reloads its frames and starts
                    // from the first one.
                    _playProfileInfo = null;
                }
                _previousFrames = MatrixHelper.GetAllBlack(_xAxisCount, _yAxisCount);
            }
            return _previousFrames;
        }

        private Color[,] PlayProfile(VideoCaptureProfileInfo profileInfo)
        {
            // Reloads when nothing is loaded or when the selection index or profile count has
            // changed; otherwise playback continues where it stopped.
            if (_playProfileInfo is null ||
                _playProfileInfo.ProfileIndex != profileInfo.SelectedIndex ||
                _playProfileInfo.ProfileCount != profileInfo.Profiles.Count)
            {
                var frames = RecordingHelper.Instance.GetTargetFrames(profileInfo);
                if (frames is not null)
                {
                    _playProfileInfo = new VideoCapturePlayInfo(
                        profileInfo.SelectedIndex,
                        profileInfo.Profiles.Count,
                        frames);
                }
                else
                {
                    // With no frames available this call shows black, and the load is tried again
                    // on the next frame.
                    return MatrixHelper.GetAllBlack(_xAxisCount, _yAxisCount);
                }


            }
            return _playProfileInfo.GetCurrentFrame();
        }


    }

    /// <summary>
    /// Cycles through a fixed list of frames; ProfileIndex and ProfileCount record which selection
    /// the list was loaded for.
    /// </summary>
    class VideoCapturePlayInfo
    {
        public int ProfileIndex { get; private set; }

        public int ProfileCount { get; private set; }

        private int _frameIndex;
        private readonly List<Color[,]> _frames;

        public VideoCapturePlayInfo(int profileIndex, int profileCount, List<Color[,]> frames)
        {
            ProfileIndex = profileIndex;
            ProfileCount = profileCount;
            _frames = frames ?? throw new ArgumentNullException(nameof(frames), "frames cannot be null.");
            _frameIndex = 0;
        }

        internal Color[,] GetCurrentFrame()
        {
            // An empty frame list throws InvalidOperationException instead of returning a frame.
            if (_frames.Count == 0)
            {
                throw new InvalidOperationException("No frames available.");
            }

            var colors = _frames[_frameIndex];

            // Wraps to the start, so with 3 frames the sequence is 0, 1, 2, 0, 1 and so on.
            _frameIndex = (_frameIndex + 1) % _frames.Count;

            return colors;
        }
    }

}
