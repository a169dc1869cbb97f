/*
 * Event payloads for the event bus. Each one passes its own EventType to EventBusArgs and carries
 * what handlers read: the module index with the changed EQ, or with the DEQ and which of its
 * parameters changed, or the filter type and element for an XP filter changed from the graphic.
 */
using GARDENIA.Core;

namespace GARDENIA.Common
{
    public class EQChangedArgs : EventBusArgs
    {
        public readonly byte moduleIndex;
        public readonly EQ eq;

        public EQChangedArgs(byte moduleIndex_, EQ eq_)
            : base(EventType.EQChanged)
        {
            moduleIndex = moduleIndex_;
            eq = eq_;
        }
    }

    public class DEQParamChangedArgs : EventBusArgs
    {
        public readonly byte moduleIndex;
        public readonly DEQ deq;
        public readonly DeqParamType paramType;

        public DEQParamChangedArgs(byte moduleIndex_, DEQ deq_, DeqParamType paramType_)
            : base(EventType.DEQParamChanged)
        {
            moduleIndex = moduleIndex_;
            deq = deq_;
            paramType = paramType_;
        }
    }

    /// <summary>
    /// Carries no data, so handlers act on the event type alone.
    /// </summary>
    public class EQGraphicNeedToBeUpdatedArgs : EventBusArgs
    {
        public EQGraphicNeedToBeUpdatedArgs()
            : base(EventType.EQGraphicNeedToBeUpdated)
        {
        }
    }

    /// <summary>
    /// Carries no data; the event type is the whole message.
    /// </summary>
    public class CurrEQChangedFromGraphicArgs : EventBusArgs
    {
        public CurrEQChangedFromGraphicArgs()
            : base(EventType.CurrEQChangedFromGraphic)
        {
        }
    }

    public class XPFChangedFromGraphicArgs : EventBusArgs
    {
        public readonly XPFilterType xpFilterType;
        public readonly FilterElement filterElement;

        public XPFChangedFromGraphicArgs(XPFilterType xpFilterType_, FilterElement filterElement_)
            : base(EventType.XPFChangedFromGraphic)
        {
            xpFilterType = xpFilterType_;
            filterElement = filterElement_;
        }
    }
}
