/*
 * Holds the attack, release and threshold settings shared by the dynamics processors, and converts
 * their indices to and from display text. The constructor binds the three parameters to
 * consecutive addresses and loads their defaults into initV. CopyFrom and Reset later overwrite
 * initV, either from another instance's current values or from the defaults. The static helpers
 * turn an index into a label and parse a label back, returning -1 when the text is not a number.
 */
using System;


namespace GARDENIA.Core
{
    public class CLBase
    {
        protected const string levelUnit = "dB";
        protected const string attackUnit = "ms";
        protected const string releaseUnit = "×";

        public const short MaxAttack = 989; // 避免UI发生错误，MaxAttack比attackList的最大索引小1
        public const short MaxRelease = 30;   // 避免UI发生错误，MaxRelease比releaseList的最大索引小1
        public const short MaxThreshold = 51; // 避免UI发生错误，MaxThreshold比thresholdList的最大索引小1

        protected const short defaultAttack = 349; // FactoryDefault为120
        protected const short defaultRelease = 14;  // FactoryDefault为9
        public const short defaultThreshold = 51;

        public const short minThresholdValue = -30;
        public const float attackStep = 0.1f;
        public const float minAttackValue = 0.1f;
        public const short minReleaseValue = 2;

        public readonly ShortParam threshold;
        public readonly ShortParam attack;
        public readonly ShortParam release;

        /// <summary>
        /// Attack, release and threshold take address, address+1 and address+2, so subclasses place
        /// their extra parameters from address+3 on.
        /// </summary>
        public CLBase(byte moduleIndex, byte address, EventHandler<DataParamChangedArgs> dataChanged)
        {
            attack = new ShortParam(moduleIndex, address, MaxAttack, dataChanged);
            release = new ShortParam(moduleIndex, (byte)(address + 1), MaxRelease, dataChanged);
            threshold = new ShortParam(moduleIndex, (byte)(address + 2), MaxThreshold, dataChanged);

            attack.initV = defaultAttack;
            release.initV = defaultRelease;
            threshold.initV = defaultThreshold;
        }

        public void CopyFrom(CLBase other)
        {
            attack.initV = other.attack.v;
            release.initV = other.release.v;
            threshold.initV = other.threshold.v;
        }

        public virtual void Reset()
        {
            attack.initV = defaultAttack;
            release.initV = defaultRelease;
            threshold.initV = defaultThreshold;

        }

        public static string GetAttackLabel(short index)
        {
            index = Utils.ConstrainMax(index, MaxAttack); // 限制index在有效值范围对应的UI参数范围内

            // Index 349 gives 349 × 0.1 + 0.1 = 35.0, shown as "35.0 ms", and MaxAttack gives
            // "99.0 ms".
            return string.Format("{0:f1} {1}", index * attackStep + minAttackValue, attackUnit);
        }
        public static string GetReleaseLabel(short index)
        {
            index = Utils.ConstrainMax(index, MaxRelease); // 限制index在有效值范围对应的UI参数范围内

            // Index 14 gives 14 + 2, shown as "16×".
            return string.Format("{0}{1}", index + CLBase.minReleaseValue, releaseUnit);
        }

        public static short CalcAttackIndexFromText(string text)
        {

            string str = Utils.RemoveStringSuffix(text, attackUnit);

            float d;
            if (float.TryParse(str, out d))
            {
                // The rounding keeps one decimal, so the short cast then truncates the rest:
                // "35.0" gives 349, and "35.06" gives 349.6 and then 349.
                short value = (short)Math.Round((d - minAttackValue) / attackStep, 1, MidpointRounding.AwayFromZero);

                return Utils.ConstrainMax(value, MaxAttack);
            }
            return -1;
        }

        public static short CalcReleaseIndexFromText(string text)
        {
            string str = Utils.RemoveStringSuffix(text, releaseUnit);

            short d;
            // Only whole numbers parse, so "16×" gives 14, while "16.5" fails and yields -1.
            if (short.TryParse(str, out d))
            {
                d = (short)(d - minReleaseValue);
                return Utils.ConstrainMax(d, MaxRelease);
            }
            return -1;
        }
    }
}
