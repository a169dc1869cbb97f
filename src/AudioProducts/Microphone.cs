/*
 * Describes a microphone by brand, model and an optional recommended volume, and builds localized
 * display text for it. A recommended volume of zero, which is the default, means none, and the
 * label then leaves out the volume line.
 */
using System;
using GARDENIA.Misc;

namespace GARDENIA.AudioProducts
{
    public class Microphone : AudicProductBase
    {
        #region constant
        private const short MinRecommendedVolume = 0;
        private const short MaxRecommendedVolume = 100;
        #endregion constant

        #region fields
        public short recommendedVolume;

        private Localization localization = Config.GetInstance().localization;
        #endregion fields

        #region constructors
        /// <summary>
        /// Omitting the volume gives MinRecommendedVolume (0), which label treats as not set.
        /// </summary>
        public Microphone(string brand_, string model_, short recommendedVolume_ = MinRecommendedVolume)
            : base(brand_, model_)
        {
            recommendedVolume = recommendedVolume_;
        }
        #endregion constructors

        #region operator overload
        #endregion operator overload

        #region property
        public string label
        {
            get
            {
                string label_ = string.Format("{0}: {1}, {2}: {3}",
                    localization["panelSystemSelection.brand"],
                    brand,
                    localization["panelSystemSelection.model"],
                    model);

                // Only a positive volume is shown. Zero and negative values produce the
                // single-line label.
                if (recommendedVolume > MinRecommendedVolume)
                {
                    label_ += string.Format("{0}{1}: {2}",
                        Environment.NewLine,
                        localization["panelSystemSelection.recommendedVolume"],
                        recommendedVolume);
                }

                return label_;
            }
        }

        public override string basicInfo
        {
            get
            {
                return string.Format("{0}: {1}", localization["panelSystemSelection.microphone"], base.basicInfo);
            }
        }
        #endregion property

        #region public method

        /// <summary>
        /// Inclusive range of 0 to 100. The constructor does not call this check.
        /// </summary>
        public static bool RecommendedVolumeIsValid(short recommendedVolume)
        {
            return recommendedVolume >= MinRecommendedVolume && recommendedVolume <= MaxRecommendedVolume;
        }
        #endregion public method

        #region private method
        #endregion private method
    }
}
