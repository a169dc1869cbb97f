/*
 * Describes a loudspeaker by power, size and impedance, on top of the brand and model held by
 * AudicProductBase, and turns those values into display strings. Label texts come from the
 * Localization taken from the Config singleton when each instance is created. The static range
 * checks are separate from the constructor, so callers must run them before constructing if they
 * want values inside the limits.
 */
using System;

using GARDENIA.Misc;

namespace GARDENIA.AudioProducts
{
    public class Loudspeaker : AudicProductBase
    {
        #region constant
        /// <summary>
        /// 扬声器最小功率
        /// </summary>
        private const short MinPower = 100;
        /// <summary>
        /// 扬声器最大功率
        /// </summary>
        private const short MaxPower = 2000;
        /// <summary>
        /// 扬声器最小尺寸
        /// </summary>
        private const short MinSize = 5;
        /// <summary>
        /// 扬声器最大尺寸
        /// </summary>
        private const short MaxSize = 20;
        /// <summary>
        /// 扬声器最小阻抗
        /// </summary>
        private const short MinImpedance = 1;
        /// <summary>
        /// 扬声器最大阻抗
        /// </summary>
        private const short MaxImpedance = 100;
        #endregion constant

        #region fields
        /// <summary>
        /// Public and mutable. Nothing here re-checks them against the ranges after construction.
        /// </summary>
        public short size;
        public short power;
        public short impedance;

        /// <summary>
        /// Read from the Config singleton when the instance is created and kept for every later
        /// label lookup.
        /// </summary>
        private Localization localization = Config.GetInstance().localization;
        #endregion fields

        #region constructors
        /// <summary>
        /// Stores the values as given, without range checks. Call PowerIsValid, SizeIsValid and
        /// ImpedanceIsValid first to enforce the limits.
        /// </summary>
        public Loudspeaker(string brand_, string model_, short power_, short size_, short impedance_)
            : base(brand_, model_)
        {
            power = power_;
            size = size_;
            impedance = impedance_;
        }
        #endregion constructors

        #region operator overload
        #endregion operator overload

        #region property

        /// <summary>
        /// 通过brand_ 、 model_ 、 power_ 、 size_ 和 impedance_、字符拼接而成的扬声器描述
        /// </summary>
        public string label
        {
            get
            {
                // Produces two lines: brand and model, then power, size and impedance with their
                // units. For power 500, size 12 and impedance 8, the second line reads "<power
                // text>: 500W, <size text>: 12″, <impedance text>: 8 ohms".
                return string.Format("{0}: {1}, {2}: {3}{4}{5}: {6}W, {7}: {8}″, {9}: {10} ohms",
                    localization["panelSystemSelection.brand"],
                    brand,
                    localization["panelSystemSelection.model"],
                    model,
                    Environment.NewLine,
                    localization["panelSystemSelection.power"],
                    power,
                    localization["panelSystemSelection.size"],
                    size,
                    localization["panelSystemSelection.impedance"],
                    impedance);
            }
        }

        public override string basicInfo
        {
            get
            {
                // Prefixes the base description with the localized loudspeaker word.
                return string.Format("{0}: {1}", localization["panelSystemSelection.loudspeaker"], base.basicInfo);
            }
        }

        public string powerLabel
        {
            get { return string.Format("{0} W", power); }
        }

        public string sizeLabel
        {
            get { return string.Format("{0} ″", size); }
        }

        public string impedanceLabel
        {
            get { return string.Format("{0} ohms", impedance); }
        }
        #endregion property

        #region public method
        /// <summary>
        /// 功率是否有效
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        public static bool PowerIsValid(short power)
        {
            // Both bounds are inclusive: 100 and 2000 pass, while 99 and 2001 fail.
            return power >= MinPower && power <= MaxPower;
        }

        /// <summary>
        /// 尺寸是否有效
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool SizeIsValid(short size)
        {
            // Inclusive range of 5 to 20.
            return size >= MinSize && size <= MaxSize;
        }

        /// <summary>
        /// 阻抗是否有效
        /// </summary>
        /// <param name="impedance"></param>
        /// <returns></returns>
        public static bool ImpedanceIsValid(short impedance)
        {
            // Inclusive range of 1 to 100, so zero and negative values fail.
            return impedance >= MinImpedance && impedance <= MaxImpedance;
        }
        #endregion public method

        #region private method
        #endregion private method
    }
}
