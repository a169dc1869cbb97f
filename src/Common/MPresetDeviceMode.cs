/*
 * Groups a list of device modes with the IGetAudioSystem they belong to. The list itself is
 * shared, not copied.
 */
using System.Collections.Generic;

using GARDENIA.AudioProducts;

namespace GARDENIA.Common
{
    public class MPresetDeviceMode
    {
        public readonly IGetAudioSystem getAudioSystem;
        public readonly List<MDeviceMode> deviceModeList;

        public MPresetDeviceMode(IGetAudioSystem getAudioSystem_, List<MDeviceMode> deviceModeList_)
        {
            getAudioSystem = getAudioSystem_;
            deviceModeList = deviceModeList_;
        }
    }
}
