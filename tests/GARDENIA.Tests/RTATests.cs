/*
 * Tests the RTA parts from the numeric core outward: the FFT and IFFT round trip, the averagers
 * and smoother on one-value frames, the signal generators' levels and spectra, the engine's
 * capture and delay measurement, and the RTA page drawing traces in a shown form. FullSpectrum,
 * PeakBin and BandEnergy build on FFT.Execute, which gives the first half of a real transform. The
 * engine and page tests take their parameters from Misc.Config, so the page test puts the input
 * device setting back when it ends.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GARDENIA.RTA.Core;
using GARDENIA.UI;
using GARDENIA.UI.RTA;
using FFTWComplex = GARDENIA.RTA.FFTW.Complex;
using Xunit;

namespace GARDENIA.Tests
{
    public class FFTTests
    {
        /// <summary>
        /// The full spectrum from the real transform's first half.
        /// </summary>
        internal static FFTWComplex[] FullSpectrum(double[] signal)
        {
            // Bins 0..n/2 come straight from the half spectrum; the rest follow from the symmetry
            // of a real signal's transform, X[n-i] being the conjugate of X[i]: for n = 64, bin 40
            // is the conjugate of half[24].
            int n = signal.Length;
            FFTWComplex[] half = new FFT(n).Execute(signal);
            return Enumerable.Range(0, n).Select(i => i <= n / 2 ? half[i] : half[n - i].Conjugate).ToArray();
        }

        internal static int PeakBin(double[] signal)
        {
            FFTWComplex[] spectrum = new FFT(signal.Length).Execute(signal);
            // Searches bins 1..n/2 only, so the DC bin never wins; on equal magnitudes the stable
            // sort keeps the lowest bin first.
            return Enumerable.Range(1, signal.Length / 2).OrderByDescending(i => spectrum[i].Magnitude).First();
        }

        [Fact]
        public void InverseGivesTheInputTimesTheSize()
        {
            // A sine plus a repeating i % 7 step, so the signal has no simple symmetry that could
            // hide a wrong bin mapping.
            double[] signal = Enumerable.Range(0, 64).Select(i => Math.Sin(i * 0.3) + (i % 7) * 0.1).ToArray();
            double[] back = new IFFT(64).Execute(FullSpectrum(signal));
            for (int i = 0; i < 64; i++)
            {
                // The inverse is not normalised: each sample comes back multiplied by the size,
                // 64, and must match to 9 decimal places.
                Assert.Equal(signal[i] * 64, back[i], 9);
            }
            // A 1000 Hz tone at 48000 Hz over 8192 points lands at 1000 * 8192 / 48000 = 170.67,
            // so the strongest bin is 171.
            Assert.Equal(171, PeakBin(new SineGenerator(48000, -6, 1000).Generate(8192)));
        }
    }

    public class AveragerTests
    {
        [Fact]
        public void EachModeAveragesKnownFrames()
        {
            // Feeds one-value frames in order and returns the last one; Execute writes the average
            // back into the array it is given, so each lambda returns that same array.
            double[] Run(Func<double[], double[]> averager, params double[] frames)
            {
                double[] last = null;
                foreach (double value in frames) last = averager(new[] { value });
                return last;
            }
            RMSAverager fifo2 = RMSAverager.CreateRMSAverager(1, Averager.AverageMode.FIFO2);
            // FIFO2 keeps the last two frames: the RMS of 4 and 5 is sqrt(20.5), about 4.53.
            Assert.Equal(Math.Sqrt((16 + 25) / 2.0), Run(d => { fifo2.Execute(d); return d; }, 3, 4, 5)[0], 9);
            RMSAverager inf = RMSAverager.CreateRMSAverager(1, Averager.AverageMode.INF);
            // INF keeps every frame: the RMS of 3, 4 and 5 is sqrt(50 / 3), about 4.08.
            Assert.Equal(Math.Sqrt((9 + 16 + 25) / 3.0), Run(d => { inf.Execute(d); return d; }, 3, 4, 5)[0], 9);
            VectorAverager vector = VectorAverager.CreateVectorAverager(1, Averager.AverageMode.FIFO4);
            // Only three frames have arrived for FIFO4, and the expected 4 is their plain mean (2
            // + 4 + 6) / 3.
            Assert.Equal(4, Run(d => { vector.Execute(d); return d; }, 2, 4, 6)[0], 9);
            VectorAverager fast = VectorAverager.CreateVectorAverager(1, Averager.AverageMode.FAST);
            Assert.Equal(3, Run(d => { fast.Execute(d); return d; }, 2, 4)[0], 9);
            ComplexAverager complex = ComplexAverager.CreateComplexAverager(1, Averager.AverageMode.FIFO2);
            FFTWComplex[] frame = { new FFTWComplex(1, 0) };
            complex.Execute(frame);
            frame = new[] { new FFTWComplex(-1, 2) };
            complex.Execute(frame);
            // Real and imaginary parts average separately: (1 + -1) / 2 = 0 and (0 + 2) / 2 = 1.
            Assert.Equal(0, frame[0].Real, 9);
            Assert.Equal(1, frame[0].Imaginary, 9);
            double[] smooth = { 0, 0, 9, 0, 0 };
            // Each inner point becomes the mean of itself and its two neighbours from the original
            // values: index 2 gives (0 + 9 + 0) / 3 = 3, not a value built from an already
            // smoothed neighbour.
            Smoother.Smooth(smooth, Smoother.SmoothPoint.Point3);
            Assert.Equal(new double[] { 0, 3, 3, 3, 0 }, smooth);
        }
    }

    public class GeneratorTests
    {
        private static double Rms(double[] block)
        {
            return Math.Sqrt(block.Sum(v => v * v) / block.Length);
        }

        /// <summary>
        /// Turns Hz into bins as f * N / 48000, truncated, and sums squared magnitudes over [a, b);
        /// for 250 to 500 Hz at 65536 points that is bins 341 to 681.
        /// </summary>
        private static double BandEnergy(double[] block, double from, double to)
        {
            FFTWComplex[] spectrum = new FFT(block.Length).Execute(block);
            int a = (int)(from * block.Length / 48000), b = (int)(to * block.Length / 48000);
            return Enumerable.Range(a, b - a).Sum(i => spectrum[i].Magnitude * spectrum[i].Magnitude);
        }

        [Fact]
        public void LevelsAndFrequencies()
        {
            double[] sine = new SineGenerator(48000, -6, 1000).Generate(48000);
            // -6 dB full scale is a peak of 10^(-6 / 20), about 0.501, checked to three decimals.
            Assert.Equal(Math.Pow(10, -6 / 20.0), sine.Max(), 3);
            double[] dual = new DualSineGenerator(48000, -12, 500, -12, 5000).Generate(8192);
            // Ranks one-bin bands over the half spectrum and keeps the two strongest in bin order:
            // 500 Hz gives 500 * 8192 / 48000 = 85.3, so bin 85, and 5000 Hz gives 853.
            int[] peaks = Enumerable.Range(1, 4096).OrderByDescending(i => BandEnergy(dual, i * 48000.0 / 8192, (i + 1) * 48000.0 / 8192)).Take(2).OrderBy(i => i).ToArray();
            Assert.Equal(new[] { 85, 853 }, peaks);
            double[] pink = new PinkNoiseGenerator(-20).Generate(65536);
            Assert.InRange(20 * Math.Log10(Rms(pink)), -21.5, -17.5);
            // Pink noise carries equal energy per octave, so the two one-octave bands should come
            // out close to a 1:1 ratio.
            Assert.InRange(BandEnergy(pink, 250, 500) / BandEnergy(pink, 4000, 8000), 0.6, 1.6);
            double[] sweep = new PinkSweepGenerator(FFTSize.fftSize8k, -20).Generate(8192);
            Assert.InRange(20 * Math.Log10(Rms(sweep)), -21, -19);
            // The low band must hold at least 1% of the high band's energy, so the sweep cannot be
            // missing its bottom end.
            Assert.True(BandEnergy(sweep, 20, 200) > 0.01 * BandEnergy(sweep, 2000, 20000));
        }
    }

    public class EngineTests
    {
        [Fact]
        public void FillsTheChosenTraceAndMeasuresTheDelay()
        {
            AudioRTAParam param = RTAPage.LoadParam(Misc.Config.GetInstance());
            // Pink noise is chosen as the output so the engine has a broadband signal to measure.
            param.outputSignalTypeIndex = (short)OutputSignalType.PinkNoise;
            // Group 1 slot 2 is the capture target; group 0 slot 0 must stay empty, as the asserts
            // further down check.
            RTAEngine engine = new RTAEngine(param, 480) { activeGroup = 1 };
            engine.groups[1].currIndex = 2;
            short delay = -1;
            ManualResetEvent measured = new ManualResetEvent(false);
            double level = -200;
            engine.LevelChanged += l => level = l;
            // The test thread blocks on the event for up to 20 seconds instead of polling the
            // delay value.
            engine.DelayMeasured += d => { delay = d; measured.Set(); };
            engine.Start();
            Assert.True(measured.WaitOne(20000));
            engine.Stop();
            Assert.False(engine.running);
            // The measured delay must equal the 480 passed to the constructor: 480 samples at
            // 48000 Hz is 10 ms, and the label's 3.44 m is 10 ms at 344 m/s.
            Assert.Equal(480, delay);
            Assert.Equal(10f, param.delay, 3);
            Assert.Equal("10.00ms   (3.44m)", Delay.GetLabel(delay, 48000));
            Assert.InRange(level, -24, -16);
            RefTraceInfoBase trace = engine.groups[1].GetTrace(2);
            Assert.True(trace.isValid);
            Assert.StartsWith("SP, 8192 points", trace.ToString());
            Assert.False(engine.groups[0].GetTrace(0).isValid);

            // A TraceGroup view of group B, fed from the engine's group 1, must mark slot 2 as
            // holding a signal and as checked, and slot 0 as empty.
            TraceGroup view = new TraceGroup { group = RefTraceGroupNum.GroupB };
            view.UpdateGroupTraceUI(engine.groups[1]);
            Assert.True(SystemPanelTests.Field<RTARadio>(view, "rdoTrace2").isSignal);
            Assert.False(SystemPanelTests.Field<RTARadio>(view, "rdoTrace0").isSignal);
            Assert.True(SystemPanelTests.Field<RTARadio>(view, "rdoTrace2").isChecked);
        }
    }

    public class RTAPageTests
    {
        /// <summary>
        /// Up to 500 passes of DoEvents plus 20 ms, about 10 seconds; it returns quietly on
        /// timeout, so the caller must check the result itself.
        /// </summary>
        internal static void Pump(Func<bool> until)
        {
            for (int i = 0; i < 500 && !until(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Picks the slot as a click does, runs the RTA until the slot holds a trace, then stops it:
        /// the input level meter is left cleared.
        /// </summary>
        private static void Capture(RTAPage page, TraceGroup group, string slot)
        {
            RTARadio radio = SystemPanelTests.Field<RTARadio>(group, slot);
            radio.Checked = true;
            page.SwitchRTA(true);
            Pump(() => radio.isSignal);
            page.SwitchRTA(false);
            int passes = 0;
            // Ten more passes let the stop settle before the input meter is checked.
            Pump(() => ++passes > 10);
            Assert.False(SystemPanelTests.Field<AudioInputLevel>(page, "inputLevel").isShowLevel);
        }

        /// <summary>
        /// Renders the control into a bitmap and looks for an exact ARGB match; at 32 bits per
        /// pixel each row is exactly Width ints, so a single copy covers the image.
        /// </summary>
        private static bool Shows(Control graph, Color color)
        {
            using (Bitmap bitmap = new Bitmap(graph.Width, graph.Height))
            {
                Rectangle all = new Rectangle(0, 0, graph.Width, graph.Height);
                graph.DrawToBitmap(bitmap, all);
                BitmapData data = bitmap.LockBits(all, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                int[] pixels = new int[graph.Width * graph.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bitmap.UnlockBits(data);
                return pixels.Contains(color.ToArgb());
            }
        }

        [Fact]
        public void GraphFollowsShownGroupsAndSlotsAndAMissingCardKeepsItOff()
        {
            using (Form form = new Form { ClientSize = new Size(820, 300) })
            {
                RTAPage page = new RTAPage { Dock = DockStyle.Fill };
                form.Controls.Add(page);
                form.Show();
                TraceGroup[] groups = SystemPanelTests.Field<TraceGroup[]>(page, "traceGroups");
                Control graph = SystemPanelTests.Field<Control>(page, "tracePanel");
                int redrawn = 0;
                graph.Invalidated += (s, e) => redrawn++;

                Capture(page, groups[0], "rdoTrace1");
                Capture(page, groups[1], "rdoTrace2");
                SystemPanelTests.Field<gtCheckBox>(groups[1], "chkBoxSwitch").isChecked = true;
                // Group A's slot 1 trace must draw in LightGreen and group B's slot 2 trace in
                // Gold once group B is switched on.
                Assert.True(Shows(graph, Color.LightGreen));
                Assert.True(Shows(graph, Color.Gold));
                // Each change redraws the graph at once, the RTA being off.
                int before = redrawn;
                SystemPanelTests.Field<gtCheckBox>(groups[1], "chkBoxSwitch").isChecked = false;
                Assert.True(redrawn > before);
                Assert.True(Shows(graph, Color.LightGreen));
                Assert.False(Shows(graph, Color.Gold));

                before = redrawn;
                // Picking the empty slot 0 in group A must drop its LightGreen trace, and picking
                // slot 1 again must bring it back.
                SystemPanelTests.Field<RTARadio>(groups[0], "rdoTrace0").Checked = true;
                Assert.True(redrawn > before);
                Assert.False(Shows(graph, Color.LightGreen));
                SystemPanelTests.Field<RTARadio>(groups[0], "rdoTrace1").Checked = true;
                Assert.True(Shows(graph, Color.LightGreen));

                // A device name that matches no input card: starting must fail, Answer must return
                // 1 after answering with OK, the engine must stay stopped and the switch must read
                // RTA off.
                page.engine.param.inputDeviceDescription = "Missing card";
                try
                {
                    Assert.Equal(1, BackupPanelTests.Answer(DialogResult.OK, () => page.SwitchRTA(true)));
                    Assert.False(page.engine.running);
                    Assert.Equal("RTA off", SystemPanelTests.Field<Control>(page, "rtaSwitch").Text);
                }
                finally
                {
                    // Sets the config's input device back to the loopback device even when an
                    // assertion fails, because the engine test loads its parameters from the same
                    // config.
                    Misc.Config.GetInstance()["rtaInputDevice"] = AudioLoopback.DeviceName;
                }
                SystemPanelTests.Field<AudioInputLevel>(page, "inputLevel").Width = 78;
            }
        }
    }
}
