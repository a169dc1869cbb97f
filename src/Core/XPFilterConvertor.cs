/*
 * Maps a window [lower, upper] of a global parameter index range onto a zero-based bounded value
 * (MShort), so controls can step 0..upper-lower while callers read and write global indices
 * through paramIndex. Subclasses give the frequency, Q and filter-type meanings. The factories
 * build converters from index limits, from frequencies or Q values converted by DataUtils, or from
 * lists of allowed filter types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GARDENIA.Core {
    /// <summary>
    /// Short value with a fixed upper bound. The constructor only asserts the initial value is in
    /// range, while the v setter caps any later value at max.
    /// </summary>
    public class MShort {
        public readonly short max;

        public MShort(short max, short value)
        {
            Debug.Assert(max >= 0 && value <= max);

            this.max = max;
            this._value = value;
        }

        private short _value;

        public short v
        {
            get { return _value; }
            set { _value = Utils.ConstrainMax(value, max); }
        }
    }

    public abstract class XPFilterConverterBase {
        public XPFilterConverterBase(
            short paramMaxIndex,
            short paramLowerLimitIndex_, short paramUpperLimitIndex_,
            short paramInitIndex_)
        {
            // Requires 0 <= lower <= init <= upper <= paramMaxIndex. paramMaxIndex is checked here
            // and not stored in the MShort.
            Debug.Assert(paramMaxIndex >= 0
                && paramLowerLimitIndex_ >= 0
                && paramLowerLimitIndex_ <= paramMaxIndex
                && paramUpperLimitIndex_ >= paramLowerLimitIndex_
                && paramUpperLimitIndex_ <= paramMaxIndex
                && paramInitIndex_ >= paramLowerLimitIndex_
                && paramInitIndex_ <= paramUpperLimitIndex_);

            this.paramMaxIndex = paramMaxIndex;
            paramLowerLimitIndex = paramLowerLimitIndex_;
            paramUpperLimitIndex = paramUpperLimitIndex_;
            paramInitIndex = paramInitIndex_;
            
            // Stores the offset from lower. Example: lower 1, upper 10, init 10 gives MShort(max
            // 9, value 9).
            param = new MShort((short)(paramUpperLimitIndex - paramLowerLimitIndex), (short)(paramInitIndex - paramLowerLimitIndex));
        }

        public readonly short paramMaxIndex;
        public readonly short paramLowerLimitIndex;
        public readonly short paramUpperLimitIndex;
        public readonly short paramInitIndex;

        public readonly MShort param;
        
        /// <summary>
        /// Zero-based position in the window, capped at max when set.
        /// </summary>
        public short index
        {
            get
            {
                return param.v;
            }
            set
            {
                param.v = value;
            }
        }

        public short max
        {
            get
            {
                return param.max;
            }
        }

        /// <summary>
        /// Converts between local and global indices. Example with lower 5 and upper 20: the getter
        /// returns param.v + 5; setting 3 is clamped to 5 and stores 0, and setting 25 is clamped
        /// to 20 and stores 15.
        /// </summary>
        public short paramIndex
        {
            get
            {
                return Utils.ConstrainMax((short)(param.v + paramLowerLimitIndex), paramUpperLimitIndex);
            }
            set
            {
                var idx = Utils.ConstrainValue(value, paramLowerLimitIndex, paramUpperLimitIndex);
                param.v = (short)(idx - paramLowerLimitIndex);
            }
        }
        
        /// <summary>
        /// A window of one index. Increase and Decrease then do nothing, even in circular mode.
        /// </summary>
        public bool isImmutable
        {
            get
            {
                return paramLowerLimitIndex == paramUpperLimitIndex;
            }
        }

        public void Reset() {
            param.v = (short)(paramInitIndex - paramLowerLimitIndex);
        }

        /// <summary>
        /// Steps up by one. At max it stays put unless circular, in which case it wraps to 0.
        /// </summary>
        public void Increase(bool circular = false) {
            if (isImmutable) {
                return;
            }

            if (param.v < param.max) {
                param.v += 1;
            }
            else if (circular) {
                param.v = 0;
            }
        }

        /// <summary>
        /// Steps down by one. At 0 it stays put unless circular, in which case it wraps to max.
        /// </summary>
        public void Decrease(bool circular = false) {
            if (isImmutable) {
                return;
            }

            if (param.v > 0) {
                param.v -= 1;
            }
            else if (circular) {
                param.v = param.max;
            }
        }
    }

    public class XPFilterFreqConverter : XPFilterConverterBase {
        public XPFilterFreqConverter(short freqLowerLimitIndex_, short freqUpperLimitIndex_, short freqInitIndex_)
            : base(DataUtils.maxFilterFreqIndex, freqLowerLimitIndex_, freqUpperLimitIndex_, freqInitIndex_) {
            // Same MShort instance as param, so changes through freq and index are shared.
            freq = param;
        }

        public readonly MShort freq;

        public short filterFreqIndex
        {
            get
            {
                return paramIndex;
            }
            set
            {
                paramIndex = value;
            }
        }

        public short freqLowerLimitIndex {
            get
            {
                return paramLowerLimitIndex;
            }
        }

        public short freqUpperLimitIndex
        {
            get
            {
                return paramUpperLimitIndex;
            }
        }
    }

    public class XPFilterFreqConverterFactory {
        /// <summary>
        /// The high-pass window starts at index 0 with default 0 and stops one below
        /// maxFilterFreqIndex, so the high-pass never reaches the top index.
        /// </summary>
        public static XPFilterFreqConverter CreateHighPassFilterFreqConverter() {
            const short lowerLimitIndex = 0;
            var upperLimitIndex = (short)(DataUtils.maxFilterFreqIndex - 1);
            const short defaultIndex = 0;
            return new XPFilterFreqConverter(lowerLimitIndex, upperLimitIndex, defaultIndex);
        }

        /// <summary>
        /// The upper limit comes from DataUtils.Freq2FilterIndex of the given frequency.
        /// </summary>
        public static XPFilterFreqConverter CreateHighPassFilterFreqConverter(double freqUpperLimit) {
            const short freqLowerLimitIndex = 0;
            var freqUpperLimitIndex = DataUtils.Freq2FilterIndex(freqUpperLimit);
            const short freqDefaultIndex = 0;
            return new XPFilterFreqConverter(freqLowerLimitIndex, freqUpperLimitIndex, freqDefaultIndex);
        }

        public static XPFilterFreqConverter CreateHighPassFilterFreqConverter(double freqUpperLimit, double freqInit) {
            // The initial frequency must not exceed the upper limit, which matches the base
            // constructor's index assertion.
            Debug.Assert(freqUpperLimit >= freqInit);

            const short freqLowerLimitIndex = 0;
            var freqUpperLimitIndex = DataUtils.Freq2FilterIndex(freqUpperLimit);
            var freqDefaultIndex = DataUtils.Freq2FilterIndex(freqInit);
            return new XPFilterFreqConverter(freqLowerLimitIndex, freqUpperLimitIndex, freqDefaultIndex);
        }

        /// <summary>
        /// The low-pass window mirrors the high-pass one: it runs from index 1 to
        /// maxFilterFreqIndex and defaults to the top, so it never reaches index 0.
        /// </summary>
        public static XPFilterFreqConverter CreateLowPassFilterFreqConverter() {
            const short lowerLimitIndex = 1;
            var upperLimitIndex = DataUtils.maxFilterFreqIndex;
            var defaultIndex = upperLimitIndex;
            return new XPFilterFreqConverter(lowerLimitIndex, upperLimitIndex, defaultIndex);
        }

        public static XPFilterFreqConverter CreateLowPassFilterFreqConverter(double freqLowerLimit) {
            var freqLowerLimitIndex = DataUtils.Freq2FilterIndex(freqLowerLimit);
            var freqUpperLimitIndex = DataUtils.maxFilterFreqIndex;
            var freqDefaultIndex = freqUpperLimitIndex;
            return new XPFilterFreqConverter(freqLowerLimitIndex, freqUpperLimitIndex, freqDefaultIndex);
        }

        /// <summary>
        /// Both the lower limit and the default come from frequencies. The base assertion requires
        /// the init index to be at or above the lower index.
        /// </summary>
        public static XPFilterFreqConverter CreateLowPassFilterFreqConverter(double freqLowerLimit, double freqInit) {
            var freqLowerLimitIndex = DataUtils.Freq2FilterIndex(freqLowerLimit);
            var freqUpperLimitIndex = DataUtils.maxFilterFreqIndex;
            var freqDefaultIndex = DataUtils.Freq2FilterIndex(freqInit);
            return new XPFilterFreqConverter(freqLowerLimitIndex, freqUpperLimitIndex, freqDefaultIndex);
        }
    }

    public class XPFilterQConverter : XPFilterConverterBase {
        public readonly MShort qFactor;

        public XPFilterQConverter(short qFactorLowerLimitIndex_, short qFactorUpperLimitIndex_, short qFactorInitIndex_)
            : base(DataUtils.maxFilterQIndex, qFactorLowerLimitIndex_, qFactorUpperLimitIndex_, qFactorInitIndex_) {
            qFactor = param;
        }

        public short filterQFactorIndex
        {
            get
            {
                return paramIndex;
            }
            set
            {
                paramIndex = value;
            }
        }

        public short qFactorLowerLimitIndex {
            get
            {
                return paramLowerLimitIndex;
            }
        }

        public short qFactorUpperLimitIndex {
            get
            {
                return paramUpperLimitIndex;
            }
        }
    }

    public class XPFilterQConverterFactory {
        /// <summary>
        /// Default global Q index used by CreateDefaultFilterQConverter over the full range
        /// 0..maxFilterQIndex.
        /// </summary>
        public const short DefFilterQIndex = 10;

        public static XPFilterQConverter CreateDefaultFilterQConverter() {
            return new XPFilterQConverter(0, DataUtils.maxFilterQIndex, DefFilterQIndex);
        }

        /// <summary>
        /// Converts all three Q values to indices with FilterQ2FilterIndex. The base constructor
        /// then asserts that the resulting indices keep their order.
        /// </summary>
        public static XPFilterQConverter CreateFilterQConverter(double qLowerLimit, double qUpperLimit, double qDefault) {
            Debug.Assert(qLowerLimit <= qUpperLimit && qLowerLimit <= qDefault && qUpperLimit >= qDefault);

            var qLowerLimitIndex = DataUtils.FilterQ2FilterIndex(qLowerLimit);
            var qUpperLimitIndex = DataUtils.FilterQ2FilterIndex(qUpperLimit);
            var qDefaultIndex = DataUtils.FilterQ2FilterIndex(qDefault);

            return new XPFilterQConverter(qLowerLimitIndex, qUpperLimitIndex, qDefaultIndex);
        }
    }

    public class XPFilterTypeConverter : XPFilterConverterBase {
        public readonly MShort type;
        /// <summary>
        /// The global maximum is the number of FilterType names minus one. The window below it is
        /// set by the length of the supplied list.
        /// </summary>
        private static readonly short typeMaxIndex = (short)(Enum.GetNames(typeof(FilterType)).Length - 1);

        /// <summary>
        /// Keys are positions in the supplied list, not FilterType values. Because the window
        /// starts at 0, paramIndex equals that position.
        /// </summary>
        public readonly Dictionary<int, FilterType> indexMapToType = new Dictionary<int, FilterType>();

        /// <summary>
        /// A window of 0..0 makes the converter immutable, so filterType always returns
        /// immutableType.
        /// </summary>
        public XPFilterTypeConverter(FilterType immutableType) : base(typeMaxIndex, 0, 0, 0) {
            type = param;
            indexMapToType[0] = immutableType;
        }

        /// <summary>
        /// The window is 0..length-1 and initIndex_ is capped at the last position. For example, a
        /// 4-entry list with initIndex_ 7 starts at position 3.
        /// </summary>
        public XPFilterTypeConverter(FilterType[] allFilterTypeList, short initIndex_) : base(typeMaxIndex, 0, (short)(allFilterTypeList.Length - 1),
            Utils.ConstrainMax(initIndex_, (short)(allFilterTypeList.Length - 1))) {
            type = param;

            for (var i = 0; i < allFilterTypeList.Length; i++)
            {
                indexMapToType[i] = allFilterTypeList[i];
            }
        }

        public FilterType filterType
        {
            get
            {
                return indexMapToType[paramIndex];
            }
        }

        public short filterTypeIndex
        {
            get
            {
                return paramIndex;
            }
            set
            {
                paramIndex = value;
            }
        }

        public short typeLowerLimitIndex {
            get
            {
                return paramLowerLimitIndex;
            }
        }

        public short typeUpperLimitIndex {
            get
            {
                return paramUpperLimitIndex;
            }
        }
    }

    public class XPFilterTypeConverterFactory {
        public static XPFilterTypeConverter CreateImmutableFilterTypeConverter(FilterType immutableType) {
            return new XPFilterTypeConverter(immutableType);
        }

        public static XPFilterTypeConverter Create2ndOrderFilterTypeConverter() {
            FilterType[] allFilterTypeList = { FilterType.None, FilterType.Bessel12dB, FilterType.Butterworth12dB, FilterType.LinkwitzRiley12dB };
            return new XPFilterTypeConverter(allFilterTypeList, 2);
        }

        /// <summary>
        /// The default is given by its position in the list, which is then capped at the last
        /// entry.
        /// </summary>
        public static XPFilterTypeConverter CreateFilterTypeConverter(FilterType[] allFilterTypeList, FilterType defaultFilterType)
        {
            var list = new List<FilterType>(allFilterTypeList);
            var index = (short)list.IndexOf(defaultFilterType);
            index = Utils.ConstrainMax(index, (short)(list.Count - 1));
            return new XPFilterTypeConverter(allFilterTypeList, index);
        }

        public static XPFilterTypeConverter CreateClassicalFilterTypeConverter()
        {
            FilterType[] allFilterTypeList = {
                FilterType.Bessel24dB,
                FilterType.Butterworth24dB,
                FilterType.LinkwitzRiley24dB,
                FilterType.User12dB,
                FilterType.User24dB
            };

            // The first entry, Bessel24dB, is the default. Any of the five types can be chosen.
            var defaultFilterType = allFilterTypeList[0];

            return CreateFilterTypeConverter(allFilterTypeList, defaultFilterType);
        }

        public static XPFilterTypeConverter Create4thOrderFilterTypeConverter() {
            FilterType[] allFilterTypeList = {
                FilterType.None,
                FilterType.Bessel12dB,
                FilterType.Butterworth12dB,
                FilterType.LinkwitzRiley12dB,
                FilterType.Bessel18dB,
                FilterType.Butterworth18dB,
                FilterType.Bessel24dB,
                FilterType.Butterworth24dB,
                FilterType.LinkwitzRiley24dB
            };

            // LinkwitzRiley24dB sits at position 8 of this 9-entry list, so the converter starts
            // on the last entry.
            const FilterType defaultFilterType = FilterType.LinkwitzRiley24dB;

            return CreateFilterTypeConverter(allFilterTypeList, defaultFilterType);
        }

        public static XPFilterTypeConverter CreateProfessionalFilterTypeConverter() {
            FilterType[] allFilterTypeList = {
                FilterType.None,
                FilterType.Bessel12dB,
                FilterType.Butterworth12dB,
                FilterType.LinkwitzRiley12dB,
                FilterType.Bessel18dB,
                FilterType.Butterworth18dB,
                FilterType.Bessel24dB,
                FilterType.Butterworth24dB,
                FilterType.LinkwitzRiley24dB,
                FilterType.Bessel36dB,
                FilterType.Butterworth36dB,
                FilterType.LinkwitzRiley36dB,
                FilterType.Bessel48dB,
                FilterType.Butterworth48dB,
                FilterType.LinkwitzRiley48dB
            };

            // Also position 8, which here is the middle of the 15-entry list, so higher-order
            // types are reachable above it.
            const FilterType defaultFilterType = FilterType.LinkwitzRiley24dB;

            return CreateFilterTypeConverter(allFilterTypeList, defaultFilterType);
        }
    }
}
