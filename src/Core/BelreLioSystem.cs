/*
 * Holds groups of equalizer bands built from a fixed frequency list, plus an optional summed
 * frequency response kept in the base class. BelreLioSystem creates freqResp lazily through
 * CheckFreqResp, and its reset and copy helpers do nothing while it is null. EQGroup keeps one EQ
 * per frequency, a current band index and a bypass flag that it mirrors into a bound BoolParam.
 * InitFreqResp and UpdateEQFreqResp keep its freqResp equal to the sum of the non-zero band
 * responses. DEQGroup builds DEQ bands instead, exposes them through eqList as well, and forces
 * bypass off.
 */
using System;
using System.IO;
using System.Diagnostics;

using GARDENIA.Core.DSP;
using GARDENIA.Tools;

namespace GARDENIA.Core
{
    public abstract class BelreLioSystem
    {
        /// <summary>
        /// Stays null until CheckFreqResp runs; in these classes only InitFreqResp calls it.
        /// </summary>
        public FreqResp freqResp { get; private set; }

        // Check FreqResp==null and Create
        public void CheckFreqResp()
        {
            if (freqResp == null)
                freqResp = new FreqResp();
        }

        protected void ResetFreqResp()
        {
            if(freqResp!=null)
                freqResp.Reset();
        }

        protected void CopyFreqResp(BelreLioSystem other)
        {
            if(freqResp!=null && other.freqResp!=null)
                freqResp.CopyFrom(other.freqResp);
        }
    }

    public class EQGroup : BelreLioSystem
    {
        public readonly double[] freqList;

        protected readonly Int16 maxEQIndex;
        protected Int16 _currEQIndex;

        /// <summary>
        /// Receives the bypass state; it is null until BindingBypassParam is called, and while it
        /// is null the updates below are skipped.
        /// </summary>
        private BoolParam bypassParam { get; set; }
        /// <summary>
        /// Setting this writes isBypass and then pushes it into bypassParam.v as 1 or 0. Setting
        /// isBypass directly leaves bypassParam untouched.
        /// </summary>
        public bool isBypassParam
        {
            get
            {
                return isBypass;
            }
            set
            {
                isBypass = value;
                UpdateBypassParam();
            }
        }
        /// <summary>
        /// Virtual so that DEQGroup can pin it to false.
        /// </summary>
        public virtual bool isBypass { get; set; }
        public EQ[] eqList { get; protected set; }

        /// <summary>
        /// freqs must be non-empty, which is asserted in debug builds only. With initEQList false,
        /// the subclass must assign eqList itself, as DEQGroup does.
        /// </summary>
        public EQGroup(double[] freqs, bool initEQList = true)
        {
            Debug.Assert(freqs != null && freqs.Length > 0);
            freqList = freqs;
            maxEQIndex = (Int16)(freqs.Length - 1);
            isBypass = false;

            if (initEQList)
                eqList = InitEQList(freqs);
        }

        public void BindingBypassParam(BoolParam bypassParam_)
        {
            Debug.Assert(bypassParam_ != null);

            bypassParam = bypassParam_;
            InitBypassParam();
        }

        /// <summary>
        /// Writes initV, whereas the isBypassParam setter writes v.
        /// </summary>
        public void InitBypassParam()
        {
            if (bypassParam != null)
                bypassParam.initV = DataConverter.Bool2Short(isBypass);
        }

        private void UpdateBypassParam()
        {
            if (bypassParam != null)
                bypassParam.v = DataConverter.Bool2Short(isBypass);
        }

        /// <summary>
        /// Requires both groups to have the same band count. Copies the current index, the bypass
        /// flag and each band, then refreshes bypassParam.initV.
        /// </summary>
        public void CopyFrom(EQGroup other, bool isCopyFreqResp=false)
        {
            Debug.Assert(freqList.Length == other.freqList.Length);
            _currEQIndex = other._currEQIndex;
            isBypass = other.isBypass;

            for(int iIndex=0; iIndex<eqList.Length; iIndex++)
            {
                eqList[iIndex].CopyFrom(other.eqList[iIndex], isCopyFreqResp);
            }

            InitBypassParam();

            if(isCopyFreqResp)
                freqResp.CopyFrom(other.freqResp);
        }

        public virtual void Reset()
        {
            EQListReset(eqList, freqList);

            ResetFreqResp();
        }

        public virtual void ResetData()
        {
            Reset();
            
            isBypass = false;
            _currEQIndex = 0;
            InitBypassParam();
        }

        /// <summary>
        /// Creates freqResp if needed and clears it. It then recomputes each band's response and
        /// adds each band whose response is non-zero, so freqResp becomes the sum of the active
        /// bands. This must run before UpdateEQFreqResp, which expects freqResp to exist.
        /// </summary>
        public void InitFreqResp()
        {
            CheckFreqResp();
            Debug.Assert(freqResp != null);

            ResetFreqResp();
            for (int iIndex = 0; iIndex < eqList.Length; ++iIndex)
            {
                DSP.DSPHelper.UpdateEQFreqResp(eqList[iIndex]);
                if (!eqList[iIndex].freqRespIsZero)
                    AddSingleFreqResp(eqList[iIndex]);
            }
        }
        /// <summary>
        /// Keeps the sum current for one changed band: it subtracts what the band contributed
        /// before, recomputes the band, and adds it back only if the new response is non-zero.
        /// Subtracting first uses the band's response from before the recomputation.
        /// </summary>
        public void UpdateEQFreqResp(EQ eq)
        {
            SubtractSingleFreqResp(eq);
            DSP.DSPHelper.UpdateEQFreqResp(eq);
            if (!eq.freqRespIsZero)
                AddSingleFreqResp(eq);
        }
        private void SubtractSingleFreqResp(EQ eq)
        {
            freqResp.Subtract(eq.freqResp);
        }
        private void AddSingleFreqResp(EQ eq)
        {
            freqResp.Add(eq.freqResp);
        }

