/*
 * Stores one limiter reading as an output level in dB and a gain ratio, clamping values as they
 * are set. A raw 24-bit fixed-point sample can be fed through linearValue, which converts it to dB
 * relative to full scale.
 */
using System;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;

namespace GARDENIA.Common
{
    /// <summary>
    /// 压限器状态
    /// </summary>
    [Serializable]
    public class LimiterStatus
    {
        #region variable
        public const float minRatio = 0.0f;
        public const float maxRatio = 1.0f;

        public const float minLevel = -256;
        public const float maxLevel = 0.0f;
        /// <summary>
        /// 0x007fffff + 1 is 8388608, the full-scale magnitude of a signed 24-bit value.
        /// </summary>
        private const int FixedPoint24Max = 0x007fffff + 1; 

        /// <summary>
        /// 输出电平(-256,0)
        /// </summary>
        private float _level;
        /// <summary>
        /// 缩限比率
        /// </summary>
        private float _ratio;
        #endregion variable

        #region constructor

        public LimiterStatus()
        {
        }
        #endregion constructor

        #region property
        /// <summary>
        /// 输出电平(-256,0)
        /// </summary>
        public float level
        {            
            get { return _level; }
            set
            {
                // Only the top is capped: values above 0 become 0, but nothing stops values below
                // -256.
                _level = value <= maxLevel ? value : maxLevel;
            }
        }

        public float linearValue
        {
            set
            {
                // The sign is dropped first, so -4194304 and 4194304 give the same level.
                value = Math.Abs(value);

                if (value > 0)
                {
                    // For example, 8388608 gives 0 dB, 4194304 gives about -6.02 dB and 1 gives
                    // about -138.5 dB. Anything above full scale comes out positive, and the level
                    // setter caps it to 0.
                    level = 20f * (float)Math.Log10(value / FixedPoint24Max);
                }
                else
                {
                    // The log of zero is undefined, so silence maps to the floor of -256 instead.
                    level = minLevel;
                }
            }
        }


        public float ratio
        {
            get
            {
                return _ratio;
            }
            set
            {
                // Bounded to the range minRatio to maxRatio by Utils.ConstrainValue.
                _ratio = Utils.ConstrainValue(value, minRatio, maxRatio);
            }
        }

        #endregion property
    }
}
