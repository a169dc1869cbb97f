namespace GARDENIA.Effectors
{
    /// <summary>
    /// Products have their own values; each hardware name a device reports and each supported mode
    /// is an alias of the product that hardware runs.
    /// </summary>
    public enum DeviceModel
    {
        None = 0,
        K320,
        K220,
        A300,
        ELVIRA_ES5Pro,
        ELVIRA_ES5Ultra,
        VELTAVIA_GARDENIA,
        M_Audio,
        VHi,
        V0,
        V5,
        E300,
        M5Pro,
        A100,

        GARDENIA300_1I8O = K320,
        GARDENIA300_2I8O = K220,
        GARDENIA300_2I4O = A300,
        GARDENIA300_2O = ELVIRA_ES5Pro,
        GARDENIA300_4O = ELVIRA_ES5Ultra,
        GARDENIA300_4I = VELTAVIA_GARDENIA,
        GARDENIA1212 = K320,
        GARDENIA1616 = K220,
        GARDENIA4040 = VHi,
        GARDENIA055 = V5,
        GARDENIA088 = E300,
        GARDENIA1212PCM = M5Pro,

        M_3_Driver_Mode = K320,
        M_2_Classic_mode = K220,
        M_2_Recording_only_mode = A300,
        Classic_M_udio_Fast_Track = ELVIRA_ES5Pro,
        Classic_Audiophile_2x2m = ELVIRA_ES5Ultra,
        Classic_M_udio_Fast_Track_Pro = VELTAVIA_GARDENIA,
        Classic_M_udio_Fast_Track_Pro_Mic = K320,
        Classic_M_udio_Fast_Track_USB = K220,
    }

    public enum MEffectorFamily
    {
        KX,
        VX,
        MX
    }
}
