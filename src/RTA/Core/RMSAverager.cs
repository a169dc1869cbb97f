/*
 * Averages magnitude spectra by power rather than amplitude: each value is squared, averaged and
 * square-rooted, giving an RMS over frames. The factory maps the FIFO modes to FIFORMSAverager,
 * INF to a mean over all frames and FAST/SLOW to an exponential average, and returns null for
 * other modes. Results overwrite the caller's array in place. StereoRMSAverager pairs two
 * independent averagers of the same mode and length for the left and right channels.
 */
using System;

namespace GARDENIA.RTA.Core
{
    public class RMSAverager : Averager
    {
        protected RMSAverager(int length)
        {
            _length = length;
        }

        public AverageMode mode { get; protected set; }

        public virtual void Execute(double[] data)
        {
        }

        public static RMSAverager CreateRMSAverager(int data_length, AverageMode mode)
        {
            RMSAverager averager = null;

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
                    // The numeric value carries over, so the FIFO members of both enums must line
                    // up.
                    FIFOMode fifo_mode = (FIFOMode)mode;
                    averager = new FIFORMSAverager(data_length, fifo_mode);
                    break;

                case AverageMode.INF:
                    averager = new INFRMSAverager(data_length);
                    break;

                case AverageMode.FAST:
                case AverageMode.SLOW:
                    EXPMode exp_mode = (mode == AverageMode.FAST) ? EXPMode.FAST : EXPMode.SLOW;
                    averager = new EXPRMSAverager(data_length, exp_mode);
                    break;
            }

            return averager;
        }
    }

    public class INFRMSAverager : RMSAverager
    {
        private ulong _count;
        private SignalMag sum;

        public INFRMSAverager(int length)
            : base(length)
        {
            this.sum = new SignalMag(length);
            this.mode = AverageMode.INF;
        }

        /// <summary>
        /// Example: inputs 3 then 4 give sums 9 and 25, so the outputs are 3 and sqrt(25/2) ≈ 3.54,
        /// slightly above the plain mean of 3.5.
        /// </summary>
        public override void Execute(double[] mags)
        {
            _count++;
            for (int i = 0; i < _length; i++)
            {
                this.sum.mags[i] += mags[i] * mags[i];
                mags[i] = Math.Sqrt(this.sum.mags[i] / _count);
            }
        }
    }

    public class EXPRMSAverager : RMSAverager
    {
        private ulong _count;
        private SignalMag last;
        private double beta;
        private double _halfLife = 1.0;

        public EXPRMSAverager(int length, EXPMode expMode)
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
            // FAST gives beta 0.5 and SLOW gives about 0.917, the share of the previous power
            // average kept on each call.
            this.beta = Math.Pow(0.5, _halfLife);
        }

        public override void Execute(double[] mags)
        {
            // The first call only seeds last with the frame; the input stays unchanged.
            if (_count++ > 0)
            {
                for (int i = 0; i < _length; i++)
                {
                    // Exponential average of squares. With FAST, last 3 and new 4 give sqrt(0.5*9
                    // + 0.5*16) ≈ 3.54.
                    this.last.mags[i] = Math.Sqrt(this.beta * this.last.mags[i] * this.last.mags[i] + (1.0 - this.beta) * mags[i] * mags[i]);
                }
                // BlockCopy counts bytes: _length doubles at 8 bytes each.
                Buffer.BlockCopy(this.last.mags, 0, mags, 0, _length * sizeof(double));
            }
            else
            {
                Buffer.BlockCopy(mags, 0, this.last.mags, 0, _length * sizeof(double));
            }
        }
    }

    public class StereoRMSAverager
    {
        private RMSAverager leftAverager;
        private RMSAverager rightAverager;

        public Averager.AverageMode averageMode { get; private set; }

        public int length { get; private set; }

        /// <summary>
        /// Each channel has separate state, so the two never mix. Execute needs arrays of at least
        /// data_length for both sides.
        /// </summary>
        public StereoRMSAverager(int data_length, Averager.AverageMode mode)
        {
            this.length = data_length;
            this.averageMode = mode;
            leftAverager = RMSAverager.CreateRMSAverager(data_length, mode);
            rightAverager = RMSAverager.CreateRMSAverager(data_length, mode);
        }

        public void Execute(double[] left, double[] right)
        {
            leftAverager.Execute(left);
            rightAverager.Execute(right);
        }
    }
}
