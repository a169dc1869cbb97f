/*
 * Maps device models to display names, brand groups and effector families, using static tables
 * that are only read. Alias names in DeviceModel share values with products, so every lookup here
 * works on the product an alias resolves to.
 */
using System.Collections.Generic;

namespace GARDENIA.Effectors
{
    public static class ProductsConfig
    {
        /// <summary>
        /// The product whose name GetOEMBrand uses when a model has no entry in deviceModelMap.
        /// </summary>
        public static readonly DeviceModel BelreLioCorrespondingModel = DeviceModel.K320;

        public static readonly Dictionary<DeviceModel, string> deviceModelMap = new Dictionary<DeviceModel, string>
        {
            {DeviceModel.K320, "K320"},
            {DeviceModel.K220, "K220"},
            {DeviceModel.A300, "A300"},
            {DeviceModel.ELVIRA_ES5Pro, "ELVIRA ES5 Pro"},
            {DeviceModel.ELVIRA_ES5Ultra, "ELVIRA ES5 Ultra"},
            {DeviceModel.VELTAVIA_GARDENIA, "VELTAVIA GARDENIA"},
            {DeviceModel.M_Audio, "M-Audio"},
            {DeviceModel.VHi, "VHi"},
            {DeviceModel.V0, "V0"},
            {DeviceModel.V5, "V5"},
            {DeviceModel.E300, "E300"},
            {DeviceModel.M5Pro, "M5Pro"},
            {DeviceModel.A100, "A100"},
        };

        private static readonly DeviceModel[] mellariaModels =
        {
            DeviceModel.VHi, DeviceModel.V0, DeviceModel.V5, DeviceModel.E300, DeviceModel.M5Pro,
            DeviceModel.A100, DeviceModel.K320, DeviceModel.A300, DeviceModel.K220
        };

        private static readonly DeviceModel[] oemModels =
        {
            DeviceModel.ELVIRA_ES5Pro, DeviceModel.ELVIRA_ES5Ultra, DeviceModel.VELTAVIA_GARDENIA
        };

        /// <summary>
        /// Aliases count as their product, so GARDENIA1212, which equals K320, is in this brand.
        /// </summary>
        public static bool ProductIsMellariaBrand(DeviceModel model)
        {
            return System.Array.IndexOf(mellariaModels, model) >= 0;
        }

        public static bool ProductIsNeutral(DeviceModel model)
        {
            // A model in neither list is neutral; M_Audio and None are neutral this way.
            return !ProductIsMellariaBrand(model) && System.Array.IndexOf(oemModels, model) < 0;
        }

        /// <summary>
        /// The first word of the model's display name.
        /// </summary>
        public static string GetOEMBrand(DeviceModel model)
        {
            string name;
            if (!deviceModelMap.TryGetValue(model, out name))
            {
                // For None, or any value without a name, the fallback gives "K320".
                name = deviceModelMap[BelreLioCorrespondingModel];
            }
            // Splits on the first space: "ELVIRA ES5 Pro" gives "ELVIRA", and "M-Audio" is
            // returned whole.
            return name.Split(' ')[0];
        }

        public static MEffectorFamily EffectorModelToFamily(DeviceModel model)
        {
            // Only six products map to VX or MX. Everything else, including None, M_Audio and
            // alias values such as GARDENIA1212, is KX.
            switch (model)
            {
                case DeviceModel.VHi:
                case DeviceModel.V0:
                case DeviceModel.V5:
                case DeviceModel.E300:
                    return MEffectorFamily.VX;
                case DeviceModel.M5Pro:
                case DeviceModel.A100:
                    return MEffectorFamily.MX;
                default:
                    return MEffectorFamily.KX;
            }
        }
    }
}
