/*
 * Holds one snapshot of level and limiter readings in dB as fixed-size arrays, and gives named
 * read-only access to specific slots. The arrays are allocated once, with lengths set by the
 * constants, and are filled in place from outside. The properties only index into them. Output
 * levels use slots 0 to 5 and limiter values use slots 0 to 3; the remaining slots have no named
 * property.
 */
using GARDENIA.XMLData;

namespace GARDENIA.Common
{
    /// <summary>
    /// 用于保存测量状态(包括设备音频的Level以及压限器状态等)。
    /// 
    /// 注：目前暂时保存的都是dB的值
    /// </summary>
    public class DeviceStatus
    {
        #region constant
        /// <summary>
        /// The arrays below take their lengths from these constants, so changing one changes how
        /// many slots are allocated.
        /// </summary>
        public const int DeviceStatusOutputLimiterChannels = 5;/*$detail$本数值来源于输出通道数+其它输出来源压限数,具体含义,请联系相关技术人员*/
        public const int DeviceStatusOutputChannels = 8;/*$detail$本数值定义数据缓冲区域的长度,具体含义,请联系相关技术人员*/
        public const int DeviceStatusMusicInputChannels = 2;/*$detail$本数值来源于音乐输入通道数,具体含义,请联系相关技术人员*/
        public const int DeviceStatusMicInputChannels = 2;/*$detail$本数值来源于麦克风输入通道数,具体含义,请联系相关技术人员*/
        public const int DeviceStatusReservedDataLength = 4;/*$detail$本数值定义数据缓冲区域的长度,具体含义,请联系相关技术人员*/
        #endregion constant

        #region field

        /// <summary>
        /// 麦克风采集到的声压signal level,dB值(目前未知)(-2.4,0)
        /// </summary>
        public double micCompressor;
        /// <summary>
        /// Index map used by the properties: 0 main, 1 AUX1, 2 AUX2, 3 surround.
        /// </summary>
        public double[] outputLimiter = new double[DeviceStatusOutputLimiterChannels];//压限幅级数组
        /// <summary>
        /// Index map: 0 and 1 are main left and right, 2 is AUX1, 3 is AUX2, 4 and 5 are surround
        /// left and right.
        /// </summary>
        public double[] outputLevel = new double[DeviceStatusOutputChannels];/*$detail$左耳、右耳输出电平(dBFs)*/
        public double[] musicInputLevel = new double[DeviceStatusMusicInputChannels];/*$detail$音乐输入的LeftRight通道的Level*/
        public double[] micInputLevel = new double[DeviceStatusMicInputChannels];/*$detail$麦克风输入的AB通道的Level*/
        /// <summary>
        /// Reserved slots that no property here reads.
        /// </summary>
        public double[] reserved = new double[DeviceStatusReservedDataLength];
        #endregion field

        #region constructor
        #endregion constructor

        #region property

        /// <summary>
        /// 音乐输入左耳level(-48,0)
        /// </summary>
        public double musicInputLeft
        {
            // The arrays are public and assignable. Replacing one with a shorter array makes these
            // getters throw IndexOutOfRangeException.
            get { return musicInputLevel[0]; }
        }

        /// <summary>
        /// 音乐输入右耳level(-48,0)
        /// </summary>
        public double musicInputRight
        {
            get { return musicInputLevel[1]; }
        }

        /// <summary>
        /// 麦克输入A头level(-48,0)
        /// </summary>
        public double micInputA
        {
            get { return micInputLevel[0]; }
        }

        /// <summary>
        /// 麦克输入B头level(-48,0)
        /// </summary>
        public double micInputB
        {
            get { return micInputLevel[1]; }
        }

        /// <summary>
        /// 主输出左耳level(-48,0)
        /// </summary>
        public double mainOutputLeft
        {
            get { return outputLevel[0]; }
        }

        /// <summary>
        /// 主输出右耳level(-48,0)
        /// </summary>
        public double mainOutputRight
        {
            get { return outputLevel[1]; }
        }

        /// <summary>
        /// 主输出压限level(0-24)
        /// </summary>
        public double mainOutputLimiter
        {
            get { return outputLimiter[0]; }
        }

        /// <summary>
        /// AUX1输出level
        /// </summary>
        public double aux1Output
        {
            // Each AUX output has a single level slot, unlike main and surround, which have left
            // and right.
            get { return outputLevel[2]; }
        }

        /// <summary>
        /// AUX1输出压限level(0-24)
        /// </summary>
        public double aux1OutputLimiter
        {
            get { return outputLimiter[1]; }
        }

        /// <summary>
        /// AUX2输出level
        /// </summary>
        public double aux2Output
        {
            get { return outputLevel[3]; }
        }

        /// <summary>
        /// AUX2输出压限level(0-24)
        /// </summary>
        public double aux2OutputLimiter
        {
            get { return outputLimiter[2];}
        }

        /// <summary>
        /// 环绕输出左声道level
        /// </summary>
        public double surOutputLeft
        {
            get { return outputLevel[4]; }
        }

        /// <summary>
        /// 环绕输出右声道level
        /// </summary>
        public double surOutputRight
        {
            get { return outputLevel[5]; }
        }

        /// <summary>
        /// 环绕输出压限level(0-24)
        /// </summary>
        public double surOutputLimiter
        {
            get { return outputLimiter[3]; }
        }
        #endregion property

        #region indexer
        #endregion indexer

        #region static method
        #endregion static method

        #region method
        #endregion method

        #region event handler
        #endregion event handler
    }
}
