/*
 * Averages real-valued spectra in place by plain arithmetic, without squaring, so results are
 * linear means of the values passed in. The factory sends the FIFO modes to FIFOVectorAverager,
 * INF to a mean over all frames and FAST/SLOW to an exponential average, and returns null for
 * other modes. State lives in each instance and grows or blends with every Execute call.
 */
using System;

namespace GARDENIA.RTA.Core
{
    public class VectorAverager : Averager
    {
        protected VectorAverager(int length)
        {
            _length = length;
        }

        public AverageMode mode { get; protected set; }

        public virtual void Execute(double[] data)
        {
        }

        public static VectorAverager CreateVectorAverager(int data_length, AverageMode mode)
        {
            VectorAverager averager = null;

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
                    // Relies on FIFOMode sharing numeric values with the FIFO members of
                    // AverageMode.
                    FIFOMode fifo_mode = (FIFOMode)mode;
                    averager = new FIFOVectorAverager(data_length, fifo_mode);
                    break;

                case AverageMode.INF:
                    averager = new INFVectorAverager(data_length);
                    break;

                case AverageMode.FAST:
                case AverageMode.SLOW:
                    EXPMode exp_mode = (mode == AverageMode.FAST) ? EXPMode.FAST : EXPMode.SLOW;
                    averager = new EXPVectorAverager(data_length, exp_mode);
                    break;
            }

            return averager;
        }
    }

    public class INFVectorAverager : VectorAverager
    {
        private ulong _count;
        private SignalMag sum;

        public INFVectorAverager(int length)
            : base(length)
        {
            this.sum = new SignalMag(length);
            this.mode = AverageMode.INF;
        }

        public override void Execute(double[] mags)
        {
            _count++;
            for (int i = 0; i < _length; i++)
            {
                this.sum.mags[i] += mags[i];
                // Running mean: inputs 2 then 4 give outputs 2 then 3.
                mags[i] = this.sum.mags[i] / _count;
            }
        }
    }

    public class EXPVectorAverager : VectorAverager
    {
        private ulong _count;
        private SignalMag last;
        private double beta;
        private double _halfLife = 1.0;

        public EXPVectorAverager(int length, EXPMode expMode)
            : base(length)
        {
            this.last = new SignalMag(length);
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
            // beta is 0.5 for FAST and about 0.917 for SLOW, the weight kept from the previous
            // average.
            this.beta = Math.Pow(0.5, _halfLife);
        }

        public override void Execute(double[] mags)
        {
            // The first call seeds last with the frame and returns it unchanged; later calls
            // overwrite the input with the blend.
            if (_count++ > 0)
            {
                for (int i = 0; i < _length; i++)
                {
                    // For example, last 2 and new 4 give 3 with FAST, or about 0.917*2 + 0.083*4 ≈
                    // 2.17 with SLOW.
                    this.last.mags[i] = this.beta * this.last.mags[i] + (1.0F - this.beta) * mags[i];
                }

                Buffer.BlockCopy(this.last.mags, 0, mags, 0, _length * sizeof(double));
            }
            else
            {
                Buffer.BlockCopy(mags, 0, this.last.mags, 0, _length * sizeof(double));
            }
        }
    }
}
