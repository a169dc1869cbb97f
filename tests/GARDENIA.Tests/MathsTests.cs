/*
 * Numerical tests for equalizer and crossover frequency responses, parameter clamping and change
 * events, label and text conversions, and the frequency, type and Q converters. Responses are
 * sampled through At, which maps a frequency to the nearest entry of FreqResp.keyFreqList and
 * returns that entry's amplitude in dB. The peaking test changes the static IIRFilter.eqMode and
 * sets it back to Classical at its end, so tests that run later see that mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Core.DSP;
using Xunit;

namespace GARDENIA.Tests
{
    public class ResponseTests
    {
        /// <summary>
        /// Keeps the key frequency with the smallest log-ratio distance to freq, so nearness is
        /// judged on a logarithmic scale; on a tie the strict comparison keeps the lower index.
        /// </summary>
        internal static double At(FreqResp resp, double freq)
        {
            int best = 0;
            for (int i = 1; i < FreqResp.keyFreqListLength; i++)
            {
                if (Math.Abs(Math.Log(FreqResp.keyFreqList[i] / freq)) < Math.Abs(Math.Log(FreqResp.keyFreqList[best] / freq))) best = i;
            }
            return resp.amps[best];
        }

        [Fact]
        public void EQGroupResponseIsTheSumOfItsBands()
        {
            EQGroup group = new EQGroup(new double[] { 100, 1000, 10000 });
            group.eqList[0].gainIndex = DataUtils.Gain2EQIndex(6);
            group.eqList[2].gainIndex = DataUtils.Gain2EQIndex(-3);
            // InitFreqResp computes every band and the group total after the gains have been set.
            group.InitFreqResp();
            AssertSum(group);
            // Band 2 becomes a +4 dB high shelf and only that band is updated; the group total
            // must still equal the sum of the bands.
            group.eqList[2].gainIndex = DataUtils.Gain2EQIndex(4);
            group.eqList[2].typeIndex = (short)EQType.HighShelf;
            group.UpdateEQFreqResp(group.eqList[2]);
            AssertSum(group);
            // Band 1 was never given a gain, so its response stays flagged as zero.
            Assert.True(group.eqList[1].freqRespIsZero);
        }

        private static void AssertSum(EQGroup group)
        {
            for (int i = 0; i < FreqResp.keyFreqListLength; i++)
            {
                // Each key frequency is checked separately, to six decimal places.
                Assert.Equal(group.eqList.Sum(eq => eq.freqResp.amps[i]), group.freqResp.amps[i], 6);
            }
        }

        [Fact]
        public void PeakingBandPeaksAtItsFrequencyInBothModes()
        {
            foreach (DSPHelper.EQMode mode in new[] { DSPHelper.EQMode.Classical, DSPHelper.EQMode.Professional })
            {
                // eqMode is static, so it is set before each band is created.
                IIRFilter.eqMode = mode;
                EQ eq = EQ.Create(0);
                eq.freqIndex = DataUtils.Freq2EQIndex(1000);
                eq.gainIndex = DataUtils.Gain2EQIndex(6);
                DSPHelper.UpdateEQFreqResp(eq);
                // A +6 dB peak at 1000 Hz must read close to 6 there and near 0 at 20 Hz and 20
                // kHz, and must be the response maximum to one decimal place.
                Assert.InRange(At(eq.freqResp, 1000), 5.8, 6.1);
                Assert.InRange(Math.Abs(At(eq.freqResp, 20)), 0, 0.2);
                Assert.InRange(Math.Abs(At(eq.freqResp, 20000)), 0, 0.3);
                Assert.Equal(eq.freqResp.amps.Max(), At(eq.freqResp, 1000), 1);
            }
            IIRFilter.eqMode = DSPHelper.EQMode.Classical;
        }

        [Fact]
        public void ShelvesLiftTheirSide()
        {
            EQ low = EQ.Create(0), high = EQ.Create(1);
            low.typeIndex = (short)EQType.LowShelf;
            high.typeIndex = (short)EQType.HighShelf;
            foreach (EQ eq in new[] { low, high })
            {
                eq.freqIndex = DataUtils.Freq2EQIndex(1000);
                eq.gainIndex = DataUtils.Gain2EQIndex(6);
                DSPHelper.UpdateEQFreqResp(eq);
            }
            // Each shelf reaches the full +6 dB on its own side and stays near 0 on the other; at
            // the 1000 Hz corner the low shelf gives about half the gain, 2.5 to 3.5 dB.
            Assert.InRange(At(low.freqResp, 20), 5.8, 6.1);
            Assert.InRange(At(low.freqResp, 20000), -0.1, 0.1);
            Assert.InRange(At(high.freqResp, 20000), 5.8, 6.1);
            Assert.InRange(At(high.freqResp, 20), -0.1, 0.1);
            Assert.InRange(At(low.freqResp, 1000), 2.5, 3.5);
        }

        /// <summary>
        /// Order of each filter type, used for the slope check, where each order adds 6.02 dB per
        /// octave.
        /// </summary>
        private static readonly Dictionary<FilterType, int> orders = new Dictionary<FilterType, int>
        {
            {FilterType.FirstOrder, 1}, {FilterType.Bessel12dB, 2}, {FilterType.Butterworth12dB, 2}, {FilterType.LinkwitzRiley12dB, 2},
            {FilterType.Bessel18dB, 3}, {FilterType.Butterworth18dB, 3}, {FilterType.Bessel24dB, 4}, {FilterType.Butterworth24dB, 4},
            {FilterType.LinkwitzRiley24dB, 4}, {FilterType.Bessel36dB, 6}, {FilterType.Butterworth36dB, 6}, {FilterType.LinkwitzRiley36dB, 6},
            {FilterType.Bessel48dB, 8}, {FilterType.Butterworth48dB, 8}, {FilterType.LinkwitzRiley48dB, 8},
            {FilterType.User12dB, 2}, {FilterType.User24dB, 4},
        };

        [Fact]
        public void CrossoverFiltersCutAtTheirFrequencyWithTheSlopeOfTheirOrder()
        {
            HighPassFilter hpf = new HighPassFilter(0, 0, null);
            LowPassFilter lpf = new LowPassFilter(0, 0, null);
            hpf.freqIndex = DataUtils.Freq2FilterIndex(1000);
            lpf.freqIndex = DataUtils.Freq2FilterIndex(250);
            // Both filters get the same Q value before the loop, so only the type changes between
            // passes.
            hpf.qParam.v = 10;
            lpf.qParam.v = 10;
            foreach (KeyValuePair<FilterType, int> pair in orders)
            {
                foreach (XPFilterBase filter in new XPFilterBase[] { hpf, lpf })
                {
                    filter.type = pair.Key;
                    filter.UpdateFreqResp();
                    // far and farther are one octave apart: 125 and 62.5 Hz below the 1000 Hz
                    // high-pass, 2000 and 4000 Hz above the 250 Hz low-pass. pass lies deep in the
                    // passband, where the response must stay within 0.5 dB.
                    double far = filter == hpf ? 125 : 2000, farther = filter == hpf ? 62.5 : 4000;
                    double pass = filter == hpf ? 16000 : 20, cutoff = filter == hpf ? 1000 : 250;
                    string name = pair.Key + " " + filter.pFilterType;
                    Assert.True(Math.Abs(At(filter.freqResp, pass)) < 0.5, name);
                    // The drop over that octave must match 6.02 dB per order within 1.5 dB; for
                    // Butterworth24dB, of order 4, that is about 24.08 dB.
                    Assert.True(Math.Abs(At(filter.freqResp, far) - At(filter.freqResp, farther) - 6.02 * pair.Value) < 1.5, name);
                    string typeName = pair.Key.ToString();
                    // Linkwitz-Riley types and User24dB are expected at -6.02 dB at the cutoff and
                    // the other checked types at -3.01 dB; Bessel types get no cutoff check.
                    double expected = typeName.StartsWith("Linkwitz") || pair.Key == FilterType.User24dB ? -6.02 : -3.01;
                    if (!typeName.StartsWith("Bessel"))
                    {
                        Assert.True(Math.Abs(At(filter.freqResp, cutoff) - expected) < 0.2, name + " " + At(filter.freqResp, cutoff));
                    }
                }
            }
            hpf.type = FilterType.None;
            hpf.UpdateFreqResp();
            // Type None gives a response flagged as zero, with every amplitude exactly 0.
            Assert.True(hpf.freqRespIsZero);
            Assert.All(hpf.freqResp.amps, a => Assert.Equal(0, a));
        }
    }

    public class ParamTests
    {
        [Fact]
        public void ShortParamClampsAndRaisesOncePerChange()
        {
            List<DataParamChangedArgs> raised = new List<DataParamChangedArgs>();
            // In this test values clamp to 0 to 100, and every change is added to raised.
            ShortParam param = new ShortParam(3, 7, 100, (s, e) => raised.Add(e));
            // Setting initV raises nothing, and writing the same value through v afterwards raises
            // nothing either.
            param.initV = 50;
            Assert.Empty(raised);
            param.v = 50;
            Assert.Empty(raised);
            // 200 clamps to 100 and raises; 150 also clamps to 100, an unchanged value, so it
            // raises nothing; -5 clamps to 0 and raises. That makes two events.
            param.v = 200;
            param.v = 150;
            Assert.Equal(100, param.v);
            param.v = -5;
            Assert.Equal(0, param.v);
            Assert.Equal(2, raised.Count);
            // Each event carries the parameter itself and the DataParamChanged type.
            Assert.Same(param, raised[0].param);
            Assert.Equal(EventType.DataParamChanged, raised[0].type);
            BoolParam flag = new BoolParam();
            flag.value = true;
            // A BoolParam set to true reads back as 1 through v.
            Assert.Equal(1, flag.v);
        }

        [Fact]
        public void LabelsAndTextParsing()
        {
            // Each label must parse back to the index it came from, so a label format and its
            // parser have to change together.
            Assert.Equal("35.0 ms", CLBase.GetAttackLabel(349));
            Assert.Equal(349, CLBase.CalcAttackIndexFromText("35.0 ms"));
            Assert.Equal("16×", CLBase.GetReleaseLabel(14));
            Assert.Equal(14, CLBase.CalcReleaseIndexFromText("16×"));
            Assert.Equal("4 dB", Limiter.GetClipThresholdLabel(2));
            Assert.Equal(2, Limiter.CalcClipThresholdIndexFromText("4 dB"));
            Assert.Equal("0.0 dB", Level.GetOutputLevelIndBLabel(400));
            Level level = new Level(0, 0, 1, null, 400);
            // The parser accepts more decimal places than the one the label shows.
            Assert.Equal(277, level.CalcOutputLevelIndBIndexFromText("-12.34 dB"));
            ThresholdHelper threshold = new ThresholdHelper(-30);
            // With a base of -30, index 20 reads as -10 dBu, 20 above the base.
            Assert.Equal("-10 dBu", threshold.GetThresholdLabelIndBu(20));
            Assert.Equal(20, threshold.CalcThresholdIndexFromTextIndBu("-10 dBu"));
            // The dB variant maps -32 dB to index 0.
            Assert.Equal(0, threshold.CalcThresholdIndexFromTextIndB("-32 dB"));
            List<DataParamChangedArgs> outputs = new List<DataParamChangedArgs>();
            OutputLevel output = new OutputLevel(2, 10, (s, e) => outputs.Add(e));
            output.singLevel.level.v = 1;
            output.discoLevel.level.v = 1;
            output.discoLevel.phase.v = 0;
            // The three writes raise at addresses 10, 11 and 13; the phase write raises too, so
            // its starting value is not 0.
            Assert.Equal(new byte[] { 10, 11, 13 }, outputs.Select(e => e.param.addr));
            Assert.Equal(DataUtils.compressorAttackList.Length - 1, ParamGetIndexHelper.CalcAttackIndexFromText("1000 ms"));
            Assert.Equal(Array.IndexOf(DataUtils.compressorReleaseList, 8.0), ParamGetIndexHelper.CalcReleaseIndexFromText("8×"));
            // Ratio text 4.1 maps to the index of 4.0, while the release text 1.5× below is
            // rejected with -1.
            Assert.Equal(Array.IndexOf(DataUtils.compressorRatioList, 4.0), ParamGetIndexHelper.CalcRatioIndexFromText("4.1"));
            foreach (Func<string, short> parse in new Func<string, short>[] { CLBase.CalcAttackIndexFromText, CLBase.CalcReleaseIndexFromText,
                Limiter.CalcClipThresholdIndexFromText, level.CalcOutputLevelIndBIndexFromText, threshold.CalcThresholdIndexFromTextIndBu,
                ParamGetIndexHelper.CalcAttackIndexFromText, ParamGetIndexHelper.CalcReleaseIndexFromText, ParamGetIndexHelper.CalcRatioIndexFromText })
            {
                // Text with no number returns -1 from every parser in the list.
                Assert.Equal(-1, parse("abc"));
            }
            Assert.Equal(-1, ParamGetIndexHelper.CalcReleaseIndexFromText("1.5×"));
        }

        [Fact]
        public void ConverterWindowsStepAndClamp()
        {
            XPFilterFreqConverter hp = XPFilterFreqConverterFactory.CreateHighPassFilterFreqConverter();
            XPFilterFreqConverter lp = XPFilterFreqConverterFactory.CreateLowPassFilterFreqConverter(1000);
            // The high-pass window ends one index below the top filter index. The low-pass window
            // built with 1000 Hz starts at that frequency's index, and its frequency begins at the
            // top index.
            Assert.Equal(DataUtils.maxFilterFreqIndex - 1, hp.freqUpperLimitIndex);
            Assert.Equal(DataUtils.Freq2FilterIndex(1000), lp.freqLowerLimitIndex);
            Assert.Equal(DataUtils.maxFilterFreqIndex, lp.filterFreqIndex);
            // Writing 0 clamps to the lower limit, and Increase then moves up one index.
            lp.filterFreqIndex = 0;
            Assert.Equal(lp.freqLowerLimitIndex, lp.filterFreqIndex);
            lp.Increase(true);
            Assert.Equal(lp.freqLowerLimitIndex + 1, lp.filterFreqIndex);
            // Decrease on the high-pass converter must leave its frequency at the upper limit.
            hp.Decrease(true);
            Assert.Equal(hp.freqUpperLimitIndex, hp.filterFreqIndex);
            XPFilterTypeConverter types = XPFilterTypeConverterFactory.Create4thOrderFilterTypeConverter();
            // The fourth-order converter starts at LinkwitzRiley24dB and the second-order one at
            // Butterworth12dB; the immutable converter reports isImmutable.
            Assert.Equal(FilterType.LinkwitzRiley24dB, types.filterType);
            Assert.Equal(FilterType.Butterworth12dB, XPFilterTypeConverterFactory.Create2ndOrderFilterTypeConverter().filterType);
            Assert.True(XPFilterTypeConverterFactory.CreateImmutableFilterTypeConverter(FilterType.User12dB).isImmutable);
            Assert.Equal(XPFilterQConverterFactory.DefFilterQIndex, XPFilterQConverterFactory.CreateDefaultFilterQConverter().filterQFactorIndex);
            // The default Q index points at 0.707 in filterQList.
            Assert.Equal(0.707, DataUtils.filterQList[XPFilterQConverterFactory.DefFilterQIndex], 3);
        }
    }
}
