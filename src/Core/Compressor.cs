/*
 * Adds a ratio parameter at address+3, whose range spans DataUtils.compressorRatioList, to the
 * shared attack, release and threshold settings. CopyFrom and Reset run the base step first and
 * then handle the ratio the same way.
 */
using System;

namespace GARDENIA.Core
{
    public class Compressor : CLBase
    {
        public const short defaultRatio = 10;
        public static readonly short MaxRatio = (short)(DataUtils.compressorRatioList.Length - 1);

        public readonly ShortParam ratio;

        public Compressor(byte moduleIndex, byte address, EventHandler<DataParamChangedArgs> dataChanged)
            :base(moduleIndex, address, dataChanged)
        {

            ratio = new ShortParam(moduleIndex, (byte)(address + 3), MaxRatio, dataChanged);

            ratio.initV = defaultRatio;
        }

        public void CopyFrom(Compressor other)
        {
            base.CopyFrom(other);
            ratio.initV = other.ratio.v;
        }

        public override void Reset()
        {
            base.Reset();
            ratio.initV = defaultRatio;
        }
    }
}
