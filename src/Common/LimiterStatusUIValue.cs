/*
 * Turns successive LimiterStatus readings into meter values for display: a level relative to the
 * limiter threshold, a falling peak-hold marker and a gain-reduction figure. Update is meant to be
 * called repeatedly. The peak-hold decay uses wall-clock time between calls, so its result depends
 * on how often and when Update runs.
 */
using System;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;
using GARDENIA.Core.DSP;

namespace GARDENIA.Common
{
    public class LimiterStatusUIValue
    {
        #region constant
        public const short refLevel = 51;
        public const short maxLevel = +4;
        public const short minLevel = -36;
        public const short minCompressed = 0;
        public const short maxCompressed = 10;

        private const int peakHoldTime = 200;
        #endregion constant

        #region fields
        public readonly Limiter limiter;

        private short _compressed;
        private Single _level = minLevel;
        private Single _levelPeakHold = minLevel;
        private Single _peakLevel = minLevel;
        private DateTime _peakTime = DateTime.Now;

        #endregion fields

        /// <summary>
        /// levelPeakHold is an auto-property whose default would be 0, so it is set to the bottom
        /// of the meter here.
        /// </summary>
        public LimiterStatusUIValue(Limiter limiter_)
        {
            limiter = limiter_;
            levelPeakHold = minLevel;
        }

        public void Update(LimiterStatus limiterStatus)
        {
            // Shifts the dB level by refLevel and the limiter threshold, then rounds half away
            // from zero. For example, level -50 with threshold.v 5 gives -50 + 51 - 5 = -4.
            Single sig = (short)Math.Round(limiterStatus.level + refLevel - limiter.threshold.v, 0, MidpointRounding.AwayFromZero);
            _level = Utils.ConstrainValue(sig, minLevel, maxLevel);

            // A new reading at or above the held peak becomes the new peak and restarts the hold
            // timer.
            if (_level >= _levelPeakHold)
            {
                _levelPeakHold = _level;
                _peakLevel = _level;
                _peakTime = DateTime.Now;
                levelPeakHold = (short)Math.Round(_levelPeakHold, 0, MidpointRounding.AwayFromZero);
            }
            else
            {
                if (_levelPeakHold > minLevel)
                {
                    TimeSpan timeSpan = DateTime.Now - _peakTime;
                    // The marker stays still for 200 ms, then falls with the square of the extra
                    // time measured from the original peak. For a peak at 0 seen 400 ms ago, t =
                    // 0.2 s and decay = 25 * 0.04 = 1, so the marker shows -1.
                    if (timeSpan.TotalMilliseconds >= peakHoldTime)
                    {
                        float time = (float)(timeSpan.TotalMilliseconds - peakHoldTime) / 1000;
                        Single decay = 25 * time * time;
                        Single storedPeakLevel = _peakLevel - decay;

                        // The falling marker never drops below the current reading.
                        if (storedPeakLevel < sig)
                        {
                            storedPeakLevel = sig;
                        }
                        _levelPeakHold = Utils.ConstrainValue(storedPeakLevel, minLevel, maxLevel);
                        levelPeakHold = (short)Math.Round(_levelPeakHold, 0, MidpointRounding.AwayFromZero);
                    }
                }
            }

            // A ratio of 0 has no finite dB value, so it is shown as the maximum compression of
            // 10.
            if (limiterStatus.ratio > 0)
            {
                double val = DSPHelper.LinearToDecibels(limiterStatus.ratio);
                // Negating turns a dB attenuation into a positive compression amount, which is
                // rounded and kept within 0 to 10 by Utils.ConstrainValue.
                short com = (short)Math.Round(-val, 0, MidpointRounding.AwayFromZero);
                _compressed = Utils.ConstrainValue(com, minCompressed, maxCompressed);
            }
            else
            {
                _compressed = maxCompressed;
            }
        }

        #region property

        /// <summary>
        /// 该值用于显示(uiLowerAGC)
        /// </summary>
        public Single levelValue
        {
            get { return _level; }
        }

        public short levelPeakHold
        {
            get;
            private set;
        }

        /// <summary>
        /// 该值用于显示(uiLowerAGC_GR)
        /// </summary>
        public short compressed
        {
            get { return _compressed; }
        }
        #endregion property

    }
}
