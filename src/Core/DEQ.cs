/*
 * Extends an EQ band with a bypass flag and dynamics parameters (control mode, threshold, attack,
 * release, ratio and mode), whose ranges come from MXCompressor. All of these parameters are built
 * without a module index, address or change handler. The bypass flag feeds both freqRespIsZero and
 * canBeChanged. GetParam lets callers reach each parameter by DeqParamType.
 */
using System;

namespace GARDENIA.Core
{
    public class DEQ : EQ
    {
        public readonly BoolParam deqIsPass;
        public readonly ShortParam deqCM;
        public readonly ShortParam threshold;
        public readonly ShortParam attack;
        public readonly ShortParam release;
        public readonly ShortParam ratio;
        public readonly ShortParam deqDM;

        public bool isPass
        {
            get { return deqIsPass.value; }
            set { deqIsPass.value = value; }
        }

        /// <summary>
        /// The setter stores the enum's numeric value in deqCM, whose maximum is 2.
        /// </summary>
        public DEQControlMode dcm
        {
            get { return DataConverter.Short2DEQControlMode(deqCM.v); }
            set { deqCM.v = (short)value; }
        }

        public CompressorMode dm
        {
            get { return DataConverter.Short2CompressorMode(deqDM.v); }
            set { deqDM.v = (short)value; }
        }

        public DEQ(short eqIndex)
            : base(eqIndex)
        {
            deqIsPass = new BoolParam();
            deqCM = new ShortParam(2);
            threshold = new ShortParam(MXCompressor.MaxThreshold);
            attack = new ShortParam(MXCompressor.MaxAttack);
            release = new ShortParam(MXCompressor.MaxRelease);
            ratio = new ShortParam(MXCompressor.MaxRatio);
            deqDM = new ShortParam(2);
        }

        /// <summary>
        /// 重写基础参数EQ的参数freqRespIsZero
        /// </summary>
        public override bool freqRespIsZero
        {
            // The response counts as flat whenever the base EQ says so or the band is bypassed.
            get
            {
                return base.freqRespIsZero || deqIsPass.value;
            }
        }
        /// <summary>
        /// 重写基础参数EQ的参数canBeChanged
        /// </summary>
        public override bool canBeChanged
        {
            get
            {
                return !deqIsPass.value;
            }
        }
        /// <summary>
        /// 复制遍历参数
        /// </summary>
        /// <param name="other"></param>
        new public void CopyFrom(DEQ other)
        {
            // Runs the two-argument CopyFrom overload with false for the EQ part, then copies each
            // of this class's current values into initV.
            this.CopyFrom(other, false);
            deqIsPass.initV = other.deqIsPass.v;
            deqCM.initV = other.deqCM.v;
            threshold.initV = other.threshold.v;
            attack.initV = other.attack.v;
            release.initV = other.release.v;
            ratio.initV = other.ratio.v;
            deqDM.initV = other.deqDM.v;
        }

        /// <summary>
        /// DEQ重置
        /// </summary>
        public void ResetDEQ(short initFreqIndex)
        {
            // Only the EQ part and its frequency response are reset; the bypass flag and the
            // dynamics parameters keep their values.
            ResetEQAndFreqResp(initFreqIndex);
        }

        public ShortParam GetParam(DeqParamType type)
        {
            switch (type)
            {
                // The bypass flag is returned as a ShortParam, which BoolParam derives from.
                case DeqParamType.DeqIsPass:
                    return deqIsPass;
                case DeqParamType.DCM:
                    return deqCM;
                case DeqParamType.Attack:
                    return attack;
                case DeqParamType.Release:
                    return release;
                case DeqParamType.Threshold:
                    return threshold;
                case DeqParamType.Ratio:
                    return ratio;
                case DeqParamType.DM:
                    return deqDM;
                // Any DeqParamType value not listed above throws.
                default:
                    throw new Exception("DEQ.GetParam()...参数不在预期范围之内！");
            }
        }
    }
}