        public EQ currEQ
        {
            get
            {
                return eqList[_currEQIndex];
            }
        }

        public Int16 currEQIndex
        {
            get
            {
                return _currEQIndex;
            }
            set
            {
                // Clamps to the last band; with 10 bands, setting 12 stores 9.
                _currEQIndex = Utils.ConstrainMax(value, (Int16)(eqList.Length-1));
            }
        }
        /// <summary>
        /// Bypass as 0 or 1; writing any non-zero value turns bypass on.
        /// </summary>
        public Int16 eqPassIndex
        {
            get
            {
                return DataConverter.Bool2Short(isBypass);
            }
            set
            {
                isBypass = DataConverter.Short2Bool(value);
            }
        }
        public int eqBandCount
        {
            get
            {
                return eqList.Length;
            }
        }
        /// <summary>
        /// Builds one band per frequency, numbered from 0 upward, each with the EQ index derived
        /// from its frequency.
        /// </summary>
        private static EQ[] InitEQList(double[] freqList)
        {
            Debug.Assert(freqList != null && freqList.Length > 0);

            EQ[] eqList = new EQ[freqList.Length];
            for (Int16 iIndex = 0; iIndex < freqList.Length; iIndex++)
            {
                eqList[iIndex] = EQ.Create(iIndex);
                eqList[iIndex].freqIndex = DataUtils.Freq2EQIndex(freqList[iIndex]);
            }

            return eqList;
        }

        /// <summary>
        /// Resets each band and its response, giving it again the EQ index derived from its list
        /// frequency.
        /// </summary>
        private static void EQListReset(EQ[] eqList, double[] freqList)
        {
            Debug.Assert(freqList != null && freqList.Length > 0 && eqList.Length == freqList.Length);
            for (int iIndex = 0; iIndex < eqList.Length; iIndex++)
            {
                eqList[iIndex].ResetEQAndFreqResp(DataUtils.Freq2EQIndex(freqList[iIndex]));
            }
        }

    }

    public class DEQGroup:EQGroup
    {
        public readonly DEQ[] deqList;

        /// <summary>
        /// Always reads false and ignores writes, so isBypassParam, eqPassIndex and the bound
        /// parameter all see an unbypassed group.
        /// </summary>
        public override bool isBypass { get { return false; } set { } }

        /// <summary>
        /// Passes initEQList false so the base builds no plain EQ bands, then points eqList at the
        /// same DEQ array, so base members such as currEQ and eqBandCount work on DEQs. Because
        /// eqList is typed EQ[], storing a non-DEQ into it throws ArrayTypeMismatchException.
        /// </summary>
        public DEQGroup(double[] freqs):base(freqs, false)
        {
            // initial deqList and eqList for easy uploading data
            deqList = InitDEQList(freqs);
            eqList = deqList;
        }

        /// <summary>
        /// Overload, not override: a call through an EQGroup reference reaches EQGroup.CopyFrom.
        /// This one copies the current index and each DEQ, but not freqResp or the bound parameter.
        /// </summary>
        public void CopyFrom(DEQGroup other)
        {
            Debug.Assert(freqList.Length == other.freqList.Length);
            _currEQIndex = other._currEQIndex;
            
            for(int iIndex=0; iIndex<deqList.Length; iIndex++)
            {
                deqList[iIndex].CopyFrom(other.deqList[iIndex]);
            }
        }

        /// <summary>
        /// Resets the DEQ bands and clears freqResp without recomputing it.
        /// </summary>
        public override void Reset()
        {
            DEQListReset(deqList, freqList);
            if (freqResp != null)
                freqResp.Reset();//DEQ未参与频响计算，不需要更新频响
        }

        public DEQ currDEQ
        {
            get
            {
                return deqList[_currEQIndex];
            }
        }
        private static DEQ[] InitDEQList(double[] freqList)
        {
            Debug.Assert(freqList != null && freqList.Length > 0);

            DEQ[] deqList = new DEQ[freqList.Length];
            for (Int16 iIndex = 0; iIndex < freqList.Length; iIndex++)
            {
                deqList[iIndex] = new DEQ(iIndex);
                deqList[iIndex].freqIndex = DataUtils.Freq2EQIndex(freqList[iIndex]);
            }

            return deqList;
        }

        private static void DEQListReset(DEQ[] deqList, double[] freqList)
        {
            Debug.Assert(freqList != null && freqList.Length > 0 && deqList.Length == freqList.Length);
            for (int iIndex = 0; iIndex < deqList.Length; iIndex++)
            {
                deqList[iIndex].ResetDEQ(DataUtils.Freq2EQIndex(freqList[iIndex]));
            }
        }

        /// <summary>
        /// After Reset, zeroes the current index, clears each band's pass flag and sets the initial
        /// value of every DEQ parameter to 0.
        /// </summary>
        public override void ResetData()
        {
            Reset();

            _currEQIndex = 0;

            foreach (DEQ deq in deqList)
            {
                deq.isPass = false;
                deq.deqCM.initV = 0;
                deq.threshold.initV = 0;
                deq.attack.initV = 0;
                deq.release.initV = 0;
                deq.ratio.initV = 0;
                deq.deqDM.initV = 0;
            }
        }
    }
}
