namespace GARDENIA.Core
{
    public enum EQType
    {
        Peaking,
        LowShelf,
        HighShelf
    }

    public enum XPFilterType
    {
        HighPass,
        LowPass
    }

    public enum WorkMode
    {
        Auto,
        Manual
    }

    public enum WorkSelect
    {
        Sing,
        Disco
    }

    public enum CompressorMode
    {
        Fast,
        Medium,
        Slow
    }

    public enum DEQControlMode
    {
        Off,
        Below,
        Above
    }

    public enum EQControlMode
    {
        Linkage,
        Left,
        Right
    }

    public enum DeqParamType
    {
        DeqIsPass,
        DCM,
        Attack,
        Release,
        Threshold,
        Ratio,
        DM
    }

    public enum ActiveItem
    {
        EQ,
        HPF,
        LPF
    }

    /// <summary>
    /// The part of a crossover filter that changed.
    /// </summary>
    public enum FilterElement
    {
        Freq,
        Q,
        Type
    }

    /// <summary>
    /// Crossover filter types. The values are the device codes (DataConverter.Short2FilterType);
    /// the order names are aliases of the slope names: 12dB = 2nd, 18dB = 3rd, 24dB = 4th,
    /// 36dB = 6th, 48dB = 8th order.
    /// </summary>
    public enum FilterType
    {
        FirstOrder = 0,
        Bessel12dB,
        Butterworth12dB,
        LinkwitzRiley12dB,
        Bessel18dB,
        Butterworth18dB,
        Bessel24dB,
        Butterworth24dB,
        LinkwitzRiley24dB,
        Bessel36dB,
        Butterworth36dB,
        LinkwitzRiley36dB,
        Bessel48dB,
        Butterworth48dB,
        LinkwitzRiley48dB,
        User12dB,
        User24dB,
        None,

        Butterworth1st = FirstOrder,
        Bessel2nd = Bessel12dB,
        Butterworth2nd = Butterworth12dB,
        LinkwitzRiley2nd = LinkwitzRiley12dB,
        Bessel3rd = Bessel18dB,
        Butterworth3rd = Butterworth18dB,
        Bessel4th = Bessel24dB,
        Butterworth4th = Butterworth24dB,
        LinkwitzRiley4th = LinkwitzRiley24dB,
        Bessel6th = Bessel36dB,
        Butterworth6th = Butterworth36dB,
        LinkwitzRiley6th = LinkwitzRiley36dB,
        Bessel8th = Bessel48dB,
        Butterworth8th = Butterworth48dB,
        LinkwitzRiley8th = LinkwitzRiley48dB,
    }
}
