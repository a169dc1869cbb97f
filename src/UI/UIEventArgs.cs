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

namespace GARDENIA.UI
{
    /// <summary>
    /// Asks the controller to upload this model into the connected device.
    /// </summary>
    public class UploadDataToDeviceArgs : EventBusArgs
    {
        public readonly Common.EffectorModelBase model;

        public UploadDataToDeviceArgs(Common.EffectorModelBase model_)
            : base(EventType.UploadDataToDevice)
        {
            model = model_;
        }
    }

    /// <summary>
    /// The editor's data changed: every panel shows it again.
    /// </summary>
    public class UpdateUIFromDataArgs : EventBusArgs
    {
        public UpdateUIFromDataArgs()
            : base(EventType.UpdateUIFromData)
        {
        }
    }
}
