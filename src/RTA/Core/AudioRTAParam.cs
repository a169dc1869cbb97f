/*
 * Holds the analyzer's audio and display settings and turns them into concrete numbers and
 * objects. Most settings exist as an SP copy and a TF copy. rtaMode picks which copy fftSize,
 * rtaFftSize, rtaWindow, rtaAverageMode and the pink-sweep generator read or write, so set rtaMode
 * before using them. Integer index setters map numeric selections onto enum values and fall back
 * to a fixed default when the number is out of range. Static dictionaries convert enum choices to
 * sample counts, sample rates and bit depths. The transfer-function gain offset is one stored step
 * count with signed, dB and zero-based views, plus label formatting and parsing, and
 * CreateSignalGenerator builds the output generator from the selected type and that type's own
 * level and frequency settings.
 */
using System;
using System.Collections.Generic;
using GARDENIA.Core;

namespace GARDENIA.RTA.Core
{
    /// <summary>
    /// 采集格式定义
    /// </summary>
    public class CaptureFormat
    {
        public int sampleRate { get; private set; }
        public short bitsPerSample { get; private set; }

        /// <summary>
        /// Defaults give 48000 Hz and 16 bits; any values passed in are stored as given, without
        /// checks.
        /// </summary>
        public CaptureFormat(int sampleRate_ = AudioRTAParam.SampleRate48k, short bitsPerSample_ = AudioRTAParam.BitsPerSample16)
        {
            this.sampleRate = sampleRate_;
            this.bitsPerSample = bitsPerSample_;
        }
    }

    /// <summary>
    /// RTA Audio参数(Singeton)
    /// </summary>
    public class AudioRTAParam
    {
        // 音频通道
        public const int AudioChannels = 2;

        // 采样率定义
        public const int SampleRate44100 = 44100;

        public const int SampleRate48k = 48000;

        public const int SampleRate96k = 96000;

        //采样深度定义
        public const short BitsPerSample16 = 16;

        public const short BitsPerSample24 = 24;

        // FFT大小
        public const int FFTSize1K = 1024;

        public const int FFTSize8K = 8192;

        public const int FFTSize16K = 16384;

        public const int FFTSize32K = 32768;

        /// <summary>
        /// Maps the FFT size choice to a sample count; FPPO shares the 32768-sample size with
        /// fftSize32k. It is public and static, so every instance shares the same table.
        /// </summary>
        public static Dictionary<FFTSize, int> fftSizeMap = new Dictionary<FFTSize, int>{
            {FFTSize.fftSize32k, FFTSize32K},
            {FFTSize.fftSize16k, FFTSize16K},
            {FFTSize.fftSize8k, FFTSize8K},
            {FFTSize.FPPO, FFTSize32K}
        };

        /// <summary>
        /// Only 48k and 96k are mapped. The 44100 constant has no route in, and any other
        /// RTASampleRate value makes a lookup throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<RTASampleRate, int> sampleRateMap = new Dictionary<RTASampleRate, int>{
            {RTASampleRate.sr48k, SampleRate48k},
            {RTASampleRate.sr96k, SampleRate96k}
        };

