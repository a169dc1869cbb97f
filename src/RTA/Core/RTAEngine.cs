/*
 * Runs the analyser on its own background thread: Start checks the sound card names and launches
 * Run, which loops until Stop clears isRunning. Each pass plays one FFT block from the generator
 * through AudioLoopback and reports the measurement level. It feeds the delay buffer and turns the
 * windowed capture into a dB curve stored in the current trace of groups[activeGroup]. All three
 * events are raised on that thread, not on the caller of Start. MeasureDelay runs inline whenever
 * the delay buffer reports it holds enough data, and then collection starts again.
 */
using System;
using System.Linq;
using System.Threading;
using GARDENIA.RTA.FFTW;
using GARDENIA.RTA.Utils;

namespace GARDENIA.RTA.Core
{
    /// <summary>
    /// The real-time analyser: plays the output signal, captures it back in stereo (left =
    /// reference, right = measurement), and turns each block into a spectrum (SP) or a transfer
    /// function (TF) stored in the current trace of the active group; it also measures the delay
    /// between the two channels.
    /// </summary>
    public class RTAEngine
    {
        /// <summary>
        /// Run reads fftSize, the window, the averaging mode and the generator once at its start,
        /// but reads rtaMode, freqRespMap, tfMagOffset and tfSmooth on every block, so only the
        /// latter take effect while running; MeasureDelay writes param.delay.
        /// </summary>
        public readonly AudioRTAParam param;
        /// <summary>
        /// One group per RefTraceGroupNum value in enum order, so groups[(int)g].group is g and
        /// activeGroup must lie in 0..4.
        /// </summary>
        public readonly TraceGroupBase[] groups = Enum.GetValues(typeof(RefTraceGroupNum)).Cast<RefTraceGroupNum>()
            .Select(g => new TraceGroupBase(g)).ToArray();
        public readonly int loopbackDelay;
        /// <summary>
        /// Read once per block without a lock; a change applies to the next stored trace.
        /// </summary>
        public int activeGroup { get; set; }
        /// <summary>
        /// The input level of the measurement channel in dBFS.
        /// </summary>
        public event Action<double> LevelChanged;
        /// <summary>
        /// Raised after every block with the group whose current trace was just replaced.
        /// </summary>
        public event Action<TraceGroupBase> TraceUpdated;
        /// <summary>
        /// The measured delay in samples.
        /// </summary>
        public event Action<short> DelayMeasured;

        private Thread thread;
        /// <summary>
        /// Volatile so the loop in Run sees a write made by Stop on another thread.
        /// </summary>
        private volatile bool isRunning;

        public RTAEngine(AudioRTAParam param_, int loopbackDelay_)
        {
            param = param_;
            loopbackDelay = loopbackDelay_;
        }

        public bool running
        {
            get { return isRunning; }
        }

        /// <summary>
        /// False, with nothing started, when the sound cards that param names are not there.
        /// </summary>
        public bool Start()
        {
            // A second Start while running neither starts another thread nor checks the devices
            // again.
            if (isRunning)
            {
                return true;
            }
            // Both device names must equal AudioLoopback.DeviceName; otherwise nothing starts and
            // isRunning stays false.
            if (param.outputDeviceDescription != AudioLoopback.DeviceName || param.inputDeviceDescription != AudioLoopback.DeviceName)
            {
                Tools.LogHelper.WriteInfo("RTAEngine.Start()... no sound card \"{0}\" / \"{1}\"", param.outputDeviceDescription, param.inputDeviceDescription);
                return false;
            }
            // Set before the thread starts so the loop condition in Run holds on its first check.
            isRunning = true;
            thread = new Thread(Run) { IsBackground = true, Name = "RTA" };
            thread.Start();
            return true;
        }

        public void Stop()
        {
            isRunning = false;
            // Stop can be called from an event handler running on the RTA thread; joining that
            // thread from itself would never return, so then the loop just ends after the current
            // block.
            if (thread != null && thread != Thread.CurrentThread)
            {
                // Waits for the current block to finish, since Run checks isRunning only at the
                // top of each pass.
                thread.Join();
            }
            thread = null;
        }

