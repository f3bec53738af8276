/*
 * Builds color grids for matrix effects: an all-black grid of a given size, and the grid size
 * spanned by an effect's selected lights.
 */
using ValriRex.Effects;
using System;
using System.Linq;

namespace ValriRex.Common.Effects.MatrixConfigs.Commons
{
    internal class MatrixHelper
    {
        /// <summary>
        /// The array is indexed [y, x], rows first, so (3, 2) gives 2 rows of 3 black cells.
        /// </summary>
        public static Color[,] GetAllBlack(int xAxisCount, int yAxisCount)
        {
            Color[,] colors = new Color[(int)yAxisCount, (int)xAxisCount];
            for (int y = 0; y < yAxisCount; y++)
            {
                for (int x = 0; x < xAxisCount; x++)
                {
                    colors[y, x] = Color.FromRGB(0, 0, 0);
                }
            }

            return colors;
        }

        /// <summary>
        /// Returns (width, height) as the largest X and Y plus one, so lights at X 0 to 5 give
        /// width 6, even when some positions in between are unused. A null effect, null list or
        /// empty list gives 1 by 1.
        /// </summary>
        public static Tuple<int, int> GetMatrixSize(EffectItemBase effetBase)
        {
            if (effetBase?.SelectedLightings?.Count > 0)
            {
                var xAxisCount = effetBase.SelectedLightings.Max(lightItem => lightItem.X) + 1;
                var yAxisCount = effetBase.SelectedLightings.Max(lightItem => lightItem.Y) + 1;
                return Tuple.Create(xAxisCount, yAxisCount);
            }
            return Tuple.Create(1, 1);
        }
    }
}
