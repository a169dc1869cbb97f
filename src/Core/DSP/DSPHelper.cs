/*
 * A static entry point that hands EQ bands, crossover filters and tone controls to one shared
 * IIRFilter fixed at 48 kHz to recompute their responses. It also converts amplitudes between dB
 * and linear.
 */
using System;

namespace GARDENIA.Core.DSP
{
    /// <summary>
    /// Computes the responses of EQ bands and filters through one IIRFilter at 48 kHz.
    /// </summary>
    public static class DSPHelper
    {
        public enum EQMode
        {
            Classical,
            Professional
        }

        public const double SamplingRate = 48000;
        /// <summary>
        /// Every update method uses this one instance, so all responses are computed at the same
        /// SamplingRate.
        /// </summary>
        private static readonly IIRFilter iirFilter = new IIRFilter(SamplingRate);

        public static void UpdateEQFreqResp(EQ eq)
        {
            iirFilter.UpdateEQFreqResp(eq);
        }

        public static void UpdateXPFilterFreqResp(XPFilterBase filter)
        {
            iirFilter.UpdateXPFilterFreqResp(filter);
        }

        public static void UpdateToneControlFilterFreqResp(ToneControlFilter filter)
        {
            iirFilter.UpdateToneControlFilterFreqResp(filter);
        }

        public static double DecibelsToLinear(double db)
        {
            // Amplitude dB: 20 dB gives 10, and -6 dB gives about 0.501.
            return Math.Pow(10.0, db / 20.0);
        }

        public static double LinearToDecibels(double linear)
        {
            // The inverse of DecibelsToLinear; an input of 0 gives negative infinity, and a
            // negative input gives NaN, as Math.Log10 does.
            return 20.0 * Math.Log10(linear);
        }
    }
}
