/*
 * Tracks a meter level and its peak, both clamped to a lower and an upper limit. New readings push
 * the level up. Once the hold time has passed, FreeFall brings it down from the peak along a
 * constant-acceleration curve. Each successful update restarts the hold timer.
 */
using System;
using GARDENIA.Core;

namespace GARDENIA.Common
{
    public class PeakValueHolder
    {
        const float DefaultFallAcceleratedSpeed = 48f;
        readonly int lowerLimiter;
        readonly int upperLimiter;
        public readonly int peakHoldTimeInMs;
        public readonly float dropAcceleratedSpeed;

        public int peakValue { get; private set; }

        public int _currValue;
        public int currValue 
        { 
            get { return _currValue; }
            private set
            {
                // Clamping happens before the comparison, so the peak can never go past
                // upperLimiter.
                _currValue = Utils.ConstrainValue(value, lowerLimiter, upperLimiter);
                if (peakValue < _currValue)
                {
                    peakValue = _currValue;
                    peakTriggerTime = DateTime.Now;
                }
            }
        }

        public DateTime peakTriggerTime { get; set; }

        public PeakValueHolder(int lowerLimiter, int upperLimiter, int holdTimeInMs, float fallAcceleratedSpeed = DefaultFallAcceleratedSpeed)
        {
            this.lowerLimiter = lowerLimiter;
            this.upperLimiter = upperLimiter;
            this.peakHoldTimeInMs = holdTimeInMs;
            this.dropAcceleratedSpeed = fallAcceleratedSpeed;

            // The peak is set before currValue. Otherwise the setter would compare against the
            // default peak of 0 and, for a negative lower limit, keep 0 as the peak.
            this.peakValue = lowerLimiter;
            this.currValue = lowerLimiter;
            this.peakTriggerTime = DateTime.Now;
        }

        public void Reset()
        {
            peakValue = lowerLimiter;
            currValue = lowerLimiter;
            peakTriggerTime = DateTime.Now;
        }

        public bool UpdateCurrValue(double value)
        {
            int rValue = (int)Math.Round(value, 0, MidpointRounding.AwayFromZero);
            rValue = Utils.ConstrainValue(rValue, lowerLimiter, upperLimiter);

            // Readings below the current level are rejected and return false. An equal or higher
            // reading sets both the level and the peak to it and restarts the hold. For example,
            // with peak -10 and a fallen level of -30, a reading of -20 lowers the peak to -20.
            if (_currValue <= rValue)
            {
                _currValue = rValue;
                peakValue = _currValue;
                peakTriggerTime = DateTime.Now;
                return true;
            }
            else
                return false;
        }

        public bool FreeFall()
        {
            if (currValue <= lowerLimiter)
                return false;

            // No fall happens while still at the lower limit or inside the hold window.
            TimeSpan diffTimeSpan = DateTime.Now - peakTriggerTime;
            if (diffTimeSpan.TotalMilliseconds <= peakHoldTimeInMs)
                return false;

            double diffTime = (diffTimeSpan.TotalMilliseconds - peakHoldTimeInMs) / 1000;
            // Distance fallen is 0.5 × a × t², where t is in seconds after the hold ends. For
            // example, with a = 48 and t = 1 s, the drop is 24, so a peak of 0 gives a level of
            // -24 before clamping.
            double s = 0.5 * dropAcceleratedSpeed * diffTime * diffTime;
            int rCurrValue = (int)Math.Round(peakValue - s, 0, MidpointRounding.AwayFromZero);
            // The result never exceeds peakValue, so the setter leaves the peak and trigger time
            // unchanged, and each call measures the fall from the same start.
            currValue = Utils.ConstrainValue(rCurrValue, lowerLimiter, upperLimiter);
            return true;
        }
    }
}
