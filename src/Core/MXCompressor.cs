/*
 * Holds the five dynamics parameters of a multi-output compressor at address through address+4.
 * The attack, release and ratio ranges come from the lengths of the DataUtils lookup lists. Unlike
 * CLBase, the constructor sets no initial values, and Reset puts every initV back to index 0. The
 * mode parameter ranges from 0 to 2 and is exposed as a CompressorMode through cm, converted by
 * DataConverter.
 */
using System;

namespace GARDENIA.Core
{
    /// <summary>
    /// 用于多路输出的动态控制器。
    /// </summary>
    public class MXCompressor
    {
        public const short MaxThreshold = 50; // 避免UI发生错误，MaxThreshold比thresholdList的最大索引小1

        public static readonly short MaxAttack = (short)(DataUtils.compressorAttackList.Length - 1);
        public static readonly short MaxRelease = (short)(DataUtils.compressorReleaseList.Length - 1);
        public static readonly short MaxRatio = (short)(DataUtils.compressorRatioList.Length - 1);

        protected const string attackUnit = "ms";
        protected const string releaseUnit = "×";

        public readonly ShortParam threshold;
        public readonly ShortParam attack;
        public readonly ShortParam release;
        public readonly ShortParam ratio;
        public readonly ShortParam mode;

        public MXCompressor(byte moduleIndex, byte address, EventHandler<DataParamChangedArgs> dataChanged)
        {
            attack = new ShortParam(moduleIndex, address, MaxAttack, dataChanged);
            release = new ShortParam(moduleIndex, (byte)(address + 1), MaxRelease, dataChanged);
            threshold = new ShortParam(moduleIndex, (byte)(address + 2), MaxThreshold, dataChanged);
            ratio = new ShortParam(moduleIndex, (byte)(address + 3), MaxRatio, dataChanged);
            mode = new ShortParam(moduleIndex, (byte)(address + 4), 2, dataChanged);
        }

        #region 公共属性


        public CompressorMode cm
        {
            get { return DataConverter.Short2CompressorMode(mode.v); }
            // The setter stores the enum's numeric value, which the mode parameter limits to 2.
            set { mode.v = (short)value; }
        }
        #endregion

        public void CopyFrom(MXCompressor other)
        {
            // Each of the other instance's current values becomes this instance's initV, for all
            // five parameters including mode.
            threshold.initV = other.threshold.v;
            attack.initV = other.attack.v;
            release.initV = other.release.v;
            ratio.initV = other.ratio.v;
            mode.initV = other.mode.v;
        }

        public void Reset()
        {
            threshold.initV = 0;
            attack.initV = 0;
            release.initV = 0;
            ratio.initV = 0;
            mode.initV = 0;
        }
    }
}
