/*
 * Peak-hold tracker with a 1024 ms hold whose limits can be changed at run time; UpdateLimit moves
 * min and max and restarts the peak at the new min. UpdatePeak clamps the level to max and raises
 * the peak. CheckPeakFall lowers the peak after the hold by an accelerating step and never below
 * min.
 */
using System;
using System.Diagnostics;
namespace GARDENIA.Core
{
    public class PeakHolder
    {
        public const Int32 peak_holdon_time = 1024;
        private const Single fallAccelerated = 0.4f;

        public Single min;
        public Single max;
        public Single _peak;
        public DateTime peakTime = DateTime.Now;
        public Single peak { get { return _peak; } }
        private Int32 fallCount = 0;

        public PeakHolder(Single min_, Single max_)
        {
            Debug.Assert(min_ < max_);
            this.min = min_;
            this.max = max_;
            this._peak = min;
            this.peakTime = DateTime.Now;
            this.fallCount = 0;
        }

        public void UpdateLimit(Single min_, Single max_)
        {
            Debug.Assert(min_ < max_);

            this.min = min_;
            this.max = max_;
            this._peak = min;
            this.peakTime = DateTime.Now;
            this.fallCount = 0;
        }

        public Boolean UpdatePeak(Single level)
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

        public Boolean CheckPeakFall()
        {
            // 峰值不低于最小值
            if (this._peak > this.min)
            {
                // 如果已经过了峰值保持时间
                if ((DateTime.Now - peakTime).TotalMilliseconds > peak_holdon_time)
                {
                    // Pre-increment: the steps are 0.2, 0.6, 1.0 and so on, so after n falls the
                    // total drop is 0.2 * n * n; three calls lower the peak by 1.8.
                    this._peak -= ((++this.fallCount) - 0.5f) * fallAccelerated;

                    if (this._peak < this.min)
                    {
                        this._peak = this.min;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
