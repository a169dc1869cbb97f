/*
 * Wraps one device parameter at a module and address, with a range of 0..max. Writes through v are
 * clamped and, if they change the value, reported to the handler given at construction. initV
 * writes straight through. DataParamChangedArgs carries the parameter to that handler.
 */
using System;

namespace GARDENIA.Core
{
    /// <summary>
    /// One device parameter at (moduleIndex, addr). v is the edited value, clamped to 0..max, and
    /// raises the handler when it changes; initV sets the value without raising anything.
    /// </summary>
    public class ShortParam
    {
        public readonly byte moduleIndex;
        public readonly byte addr;
        public readonly short max;
        protected short _value;
        private readonly EventHandler<DataParamChangedArgs> dataChangedHandler;

        public ShortParam(byte moduleIndex_, byte addr_, short maxValue, EventHandler<DataParamChangedArgs> dataChangedHandler_)
        {
            moduleIndex = moduleIndex_;
            addr = addr_;
            max = maxValue;
            dataChangedHandler = dataChangedHandler_;
        }

        /// <summary>
        /// For a free-standing value: module 0, address 0 and no handler, so changes raise nothing.
        /// </summary>
        public ShortParam(short maxValue)
            : this(0, 0, maxValue, null)
        {
        }

        public short v
        {
            get { return _value; }
            set
            {
                // With max 240, 300 becomes 240 and -3 becomes 0; a result equal to the current
                // value raises nothing.
                short newValue = Utils.ConstrainValue(value, (short)0, max);
                if (newValue != _value)
                {
                    _value = newValue;
                    if (dataChangedHandler != null)
                    {
                        dataChangedHandler(this, new DataParamChangedArgs(this));
                    }
                }
            }
        }

        public short initV
        {
            get { return _value; }
            // Not clamped: values outside 0..max are stored as given.
            set { _value = value; }
        }
    }

    public class DataParamChangedArgs : EventBusArgs
    {
        public readonly ShortParam param;

        public DataParamChangedArgs(ShortParam param_)
            : base(EventType.DataParamChanged)
        {
            param = param_;
        }
    }
}
