/*
 * Pairs an effect model with the communication service for its device, keeping both as read-only
 * references set at construction. Nothing here checks them for null.
 */
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;

namespace GARDENIA.Common
{
    public class MEffector
    {
        #region fields

        public readonly EffectorModelBase effectorModel;
        public readonly AbstractCommService commService;
        #endregion fields

        #region constructor

        /// <summary>
        /// 通过AbstractCommService建立合法的MEffector
        /// </summary>
        /// <param name="effectorModel_"></param>
        /// <param name="commService_"></param>
        public MEffector(EffectorModelBase effectorModel_, AbstractCommService commService_)
        {
            effectorModel = effectorModel_;
            commService = commService_;
        }
        #endregion constructor
    }
}
