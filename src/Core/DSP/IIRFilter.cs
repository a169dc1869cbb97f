/*
 * Computes magnitude responses in dB, at a fixed list of key frequencies, for EQ bands, tone
 * controls and crossover filters. It does this by evaluating digital transfer functions at z =
 * e^{jω}. The constructor turns the key frequencies into angular frequencies for its sampling
 * rate, and every update method reads them to fill a FreqResp.amps array by index. EQ and
 * tone-control requests each build one biquad. Crossover requests either build a user biquad or
 * get an analog prototype from a factory map. A second map then splits that prototype into first-
 * and second-order stages whose dB responses are summed. The static eqMode is shared by all
 * instances.
 */
namespace GARDENIA.Core.DSP
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class IIRFilter
    {
        private const double PI = 3.141592653589793;
        /// <summary>
        /// Floor written for biquad magnitudes at or below ZeroMagnitudeThreshold; 20·log10(1e-16)
        /// = -320, so the floor matches the threshold.
        /// </summary>
        private const double InfinitesimalAmpIndB = -320.0;
        public readonly double samplingRate;
        /// <summary>
        /// Angular frequency in radians per sample for each key frequency, index-aligned with
        /// FreqResp.amps; e.g. 1000 Hz at 48000 Hz gives 2π·1000/48000 ≈ 0.1309.
        /// </summary>
        private double[] omegaList;
        private double[] zeroAmps;
        /// <summary>
        /// Static, so changing it affects every instance; Professional selects AnalogPeakingEQ for
        /// peaking bands and any other value selects PeakingEQ.
        /// </summary>
        public static DSPHelper.EQMode eqMode = DSPHelper.EQMode.Classical;
        private static readonly double ZeroMagnitudeThreshold = Math.Pow(10.0, -16.0);
        /// <summary>
        /// Maps each fixed-order crossover type to a factory that returns its analog prototype
        /// (gain k plus singlePole and/or polePairs); User12dB and User24dB are absent because they
        /// are handled as plain biquads before this lookup.
        /// </summary>
        private static readonly Dictionary<FilterType, GetAnalogFilterPrototyperHandler> pFilterMapToGetAnalogFilterPrototyperHandler = new Dictionary<FilterType, GetAnalogFilterPrototyperHandler> { { FilterType.Butterworth1st, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create1stOrderButterworthFilter) }, { FilterType.Bessel2nd, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create2ndOrderBesselFilter) }, { FilterType.Butterworth2nd, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create2ndOrderButterworthFilter) }, { FilterType.LinkwitzRiley2nd, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create2ndOrderLinkwitzRileyFilter) }, { FilterType.Bessel3rd, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create3rdOrderBesselFilter) }, { FilterType.Butterworth3rd, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create3rdOrderButterworthFilter) }, { FilterType.Bessel4th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create4thOrderBesselFilter) }, { FilterType.Butterworth4th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create4thOrderButterworthFilter) }, { FilterType.LinkwitzRiley4th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create4thOrderLinkwitzRileyFilter) }, { FilterType.Bessel6th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create6thOrderBesselFilter) }, { FilterType.Butterworth6th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create6thOrderButterworthFilter) }, { FilterType.LinkwitzRiley6th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create6thOrderLinkwitzRileyFilter) }, { FilterType.Bessel8th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create8thOrderBesselFilter) }, { FilterType.Butterworth8th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create8thOrderButterworthFilter) }, { FilterType.LinkwitzRiley8th, new GetAnalogFilterPrototyperHandler(AnalogFilterPrototyperFactory.Create8thOrderLinkwitzRileyFilter) } };
        /// <summary>
        /// Per-instance map, because its delegates are bound to this object's methods; for each
        /// prototype type it picks the routine that matches the prototype's pole layout.
        /// </summary>
        private readonly Dictionary<FilterType, CalcXOrderCascadedStagesFilterFreqRespHandler> pFilterMapToCalcXOrderCascadedStagesFilterFreqRespHandler;

        /// <summary>
        /// The sampling rate divides every omega, so a zero rate would make them infinite.
        /// </summary>
        public IIRFilter(double sr)
        {
            this.samplingRate = sr;
            // Must run before any update method, since all of them loop over omegaList.
            this.InitFreqList();
            this.pFilterMapToCalcXOrderCascadedStagesFilterFreqRespHandler = new Dictionary<FilterType, CalcXOrderCascadedStagesFilterFreqRespHandler> { { FilterType.Butterworth1st, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.Calc1stOrderFilterFreqResp) }, { FilterType.Bessel2nd, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.Calc2ndOrderFilterFreqResp) }, { FilterType.Butterworth2nd, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.Calc2ndOrderFilterFreqResp) }, { FilterType.LinkwitzRiley2nd, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.Calc2ndOrderFilterFreqResp) }, { FilterType.Bessel3rd, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.Calc3rdOrderFilterFreqResp) }, { FilterType.Butterworth3rd, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.Calc3rdOrderFilterFreqResp) }, { FilterType.Bessel4th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.Butterworth4th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.LinkwitzRiley4th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.Bessel6th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.Butterworth6th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.LinkwitzRiley6th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.Bessel8th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.Butterworth8th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) }, { FilterType.LinkwitzRiley8th, new CalcXOrderCascadedStagesFilterFreqRespHandler(this.CalcHigherThan3thOrderFilterFreqResp) } };
        }

        private void InitFreqList()
        {
            this.omegaList = new double[FreqResp.keyFreqListLength];
            this.zeroAmps = new double[FreqResp.keyFreqListLength];
            for (int i = 0; i < FreqResp.keyFreqListLength; i++)
            {
                // Same formula as the omegaList example: 2π·f/fs per entry of
                // FreqResp.keyFreqList.
                this.omegaList[i] = (2 * PI * FreqResp.keyFreqList[i]) / this.samplingRate;
            }
        }

        public void UpdateEQFreqResp(EQ eq)
        {
            Debug.Assert(eq != null);
            // A band flagged as zero is reset instead of evaluated.
            if (eq.freqRespIsZero)
            {
                eq.freqResp.Reset();
            }
            else
            {
                BiQuadFilter filter = null;
                // Types other than these three leave filter null, so freqResp is left unchanged.
                switch (eq.type)
                {
                    case EQType.Peaking:
                        if (eqMode == DSPHelper.EQMode.Professional)
                        {
                            filter = BiQuadFilter.AnalogPeakingEQ(this.samplingRate, eq.freq, eq.gain, eq.q);
                        }
                        else
                        {
                            filter = BiQuadFilter.PeakingEQ(this.samplingRate, eq.freq, eq.gain, eq.q);
                        }
                        break;

                    case EQType.LowShelf:
                        filter = BiQuadFilter.LowShelf(this.samplingRate, eq.freq, eq.gain, eq.q);
                        break;

                    case EQType.HighShelf:
                        filter = BiQuadFilter.HighShelf(this.samplingRate, eq.freq, eq.gain, eq.q);
                        break;
                }
                if (filter != null)
                {
                    this.UpdateBiQuadFilterFreqResp(filter, eq.freqResp);
                }
            }
        }

        public void UpdateToneControlFilterFreqResp(ToneControlFilter filter)
        {
            Debug.Assert(filter != null);
            if (filter.freqRespIsZero)
            {
                filter.freqResp.Reset();
            }
            else
            {
                // A single biquad carries both the bass and treble settings.
                BiQuadFilter biquad = BiQuadFilter.ToneControl(this.samplingRate, filter.freqBassCutoff, filter.boostBass, filter.freqTrebleCutoff, filter.boostTreble);
                this.UpdateBiQuadFilterFreqResp(biquad, filter.freqResp);
            }
        }

        public void UpdateXPFilterFreqResp(XPFilterBase filter)
        {
            Debug.Assert((filter != null) && (filter.freqResp != null));
            // CalcHigherThan3thOrderFilterFreqResp adds every stage into freqResp with Add, so it
            // has to start from the reset state.
            filter.freqResp.Reset();
            if (filter.freqRespIsZero)
            {
                filter.freqResp.Reset();
            }
            else if ((filter.type == FilterType.User12dB) || (filter.type == FilterType.User24dB))
            {
                BiQuadFilter biquad = null;
                switch (filter.pFilterType)
                {
                    case XPFilterType.LowPass:
                        biquad = BiQuadFilter.LowPass(this.samplingRate, filter.freq, filter.q);
                        break;

                    case XPFilterType.HighPass:
                        biquad = BiQuadFilter.HighPass(this.samplingRate, filter.freq, filter.q);
                        break;
                }
                if (biquad != null)
                {
                    this.UpdateBiQuadFilterFreqResp(biquad, filter.freqResp);
                    // Doubling the dB values squares the linear magnitude, which equals two
                    // identical biquads in cascade; e.g. -3 dB at the cutoff becomes -6 dB.
                    if (filter.type == FilterType.User24dB)
                    {
                        filter.freqResp.Scale(2.0);
                    }
                }
            }
            else
            {
                AnalogFilterPrototype analogFilterPrototype = null;
                // A type missing from the prototype map, such as an unlisted FilterType, raises an
                // exception instead of leaving the response empty.
                if (pFilterMapToGetAnalogFilterPrototyperHandler.ContainsKey(filter.type))
                {
                    analogFilterPrototype = pFilterMapToGetAnalogFilterPrototyperHandler[filter.type]();
                }
                else
                {
                    throw new Exception("UpdateFilterFreqResp()...filter type 错误!");
                }
                if (analogFilterPrototype != null)
                {
                    // A type with a prototype but no stage routine leaves freqResp in its reset
                    // state.
                    if (pFilterMapToCalcXOrderCascadedStagesFilterFreqRespHandler.ContainsKey(filter.type))
                    {
                        pFilterMapToCalcXOrderCascadedStagesFilterFreqRespHandler[filter.type](filter, analogFilterPrototype);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates H = (b0 + b1·z⁻¹ + b2·z⁻²)/(a0 + a1·z⁻¹ + a2·z⁻²) with z⁻¹ = e^{-jω}; at ω =
        /// 0, z1 = 1 and H = (b0+b1+b2)/(a0+a1+a2), the DC gain.
        /// </summary>
        private void UpdateBiQuadFilterFreqResp(BiQuadFilter filter, FreqResp freqResp)
        {
            for (int i = 0; i < this.omegaList.Length; i++)
            {
                double omega = this.omegaList[i];
                Complex z1 = new Complex(Math.Cos(omega), -Math.Sin(omega));
                Complex z2 = z1 * z1;
                Complex numerator = filter.b0 + (filter.b1 * z1) + (filter.b2 * z2);
                Complex denominator = filter.a0 + (filter.a1 * z1) + (filter.a2 * z2);
                Complex response = numerator / denominator;
                double magnitude = response.Magnitude;
                // The threshold keeps Log10 away from zero, where it would return negative
                // infinity.
                if (magnitude > ZeroMagnitudeThreshold)
                {
                    freqResp.amps[i] = 20.0 * Math.Log10(magnitude);
                }
                else
                {
                    freqResp.amps[i] = InfinitesimalAmpIndB;
                }
            }
        }

        private void Calc1stOrderFilterFreqResp(XPFilterBase filter, AnalogFilterPrototype cascadedStagesFilter)
        {
            // The guard only asserts, so in release builds a null argument still reaches the
            // factory call below.
            if (((filter == null) || (cascadedStagesFilter == null)) || (cascadedStagesFilter.singlePole == null))
            {
                Debug.Assert(false);
            }
            // The real part of the single pole, the full gain k, the low-pass or high-pass choice,
            // the cutoff and the rate define one first-order digital section.
            FilterCoefficient coef = FilterCoefficientFactory.Create1stOrderFilterCoefficient(cascadedStagesFilter.singlePole.Real, cascadedStagesFilter.k, filter.pFilterType, filter.freq, this.samplingRate);
            Debug.Assert(coef.order == 1);
            this.UpdateFirstOrderFilterFreqResp(coef, filter.freqResp);
        }

        private void Calc2ndOrderFilterFreqResp(XPFilterBase filter, AnalogFilterPrototype cascadedStagesFilter)
        {
            Debug.Assert(((filter != null) && (cascadedStagesFilter != null)) && ((cascadedStagesFilter.polePairs != null) && (cascadedStagesFilter.polePairs.Length == 1)));
            FilterCoefficient coef = FilterCoefficientFactory.Create2ndOrderFilterCoefficient(cascadedStagesFilter.polePairs[0], cascadedStagesFilter.k, filter.pFilterType, filter.freq, this.samplingRate);
            Debug.Assert(coef.order == 2);
            this.UpdateSecondOrderFilterFreqResp(coef, filter.freqResp);
        }

        private void Calc3rdOrderFilterFreqResp(XPFilterBase filter, AnalogFilterPrototype cascadedStagesFilter)
        {
            // Third-order prototypes combine one real pole with exactly one complex pole pair, and
            // the code reads both.
            if (((filter == null) || (cascadedStagesFilter == null)) || ((cascadedStagesFilter.singlePole == null) || (cascadedStagesFilter.polePairs == null) || (cascadedStagesFilter.polePairs.Length != 1)))
            {
                Debug.Assert(false);
            }
            // k is split as √k per stage so the two-stage product is k; e.g. k = 4 gives 2 for
            // each stage.
            FilterCoefficient coef = FilterCoefficientFactory.Create1stOrderFilterCoefficient(cascadedStagesFilter.singlePole.Real, Math.Sqrt(cascadedStagesFilter.k), filter.pFilterType, filter.freq, this.samplingRate);
            Debug.Assert(coef.order == 1);
            // The first stage is written straight into filter.freqResp, and the second goes into a
            // temporary FreqResp and is added; summing dB values multiplies the linear magnitudes.
            this.UpdateFirstOrderFilterFreqResp(coef, filter.freqResp);
            FreqResp f = new FreqResp();
            FilterCoefficient coef2 = FilterCoefficientFactory.Create2ndOrderFilterCoefficient(cascadedStagesFilter.polePairs[0], Math.Sqrt(cascadedStagesFilter.k), filter.pFilterType, filter.freq, this.samplingRate);
            Debug.Assert(coef2.order == 2);
            this.UpdateSecondOrderFilterFreqResp(coef2, f);
            filter.freqResp.Add(f);
        }

        private void CalcHigherThan3thOrderFilterFreqResp(XPFilterBase filter, AnalogFilterPrototype cascadedStagesFilter)
        {
            // Orders 4, 6 and 8 are handled purely as cascades of second-order sections, one per
            // pole pair, with no single pole.
            Debug.Assert((filter != null) && (cascadedStagesFilter != null) && ((cascadedStagesFilter.polePairs != null) && (cascadedStagesFilter.polePairs.Length >= 2)));
            for (int i = 0; i < cascadedStagesFilter.polePairs.Length; i++)
            {
                FreqResp f = new FreqResp();
                // Each stage gets k^(1/n) so the n-stage product is k; e.g. k = 16 with 4 pole
                // pairs gives 2 per stage.
                FilterCoefficient coef = FilterCoefficientFactory.Create2ndOrderFilterCoefficient(cascadedStagesFilter.polePairs[i], Math.Pow(cascadedStagesFilter.k, 1.0 / cascadedStagesFilter.polePairs.Length), filter.pFilterType, filter.freq, this.samplingRate);
                Debug.Assert(coef.order == 2);
                this.UpdateSecondOrderFilterFreqResp(coef, f);
                filter.freqResp.Add(f);
            }
        }

        /// <summary>
        /// First-order counterpart of the biquad evaluation, using b[0..1] and a[0..1] from the
        /// coefficient object.
        /// </summary>
        private void UpdateFirstOrderFilterFreqResp(FilterCoefficient coef, FreqResp freqResp)
        {
            Debug.Assert(((coef != null) && (freqResp != null)) && (coef.order == 1));
            for (int i = 0; i < this.omegaList.Length; i++)
            {
                double omega = this.omegaList[i];
                Complex z1 = new Complex(Math.Cos(omega), -Math.Sin(omega));
                Complex numerator = coef.b[0] + (coef.b[1] * z1);
                Complex denominator = coef.a[0] + (coef.a[1] * z1);
                Complex response = numerator / denominator;
                // No -320 dB floor is applied here, so an exactly zero magnitude yields negative
                // infinity.
                freqResp.amps[i] = 20.0 * Math.Log10(response.Magnitude);
            }
        }

        /// <summary>
        /// Same evaluation as UpdateBiQuadFilterFreqResp, but reading coefficient arrays b[0..2]
        /// and a[0..2], and also with no floor on the logarithm.
        /// </summary>
        private void UpdateSecondOrderFilterFreqResp(FilterCoefficient coef, FreqResp freqResp)
        {
            Debug.Assert(((coef != null) && (freqResp != null)) && (coef.order == 2));
            for (int i = 0; i < this.omegaList.Length; i++)
            {
                double omega = this.omegaList[i];
                Complex z1 = new Complex(Math.Cos(omega), -Math.Sin(omega));
                Complex z2 = z1 * z1;
                Complex numerator = coef.b[0] + (coef.b[1] * z1) + (coef.b[2] * z2);
                Complex denominator = coef.a[0] + (coef.a[1] * z1) + (coef.a[2] * z2);
                Complex response = numerator / denominator;
                freqResp.amps[i] = 20.0 * Math.Log10(response.Magnitude);
            }
        }

        /// <summary>
        /// Signature of a stage routine: it receives the target filter and its prototype and writes
        /// the combined dB response into filter.freqResp.
        /// </summary>
        private delegate void CalcXOrderCascadedStagesFilterFreqRespHandler(XPFilterBase filter, AnalogFilterPrototype analogFilterPrototype);

        /// <summary>
        /// Parameterless factory signature; each call returns the prototype for one filter type.
        /// </summary>
        private delegate AnalogFilterPrototype GetAnalogFilterPrototyperHandler();
    }
}
