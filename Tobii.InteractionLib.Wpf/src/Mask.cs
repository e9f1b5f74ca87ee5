using System;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// A representation of a 3-dimensional object in a radial layout.
    /// </summary>
    public class Mask : IMask, IChecksummable
    {
        /// <summary>
        /// Computed lazily and kept until Data is replaced. Replacing Data is the only thing that
        /// clears the flag, which is enough because ColumnCount and RowCount are set only in the
        /// constructor.
        /// </summary>
        private bool _hasCachedChecksum;
        private int _cachedChecksum;
        private byte[] _data;

        /// <summary>
        /// Creates an instance of the <see cref="Mask"/> class with the specified dimensions in which is represented by a
        /// collection.
        /// </summary>
        /// <param name="columnCount">The number of columns in the radial layout.</param>
        /// <param name="rowCount">The number of rows in the radial layout.</param>
        /// <param name="data">An array where its size shall same as width * height. Where each index represent the second
        /// dimension with a value between 0 and 255 representing depth.</param>
        public Mask(int columnCount, int rowCount, byte[] data)
        {
            Data = data;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        /// <summary>
        /// Gets the number of columns (width) in the radial layout.
        /// </summary>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// Gets the number of rows (height) in the radial layout.
        /// </summary>
        public int RowCount { get; private set; }

        /// <summary>
        /// Gets values containing second dimensional radial depth values. Array size shall be same as width * height. Where
        /// each index represent the second dimension with a value between 0 and 255 representing depth.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                _hasCachedChecksum = false;
            }
        }

        int IChecksummable.GetChecksum()
        {
            if (_hasCachedChecksum)
            {
                return _cachedChecksum;
            }

            // Seed 391 (17 * 23) and multiplier 23; int arithmetic wraps on overflow. Example for
            // a 2x1 mask with data {5, 7}: 393, 393*23+1 = 9040, 9040*23+5 = 207925, 207925*23+7 =
            // 4782282.
            _cachedChecksum = 391 + ColumnCount;
            _cachedChecksum = _cachedChecksum * 23 + RowCount;
            // An empty Data array adds nothing, so only the dimensions count. A null Data throws
            // here.
            for (var i = 0; i < Data.Length; i++)
            {
                _cachedChecksum = _cachedChecksum * 23 + Data[i];
            }
            _hasCachedChecksum = true;

            return _cachedChecksum;
        }
    }
}
