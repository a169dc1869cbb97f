/*
 * Averages successive complex spectra in place, bin by bin, so phase is kept and values whose
 * phase changes between frames partly cancel. CreateComplexAverager picks the subclass from
 * AverageMode. The eight FIFO modes go to FIFOComplexAverager, INF to a mean over all frames, and
 * FAST and SLOW to an exponential average; any other mode returns null. Each instance keeps state
 * across calls, so it should be fed one stream of frames of at least the given length.
 */
using System;
using GARDENIA.RTA.FFTW;

namespace GARDENIA.RTA.Core
{
    public class ComplexAverager : Averager
    {
        protected ComplexAverager(int length)
        {
            _length = length;
        }

        /// <summary>
        /// Set by each subclass constructor to report the mode it implements.
        /// </summary>
        public AverageMode mode { get; protected set; }

        public virtual void Execute(Complex[] signals)
        {
        }

        public static ComplexAverager CreateComplexAverager(int data_length, AverageMode mode)
        {
            ComplexAverager averager = null;

            switch (mode)
            {
                case AverageMode.FIFO1:
                case AverageMode.FIFO2:
                case AverageMode.FIFO4:
                case AverageMode.FIFO8:
                case AverageMode.FIFO16:
                case AverageMode.FIFO32:
                case AverageMode.FIFO64:
                case AverageMode.FIFO128:
                    // The cast keeps the numeric value, so the FIFO members of AverageMode must
                    // share their values with FIFOMode.
                    FIFOMode fifo_mode = (FIFOMode)mode;
                    averager = new FIFOComplexAverager(data_length, fifo_mode);
                    break;

                case AverageMode.INF:
                    averager = new INFComplexAverager(data_length);
                    break;

                case AverageMode.FAST:
                case AverageMode.SLOW:
                    EXPMode exp_mode = (mode == AverageMode.FAST) ? EXPMode.FAST : EXPMode.SLOW;
                    averager = new EXPComplexAverager(data_length, exp_mode);
                    break;
            }

            return averager;
        }
    }

    public class INFComplexAverager : ComplexAverager
    {
        private ulong _count;
        private FreqDomainSignal sum;

        public INFComplexAverager(int length)
            : base(length)
        {
            this.sum = new FreqDomainSignal(length);
            this.mode = AverageMode.INF;
        }

        /// <summary>
        /// Adds the frame to the running sum and replaces each bin with the sum divided by the
        /// frame count. For example, bins of 2 then 4 read 2 then 3. The sum is never reset while
        /// the object lives.
        /// </summary>
        public override void Execute(Complex[] signals)
        {
            _count++;
            for (int i = 0; i < _length; i++)
            {
                this.sum.signals[i] += signals[i];
                signals[i] = this.sum.signals[i] / _count;
            }
        }
    }

    public class EXPComplexAverager : ComplexAverager
    {
        private ulong _count;
        private FreqDomainSignal last;
        private double beta;
        private double _halfLife = 1.0;

        public EXPComplexAverager(int length, EXPMode expMode)
            : base(length)
        {
            this.last = new FreqDomainSignal(length);
            switch (expMode)
            {
                case EXPMode.FAST:
                    this.mode = AverageMode.FAST;
                    this._halfLife = 1;
                    break;

                case EXPMode.SLOW:
                    this.mode = AverageMode.SLOW;
                    this._halfLife = 1F / 8;
                    break;
            }
            // beta is the weight kept from the previous average. FAST gives 0.5^1 = 0.5 and SLOW
            // gives 0.5^(1/8) ≈ 0.917, so each new frame contributes 50% or about 8.3%.
            this.beta = Math.Pow(0.5, _halfLife);
        }

        public override void Execute(Complex[] signals)
        {
            // Post-increment means the first call sees 0: it copies the frame as the starting
            // average and leaves the input as it was. Later calls blend and write the result back
            // into the caller's array.
            if (_count++ > 0)
            {
                for (int i = 0; i < _length; i++)
                {
                    this.last.signals[i] = this.beta * this.last.signals[i] + (1.0F - this.beta) * signals[i];
                }
                Array.Copy(this.last.signals, signals, _length);
            }
            else
            {
                Array.Copy(signals, this.last.signals, _length);
            }
        }
    }
}
