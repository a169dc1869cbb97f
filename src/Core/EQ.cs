/*
 * Models the editable filter stages: EQ bands stored as table indices, crossover filters whose
 * type, frequency and Q live in ShortParams that report edits, and a bass/treble tone control.
 * Getters turn indices into frequency, gain and Q through DataUtils. Crossover and tone-control
 * filters pass themselves to DSPHelper to recompute their response. Each constructor calls
 * CheckFreqResp before setting its initial values, and crossover defaults are written through
 * initV, so constructing or resetting a filter raises no change handler.
 */
using System;

namespace GARDENIA.Core
{
    /// <summary>
    /// One EQ band as the device holds it: indices into the type, frequency, gain and Q tables.
    /// </summary>
    public class EQ : BelreLioSystem
    {
        /// <summary>
        /// Index 120 of the gain table, so a band at this index has gain (120 - 120) * 0.1 = 0 dB.
        /// </summary>
        public static readonly short defGainIndex = DataUtils.eqGainZeroIndex;

        /// <summary>
        /// Fixed at construction; label shows it one-based.
        /// </summary>
        public readonly short index;
        public short typeIndex { get; set; }
        public short freqIndex { get; set; }
        public short gainIndex { get; set; }
        public short qIndex_ { get; set; }
        public short sIndex_ { get; set; }

        public EQ(short eqIndex)
        {
            index = eqIndex;
            CheckFreqResp();
            // Starts as a flat peaking band at frequency index 0 (20 Hz), 0 dB and Q index 12.
            ResetEQAndFreqResp(0);
        }

        public static EQ Create(short eqIndex)
        {
            return new EQ(eqIndex);
        }

        public EQType type
        {
            get { return DataConverter.Short2EQType(typeIndex); }
        }

        public double freq
        {
            // Out-of-range indices are clamped by EQIndex2Freq to 0..240, so index 300 reads the
            // top table entry.
            get { return DataUtils.EQIndex2Freq(freqIndex); }
        }

        public double gain
        {
            // Gain is (index - 120) * 0.1 dB after clamping to 0..240; for example, index 150
            // gives +3.0 dB and index 0 gives -12.0 dB.
            get { return DataUtils.EQIndex2Gain(gainIndex); }
        }

        public double q
        {
            get { return DataUtils.EQIndex2Q(qIndex_); }
        }

        /// <summary>
        /// A band at 0 dB is flat whatever its type.
        /// </summary>
        public virtual bool freqRespIsZero
        {
            get { return gainIndex == defGainIndex; }
        }

        public virtual bool canBeChanged
        {
            get { return true; }
        }

        public string label
        {
            // For band index 0 at 1000 Hz, +3 dB and Q 1.13 this reads "1: 1000 Hz, +3.0 dB, Q
            // 1.13"; the third format section prints zero gain as "0.0" with no sign.
            get { return string.Format("{0}: {1:0.#} Hz, {2:+0.0;-0.0;0.0} dB, Q {3:0.00}", index + 1, freq, gain, q); }
        }

        public void CopyFrom(EQ other, bool isCopyFreqResp)
        {
            typeIndex = other.typeIndex;
            freqIndex = other.freqIndex;
            gainIndex = other.gainIndex;
            qIndex_ = other.qIndex_;
            sIndex_ = other.sIndex_;
            // If the response is not copied, this band keeps its previous stored response, which
            // may then not match the copied settings.
            if (isCopyFreqResp)
            {
                CopyFreqResp(other);
            }
        }

        public void ResetEQAndFreqResp(short initFreqIndex)
        {
            // Resetting the gain index to defGainIndex also makes freqRespIsZero true.
            typeIndex = (short)EQType.Peaking;
            freqIndex = initFreqIndex;
            gainIndex = defGainIndex;
            qIndex_ = DataUtils.defEQQIndex;
            sIndex_ = 0;
            ResetFreqResp();
        }
    }

    /// <summary>
    /// A crossover filter whose type, frequency and Q are device parameters at addr, addr + 1 and
    /// addr + 2 of its module; the converters give the windows the user can choose from.
    /// </summary>
    public abstract class XPFilterBase : BelreLioSystem
    {
        public readonly XPFilterType pFilterType;
        public readonly XPFilterTypeConverter typeConverter;
        public readonly XPFilterFreqConverter freqConverter;
        public readonly XPFilterQConverter qConverter;
        public readonly ShortParam typeParam;
        public readonly ShortParam freqParam;
        public readonly ShortParam qParam;

        protected XPFilterBase(XPFilterType pFilterType_, byte moduleIndex, byte addr, EventHandler<DataParamChangedArgs> dataChanged,
            XPFilterTypeConverter typeConverter_, XPFilterFreqConverter freqConverter_, XPFilterQConverter qConverter_)
        {
            pFilterType = pFilterType_;
            typeConverter = typeConverter_;
            freqConverter = freqConverter_;
            qConverter = qConverter_;
            // The type's maximum is the None code, so v accepts any code from 0 up to None, and
            // None itself means no filter.
            typeParam = new ShortParam(moduleIndex, addr, (short)FilterType.None, dataChanged);
            // v clamps to the ends of filterFreqList and filterQList, which freq and q index
            // directly.
            freqParam = new ShortParam(moduleIndex, (byte)(addr + 1), DataUtils.maxFilterFreqIndex, dataChanged);
            qParam = new ShortParam(moduleIndex, (byte)(addr + 2), DataUtils.maxFilterQIndex, dataChanged);
            CheckFreqResp();
            // Reset writes the converters' defaults through initV and then computes the response.
            Reset();
        }

