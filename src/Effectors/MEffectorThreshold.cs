/*
 * Supplies threshold conversions for the current device model. Each model maps to a base and a
 * maximum, from which a ThresholdHelper is built, and the public properties hand out delegates
 * bound to that helper for labels and for parsing edited text. The class subscribes to the model's
 * change event and rebuilds the helper whenever the current model changes. The dBu or volt variant
 * is chosen from the shared Config each time a property is read.
 */
using System;
using System.Collections.Generic;

using GARDENIA.UI;
using GARDENIA.Core;
using GARDENIA.Misc;

namespace GARDENIA.Effectors
{
    public class MEffectorThreshold
    {
        public readonly BelreLioEffectorModel effectorModel;

        public const Int16 K320ThresholdBase = -37;
        public const Int16 K220ThresholdBase = -37;
        public const Int16 VHiThresholdBase = -30;
        public const Int16 MXThresholdBase = -33;
        public const Int16 E300ThresholdBase = -36;
        public const Int16 DefaultThresholdBase = -34;

        public const Int16 KXThresholdMax = 51;
        public const Int16 VXThresholdMax = 51;
        public const Int16 MXThresholdMax = 50;

        private GARDENIA.Core.ThresholdHelper _thresholdHelper = null;
        private GARDENIA.Core.ThresholdHelper thresholdHelper
        {
            get
            {
                if (_thresholdHelper == null)
                {
                    _thresholdHelper =  CreateThresholdHelper(effectorModel.currModel);
                }

                return _thresholdHelper;
            }
        }
        
        /// <summary>
        /// Each get binds a new delegate to the helper present at that moment, so a delegate kept
        /// across a model change still converts with the old model's base and maximum.
        /// </summary>
        public GetLabelDelegate GetThresholdLabelIndB
        {
            get { return new GetLabelDelegate(thresholdHelper.GetThresholdLabelIndB); }
        }

        public GetLabelDelegate GetThresholdLabelIndBu
        {
            get { return new GetLabelDelegate(thresholdHelper.GetThresholdLabelIndBu); }
        }

        public CalcIndexFromEditTextDelegate CalcThresholdIndexFromTextIndB
        {
            get { return new CalcIndexFromEditTextDelegate(thresholdHelper.CalcThresholdIndexFromTextIndB); }
        }

        public CalcIndexFromEditTextDelegate CalcThresholdIndexFromTextIndBu
        {
            get { return new CalcIndexFromEditTextDelegate(thresholdHelper.CalcThresholdIndexFromTextIndBu); }
        }

        private GARDENIA.Misc.Config config = GARDENIA.Misc.Config.GetInstance();
        public GetLabelDelegate GetThresholdLabel
        {
            get
            {
                // The unit is read from Config on every get, so a unit switch affects delegates
                // fetched afterwards; any setting other than IndBu gives the volt conversion.
                if (this.config.thresholdUnit == Config.ThresholdUnit.IndBu)
                {
                    return new GetLabelDelegate(thresholdHelper.GetThresholdLabelIndBu);
                }

                return new GetLabelDelegate(thresholdHelper.GetThresholdLabelInV);
            }
        }

        public CalcIndexFromEditTextDelegate CalcThresholdIndexFromText
        {
            get
            {
                if (this.config.thresholdUnit == Config.ThresholdUnit.IndBu)
                {
                    return new CalcIndexFromEditTextDelegate(thresholdHelper.CalcThresholdIndexFromTextIndBu);
                }

                return new CalcIndexFromEditTextDelegate(thresholdHelper.CalcThresholdIndexFromTextInV);
            }
        }

        /// <summary>
        /// Top of the threshold range, computed as base plus maximum: K320 gives -37 + 51 = 14, VHi
        /// gives -30 + 51 = 21 and M5Pro gives -33 + 50 = 17.
        /// </summary>
        public Int32 maxLevel
        {
            get
            {
                DeviceModel model = this.effectorModel.currModel;
                // K220 and the other KX models share K320ThresholdBase, V0 and V5 use
                // DefaultThresholdBase, and M5Pro and A100 use the MX pair. The Dictionary indexer
                // throws KeyNotFoundException for a model missing from the map.
                Threshold th = model2ThresholdBaseMap[model];
                return th.thresholdBase + th.thresholdMax;
            }
        }

        // 型号与静噪基数的对应关系
        private static readonly Dictionary<DeviceModel, Threshold> model2ThresholdBaseMap =
            new Dictionary<DeviceModel, Threshold>()
        {
            { DeviceModel.None, new Threshold(VHiThresholdBase, VXThresholdMax) },
            { DeviceModel.K320, new Threshold(K320ThresholdBase, KXThresholdMax) },
            { DeviceModel.K220, new Threshold(K320ThresholdBase, KXThresholdMax) },
            { DeviceModel.A300, new Threshold(K320ThresholdBase, KXThresholdMax) },
            { DeviceModel.ELVIRA_ES5Pro, new Threshold(K320ThresholdBase, KXThresholdMax) },
            { DeviceModel.ELVIRA_ES5Ultra, new Threshold(K320ThresholdBase, KXThresholdMax) },
            { DeviceModel.VELTAVIA_GARDENIA, new Threshold(K320ThresholdBase, KXThresholdMax) },
            { DeviceModel.VHi,  new Threshold(VHiThresholdBase, VXThresholdMax) },
            { DeviceModel.V0,   new Threshold(DefaultThresholdBase, VXThresholdMax) },
            { DeviceModel.V5,   new Threshold(DefaultThresholdBase, VXThresholdMax) },
            { DeviceModel.E300, new Threshold(E300ThresholdBase, VXThresholdMax) },
            { DeviceModel.M5Pro, new Threshold(MXThresholdBase, MXThresholdMax) },
            { DeviceModel.A100, new Threshold(MXThresholdBase, MXThresholdMax) }
        };

        // CTOR
        public MEffectorThreshold(BelreLioEffectorModel effectorModel_)
        {
            this.effectorModel = effectorModel_;
            // Through this handler the model keeps a reference to this object for as long as the
            // handler stays registered.
            this.effectorModel.RegisterModelChangedHandler(this.EffectorModelChanged);
            this._thresholdHelper = CreateThresholdHelper(this.effectorModel.currModel);
        }

        /// <summary>
        /// Runs only when currModel is set to a different value, and reads the new model through
        /// currModel.
        /// </summary>
        private void EffectorModelChanged(object sender, EventArgs e)
        {
            this._thresholdHelper = CreateThresholdHelper(this.effectorModel.currModel);
        }

        #region Utililies
        public static ThresholdHelper CreateThresholdHelper(DeviceModel model)
        {
            // None is replaced by ProductsConfig.BelreLioCorrespondingModel first, so a caller
            // passing None gets that model's range; if that model were V5, the result would be
            // ThresholdHelper(-34, 51).
            if (model == DeviceModel.None)
            {
                model = ProductsConfig.BelreLioCorrespondingModel;
            }

            Threshold th = model2ThresholdBaseMap[model];
            return new ThresholdHelper(th.thresholdBase, th.thresholdMax);
        }
        #endregion
    }
}