        private void Run()
        {
            // A real FFT of n samples gives n / 2 + 1 bins from 0 Hz to sr / 2, e.g. 8193 bins for
            // n = 16384.
            int n = param.fftSize, bins = n / 2 + 1, sr = param.sampleRate;
            AudioLoopback card = new AudioLoopback(sr, loopbackDelay);
            SignalGenerator generator = param.CreateSignalGenerator();
            FFT fft = new FFT(n);
            double[] window = Window(param.rtaWindow, n);
            // All three averagers are built, but each block feeds only the one its mode selects,
            // so switching mode while running continues with whatever that averager already holds.
            RMSAverager rmsAverager = RMSAverager.CreateRMSAverager(bins, param.rtaAverageMode);
            VectorAverager vectorAverager = VectorAverager.CreateVectorAverager(bins, param.rtaAverageMode);
            ComplexAverager complexAverager = ComplexAverager.CreateComplexAverager(bins, param.rtaAverageMode);
            MeasDelayAudioDataBuffer delayBuffer = new MeasDelayAudioDataBuffer();
            // Begins the first delay capture; each measurement below starts the next one.
            delayBuffer.StartRecvAudioData();
            while (isRunning)
            {
                StereoBuffer input = card.PlayAndCapture(generator.Generate(n));
                if (LevelChanged != null)
                {
                    // RMS of the measurement channel in dBFS, e.g. RMS 0.1 gives -20; the 1e-10
                    // floor turns silence into -200 instead of negative infinity.
                    LevelChanged(20 * Math.Log10(Math.Max(Math.Sqrt(input.right.Sum(v => v * v) / n), 1e-10)));
                }
                // RecvData is called only while collecting and returns true once the buffer is
                // full; MeasureDelay then runs here and holds up this block.
                if (delayBuffer.isRecvData && delayBuffer.RecvData(input.left, input.right, n))
                {
                    MeasureDelay(delayBuffer);
                    delayBuffer.StartRecvAudioData();
                }
                // A copy is kept because fft is used again for the reference, so measured stays
                // apart from whatever array that call returns.
                Complex[] measured = (Complex[])fft.Execute(Windowed(input.right, window)).Clone();
                double[] result = new double[bins];
                if (param.rtaMode == RTAMode.SP)
                {
                    // 2 / sum(window) turns a bin magnitude into a sine's peak amplitude: with a
                    // rectangular window the sum is n, a full-scale sine puts n / 2 in its bin and
                    // reads 1.0, i.e. 0 dBFS.
                    double scale = 2 / window.Sum();
                    for (int i = 0; i < bins; i++)
                    {
                        result[i] = measured[i].Magnitude * scale;
                    }
                    // Averaged in place on linear magnitudes, before the dB conversion.
                    rmsAverager.Execute(result);
                }
                else
                {
                    Complex[] reference = fft.Execute(Windowed(input.left, window));
                    if (param.freqRespMap == FreqRespMap.AmpResp)
                    {
                        for (int i = 0; i < bins; i++)
                        {
                            // Reference magnitude floored at 1e-12, so a silent reference bin
                            // gives a large finite ratio rather than infinity.
                            result[i] = measured[i].Magnitude / Math.Max(reference[i].Magnitude, 1e-12);
                        }
                        vectorAverager.Execute(result);
                    }
                    else
                    {
                        // Phase modes average the complex ratios, so bins whose phase changes from
                        // block to block shrink; only the magnitude is stored.
                        Complex[] transfer = new Complex[bins];
                        for (int i = 0; i < bins; i++)
                        {
                            // Complex division returns zero for a zero reference bin, which the dB
                            // step below maps to -200.
                            transfer[i] = measured[i] / reference[i];
                        }
                        complexAverager.Execute(transfer);
                        for (int i = 0; i < bins; i++)
                        {
                            result[i] = transfer[i].Magnitude;
                        }
                    }
                }
                for (int i = 0; i < bins; i++)
                {
                    // E.g. a ratio of 0.5 gives -6.02 dB, plus tfMagOffset in TF mode only; values
                    // at or below 1e-10 become -200.
                    result[i] = 20 * Math.Log10(Math.Max(result[i], 1e-10)) + (param.rtaMode == RTAMode.TF ? param.tfMagOffset : 0);
                }
                if (param.rtaMode == RTAMode.TF)
                {
                    // Smoothing runs on dB values after the offset, so it averages decibels.
                    Smoother.Smooth(result, param.tfSmooth);
                }
                // activeGroup is read once so the stored trace and the event refer to the same
                // group.
                TraceGroupBase group = groups[activeGroup];
                // result is a new array on each pass, so the stored trace is not overwritten by
                // the next block; the previous content of the current trace is replaced.
                group.GetTrace(group.currIndex).Store(result, string.Format("{0}, {1} points, {2}, {3}, {4}",
                    param.rtaMode, n, param.rtaWindow, param.rtaAverageMode, param.outputSignalType));
                if (TraceUpdated != null)
                {
                    TraceUpdated(group);
                }
            }
        }

