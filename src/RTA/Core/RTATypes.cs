/*
 * Holds the analyser's setting enums and the helpers Run uses on each block: FIFO averagers over
 * the last 2^k frames, a moving-average smoother, the output signal generators and the trace
 * storage. Generators keep their phase, filter or position state between Generate calls, so
 * consecutive blocks join without a jump. Averagers and the smoother work in place, so the caller
 * reads the result from the array it passed. Traces come four to a TraceGroupBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENIA.RTA.FFTW;

namespace GARDENIA.RTA.Core
{
    public enum RTAMode { SP, TF }

    public enum FFTSize { fftSize32k, fftSize16k, fftSize8k, FPPO }

    public enum WindowFunction { HannWindow, Rectangular, Hamming, Blackman, BlackmanHarris, FlatTop, Bartlett }

    public enum EXPMode { FAST, SLOW }

    /// <summary>
    /// Averages the last 1, 2, 4 ... 128 frames; the values equal Averager.AverageMode's FIFO ones.
    /// </summary>
    public enum FIFOMode { FIFO1, FIFO2, FIFO4, FIFO8, FIFO16, FIFO32, FIFO64, FIFO128 }

    public enum SpectrumScale { Log, Linear, Octave1, Octave3, Octave6, Octave12 }

    public enum SpectrumMap { DoubleCh, LeftCh, RightCh }

    public enum FreqRespMap { AmpRespAndPhaseResp, AmpResp, PhaseResp }

    public enum OutputSignalType { PinkNoise, PinkSweep, Sine, DualSine }

    public enum RTASampleRate { sr48k, sr96k }

    public enum RTASampleBitDepth { bd16Bit, bd24Bit }

    public enum AudioChannel { Left, Right }

    public enum InputSignal { Stereo, Left, Right }

    public enum RefTraceGroupNum { GroupA, GroupB, GroupC, GroupD, GroupE }

    public class Averager
    {
        /// <summary>
        /// The first eight members have the same order and values as FIFOMode, which the averagers'
        /// casts rely on.
        /// </summary>
        public enum AverageMode { FIFO1, FIFO2, FIFO4, FIFO8, FIFO16, FIFO32, FIFO64, FIFO128, INF, FAST, SLOW }

        /// <summary>
        /// Bins each averager handles; input beyond it is ignored, while shorter input throws when
        /// indexed.
        /// </summary>
        protected int _length;

        /// <summary>
        /// How many frames a FIFO mode averages.
        /// </summary>
        protected static int FrameCount(FIFOMode mode)
        {
            // FIFO1 (0) gives 1, FIFO8 (3) gives 8, FIFO128 (7) gives 128.
            return 1 << (int)mode;
        }
    }

    public class SignalMag
    {
        public readonly double[] mags;

        public SignalMag(int length)
        {
            mags = new double[length];
        }
    }

    /// <summary>
    /// RMS of the last N magnitude frames.
    /// </summary>
    public class FIFORMSAverager : RMSAverager
    {
        private readonly Queue<double[]> frames = new Queue<double[]>();
        private readonly int count;

        public FIFORMSAverager(int length, FIFOMode fifoMode)
            : base(length)
        {
            count = FrameCount(fifoMode);
            // Cast by numeric value, relying on the matching enum order.
            mode = (AverageMode)fifoMode;
        }

        public override void Execute(double[] data)
        {
            // Squares are copied into the queue before data is overwritten below, so queued frames
            // stay unchanged.
            frames.Enqueue(data.Take(_length).Select(m => m * m).ToArray());
            // At most count frames are held; until then the average covers fewer, so the first
            // output equals the first frame.
            if (frames.Count > count)
            {
                frames.Dequeue();
            }
            for (int i = 0; i < _length; i++)
            {
                // E.g. magnitudes 1 and 3 give sqrt((1 + 9) / 2), about 2.236, more than their
                // mean of 2.
                data[i] = Math.Sqrt(frames.Sum(f => f[i]) / frames.Count);
            }
        }
    }

    /// <summary>
    /// Mean of the last N magnitude frames.
    /// </summary>
    public class FIFOVectorAverager : VectorAverager
    {
        private readonly Queue<double[]> frames = new Queue<double[]>();
        private readonly int count;

        public FIFOVectorAverager(int length, FIFOMode fifoMode)
            : base(length)
        {
            count = FrameCount(fifoMode);
            mode = (AverageMode)fifoMode;
        }

        public override void Execute(double[] data)
        {
            // Copied because data is overwritten below.
            frames.Enqueue(data.Take(_length).ToArray());
            if (frames.Count > count)
            {
                frames.Dequeue();
            }
            for (int i = 0; i < _length; i++)
            {
                // E.g. 1 and 3 give 2.
                data[i] = frames.Sum(f => f[i]) / frames.Count;
            }
        }
    }

    /// <summary>
    /// Mean of the last N complex frames.
    /// </summary>
    public class FIFOComplexAverager : ComplexAverager
    {
        private readonly Queue<Complex[]> frames = new Queue<Complex[]>();
        private readonly int count;

        public FIFOComplexAverager(int length, FIFOMode fifoMode)
            : base(length)
        {
            count = FrameCount(fifoMode);
            mode = (AverageMode)fifoMode;
        }

        public override void Execute(Complex[] signals)
        {
            // Copied because signals is overwritten below.
            frames.Enqueue(signals.Take(_length).ToArray());
            if (frames.Count > count)
            {
                frames.Dequeue();
            }
            for (int i = 0; i < _length; i++)
            {
                Complex sum = new Complex();
                foreach (Complex[] frame in frames)
                {
                    sum = sum + frame[i];
                }
                // E.g. 1+0i and -1+0i average to 0 although each has magnitude 1, so parts whose
                // phase varies cancel.
                signals[i] = sum / frames.Count;
            }
        }
    }

    /// <summary>
    /// Smooths a response over a moving window of bins.
    /// </summary>
    public class Smoother
    {
        public enum SmoothPoint { None, Point3, Point5, Point9, Point17 }

        /// <summary>
        /// Indexed by the SmoothPoint value, so its order must match the enum.
        /// </summary>
        private static readonly int[] widths = { 1, 3, 5, 9, 17 };

        public static void Smooth(double[] data, SmoothPoint point)
        {
            // Half-width of the window: Point5 gives 2, an average of five bins; None gives 0 and
            // leaves data as is.
            int half = widths[(int)point] / 2;
            if (half == 0)
            {
                return;
            }
            // Averages read the unsmoothed copy, not neighbours already smoothed in this pass.
            double[] source = (double[])data.Clone();
            for (int i = 0; i < data.Length; i++)
            {
                // The window shrinks at the ends: with half 2, bin 0 averages bins 0..2 and
                // divides by 3.
                int from = Math.Max(0, i - half), to = Math.Min(data.Length - 1, i + half);
                double sum = 0;
                for (int j = from; j <= to; j++)
                {
                    sum += source[j];
                }
                data[i] = sum / (to - from + 1);
            }
        }
    }

    /// <summary>
    /// A generator level in dBFS (the peak of a sine, the RMS of the noise and the sweep).
    /// </summary>
    public class OutputSignalLevel
    {
        public float level = -20f;
    }

    public class OutputSineSignalFreq
    {
        public float freq = 1000f;
    }

    /// <summary>
    /// Produces the RTA's output signal block by block.
    /// </summary>
    public abstract class SignalGenerator
    {
        public abstract double[] Generate(int count);

        protected static double Amplitude(float levelIndB)
        {
            // 10^(dB / 20): -20 gives 0.1, 0 gives 1.0, -6 gives about 0.501.
            return Math.Pow(10, levelIndB / 20.0);
        }
    }

    public class SineGenerator : SignalGenerator
    {
        private readonly double amplitude, step;
        private double phase;

        public SineGenerator(int sampleRate, float level, float freq)
        {
            amplitude = Amplitude(level);
            // Phase step per sample in radians; 1000 Hz at 48000 Hz is about 0.1309.
            step = 2 * Math.PI * freq / sampleRate;
        }

        public override double[] Generate(int count)
        {
            double[] block = new double[count];
            for (int i = 0; i < count; i++)
            {
                block[i] = amplitude * Math.Sin(phase);
                // Phase carries over between calls so the next block continues the wave; the
                // modulo keeps it within one cycle.
                phase = (phase + step) % (2 * Math.PI);
            }
            return block;
        }
    }

    public class DualSineGenerator : SignalGenerator
    {
        private readonly SineGenerator first, second;

        public DualSineGenerator(int sampleRate, float level1, float freq1, float level2, float freq2)
        {
            first = new SineGenerator(sampleRate, level1, freq1);
            second = new SineGenerator(sampleRate, level2, freq2);
        }

        public override double[] Generate(int count)
        {
            double[] a = first.Generate(count), b = second.Generate(count);
            // Summed sample by sample, so the peak can approach the sum of both amplitudes, e.g.
            // two -6 dBFS sines near 1.0.
            return a.Select((v, i) => v + b[i]).ToArray();
        }
    }

    /// <summary>
    /// Pink noise (white noise through a -3 dB per octave filter), scaled to its RMS level.
    /// </summary>
    public class PinkNoiseGenerator : SignalGenerator
    {
        private readonly Random random = new Random();
        private readonly double gain;
        /// <summary>
        /// Filter state carried across calls.
        /// </summary>
        private double b0, b1, b2, b3, b4, b5, b6;

        public PinkNoiseGenerator(float level)
        {
            // The filter's output RMS for unit-RMS white noise is about 2.7.
            gain = Amplitude(level) / 2.7;
        }

        public override double[] Generate(int count)
        {
            double[] block = new double[count];
            for (int i = 0; i < count; i++)
            {
                // Uniform in [-sqrt(3), sqrt(3)), which has variance 1, so the white noise has
                // unit RMS.
                double white = (random.NextDouble() * 2 - 1) * Math.Sqrt(3);
                b0 = 0.99886 * b0 + white * 0.0555179;
                b1 = 0.99332 * b1 + white * 0.0750759;
                b2 = 0.96900 * b2 + white * 0.1538520;
                b3 = 0.86650 * b3 + white * 0.3104856;
                b4 = 0.55000 * b4 + white * 0.5329522;
                b5 = -0.7616 * b5 - white * 0.0168980;
                block[i] = gain * (b0 + b1 + b2 + b3 + b4 + b5 + b6 + white * 0.5362);
                // Updated after use, so b6 adds the previous sample's white value.
                b6 = white * 0.115926;
            }
            return block;
        }
    }

    /// <summary>
    /// A logarithmic sweep from 20 Hz to 20 kHz that repeats every FFT block, with equal energy per
    /// octave; its level is the RMS.
    /// </summary>
    public class PinkSweepGenerator : SignalGenerator
    {
        private readonly double amplitude;
        private readonly int period;
        private int position;

        public PinkSweepGenerator(FFTSize fftSize, float level)
        {
            // A sine's peak is sqrt(2) times its RMS, so the level is the RMS: -20 dBFS gives a
            // peak of about 0.1414.
            amplitude = Amplitude(level) * Math.Sqrt(2);
            period = AudioRTAParam.GetFftSize(fftSize);
        }

        public override double[] Generate(int count)
        {
            const double f1 = 20, f2 = 20000, sr = AudioRTAParam.SampleRate48k;
            // k = ln(1000), about 6.908; duration is the period in seconds.
            double duration = period / sr, k = Math.Log(f2 / f1);
            double[] block = new double[count];
            for (int i = 0; i < count; i++)
            {
                double t = position / sr;
                // Exponential sweep whose instantaneous frequency is f1 * exp(k * t / duration):
                // 20 Hz at t = 0, 20000 Hz at t = duration.
                block[i] = amplitude * Math.Sin(2 * Math.PI * f1 * duration / k * (Math.Exp(t / duration * k) - 1));
                // Wraps to 0 after period samples, so the next sample starts again at 20 Hz.
                position = (position + 1) % period;
            }
            return block;
        }
    }

    /// <summary>
    /// One stored trace: its magnitudes in dB per FFT bin and what was measured.
    /// </summary>
    public class RefTraceInfoBase
    {
        public bool isValid { get; private set; }
        public double[] data { get; private set; }
        public string description { get; private set; }
        public DateTime time { get; private set; }

        /// <summary>
        /// Keeps the array itself, not a copy, and stamps the local time.
        /// </summary>
        public void Store(double[] data_, string description_)
        {
            data = data_;
            description = description_;
            time = DateTime.Now;
            isValid = true;
        }

        public override string ToString()
        {
            // Empty for a trace that was never stored.
            return isValid ? string.Format("{0}{1}{2:yyyy-MM-dd HH:mm:ss}", description, Environment.NewLine, time) : string.Empty;
        }
    }

    /// <summary>
    /// A group of four traces, the selected one and whether the group is shown.
    /// </summary>
    public class TraceGroupBase
    {
        public const int TraceCount = 4;
        public readonly RefTraceGroupNum group;
        public readonly RefTraceInfoBase[] traces = Enumerable.Range(0, TraceCount).Select(i => new RefTraceInfoBase()).ToArray();
        /// <summary>
        /// Must lie in 0..TraceCount-1; GetTrace throws IndexOutOfRangeException for any other
        /// index.
        /// </summary>
        public int currIndex { get; set; }
        public bool isShow { get; set; }

        public TraceGroupBase(RefTraceGroupNum group_)
        {
            group = group_;
        }

        public RefTraceInfoBase GetTrace(int index)
        {
            return traces[index];
        }
    }
}
