/*
 * Bridges grid-based effects to per-key lighting. A subclass's Execute returns a colour grid
 * indexed [row, column], and RunEffect copies each selected key and paints it with the cell at the
 * key's Y and X. The sync cycle length comes from GetTotalFrames rather than from Speed.
 */
using ValriRex.Common;
using ValriRex.Common.Effects.MatrixConfigs;
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using ValriRex.Common.Monitors.Models;

namespace ValriRex.Effects.Matrix
{
    abstract class MatrixEffectBase : EffectImplBase
    {
        protected readonly int _xAxisCount;
        protected readonly int _yAxisCount;
        private Color[,] _matrixEffectColors;

        internal abstract int GetTotalFrames();
        internal abstract Color[,] Execute();

        public MatrixEffectBase(EffectItemBase item, int xAxisCount, int yAxisCount) : base(item)
        {
            _xAxisCount = xAxisCount;
            _yAxisCount = yAxisCount;
        }

        public override EffectImplBase Clone()
        {
            return this.Object2Buffer().Buffer2Object<MatrixEffectBase>();
        }


        protected override void CalculateMaxFramesInCycle()
        {
            FramesPerCycle = this.GetTotalFrames();
        }


        public override bool RunEffect()
        {
            Result.Clear();

            _matrixEffectColors = Execute();

            // The item stays locked while its selected lightings are enumerated.
            lock (Item)
            {
                foreach (var key in Item.SelectedLightings)
                {
                    // When selection is allowed, keys that are switched off are left out of
                    // Result.
                    if (Item.AllowSelection && !key.On) continue;

                    var l = key.Clone(true);
                    // Every key's coordinates must fall inside the grid built from the two axis
                    // counts.
                    var color = _matrixEffectColors[l.Y, l.X];
                    l.Color = Color.FromRGB(color.R, color.G, color.B);
                    Result.Add(l);
                }
            }

            return true;
        }
    }
}
