/*
 * Groups the delay, mute and phase parameters of one output channel, which sit at consecutive
 * addresses and report changes through one handler.
 */
using System;
using GARDENIA.Core;

namespace GARDENIA.Common {
    public class OutputChannel {
        public readonly ShortParam delay;
        public readonly BoolParam mute;
        public readonly BoolParam phase;

        /// <summary>
        /// The three parameters take consecutive addresses starting at delayAddress; for example,
        /// 0x20 gives delay 0x20, mute 0x21 and phase 0x22. Phase starts with initV 1.
        /// </summary>
        public OutputChannel(byte moduleIndex, byte delayAddress, short delayMaxIndex, EventHandler<DataParamChangedArgs> dataChangedHandler) {
            delay = new ShortParam(moduleIndex, delayAddress++,
                delayMaxIndex, dataChangedHandler);
            mute = new BoolParam(moduleIndex, delayAddress++, dataChangedHandler);
            phase = new BoolParam(moduleIndex, delayAddress++, dataChangedHandler);
            phase.initV = 1;
        }

        /// <summary>
        /// Copies the other channel's current values into this channel's initial values, not into
        /// its current values.
        /// </summary>
        public void CopyFrom(OutputChannel other) {
            delay.initV = other.delay.v;
            mute.initV = other.mute.v;
            phase.initV = other.phase.v;
        }
    }
}
