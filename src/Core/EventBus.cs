/*
 * A minimal publish/subscribe hub: handlers are added to and removed from a private multicast
 * event. NotifyObserver calls them in registration order with an EventBusArgs that carries an
 * EventType. Other argument types extend EventBusArgs to carry more data.
 */
using System;

namespace GARDENIA.Core
{
    /// <summary>
    /// Calls each registered handler on the caller's thread.
    /// </summary>
    public class EventBus
    {
        private event EventHandler<EventBusArgs> handlers;

        public void RegisterHandler(EventHandler<EventBusArgs> handler)
        {
            handlers += handler;
        }

        public void RemoveHandler(EventHandler<EventBusArgs> handler)
        {
            // Removing a handler that was never registered changes nothing, as with any delegate
            // removal.
            handlers -= handler;
        }

        public void NotifyObserver(EventBusArgs e)
        {
            // Copying the delegate to a local keeps h non-null even if another thread removes the
            // last handler between the check and the call. A handler that throws stops the
            // handlers after it.
            EventHandler<EventBusArgs> h = handlers;
            if (h != null)
            {
                h(this, e);
            }
        }
    }

    public class EventBusArgs : EventArgs
    {
        public readonly EventType type;

        public EventBusArgs(EventType type_)
        {
            this.type = type_;
        }
    }

    public enum EventType
    {
        CommStateChanged,
        MusicMaxVolumeChanged,
        MicMaxVolumeChanged,
        EffectMaxVolumeChanged,
        MusicVolumeChanged,
        MicVolumeChanged,
        EffectVolumeChanged,
        StartSaveMode,
        SaveModeCompleted,
        DataParamChanged,
        EQChanged,
        DEQParamChanged,
        EQGraphicNeedToBeUpdated,
        CurrEQChangedFromGraphic,
        XPFChangedFromGraphic,
        CommProgress,
        CommProcessCompleted,
        LoadDataCompleted,
        CallDeviceModeCompleted,
        UploadDataCompleted,
        DeviceStatusLoaded,
        OutputMuteChanged,
        UploadDataToDevice,
        UpdateUIFromData,
        FirmwareUpgradeCompleted,
        FirmwareUpgradeOutput,
    }
}
