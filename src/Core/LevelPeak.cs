/*
 * Tracks a peak-hold value for a level meter, kept between min and max by these methods. Update
 * raises the peak whenever a new level reaches it, and CheckPeakFall, called repeatedly, lowers
 * the peak once the hold time has passed, by a step that grows with each call. Both return true
 * when they have touched the peak, so the caller knows to redraw.
 */
using System;
using System.Diagnostics;

using GARDENIA.Properties;
using GARDENIA.Comm;
using GARDENIA.Tools;
using GARDENIA.Misc;

namespace GARDENIA.Core
{
    public class LevelPeak
    {
        public const int peak_holdon_time = 1000;
        private const float fallStep = 0.5f;

        public readonly Single min;
        public readonly Single max;
        public Single _peak = 0f;
        public DateTime peakTime = DateTime.Now;
        public Single peak { get { return _peak; } }
        private int fallCount = 0;

        public LevelPeak(Single min_, Single max_)
        {
            Debug.Assert(min_ < max_);

            this.min = min_;
            this.max = max_;
            this._peak = min;
        }

        public bool Update(Single level)
        {
            // 最大峰值为满刻度
            if (level > this.max)
            {
                level = this.max;
            }

            // 如果新值不低于峰值
            if (this._peak <= level)
            {
                this._peak = level;

                this.fallCount = 0;
                this.peakTime = DateTime.Now;

                return true;
            }

            return false;
        }

        public bool CheckPeakFall()
        {
            // 峰值不低于最小值
            if (this._peak > this.min)
            {
                // 如果已经过了峰值保持时间
                if ((DateTime.Now - peakTime).TotalMilliseconds > peak_holdon_time)
                {
                    // Post-increment: the first fall subtracts 0, then 0.5, then 1.0, so after
                    // three calls the peak has dropped 1.5.
                    this._peak = this._peak - fallStep * this.fallCount++;

                    if (this._peak < this.min)
                    {
                        this._peak = this.min;
                    }

                    return true;
                }
            }

            return false;
        }

        public void Reset()
        {
            this._peak = min;
            this.fallCount = 0;
        }
    }
}
