/*
 * Builds the RTA tab in code around an RTAEngine created from settings-file values. Each group
 * view mirrors the engine group at the same index, and choices made in the views are written back
 * into the engine. Engine callbacks for input level, trace updates and measured delay are posted
 * to the page's synchronization context, where they update controls or repaint the trace panel.
 * Settings are loaded into the shared AudioRTAParam.audioParam at construction and saved back each
 * time the RTA is switched on. The panel paints the current trace of every shown group on a
 * logarithmic frequency axis.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GARDENIA.Misc;
using GARDENIA.RTA.Core;
using GARDENIA.UI.RTA;

namespace GARDENIA.UI
{
    /// <summary>
    /// The RTA page: the switch, the input level, the five trace groups, the measured delay and the
    /// current trace.
    /// </summary>
    public class RTAPage : UserControl
    {
        /// <summary>
        /// The colour of each group's trace, A to E; the group switches show the same colours.
        /// </summary>
        private static readonly Color[] groupColors = { Color.LightGreen, Color.Gold, Color.DeepSkyBlue, Color.Violet, Color.Orange };
        /// <summary>
        /// The order must match the values array in SaveParam, index for index. LoadParam reads the
        /// same keys one by one.
        /// </summary>
        private static readonly string[] settingKeys = { "rtaMode", "spFftSize", "spWindow", "spAverageMode", "spScale", "spMap",
            "tfFftSize", "tfWindow", "tfAverageMode", "tfSmooth", "freqRespMap", "outputSignalType" };

        private readonly Localization localization = Config.GetInstance().localization;
        private readonly SynchronizationContext syncContext;
        private readonly RTASwitch rtaSwitch = new RTASwitch { Location = new Point(10, 10), Size = new Size(80, 32), ForeColor = Color.White };
        private readonly AudioInputLevel inputLevel = new AudioInputLevel { Location = new Point(100, 10), Size = new Size(420, 32) };
        private readonly Label delayLabel = new Label { Location = new Point(530, 16), Width = 260, ForeColor = Color.White };
        private readonly TraceGroup[] traceGroups;
        private readonly Panel tracePanel = new Panel { Location = new Point(10, 100), BackColor = Color.FromArgb(37, 37, 37) };
        public readonly RTAEngine engine;

        public RTAPage()
        {
            syncContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            AudioRTAParam.audioParam = LoadParam(Config.GetInstance());
            // int.Parse throws on a missing or non-numeric loopbackDelay setting, and the page is
            // then not built.
            engine = new RTAEngine(AudioRTAParam.audioParam, int.Parse(Config.GetInstance()["loopbackDelay"]));
            // The group that is active at start is shown, so what the RTA measures is drawn.
            engine.groups[0].isShow = true;
            // Views are laid out 160 px apart: group 2 sits at x = 330. TraceUpdated finds a view
            // by (int)group.group, so each group's value has to equal its position here.
            traceGroups = engine.groups.Select((g, i) => new TraceGroup { group = g.group, Location = new Point(10 + 160 * i, 54) }).ToArray();
            Controls.AddRange(new Control[] { rtaSwitch, inputLevel, delayLabel, tracePanel });
            Controls.AddRange(traceGroups);
            for (int i = 0; i < traceGroups.Length; i++)
            {
                // Copied so each handler keeps its own group index instead of the loop's final
                // value.
                int index = i;
                traceGroups[i].GroupShowChangedHandler += (s, e) =>
                {
                    engine.groups[index].isShow = ((ShowChangedEventArgs)e)._isShow;
                    tracePanel.Invalidate();
                };
                traceGroups[i].GroupCurrIndexChangedHandler += (s, e) => SelectTrace(index, ((GroupCurrIndexChangedEventArgs)e)._currIndex);
                traceGroups[i].UpdateGroupTraceUI(engine.groups[i]);
            }
            traceGroups[0].isActive = true;
            rtaSwitch.Text = localization["rta.off"];
            // The toggle reads engine.running, not the switch's own state, so a failed start
            // leaves the next click trying to start again.
            rtaSwitch.Click += (s, e) => SwitchRTA(!engine.running);
            tracePanel.Paint += TracePanel_Paint;
            // The panel fills the page below y = 100 with 10 px margins: an 800×500 page gives a
            // 780×390 panel. Math.Max keeps it at least 1×1.
            Resize += (s, e) => tracePanel.Size = new Size(Math.Max(Width - 20, 1), Math.Max(Height - 110, 1));
            // Levels posted before a stop arrive after it: only a running RTA shows them.
            engine.LevelChanged += level => syncContext.Post(s =>
            {
                if (engine.running)
                {
                    inputLevel.level = (double)s;
                    inputLevel.isShowLevel = true;
                }
            }, level);
            engine.TraceUpdated += group => syncContext.Post(TraceUpdated, group);
            // The delay arrives as an index and is turned into a label with the engine's sample
            // rate.
            engine.DelayMeasured += index => syncContext.Post(s => delayLabel.Text = string.Format(localization["rta.delay"],
                Delay.GetLabel((short)s, engine.param.sampleRate)), index);
        }

        /// <summary>
        /// The RTA settings kept in the settings file.
        /// </summary>
        public static AudioRTAParam LoadParam(Config config)
        {
            // Every value is parsed without a fallback, so a missing or non-numeric setting makes
            // this throw. The signal type is parsed as a short.
            AudioRTAParam param = new AudioRTAParam();
            param.rtaModeIndex = int.Parse(config["rtaMode"]);
            param.spFftSizeIndex = int.Parse(config["spFftSize"]);
            param.spWindowIndex = int.Parse(config["spWindow"]);
            param.spAverageModeIndex = int.Parse(config["spAverageMode"]);
            param.spScaleIndex = int.Parse(config["spScale"]);
            param.spMapIndex = int.Parse(config["spMap"]);
            param.tfFftSizeIndex = int.Parse(config["tfFftSize"]);
            param.tfWindowIndex = int.Parse(config["tfWindow"]);
            param.tfAverageModeIndex = int.Parse(config["tfAverageMode"]);
            param.tfSmoothIndex = int.Parse(config["tfSmooth"]);
            param.freqRespMapIndex = int.Parse(config["freqRespMap"]);
            param.outputSignalTypeIndex = short.Parse(config["outputSignalType"]);
            param.inputDeviceDescription = config["rtaInputDevice"];
            param.outputDeviceDescription = config["rtaOutputDevice"];
            return param;
        }

        public static void SaveParam(Config config, AudioRTAParam param)
        {
            object[] values = { param.rtaMode, param.spFftSize, param.spWindow, param.spAverageMode, param.spScale, param.spMap,
                param.tfFftSize, param.tfWindow, param.tfAverageMode, param.tfSmooth, param.freqRespMap, param.outputSignalType };
            for (int i = 0; i < settingKeys.Length; i++)
            {
                // The cast unboxes, so it succeeds only when each boxed value is exactly an int.
                config[settingKeys[i]] = ((int)values[i]).ToString();
            }
            config["rtaInputDevice"] = param.inputDeviceDescription;
            config["rtaOutputDevice"] = param.outputDeviceDescription;
        }

        public void SwitchRTA(bool on)
        {
            if (on)
            {
                // Settings are written before starting, so the chosen devices are kept even if the
                // start fails.
                SaveParam(Config.GetInstance(), engine.param);
                if (!engine.Start())
                {
                    // The message names the input and output devices that could not be opened.
                    gtMessageBox.ShowMessage(FindForm(), string.Format(localization["rta.noSoundCard"], engine.param.inputDeviceDescription,
                        engine.param.outputDeviceDescription), "GARDENIA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                engine.Stop();
                inputLevel.Reset();
            }
            // The switch follows engine.running, whatever Start returned.
            rtaSwitch.isOn = engine.running;
            rtaSwitch.Text = localization[engine.running ? "rta.on" : "rta.off"];
            rtaSwitch.Invalidate();
        }

        private void SelectTrace(int group, int trace)
        {
            // Choosing a trace also makes its group the active one, so that group is painted on
            // top.
            engine.groups[group].currIndex = trace;
            engine.activeGroup = group;
            traceGroups[group].isActive = true;
            tracePanel.Invalidate();
        }

        private void TraceUpdated(object state)
        {
            TraceGroupBase group = (TraceGroupBase)state;
            TraceGroup view = traceGroups[(int)group.group];
            // The view refreshes its current trace, then the whole panel repaints.
            view.UpdateCurrTrace(true);
            tracePanel.Invalidate();
        }

        /// <summary>
        /// The current trace of each shown group, the active one on top, over 20 Hz to 20 kHz,
        /// -120 dB to +20 dB.
        /// </summary>
        private void TracePanel_Paint(object sender, PaintEventArgs e)
        {
            // Ordering by a bool puts false before true, so the active group is drawn last, on
            // top. OrderBy is stable, so with group 2 active the order is 0, 1, 3, 4, 2.
            foreach (int index in Enumerable.Range(0, engine.groups.Length).OrderBy(i => i == engine.activeGroup))
            {
                TraceGroupBase group = engine.groups[index];
                RefTraceInfoBase trace = group.GetTrace(group.currIndex);
                // Hidden groups and invalid traces are skipped, and each pen is disposed after its
                // trace is drawn.
                if (group.isShow && trace.isValid)
                {
                    using (Pen pen = new Pen(groupColors[index]))
                    {
                        DrawTrace(e.Graphics, pen, trace.data);
                    }
                }
            }
        }

        private void DrawTrace(Graphics graphics, Pen pen, double[] data)
        {
            // The FFT size is derived from the bin count: 513 bins give n = 1024. There is one
            // point per pixel column.
            int n = (data.Length - 1) * 2, width = tracePanel.Width, height = tracePanel.Height;
            PointF[] points = new PointF[width];
            for (int x = 0; x < width; x++)
            {
                // Logarithmic axis, 20·1000^(x/width): x = 0 is 20 Hz, mid-width about 632 Hz, and
                // the right edge approaches 20 kHz.
                double freq = 20 * Math.Pow(1000, (double)x / width);
                // Nearest bin, clamped to the last one: at 1000 Hz with n = 1024 and a 48000 Hz
                // rate, 21.33 rounds to bin 21.
                int bin = Math.Min(data.Length - 1, (int)Math.Round(freq * n / engine.param.sampleRate));
                // The value is clamped to −120…+20 dB and mapped top to bottom: +20 dB is y = 0,
                // −120 dB is the bottom, and −50 dB on a 280 px panel is y = 140.
                points[x] = new PointF(x, (float)((20 - Math.Max(Math.Min(data[bin], 20), -120)) / 140 * height));
            }
            graphics.DrawLines(pen, points);
        }
    }
}
