/*
 * Clamps an integer offset to 0..16384 on every write, including the one the constructor makes
 * through the property.
 */
using System;

namespace GARDENIA.RTA.Core
{
    /// <summary>
    /// Mono's delay offset.
    /// </summary>
    public class DelayOffset
    {
        private int _offset;
        public int offset
        {
            get { return _offset; }
            set { _offset = Math.Min(Math.Max(value, 0), maxOffset); }
        }

        private int maxOffset = 16384;

        public DelayOffset(int offset_)
        {
            this.offset = offset_;
        }
    }
}
