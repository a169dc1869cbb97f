/*
 * Maps device models to effector families, display labels, saved-data type names and preset
 * folders, and routes serialization of effector settings to the KX, VX or MX storage code.
 * FactoryPresetsModeData holds the built-in preset tables. BelreLioEffectorModel keeps a current
 * and a next device model and raises a change event when the current one is set to a different
 * value. MEffectorSeralizer reads both models to turn an effector into bytes or back, for either
 * the current model or the next one. Models outside the handled groups throw.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;

using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.Properties;
using GARDENIA.Effectors.KX;
using GARDENIA.Tools;

namespace GARDENIA.Effectors
{
    /// <summary>
    /// Each table is keyed by preset name and holds bytes taken from the project resources; the V0
    /// table starts with no entries.
    /// </summary>
    public class FactoryPresetsModeData
    {
        public static readonly Dictionary<String, byte[]> vkxFactoryModeList = new Dictionary<String, byte[]>()
        {
            { "Echo+Reverb 1", Resources.Factory_VKx_Echo_Reverb_1 },
            { "Echo+Reverb 2", Resources.Factory_VKx_Echo_Reverb_2 },
            { "Echo+Reverb 3", Resources.Factory_VKx_Echo_Reverb_3 },
            { "Echo+Reverb 4", Resources.Factory_VKx_Echo_Reverb_4 },
            { "Echo+Reverb 5", Resources.Factory_VKx_Echo_Reverb_5 },
            { "Echo 1", Resources.Factory_VKx_Echo_1 },
            { "Echo 2", Resources.Factory_VKx_Echo_2 },
            { "Reverb 1", Resources.Factory_VKx_Reverb_1 },
            { "Reverb 2", Resources.Factory_VKx_Reverb_2 }
        };

        /// <summary>
        /// The VHi, V5 and E300 tables use the same seven names, each pointing to its own resource.
        /// </summary>
        public static readonly Dictionary<String, byte[]> vhiFactoryModeList = new Dictionary<String, byte[]>()
        {
            { "LG-Echo+Rev 1", Resources.Factory_VHi_LG_Echo_Rev_1 },
            { "LG-Echo+Rev 2", Resources.Factory_VHi_LG_Echo_Rev_2 },
            { "LG-Echo+Rev 3", Resources.Factory_VHi_LG_Echo_Rev_3 },
            { "PT-Echo+Rev 4", Resources.Factory_VHi_PT_Echo_Rev_4 },
            { "PT-Echo", Resources.Factory_VHi_PT_Echo },
            { "PT-Reverb", Resources.Factory_VHi_PT_Reverb },
            { "Mellaria-Echo", Resources.Factory_VHi_Mellaria_Echo }
        };

        public static readonly Dictionary<String, byte[]> v0FactoryModeList = new Dictionary<String, byte[]>();

        public static readonly Dictionary<String, byte[]> v5FactoryModeList = new Dictionary<String, byte[]>()
        {
            { "LG-Echo+Rev 1", Resources.Factory_V5_LG_Echo_Rev_1 },
            { "LG-Echo+Rev 2", Resources.Factory_V5_LG_Echo_Rev_2 },
            { "LG-Echo+Rev 3", Resources.Factory_V5_LG_Echo_Rev_3 },
            { "PT-Echo+Rev 4", Resources.Factory_V5_PT_Echo_Rev_4 },
            { "PT-Echo", Resources.Factory_V5_PT_Echo },
            { "PT-Reverb", Resources.Factory_V5_PT_Reverb },
            { "Mellaria-Echo", Resources.Factory_V5_Mellaria_Echo }
        };

        public static readonly Dictionary<String, byte[]> e300FactoryModeList = new Dictionary<String, byte[]>()
        {
            { "LG-Echo+Rev 1", Resources.Factory_E300_LG_Echo_Rev_1 },
            { "LG-Echo+Rev 2", Resources.Factory_E300_LG_Echo_Rev_2 },
            { "LG-Echo+Rev 3", Resources.Factory_E300_LG_Echo_Rev_3 },
            { "PT-Echo+Rev 4", Resources.Factory_E300_PT_Echo_Rev_4 },
            { "PT-Echo", Resources.Factory_E300_PT_Echo },
            { "PT-Reverb", Resources.Factory_E300_PT_Reverb },
            { "Mellaria-Echo", Resources.Factory_E300_Mellaria_Echo }
        };

        public static readonly Dictionary<String, byte[]> m5ProFactoryModeList = new Dictionary<String, byte[]>()
        {
            { "Mellaria-Echo", Resources.Factory_M5Pro_Mellaria_Echo }
        };

        public static readonly Dictionary<String, byte[]> a100FactoryModeList = new Dictionary<String, byte[]>()
        {
            { "Mellaria-Echo", Resources.Factory_A100_Mellaria_Echo }
        };
    }

    /// <summary>
    /// currModel maps None to the product's corresponding model, but several members read
    /// _currModel directly and so pass None through unchanged.
    /// </summary>
    public class BelreLioEffectorModel
    {
        #region Properties

        public DeviceModel currModel
        {
            get
            {
                // None means no model has been set; readers of this property get
                // ProductsConfig.BelreLioCorrespondingModel while _currModel stays None.
                if (_currModel == DeviceModel.None)
                {
                    return ProductsConfig.BelreLioCorrespondingModel;
                }

                return this._currModel;
            }
            set
            {
                // Assigning the same value raises nothing, so subscribers such as the threshold
                // helper rebuild only on a real change.
                if (this._currModel != value)
                {
                    this._currModel = value;

                    if (this.modelChanged != null)
                    {
                        // Handlers run on the calling thread before the setter returns.
                        this.modelChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public DeviceModel nextModel
        {
            get
            {
                return this._nextModel;
            }
            set
            {
                // Changing nextModel raises no event; MEffectorSeralizer reads it in its Next...
                // methods.
                if (this._nextModel != value)
                {
                    this._nextModel = value;
                }
            }
        }
        #endregion

        public BelreLioEffectorModel(DeviceModel deviceModel)
        {
            this._currModel = deviceModel;
            // Both start out equal, so the Next... serializer methods act on the current model
            // until nextModel is set.
            this._nextModel = this._currModel;
        }

        public string modelLabel
        {
            get { return BelreLioEffectorModel.GetModelLabel(this._currModel); }
        }

        /// <summary>
        /// Name used in saved data: Mellaria-brand KX models share "VKx", and OEM types get the
        /// brand put in front unless it is already there.
        /// </summary>
        public string currModelSerializeType
        {
            get
            {
                if (ProductsConfig.ProductIsMellariaBrand(this.currModel))
                {
                    // The family is looked up through currModel, so None is resolved first, while
                    // the OEM branch below passes _currModel.
                    MEffectorFamily family = ProductsConfig.EffectorModelToFamily(this.currModel);

                    if (family != MEffectorFamily.KX)
                    {
                        return this.currModelType;
                    }

                    return "VKx";
                }
                else if (ProductsConfig.ProductIsNeutral(this.currModel))
                {
                    return this.currModelType;
                }

                // 即OEM产品
                string oemBrand = ProductsConfig.GetOEMBrand(this._currModel);
                // For example, brand B with type "B 10" stays "B 10", and type "10" becomes "B
                // 10".
                if (this.currModelType.StartsWith(oemBrand))
                {
                    return this.currModelType;
                }
                else
                {
                    return string.Format("{0} {1}", oemBrand, this.currModelType);
                }
            }
        }

        public string currModelType
        {
            get
            {
                // Reads _currModel directly; a model without a map entry, None included, gets the
                // corresponding model's type from EffectorModelToType.
                return BelreLioEffectorModel.EffectorModelToType(this._currModel);
            }
        }

        /// <summary>
        /// Same rule as currModelSerializeType; the two must stay in step so preset folders match
        /// saved types.
        /// </summary>
        public string currModelPresetFolder
        {
            get
            {
                if (ProductsConfig.ProductIsMellariaBrand(this.currModel))
                {
                    MEffectorFamily family = ProductsConfig.EffectorModelToFamily(this.currModel);
                    if (family != MEffectorFamily.KX)
                    {
                        return this.currModelType;
                    }

                    return "VKx";
                }
                else if (ProductsConfig.ProductIsNeutral(this.currModel))
                {
                    return this.currModelType;
                }

                // 即OEM产品
                string oemBrand = ProductsConfig.GetOEMBrand(this._currModel);
                if (this.currModelType.StartsWith(oemBrand))
                {
                    return this.currModelType;
                }
                else
                {
                    return string.Format("{0} {1}", oemBrand, this.currModelType);
                }
            }
        }

        #region Event Delegate
        /// <summary>
        /// Wraps the private event so outside code can only add or remove handlers; a handler added
        /// twice runs twice and needs two removals.
        /// </summary>
        public void RegisterModelChangedHandler(EventHandler handler)
        {
            this.modelChanged += handler;
        }

        public void RemoveModelChangedHandler(EventHandler handler)
        {
            this.modelChanged -= handler;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Mellaria-brand and OEM models use their deviceModelMap entry, or "BelreLio" when the
        /// model has no entry, while neutral products show the OEM brand as their label.
        /// </summary>
        public static string GetModelLabel(DeviceModel model)
        {
            if (ProductsConfig.ProductIsMellariaBrand(model))
            {
                if (ProductsConfig.deviceModelMap.ContainsKey(model))
                {
                    return ProductsConfig.deviceModelMap[model];
                }

                return "BelreLio";
            }
            else if (ProductsConfig.ProductIsNeutral(model))
            {
                return ProductsConfig.GetOEMBrand(model);
            }
            else // 即OEM产品
            {
                if (ProductsConfig.deviceModelMap.ContainsKey(model))
                {
                    return ProductsConfig.deviceModelMap[model];
                }

                return "BelreLio";
            }
        }

        /// <summary>
        /// A model without an entry in deviceModelMap gets the type of
        /// ProductsConfig.BelreLioCorrespondingModel.
        /// </summary>
        public static string EffectorModelToType(DeviceModel model)
        {
            if (ProductsConfig.deviceModelMap.ContainsKey(model))
            {
                return ProductsConfig.deviceModelMap[model];
            }

            return ProductsConfig.deviceModelMap[ProductsConfig.BelreLioCorrespondingModel];
        }
        #endregion

        #region private fields
        private DeviceModel _currModel;
        private DeviceModel _nextModel;
        private event EventHandler modelChanged;
        #endregion
    }

    /// <summary>
    /// Reads the wrapped model on every call, so a later change to the current or next model
    /// applies at once.
    /// </summary>
    public class MEffectorSeralizer
    {
        public readonly BelreLioEffectorModel mEffectorModel;

        public DeviceModel currDeviceModel { get { return mEffectorModel.currModel; } }
        public DeviceModel nextDeviceModel { get { return mEffectorModel.nextModel; } }
        /// <summary>
        /// Plain type names from deviceModelMap rather than the serialize type;
        /// DeserializeToCurrEffectorFromFile passes this value to the VX and MX loaders.
        /// </summary>
        public String currEffectorType { get { return BelreLioEffectorModel.EffectorModelToType(currDeviceModel); } }
        public String nextEffectorType { get { return BelreLioEffectorModel.EffectorModelToType(nextDeviceModel); } }

        public MEffectorSeralizer(BelreLioEffectorModel mEffectorModel_)
        {
            this.mEffectorModel = mEffectorModel_;
        }

        public byte[] NextEffectorSerializeToBinary(
    GARDENIA.Common.EffectorModelBase effectorModel, Boolean isContainAllSystemData)
        {
            return EffectorSerializeToBinary(effectorModel, isContainAllSystemData, this.nextDeviceModel);
        }

        public byte[] CurrEffectorSerializeToBinary(
            GARDENIA.Common.EffectorModelBase effectorModel, Boolean isContainAllSystemData)
        {
            return EffectorSerializeToBinary(effectorModel, isContainAllSystemData, this.currDeviceModel);
        }

        /// <summary>
        /// Writes the serialize type of the model it is called for. The as-casts give null on a
        /// family mismatch instead of throwing.
        /// </summary>
        private byte[] EffectorSerializeToBinary(
            GARDENIA.Common.EffectorModelBase effectorModel, Boolean isContainAllSystemData, DeviceModel deviceModel)
        {
            // Debug.Assert runs only in debug builds; in release a null effectorModel is passed on
            // to the storage call.
            Debug.Assert(effectorModel != null);
            // Built from a throwaway BelreLioEffectorModel so the serialize type follows
            // deviceModel rather than the wrapped model's current one; no event fires because
            // nothing is registered on it.
            string effectorType = new BelreLioEffectorModel(deviceModel).currModelSerializeType;

            // The cases split models into three groups: K220, for example, goes to KXDataStorage,
            // E300 to VXDataStorage and A100 to MXDataStorage, and any other value, None included,
            // throws.
            switch (deviceModel)
            {
                case DeviceModel.M_Audio:
                case DeviceModel.K320:
                case DeviceModel.A300:
                case DeviceModel.K220:
                case DeviceModel.ELVIRA_ES5Pro:
                case DeviceModel.ELVIRA_ES5Ultra:
                case DeviceModel.VELTAVIA_GARDENIA:
                    return KX.KXDataStorage.Effector2Buffer(
                        effectorModel as KX.KXEffectorModel, effectorType, isContainAllSystemData);
                case DeviceModel.VHi:
                case DeviceModel.V0:
                case DeviceModel.V5:
                case DeviceModel.E300:
                    return VX.VXDataStorage.Effector2Buffer(
                        effectorModel as VX.VXEffectorModel, effectorType, isContainAllSystemData);
                case DeviceModel.M5Pro:
                case DeviceModel.A100:
                    return MX.MXDataStorage.Effector2Buffer(
                        effectorModel as MX.MXEffectorModel, effectorType, isContainAllSystemData);
                default:
                    {
                        throw new Exception("未知效果器型号!");
                    }
            }
        }

        public GARDENIA.Common.EffectorModelBase DeserializeToNextEffectorFromBuffer(byte[] buffer, Boolean isContainAllSystemData = false)
        {
            return DeserializeToEffectorFromBuffer(buffer, isContainAllSystemData, this.nextDeviceModel);
        }

        public GARDENIA.Common.EffectorModelBase DeserializeToCurrEffectorFromBuffer(byte[] buffer, Boolean isContainAllSystemData = false)
        {
            return DeserializeToEffectorFromBuffer(buffer, isContainAllSystemData, this.currDeviceModel);
        }

        /// <summary>
        /// Accepts exactly these eight names, compared case-sensitively, and returns false for
        /// null. It is passed to the KX loaders as a delegate, where the VX and MX loaders receive
        /// a single type string instead.
        /// </summary>
        public static bool CheckVKxEffectorPresetModel(string model)
        {
            if ((model == "VKx") || (model == "VK5") || (model == "VK3") || (model == "A300") || (model == "M-Audio")
                || (model == "ELVIRA ES5 Pro") || (model == "ELVIRA ES5 Ultra") || (model == "VELTAVIA GARDENIA"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// M_Audio goes to the KX loader, as it goes to the KX writer on save.
        /// </summary>
        private GARDENIA.Common.EffectorModelBase DeserializeToEffectorFromBuffer(
            byte[] buffer, Boolean isContainAllSystemData, DeviceModel deviceModel)
        {
            Debug.Assert(buffer != null);
            // Read only by the VX and MX branches; the KX branch checks types through
            // CheckVKxEffectorPresetModel.
            string effectorType = new BelreLioEffectorModel(deviceModel).currModelSerializeType;

            // Uses the same model groups as EffectorSerializeToBinary, so data written for a model
            // is read back by the same storage class.
            switch (deviceModel)
            {
                case DeviceModel.M_Audio:
                case DeviceModel.K320:
                case DeviceModel.A300:
                case DeviceModel.K220:
                case DeviceModel.ELVIRA_ES5Pro:
                case DeviceModel.ELVIRA_ES5Ultra:
                case DeviceModel.VELTAVIA_GARDENIA:
                    return KX.KXDataStorage.Buffer2Effector(
                        buffer, CheckVKxEffectorPresetModel, isContainAllSystemData);
                case DeviceModel.VHi:
                case DeviceModel.V0:
                case DeviceModel.V5:
                case DeviceModel.E300:
                    return VX.VXDataStorage.Buffer2Effector(
                        buffer, effectorType, isContainAllSystemData);
                case DeviceModel.M5Pro:
                case DeviceModel.A100:
                    return MX.MXDataStorage.Buffer2Effector(
                       buffer, effectorType, isContainAllSystemData);
                default:
                    {
                        throw new Exception("未知效果器型号!");
                    }
            }
        }

        public GARDENIA.Common.EffectorModelBase DeserializeToCurrEffectorFromFile(String filePath, Boolean isContainAllSystemData = false)
        {
            // Chooses the loader by family rather than by model, unlike the buffer methods, and
            // the VX and MX loaders get no isContainAllSystemData argument.
            MEffectorFamily currFamily = ProductsConfig.EffectorModelToFamily(this.currDeviceModel);

            switch (currFamily)
            {
                case MEffectorFamily.KX:
                    // KX files are checked against the same name list as KX buffers.
                    return GARDENIA.Effectors.KX.KXDataStorage.LoadFromFile(filePath, CheckVKxEffectorPresetModel, isContainAllSystemData);
                case MEffectorFamily.VX:
                    return GARDENIA.Effectors.VX.VXDataStorage.LoadFromFile(filePath, this.currEffectorType);
                case MEffectorFamily.MX:
                    return GARDENIA.Effectors.MX.MXDataStorage.LoadFromFile(filePath, this.currEffectorType);
                default:
                    {
                        throw new Exception("未知效果器型号!");
                    }
            }
        }
    }

}
