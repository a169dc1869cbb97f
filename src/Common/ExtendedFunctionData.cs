/*
 * Holds four custom identity strings for a device. Each starts as an empty string rather than
 * null, and all four can be copied field by field from another instance.
 */
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;

namespace GARDENIA.Common
{
    public class ExtendedFunctionData
    {

        #region field

        public string custom_manufacturer;
        public string custom_device_model;
        public string custom_device_version;
        public string custom_device_description;
        #endregion field

        #region constructor

        public ExtendedFunctionData()
        {
            custom_manufacturer = string.Empty;
            custom_device_model = string.Empty;
            custom_device_version = string.Empty;
            custom_device_description = string.Empty;
        }
        #endregion constructor

        #region method

        /// <summary>
        /// Copies the string references from other, which must not be null. Afterwards both
        /// instances share the same string objects, which is harmless because strings are
        /// immutable.
        /// </summary>
        public void CopyFrom(ExtendedFunctionData other)
        {
            custom_manufacturer = other.custom_manufacturer;
            custom_device_model = other.custom_device_model;
            custom_device_version = other.custom_device_version;
            custom_device_description = other.custom_device_description;
        }
        #endregion method

    }    
}