        /// <summary>
        /// The device code of the type; None has the code after the last device type.
        /// </summary>
        public FilterType type
        {
            // None is checked first rather than being passed to DataConverter.Short2FilterType.
            get { return typeParam.v == (short)FilterType.None ? FilterType.None : DataConverter.Short2FilterType(typeParam.v); }
            // Goes through v, so the code is clamped to 0..None and the module's handler fires if
            // the value changes.
            set { typeParam.v = (short)value; }
        }

        public short freqIndex
        {
            get { return freqParam.v; }
            set
            {
                // Round-trips through freqConverter: the stored index is whatever the converter
                // reports after the assignment, which v then clamps and reports if it changed.
                freqConverter.filterFreqIndex = value;
                freqParam.v = freqConverter.filterFreqIndex;
            }
        }

        public double freq
        {
            // No clamping happens here; the lookup relies on freqParam holding an index within
            // 0..maxFilterFreqIndex.
            get { return DataUtils.filterFreqList[freqParam.v]; }
        }

        public double q
        {
            get { return DataUtils.filterQList[qParam.v]; }
        }

        public bool freqRespIsZero
        {
            // Only None counts as flat; unlike an EQ band, any other type contributes a response
            // at any setting.
            get { return type == FilterType.None; }
        }

        public abstract string label { get; }

        public void UpdateFreqResp()
        {
            DSP.DSPHelper.UpdateXPFilterFreqResp(this);
        }

        /// <summary>
        /// Back to the converters' initial values, without raising anything.
        /// </summary>
        public void Reset()
        {
            // The converters are reset first so that their initial values can be read below.
            typeConverter.Reset();
            freqConverter.Reset();
            qConverter.Reset();
            typeParam.initV = (short)typeConverter.filterType;
            freqParam.initV = freqConverter.filterFreqIndex;
            qParam.initV = qConverter.filterQFactorIndex;
            // The response is recomputed from the new settings once all three parameters are set.
            UpdateFreqResp();
        }

        public void CopyFrom(XPFilterBase other)
        {
            // Copies the raw values with initV: no converter limits, no clamping and no change
            // events, and the response is copied rather than recomputed.
            typeParam.initV = other.typeParam.v;
            freqParam.initV = other.freqParam.v;
            qParam.initV = other.qParam.v;
            CopyFreqResp(other);
        }
    }

    public class HighPassFilter : XPFilterBase
    {
        /// <summary>
        /// A high-pass crossover using the professional type list, the high-pass frequency window
        /// and the default Q window.
        /// </summary>
        public HighPassFilter(byte moduleIndex, byte addr, EventHandler<DataParamChangedArgs> dataChanged)
            : base(XPFilterType.HighPass, moduleIndex, addr, dataChanged,
                  XPFilterTypeConverterFactory.CreateProfessionalFilterTypeConverter(),
                  XPFilterFreqConverterFactory.CreateHighPassFilterFreqConverter(),
                  XPFilterQConverterFactory.CreateDefaultFilterQConverter())
        {
        }

        public override string label
        {
            get { return string.Format("HP {0:0.#} Hz", freq); }
        }
    }

    public class LowPassFilter : XPFilterBase
    {
        /// <summary>
        /// The low-pass counterpart of HighPassFilter, using the low-pass frequency window.
        /// </summary>
        public LowPassFilter(byte moduleIndex, byte addr, EventHandler<DataParamChangedArgs> dataChanged)
            : base(XPFilterType.LowPass, moduleIndex, addr, dataChanged,
                  XPFilterTypeConverterFactory.CreateProfessionalFilterTypeConverter(),
                  XPFilterFreqConverterFactory.CreateLowPassFilterFreqConverter(),
                  XPFilterQConverterFactory.CreateDefaultFilterQConverter())
        {
        }

        public override string label
        {
            get { return string.Format("LP {0:0.#} Hz", freq); }
        }
    }

    /// <summary>
    /// Bass and treble shelving in one biquad; boosts in dB.
    /// </summary>
    public class ToneControlFilter : BelreLioSystem
    {
        public double freqBassCutoff { get; set; }
        public double boostBass { get; set; }
        public double freqTrebleCutoff { get; set; }
        public double boostTreble { get; set; }

        public ToneControlFilter()
        {
            // The corners start at 100 Hz and 10 kHz with both boosts at 0 dB, so freqRespIsZero
            // is true after construction.
            freqBassCutoff = 100;
            freqTrebleCutoff = 10000;
            CheckFreqResp();
        }

        public bool freqRespIsZero
        {
            // Uses an exact comparison with 0, so any nonzero boost, however small, counts as a
            // response.
            get { return boostBass == 0 && boostTreble == 0; }
        }

        public void UpdateFreqResp()
        {
            // The auto-properties do not trigger this, so call it after changing any of them.
            DSP.DSPHelper.UpdateToneControlFilterFreqResp(this);
        }
    }
}
