using GARDENIA.Core;

namespace GARDENIA.UI
{
    public enum MuteSource
    {
        Music,
        Mic
    }

    public class OutputMuteChangedArgs : EventBusArgs
    {
        public readonly MuteSource src;
        public readonly bool isMute;

        public OutputMuteChangedArgs(MuteSource src_, bool isMute_)
            : base(EventType.OutputMuteChanged)
        {
            src = src_;
            isMute = isMute_;
        }
    }
}