        /// <summary>
        /// The lag of the cross-correlation peak between reference and measurement, the most
        /// frequent over the buffer's windows, into param.delay (ms).
        /// </summary>
        private void MeasureDelay(MeasDelayAudioDataBuffer buffer)
        {
            // Uses the buffer's own fftSize, not param.fftSize, and builds new plans on every
            // call.
            int n = buffer.fftSize;
            FFT fft = new FFT(n);
            IFFT ifft = new IFFT(n);
            int[] lags = new int[buffer.repeatTimes];
            for (int k = 0; k < buffer.repeatTimes; k++)
            {
                Complex[] reference = (Complex[])fft.Execute(buffer.GetMonoData(k, AudioChannel.Left)).Clone();
                Complex[] measured = fft.Execute(buffer.GetMonoData(k, AudioChannel.Right));
                Complex[] cross = new Complex[n];
                // conj(reference) times measured for bins 0..n/2, mirrored as conjugates into n -
                // i, so the full spectrum is Hermitian and its inverse is the real
                // cross-correlation; bins 0 and n/2 have no mirror.
                for (int i = 0; i <= n / 2; i++)
                {
                    cross[i] = reference[i].Conjugate * measured[i];
                    if (i > 0 && i < n / 2)
                    {
                        cross[n - i] = cross[i].Conjugate;
                    }
                }
                double[] correlation = ifft.Execute(cross);
                int peak = 0;
                // Only lags 0..n/2-1 are searched, i.e. the measurement arriving after the
                // reference; on equal values the earliest lag stays.
                for (int i = 1; i < n / 2; i++)
                {
                    if (correlation[i] > correlation[peak])
                    {
                        peak = i;
                    }
                }
                lags[k] = peak;
            }
            // The most frequent lag, e.g. {120, 121, 120} gives 120; on a tie the lag seen first
            // wins, since OrderByDescending keeps the original order.
            int lag = lags.GroupBy(l => l).OrderByDescending(g => g.Count()).First().Key;
            // Samples to milliseconds: 48 samples at 48000 Hz give 1.0 ms.
            param.delay = lag * 1000f / param.sampleRate;
            if (DelayMeasured != null)
            {
                // The event gets the lag in samples capped at Delay.maxOffset, while param.delay
                // keeps the uncapped value.
                DelayMeasured((short)Math.Min(lag, Delay.maxOffset));
            }
        }

        /// <summary>
        /// The output always has the window's length: shorter data is zero-padded, longer data is
        /// cut.
        /// </summary>
        private static double[] Windowed(double[] data, double[] window)
        {
            double[] result = new double[window.Length];
            for (int i = 0; i < result.Length && i < data.Length; i++)
            {
                result[i] = data[i] * window[i];
            }
            return result;
        }

        /// <summary>
        /// Symmetric windows over n - 1 intervals, so both ends hold the same value; HannWindow and
        /// any unlisted value fall to the Hann default, and Bartlett runs from 0 at the ends to 1
        /// in the middle.
        /// </summary>
        public static double[] Window(WindowFunction function, int n)
        {
            double[] w = new double[n];
            for (int i = 0; i < n; i++)
            {
                double x = 2 * Math.PI * i / (n - 1);
                switch (function)
                {
                    case WindowFunction.Rectangular: w[i] = 1; break;
                    case WindowFunction.Hamming: w[i] = 0.54 - 0.46 * Math.Cos(x); break;
                    case WindowFunction.Blackman: w[i] = 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x); break;
                    case WindowFunction.BlackmanHarris: w[i] = 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x); break;
                    case WindowFunction.FlatTop: w[i] = 0.21557895 - 0.41663158 * Math.Cos(x) + 0.277263158 * Math.Cos(2 * x) - 0.083578947 * Math.Cos(3 * x) + 0.006947368 * Math.Cos(4 * x); break;
                    case WindowFunction.Bartlett: w[i] = 1 - Math.Abs(2.0 * i / (n - 1) - 1); break;
                    default: w[i] = 0.5 - 0.5 * Math.Cos(x); break;
                }
            }
            return w;
        }
    }
}
