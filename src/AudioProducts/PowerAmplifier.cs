/*
 * Describes a power amplifier by power, impedance and input sensitivity in volts, on top of brand
 * and model, and formats these for display using texts from the Config singleton's Localization.
 * Its power and impedance limits are the same values as the loudspeaker's. The constructor does
 * not apply the static checks.
 */
using System;
using GARDENIA.Misc;

namespace GARDENIA.AudioProducts
{
    public class PowerAmplifier : AudicProductBase
    {
        #region constant
        /// <summary>
        /// 功放最小灵敏度
        /// </summary>
        private const float MinSensitivity = 0.01f;
        /// <summary>
        /// 功放最大敏感度
        /// </summary>
        private const float MaxSensitivity = 5.0f;
        /// <summary>
        /// 功放最小功率
        /// </summary>
        private const short MinPower = 100;
        /// <summary>
        /// 功放最大功率
        /// </summary>
        private const short MaxPower = 2000;
        /// <summary>
        /// 功放最小阻抗
        /// </summary>
        private const short MinImpedance = 1;
        /// <summary>
        /// 功放最大阻抗
        /// </summary>
        private const short MaxImpedance = 100;
        #endregion constant

        #region fields
        /// <summary>
        /// Public and mutable. Nothing re-checks them after construction.
        /// </summary>
        public short power;
        public short impedance;
        public float sensitivity;

        private Localization localization = Config.GetInstance().localization;
        #endregion fields

        #region constructors
        /// <summary>
        /// The parameter order is power, impedance, sensitivity, which differs from Loudspeaker's
        /// order of power, size, impedance. Values are stored unchecked.
        /// </summary>
        public PowerAmplifier(string brand_, string model_, short power_, short impedance_, float sensitivity_)
            : base(brand_, model_)
        {
            power = power_;
            impedance = impedance_;
            sensitivity = sensitivity_;
        }
        #endregion constructors

        #region operator overload
        #endregion operator overload

        #region property
        public string label
        {
            get
            {
                // Produces three lines: brand and model; power and impedance separated only by a
                // space; then sensitivity in volts. For 800, 4 and 1.5, the last two lines read
                // "<power text>: 800 W <impedance text>: 4 ohms" and "<sensitivity text>: 1.5 V".
                return string.Format("{0}: {1}, {2}: {3}{4}{5}: {6} W {7}: {8} ohms{9}{10}: {11} V",
                    localization["panelSystemSelection.brand"],
                    brand,
                    localization["panelSystemSelection.model"],
                    model,
                    Environment.NewLine,
                    localization["panelSystemSelection.power"],
                    power,
                    localization["panelSystemSelection.impedance"],
                    impedance,
                    Environment.NewLine,
                    localization["panelSystemSelection.sensitivity"],
                    sensitivity);
            }
        }

        public override string basicInfo
        {
            get
            {
                return string.Format("{0}: {1}", localization["panelSystemSelection.powerAmplifier"], base.basicInfo);
            }
        }

        public string powerLabel
        {
            get { return string.Format("{0} W", power); }
        }

        public string sensitivityLabel
        {
            // The float uses default formatting under the current culture, so some cultures show
            // 1.5 with a comma as the decimal separator.
            get { return string.Format("{0} V", sensitivity); }
        }

        public string impedanceLabel
        {
            get { return string.Format("{0} ohms", impedance); }
        }

        #endregion property

        #region public method
        public static bool PowerIsValid(short power)
        {
            // Inclusive range of 100 to 2000.
            return power >= MinPower && power <= MaxPower;
        }

        /// <summary>
        /// 灵敏度
        /// </summary>
        /// <param name="sensitivity"></param>
        /// <returns></returns>
        public static bool SensitivityIsValid(float sensitivity)
        {
            // Compared against float constants with inclusive bounds, so 0 and negative values
            // fail.
            return sensitivity >= MinSensitivity && 
                   sensitivity <= MaxSensitivity;
        }

        /// <summary>
        /// 阻抗
        /// </summary>
        /// <param name="impedance"></param>
        /// <returns></returns>
        public static bool ImpedanceIsValid(short impedance)
        {
            // Inclusive range of 1 to 100.
            return impedance >= MinImpedance && impedance <= MaxImpedance;
        }
        #endregion public method

        #region private method
        #endregion private method
    }
}
