/*
 * Holds a single switch for the custom-model feature, off by default, and can copy it from another
 * instance.
 */
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;

namespace GARDENIA.Common
{
    public class ExtendedFunctionState
    {

        #region field

        public bool isEnableCustomModel;
        #endregion field

        #region constructor

        public ExtendedFunctionState()
        {
            isEnableCustomModel = false;
        }
        #endregion constructor

        #region method

        /// <summary>
        /// other must not be null.
        /// </summary>
        public void CopyFrom(ExtendedFunctionState other)
        {
            isEnableCustomModel = other.isEnableCustomModel;
        }
        #endregion method

    }    
}
