/*
 * Defines the connection states, the processes CommServiceBase runs and the payloads it publishes.
 * Each payload class fixes its EventType in the base constructor call, so an observer can tell
 * which event it got, and every field stays as the constructor set it.
 */
using GARDENIA.Common;
using GARDENIA.Core;

namespace GARDENIA.Comm
{
    /// <summary>
    /// Connect moves Idle to Connecting and a finished load moves it to Connected; a failed connect
    /// or Disconnect returns to Idle.
    /// </summary>
    public enum CommState
    {
        Idle,
        Connecting,
        Connected
    }

    /// <summary>
    /// RunProcess treats each Pro and Easy pair of connect and recall the same way, while
    /// ProModeUploadData and EasyModeUploadMultiModeData take separate paths.
    /// </summary>
    public enum CommProcess
    {
        ProModeConnectLoadData,
        ProModeCallDeviceMode,
        ProModeUploadData,
        EasyModeConnectLoadData,
        EasyModeCallDeviceMode,
        EasyModeUploadMultiModeData
    }

    public class CommStateChangedArgs : EventBusArgs
    {
        public readonly CommState state;

        public CommStateChangedArgs(CommState state_)
            : base(EventType.CommStateChanged)
        {
            state = state_;
        }
    }

    /// <summary>
    /// The text and the share done (0..1) of the running process.
    /// </summary>
    public class CommProgressArgs : EventBusArgs
    {
        public readonly string text;
        public readonly float progress;

        public CommProgressArgs(string text_, float progress_)
            : base(EventType.CommProgress)
        {
            text = text_;
            progress = progress_;
        }
    }

    /// <summary>
    /// A process ended; message says why it failed (null on success).
    /// </summary>
    public class CommProcessCompletedArgs : EventBusArgs
    {
        public readonly CommProcess process;
        /// <summary>
        /// When result is false, CommServiceBase fills message with its recorded failure text or,
        /// lacking one, the localized no-response text.
        /// </summary>
        public readonly bool result;
        public readonly string message;

        public CommProcessCompletedArgs(CommProcess process_, bool result_, string message_)
            : base(EventType.CommProcessCompleted)
        {
            process = process_;
            result = result_;
            message = message_;
        }
    }

    /// <summary>
    /// Holds the effector model of the process that finished loading, with the process value that
    /// tells which mode it ran in.
    /// </summary>
    public class LoadDataCompletedArgs : EventBusArgs
    {
        public readonly CommProcess commProcess;
        public readonly EffectorModelBase effector;

        public LoadDataCompletedArgs(CommProcess commProcess_, EffectorModelBase effector_)
            : base(EventType.LoadDataCompleted)
        {
            commProcess = commProcess_;
            effector = effector_;
        }
    }

    public class CallDeviceModeCompletedArgs : EventBusArgs
    {
        public readonly CommProcess commProcess;
        public readonly EffectorModelBase effector;

        public CallDeviceModeCompletedArgs(CommProcess commProcess_, EffectorModelBase effector_)
            : base(EventType.CallDeviceModeCompleted)
        {
            commProcess = commProcess_;
            effector = effector_;
        }
    }

    /// <summary>
    /// Carries the effector whose data was uploaded.
    /// </summary>
    public class UploadDataCompletedArgs : EventBusArgs
    {
        public readonly EffectorModelBase effector;

        public UploadDataCompletedArgs(EffectorModelBase effector_)
            : base(EventType.UploadDataCompleted)
        {
            effector = effector_;
        }
    }

    /// <summary>
    /// Carries the device status for observers of DeviceStatusLoaded.
    /// </summary>
    public class DeviceStatusLoadedArgs : EventBusArgs
    {
        public readonly DeviceStatus status;

        public DeviceStatusLoadedArgs(DeviceStatus status_)
            : base(EventType.DeviceStatusLoaded)
        {
            status = status_;
        }
    }
}
