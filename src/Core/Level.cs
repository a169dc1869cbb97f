/*
 * Models output levels as indices that map linearly to decibels, at 0.1 dB per step from -40 dB,
 * and converts them to and from dB or percentage text. Level pairs a level parameter with a phase
 * flag at separate addresses. OutputLevel builds singLevel and discoLevel from four consecutive
 * addresses, and both share one maximum. BoolParam narrows ShortParam to 0 and 1 and adds a bool
 * view, and SystemEndLevel carries three float levels.
 */
using System;
using System.Diagnostics;

namespace GARDENIA.Core
{
    /// <summary>
    /// 输出电平
    /// MX200中该类与OutputLevel合并为一体
    /// </summary>
    public class Level
    {
        public const string levelUnitIndB = "dB";
        public const string levelUnitInPercentage = "%";

        public const short Hundred = 100;
        public const short MaxPhaseIndex = 1; // 相位最大索引是1
        public const short defMaxLevel = Hundred;
        public const double levelBase = -40;

        public readonly short maxLevel;
        public readonly ShortParam level;
        public readonly BoolParam phase;

        public Level(byte moduleIndex, byte levelAddress, byte phaseAddress,
            EventHandler<DataParamChangedArgs> dataChanged, short maxLevel_ = Hundred)
        {
            // maxLevel bounds both the level parameter's range and the results of the text parsers
            // below.
            maxLevel = maxLevel_;

            level = new ShortParam(moduleIndex, levelAddress, maxLevel, dataChanged);
            phase = new BoolParam(moduleIndex, phaseAddress, dataChanged);
            phase.initV = MaxPhaseIndex;
        }

        public void CopyFrom(Level other)
        {
            level.initV = other.level.v;
            phase.initV = other.phase.v;
        }
        public void Reset()
        {
            // The level is written through v rather than initV, while phase goes back to its
            // initial value of 1.
            level.v = 0;
            phase.initV = MaxPhaseIndex;

        }
        #region String转换
        public static string GetLevelLabel(short index)
        {
            return string.Format("{0} {1}", index, levelUnitInPercentage);
        }
        public static string GetOutputLevelIndBLabel(short index)
        {
            // Index 400 gives 0.0 dB, index 100 gives -30.0 dB, and index 500, OutputLevel's
            // default maximum, gives 10.0 dB.
            return string.Format("{0:0.0} {1}", index * 0.1 + levelBase, levelUnitIndB);
        }

        public static string GetOutputLevelInPercentageLabel(short index)
        {
            // Index 0 is shown directly as 0 % instead of converting -40 dB.
            if (index == 0)
            {
                return string.Format("0 {0}", levelUnitInPercentage);
            }
            double db = index * 0.1 + levelBase;

            double line = DSP.DSPHelper.DecibelsToLinear(db) * Hundred;
            // Fewer decimals are shown as the percentage grows: two below 75, one below 100, and
            // none from 100 up.
            if (line < 75)
            {
                return string.Format("{0:f2} {1}", line, levelUnitInPercentage);
            }
            else if (line < Hundred)
            {
                return string.Format("{0:f1} {1}", line, levelUnitInPercentage);
            }
            else
            {
                return string.Format("{0:f0} {1}", line, levelUnitInPercentage);
            }
        }

        public short CalcOutputLevelIndBIndexFromText(string text)
        {
            string str = Utils.RemoveStringSuffix(text, levelUnitIndB);

            double d;
            if (double.TryParse(str, out d))
            {
                // "-30 dB" gives (-30 + 40) × 10 = 100, and the result is rounded to a whole step
                // before the cast.
                short value = (short)Math.Round((d - levelBase) * 10, 0, MidpointRounding.AwayFromZero);

                return Utils.ConstrainMax(value, maxLevel);
            }
            return -1;
        }

        public short CalcOutputLevelInPercentageIndexFromText(string text)
        {
            string str = Utils.RemoveStringSuffix(text, levelUnitInPercentage);

            double line;
            // Negative percentages and non-numeric text yield -1.
            if (double.TryParse(str, out line) && line >= 0)
            {
                double refLevel = DSP.DSPHelper.DecibelsToLinear(-39.9) * Hundred;
                // Text below the percentage for -39.9 dB, the level of index 1, maps to index 0;
                // this also keeps zero away from the logarithm in GetDecibelsLevel.
                if (line < refLevel)
                {
                    return 0;
                }
                line = line / Hundred;
                double db = GetDecibelsLevel(line);
                // "100 %" gives 1.0, then 0 dB and index 400, while "10 %" gives -20 dB and index
                // 200.
                short value = (short)Math.Round((db - levelBase) * 10, 0, MidpointRounding.AwayFromZero);

                return Utils.ConstrainMax(value, maxLevel);
            }
            return -1;
        }

        static double GetDecibelsLevel(double line)
        {
            Debug.Assert(line > 0);

            return 20 * Math.Log10(line);
        }
        #endregion
    }


    /// <summary>
    /// 输出电平
    /// </summary>
    public class OutputLevel
    {
        private const short MaxLevel = 500;

        /// <summary>
        /// 最大电平
        /// </summary>
        public short maxLevel { private set; get; }
        /// <summary>
        /// 演唱机输出电平
        /// </summary>
        public readonly Level singLevel;
        /// <summary>
        /// 伴奏机输出电平
        /// </summary>
        public readonly Level discoLevel;

        public OutputLevel(byte moduleIndex, byte address,
            EventHandler<DataParamChangedArgs> dataChanged, short maxLevel_ = MaxLevel)
        {
            maxLevel = maxLevel_;

            // singLevel uses address and address+2, and discoLevel uses address+1 and address+3,
            // so the level and phase addresses are interleaved.
            singLevel = new Level(moduleIndex, address, (byte)(address + 2), dataChanged, maxLevel);
            discoLevel = new Level(moduleIndex, (byte)(address + 1), (byte)(address + 3), dataChanged, maxLevel);
        }
        public void CopyFrom(OutputLevel other)
        {
            singLevel.CopyFrom(other.singLevel);
            discoLevel.CopyFrom(other.discoLevel);
        }

        public void Reset()
        {
            singLevel.Reset();
            discoLevel.Reset();
        }
    }

    public class BoolParam : ShortParam
    {
        const short MaxValue = 1;
        public BoolParam(byte moduleIndex_, byte address, EventHandler<DataParamChangedArgs> dataChangedHandler = null)
            : base(moduleIndex_, address, MaxValue, dataChangedHandler)
        {
        }
        public BoolParam()
            : base(MaxValue)
        {

        }
        public bool value
        {
            set { v = value ? (short)1 : (short)0; }
            // The getter reads _value rather than v, so any value above zero reads as true.
            get { return _value > 0; }
        }
    }


    public class SystemEndLevel
    {
        public float musicLevel;
        public float micLevel;
        public float effectLevel;

        public SystemEndLevel(float musicLevel_, float micLevel_, float effectLevel_)
        {
            musicLevel = musicLevel_;
            micLevel = micLevel_;
            effectLevel = effectLevel_;
        }
    }
}