        /// <summary>
        /// Only the 16-bit and 24-bit choices are mapped; any other value makes the sampleBitDepth
        /// getter throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<RTASampleBitDepth, short> sampleBitDepthMap = new Dictionary<RTASampleBitDepth, short>{
            {RTASampleBitDepth.bd16Bit, BitsPerSample16},
            {RTASampleBitDepth.bd24Bit, BitsPerSample24}
        };

        /// <summary>
        /// Static slot for a shared instance; it starts as null and this class never fills it in.
        /// </summary>
        public static AudioRTAParam audioParam = null;

        private string _inputDevice = string.Empty;

        private string _outputDevice = string.Empty;

        /// <summary>
        /// Gain offset in signed steps of AmpOffsetScale (0.1 dB). Every setter clamps it to
        /// -360..360, that is -36.0 to +36.0 dB.
        /// </summary>
        private short _tfAmpOffset;

        /// <summary>
        /// Kept within 0..MaxDelay by the delay setter.
        /// </summary>
        private float _delay;

        // T/F Amplitude Offset
        public const short TransferAmpOffsetIndexLowerLimit = -360;

        public const short TransferAmpOffsetIndexUpperLimit = 360;

        /// <summary>
        /// Equals 720, the highest zero-based index used by tfAmpOffset, GetTfAmpLabel and
        /// CalcAmpOffsetIndex. Index 0 is -36.0 dB and 720 is +36.0 dB.
        /// </summary>
        public const short TransferAmpOffsetIndexMax = TransferAmpOffsetIndexUpperLimit - TransferAmpOffsetIndexLowerLimit;

        public const float AmpOffsetScale = 0.1f;

        // Transfer Delay
        private const float MaxDelay = 500f;

        // Transfer Amplitude Unit
        private const string GainUnit = "dB";

        public string inputDeviceDescription
        {
            get { return _inputDevice; }
            set { _inputDevice = value; }
        }

        public string outputDeviceDescription
        {
            get { return _outputDevice; }
            set { _outputDevice = value; }
        }

        /// <summary>
        /// 采样率
        /// </summary>
        public RTASampleRate sr { get; set; }

        /// <summary>
        /// 采样深度
        /// </summary>
        public RTASampleBitDepth sbd { get; set; }

        /// <summary>
        ///  RTA模式
        /// </summary>
        public RTAMode rtaMode { get; set; }

        /// <summary>
        ///  FFT大小[SP]
        /// </summary>
        public FFTSize spFftSize { get; set; }

        /// <summary>
        ///  窗函数[SP]
        /// </summary>
        public WindowFunction spWindow { get; set; }

        /// <summary>
        /// 声压平均模式
        /// </summary>
        public Averager.AverageMode spAverageMode { get; set; }

        /// <summary>
        /// 声压频谱刻度
        /// </summary>
        public SpectrumScale spScale { get; set; }

        /// <summary>
        /// 声压频谱图
        /// </summary>
        public SpectrumMap spMap { get; set; }

        /// <summary>
        ///  FFT大小[TF]
        /// </summary>
        public FFTSize tfFftSize { get; set; }

        /// <summary>
        ///  窗函数[TF]
        /// </summary>
        public WindowFunction tfWindow { get; set; }

        /// <summary>
        /// TF平均模式
        /// </summary>
        public Averager.AverageMode tfAverageMode { get; set; }

        /// <summary>
        /// 频率平滑
        /// </summary>
        public Smoother.SmoothPoint tfSmooth { get; set; }

        /// <summary>
        /// 频响图
        /// </summary>
        public FreqRespMap freqRespMap { get; set; }

        /// <summary>
        /// 输出信号类型
        /// </summary>
        public OutputSignalType outputSignalType { get; set; }

        // 输入信号
        public InputSignal inputSignal { get; set; }

        /// <summary>
        /// Sample count of the FFT size for the current rtaMode; for example FPPO yields 32768.
        /// </summary>
        public int fftSize
        {
            get
            {
                FFTSize size = (rtaMode == RTAMode.SP) ? spFftSize : tfFftSize;
                return fftSizeMap[size];
            }
        }

        public int sampleRate
        {
            get
            {
                // Throws KeyNotFoundException if sr holds a value missing from sampleRateMap.
                return sampleRateMap[sr];
            }
            set
            {
                // Only 48000 and 96000 are recognised. Anything else, 44100 included, is stored as
                // sr48k, so reading the property back can differ from what was written.
                if (value == SampleRate48k)
                {
                    sr = RTASampleRate.sr48k;
                }
                else if (value == SampleRate96k)
                {
                    sr = RTASampleRate.sr96k;
                }
                else
                {
                    sr = RTASampleRate.sr48k;
                }
            }
        }

        public short sampleBitDepth
        {
            get 
            {
                return sampleBitDepthMap[sbd];
            }
            set 
            {
                // Only 16 and 24 are recognised; any other depth falls back to 16-bit.
                if (value == BitsPerSample16)
                {
                    sbd = RTASampleBitDepth.bd16Bit;
                }
                else if (value == BitsPerSample24)
                {
                    sbd = RTASampleBitDepth.bd24Bit;
                }
                else
                {
                    sbd = RTASampleBitDepth.bd16Bit;
                }
            }
        }

        public int rtaModeIndex
        {
            get 
            {
                return (int)rtaMode;
            }
            set 
            {
                // 0 selects SP and any other number selects TF; the getter returns the enum's
                // numeric value.
                rtaMode = (value == 0) ? RTAMode.SP : RTAMode.TF;
            }
        }

        public int spFftSizeIndex
        {
            set 
            {
                // The cast relies on FFTSize's numeric order. SP accepts 0..2 and TF accepts 0..3,
                // and both fall back to fftSize32k.
                if (value >= 0 && value <= 2)
                {
                    spFftSize = (FFTSize)value;
                }
                else
                {
                    spFftSize = FFTSize.fftSize32k;
                }
            }
        }

        public int spWindowIndex
        {
            set 
            {
                // Out-of-range values become HannWindow through Int2Window.
                spWindow = Int2Window(value);
            }
        }
        
        public int spAverageModeIndex
        {
            set 
            {
                spAverageMode = Int2AverageMode(value);
            }
        }

        public int spScaleIndex
        {
            set 
            {
                // 0..5 are cast directly onto SpectrumScale; anything else gives Log.
                if (value >= 0 && value <= 5)
                {
                    spScale = (SpectrumScale)value;
                }
                else
                {
                    spScale = SpectrumScale.Log;
                }
            }
        }

        public int spMapIndex
        {
            set 
            {
                // 0..2 are cast directly onto SpectrumMap, so this range must match that enum's
                // order.
                if (value >= 0 && value <= 2)
                {
                    spMap = (SpectrumMap)value;
                }
                else
                {
                    spMap = SpectrumMap.DoubleCh;  // 默认值
                }
            }
        }

        public int tfFftSizeIndex
        {
            set 
            {
                if (value >= 0 && value <= 3)
                {
                    tfFftSize = (FFTSize)value;
                }
                else
                {
                    tfFftSize = FFTSize.fftSize32k;
                }
            }
        }

        public int tfWindowIndex
        {
            set 
            {
                tfWindow = Int2Window(value);
            }
        }

        public int tfAverageModeIndex
        {
            set 
            {
                tfAverageMode = Int2AverageMode(value);
            }
        }

        public int tfSmoothIndex
        {
            set 
            {
                // 0..4 are cast directly onto SmoothPoint; anything else turns smoothing off with
                // None.
                if (value >= 0 && value <= 4)
                {
                    tfSmooth = (Smoother.SmoothPoint)value;
                }
                else
                {
                    tfSmooth = Smoother.SmoothPoint.None;
                }
            }
        }

        public short tfMagOffsetIndex
        {
            get { return _tfAmpOffset; }
            set 
            {
                // Clamps a signed step count to -360..360; for example 400 is stored as 360, which
                // is +36.0 dB.
                _tfAmpOffset = Math.Min(Math.Max(value, TransferAmpOffsetIndexLowerLimit), TransferAmpOffsetIndexUpperLimit);
            }
        }

        public int freqRespMapIndex
        {
            set 
            {
                // 0..2 are cast onto FreqRespMap; anything else shows both amplitude and phase.
                if (value >= 0 && value <= 2)
                {
                    freqRespMap = (FreqRespMap)value;
                }
                else
                {
                    freqRespMap = FreqRespMap.AmpRespAndPhaseResp;
                }
            }
        }

        public short outputSignalTypeIndex
        {
            set
            {
                // 0..3 are cast onto OutputSignalType; anything else selects PinkNoise.
                if (value >= 0 && value <= 3)
                {
                    outputSignalType = (OutputSignalType)value;
                }
                else
                {
                    outputSignalType = OutputSignalType.PinkNoise;
                }
            }
        }

        /// <summary>
        /// This and the next two properties route to the SP or TF field chosen by rtaMode at the
        /// moment of the call. Changing rtaMode afterwards exposes the other copy, not the value
        /// just written.
        /// </summary>
        public FFTSize rtaFftSize 
        {
            get 
            {
                return (rtaMode == RTAMode.SP) ? spFftSize : tfFftSize;
            }
            set 
            {
                if (rtaMode == RTAMode.SP)
                {
                    spFftSize = value;
                }
                else
                {
                    tfFftSize = value;
                }
            }
        }

        public WindowFunction rtaWindow
        {
            get
            {
                return (rtaMode == RTAMode.SP) ? spWindow : tfWindow;
            }
            set
            {
                if (rtaMode == RTAMode.SP)
                {
                    spWindow = value;
                }
                else
                {
                    tfWindow = value;
                }
            }
        }

        public Averager.AverageMode rtaAverageMode
        {
            get
            {
                return (rtaMode == RTAMode.SP) ? spAverageMode : tfAverageMode;
            }
            set
            {
                if (rtaMode == RTAMode.SP)
                {
                    spAverageMode = value;
                }
                else
                {
                    tfAverageMode = value;
                }
            }
        }

        /* 传递函数增益偏移 */
        public float tfMagOffset
        {
            get
            {
                // Converts steps to dB; for example a stored -15 reads as -1.5.
                return _tfAmpOffset * AmpOffsetScale;
            }
            set
            {
                // The quotient is rounded to one decimal, and the short cast then drops the
                // fraction toward zero. So 2.35 dB gives about 23.5, which becomes 23 steps. The
                // clamp runs after the cast.
                short offset = (short)Math.Round(value / AmpOffsetScale, 1, MidpointRounding.AwayFromZero);
                _tfAmpOffset = Math.Min(Math.Max(offset, TransferAmpOffsetIndexLowerLimit), TransferAmpOffsetIndexUpperLimit);
            }
        }

        public short tfAmpOffset
        {
            get
            {
                // Zero-based view: a stored -15 reads as 345 and a stored -360 reads as 0.
                return (short)(_tfAmpOffset - TransferAmpOffsetIndexLowerLimit);
            }
            set
            {
                // Inverse shift: index 0 becomes -360 steps (-36.0 dB) and 720 becomes +360.
                // Indexes out of range are clamped.
                short offset = (short)(value + TransferAmpOffsetIndexLowerLimit);
                _tfAmpOffset = Math.Min(Math.Max(offset, TransferAmpOffsetIndexLowerLimit), TransferAmpOffsetIndexUpperLimit);
            }
        }

        /// <summary>
        /// Formats a zero-based index as a signed dB label. 375 gives "+1.5 dB", 360 gives "+0.0
        /// dB" and 0 gives "-36.0 dB". The plus sign is added by hand because the format only
        /// prints a minus. The decimal separator follows the current culture, and so does the parse
        /// in CalcAmpOffsetIndex.
        /// </summary>
        public string GetTfAmpLabel(short index)
        {
            short offset = (short)(index + TransferAmpOffsetIndexLowerLimit);
            offset = Math.Min(Math.Max(offset, TransferAmpOffsetIndexLowerLimit), TransferAmpOffsetIndexUpperLimit);
            if (offset >= 0)
            {
                return String.Format("+{0:0.0} {1}", offset * AmpOffsetScale, GainUnit);
            }
            else
            {
                return String.Format("{0:0.0} {1}", offset * AmpOffsetScale, GainUnit);
            }
        }

        /// <summary>
        /// Inverse of GetTfAmpLabel. The text passes through the Utils helpers with the unit and
        /// "+", is parsed as a float, converted to 0.1 dB steps, clamped to -360..360 and shifted
        /// to a 0..720 index. For example, if the remaining text is "1.5", that is 15 steps and
        /// index 375. Unparseable text returns -1, which lies outside the index range.
        /// </summary>
        public short CalcAmpOffsetIndex(string text)
        {
            string str = Utils.RemoveStringSuffix(text, GainUnit);
            str = Utils.RemoveStringPrefix(str, "+");
            float num;
            if (Single.TryParse(str, out num))
            {
                // Unlike the tfMagOffset setter, here the clamp runs on the double before the
                // short cast.
                double offset = Math.Round(num / AmpOffsetScale, 1, MidpointRounding.AwayFromZero);
                short apo = (short)Math.Min(Math.Max(offset, TransferAmpOffsetIndexLowerLimit), TransferAmpOffsetIndexUpperLimit);
                return (short)(apo - TransferAmpOffsetIndexLowerLimit);
            }
            return -1;
        }

        public float delay 
        {
            get { return _delay; }
            set 
            {
                // Clamped to 0..MaxDelay (500), so negative input becomes 0.
                _delay = Math.Min(Math.Max(value, 0), MaxDelay);
            }
        }

        /* 输出生成器参数 */
        public OutputSignalLevel pinkNoiseLevel = new OutputSignalLevel();
        /// <summary>
        /// Each output signal type keeps its own level and frequency objects, so switching
        /// outputSignalType does not carry values from one type to another.
        /// </summary>
        public OutputSignalLevel pinkSweepLevel = new OutputSignalLevel();
        public OutputSignalLevel sineLevel = new OutputSignalLevel();
        public OutputSignalLevel dualSine1Level = new OutputSignalLevel();
        public OutputSignalLevel dualSine2Level = new OutputSignalLevel();

        public OutputSineSignalFreq sineFreq = new OutputSineSignalFreq();
        public OutputSineSignalFreq dualSine1Freq = new OutputSineSignalFreq();
        public OutputSineSignalFreq dualSine2Freq = new OutputSineSignalFreq();

        /// <summary>
        ///  创建信号生成器
        /// </summary>
        public SignalGenerator CreateSignalGenerator()
        {
            // Builds a new generator for the current outputSignalType on each call; any type
            // outside the four cases throws.
            SignalGenerator gen;

            switch (outputSignalType)
            {
                case OutputSignalType.PinkNoise:

                    gen = new PinkNoiseGenerator(pinkNoiseLevel.level);
                    break;

                case OutputSignalType.PinkSweep:

                    // The sweep receives the FFTSize enum of the current rtaMode, not a sample
                    // count.
                    FFTSize fft_size = (rtaMode == RTAMode.SP) ? spFftSize : tfFftSize;
                    gen = new PinkSweepGenerator(fft_size, pinkSweepLevel.level);
                    break;

                case OutputSignalType.Sine:

                    // Sine generators get the sample rate in Hz through the sampleRate property,
                    // so an unmapped sr throws here.
                    gen = new SineGenerator(sampleRate, sineLevel.level, sineFreq.freq);
                    break;

                case OutputSignalType.DualSine:

                    gen = new DualSineGenerator(sampleRate,
                                                dualSine1Level.level,
                                                dualSine1Freq.freq,
                                                dualSine2Level.level,
                                                dualSine2Freq.freq);
                    break;
                default:
                    {
                        throw new Exception("CreateSignalGenerator()...超出范围");
                    }
            }

            return gen;
        }

        #region private method
        private static WindowFunction Int2Window(int value)
        {
            // Values 0..6 are cast onto WindowFunction; all others give HannWindow.
            if (value >= 0 && value <= 6)
            {
                return (WindowFunction)value;
            }
            else
            {
                return WindowFunction.HannWindow;
            }
        }

        private static Averager.AverageMode Int2AverageMode(int value)
        {
            // 0..10 covers eleven values, the same number as the modes the averager factories
            // handle; any other value gives FIFO1.
            if (value >= 0 && value <= 10)
            {
                return (Averager.AverageMode)value;
            }
            else
            {
                return Averager.AverageMode.FIFO1;
            }
        }
        #endregion

        #region static method
        /// <summary>
        /// Static lookups that throw KeyNotFoundException for keys the maps lack.
        /// </summary>
        public static int GetFftSize(FFTSize size)
        {
            return fftSizeMap[size];
        }

        public static int GetSampleRate(RTASampleRate sr)
        {
            return sampleRateMap[sr];
        }
        #endregion
    }
}
