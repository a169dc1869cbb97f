/*
 * Extends the shared attack, release and threshold settings with a clip threshold at address+3 and
 * a clip release at address+4. It also adds an auto flag, which is not an addressed parameter.
 * While auto is set, the two handlers derive attack from a high-pass filter frequency through
 * AutoModeHelper, and a mode change also restores fixed release and clip values. CopyFrom carries
 * the auto flag across, but Reset leaves it as it is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GARDENIA.Core
{
    public class Limiter : CLBase
    {
        public const short MaxClipThreshold = 10; // 避免UI发生错误，MaxClipThreshold比clipThresholdList的最大索引小1

        public const short defaultClipThreshold = 2;
        public const short minClipThresholdValue = 2;

        public readonly ShortParam clipThreshold;
        public readonly ShortParam clipRelease;

        public bool auto { set; get; }

        public Limiter(byte moduleIndex, byte address, EventHandler<DataParamChangedArgs> dataChanged)
            :base(moduleIndex, address, dataChanged)
        {
            clipThreshold = new ShortParam(moduleIndex, (byte)(address + 3), MaxClipThreshold, dataChanged);
            clipRelease = new ShortParam(moduleIndex, (byte)(address + 4), MaxRelease, dataChanged);

            clipThreshold.initV = defaultClipThreshold;
            clipRelease.initV = defaultRelease;

            auto = false;
        }

        public void CopyFrom(Limiter other)
        {
            base.CopyFrom(other);
            clipThreshold.initV = other.clipThreshold.v;
            clipRelease.initV = other.clipRelease.v;
            auto = other.auto;
        }

        public override void Reset()
        {
            base.Reset();
            clipThreshold.initV = defaultClipThreshold;
            clipRelease.initV = defaultRelease;
        }


        #region Stirng转换
        public static string GetClipThresholdLabel(short index)
        {
            index = Utils.ConstrainMax(index, MaxClipThreshold); // 限制index在有效值范围对应的UI参数范围内

            // Index 2, the default, shows "4 dB", and MaxClipThreshold shows "12 dB".
            return string.Format("{0} {1}", index + minClipThresholdValue, levelUnit);
        }


        public static short CalcClipThresholdIndexFromText(string text)
        {

            string str = Utils.RemoveStringSuffix(text, levelUnit);

            float d;
            if (float.TryParse(str, out d))
            {
                // "4 dB" gives 4 - 2 = 2, rounded to a whole step.
                short value = (short)Math.Round(d - minClipThresholdValue, 0, MidpointRounding.AwayFromZero);

                return Utils.ConstrainMax(value, MaxClipThreshold);
            }
            return -1;
        }
        #endregion
        #region 自动模式

        public void AutoModeChangedHandler(double freq)
        {
            if (auto)
            {
                // These writes go through v rather than initV; defRelease and defClipRelease equal
                // the base defaultRelease of 14, which is shown as "16×".
                attack.v = AutoModeHelper.CalcLimiterAttackFromHpfFreq(freq);
                release.v = AutoModeHelper.defRelease;
                clipThreshold.v = AutoModeHelper.defClipThreshold;
                clipRelease.v = AutoModeHelper.defClipRelease;
            }

        }

        public void HpfFreqChangedWhenAutoMode(double freq)
        {
            if (auto)
            {
                // Only attack follows the frequency here, and the other settings keep their
                // current values.
                attack.v = AutoModeHelper.CalcLimiterAttackFromHpfFreq(freq);
            }

        }

        public class AutoModeHelper
        {
            /// <summary>
            /// Maps a high-pass frequency to an attack index; through GetAttackLabel, 449 shows as
            /// 45.0 ms and 2 shows as 0.3 ms.
            /// </summary>
            static readonly Dictionary<double, short> hpfFreqMapAttack = new Dictionary<double, short>()
            {
                { 31, 449},
                { 63, 159},
                { 125, 79},
                { 250, 39},
                { 500, 19},
                { 1000, 9},
                { 2000, 4},
                { 32000, 2}
            };

            public const short defRelease = 14;
            public const short defClipThreshold = 2;
            public const short defClipRelease = 14;
            public static short CalcLimiterAttackFromHpfFreq(double freq)
            {
                Debug.Assert(freq > 0 && freq <= 32000);

                // The keys are passed on as an ordered list, so the lookup relies on them coming
                // out in the ascending order written above.
                double[] freqList = new List<double>(hpfFreqMapAttack.Keys).ToArray();
                short index = 0;
                // A frequency at or below 31 keeps index 0 and gets 449; above that, the index is
                // one past what DataUtils.FindIndexFromOrderedList returns for the key array.
                if (freq > freqList[0])
                {
                    index = (short)(DataUtils.FindIndexFromOrderedList(freq, freqList) + 1);
                }
                if (hpfFreqMapAttack.ContainsKey(freqList[index]))
                {
                    return hpfFreqMapAttack[freqList[index]];
                }
                else
                {
                    throw new Exception("CalcLimiterAttackFromHpfFreq()...计算频率错误!");
                }
            }
        }

        #endregion
    }
}
