/*
 * Keeps the shared state and update flow for a module's EQ group, its optional high-pass and
 * low-pass filters, and its EQ graphic. Each control-panel or graphic-panel edit follows the same
 * chain: recompute the edited element's response, then the module's combined response through the
 * overridable UpdateFreqResp, then refresh the EQGraphic. After that it notifies the module-local
 * eventBus for UI observers and forwards parameter changes, tagged with moduleIndex, to the
 * effectorEvent bus passed in. Most update methods use eqGraphic and eqGroup without null checks,
 * so a subclass must supply eqGroup and call one of the Init*Graphic methods before them. The
 * static helpers build a combined FreqResp that leaves out bypassed or zero responses.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using GARDENIA.Core;
using GARDENIA.Core.DSP;
using GARDENIA.Misc;

namespace GARDENIA.Common {
    /// <summary>
    /// Base for every module. The base version returns null for eqGroup, hpf and lpf, so EQ and
    /// filter behaviour depends on subclass overrides.
    /// </summary>
    public abstract class ModuleBase : BelreLioSystem {
        /// <summary>
        /// effectorEvent_ may be null. Every method that forwards to it checks for null first, so a
        /// module without a device bus still updates its own graphics and observers.
        /// </summary>
        public ModuleBase(byte index, EventBus effectorEvent_) {
            moduleIndex = index;
            effectorEvent = effectorEvent_;
        }

        public readonly byte moduleIndex;
        /// <summary>
        /// Records which element the control panel last edited. The EQ paths set it to
        /// ActiveItem.EQ, and UpdateXPFromControlPanel sets HPF or LPF.
        /// </summary>
        public ActiveItem activeItem;
        /// <summary>
        /// Module-local bus. Graphic-refresh and graphic-originated change notifications go here,
        /// separate from the device-facing effectorEvent.
        /// </summary>
        public readonly EventBus eventBus = new EventBus();
        /// <summary>
        /// Shared bus that receives EQChangedArgs, DEQParamChangedArgs and forwarded
        /// DataParamChangedArgs, each carrying moduleIndex so receivers can tell modules apart.
        /// </summary>
        protected readonly EventBus effectorEvent;
        private EQGraphic _eqGraphic;

        #region Graphic

        /// <summary>
        /// Creates the graphic on first use and initializes both the normal and thumbnail views.
        /// Calling it again reuses the same EQGraphic and re-initializes both.
        /// </summary>
        public void InitEQGraphic() {
            if (_eqGraphic == null) {
                _eqGraphic = new EQGraphic(this);
            }
            _eqGraphic.InitNormal();
            _eqGraphic.InitThumbnail();
        }

        /// <summary>
        /// Lazily creates the graphic like InitEQGraphic but initializes only the normal view,
        /// leaving the thumbnail untouched.
        /// </summary>
        public virtual void InitEQNormalGraphic()
        {
            if (_eqGraphic == null)
            {
                _eqGraphic = new EQGraphic(this);
            }
            _eqGraphic.InitNormal();
        }

        /// <summary>
        /// Lazily creates the graphic and initializes its secondary normal view, which pairs with
        /// secondaryModule and isSecondaryModuleActivated.
        /// </summary>
        public virtual void InitSecondaryNormalGraphic()
        {
            if (_eqGraphic == null)
            {
                _eqGraphic = new EQGraphic(this);
            }
            _eqGraphic.InitSecondaryNormal();            
        }

        /// <summary>
        /// Lazily creates the graphic and initializes only the thumbnail view.
        /// </summary>
        public void InitEQThumbnailGraphic()
        {
            if (_eqGraphic == null)
            {
                _eqGraphic = new EQGraphic(this);
            }
            _eqGraphic.InitThumbnail();
        }

        /// <summary>
        /// Returns without doing anything if no Init*Graphic call has created the graphic yet.
        /// </summary>
        public void UpdateEQNormalFreqRespGraphic()
        {
            if (_eqGraphic == null)
            {
                return;
            }

            _eqGraphic.UpdateNormalRespFreqCurve();
        }
        #endregion

        #region Data is public or private.
        /// <summary>
        /// Raw flag behind dataIsPrivate and dataIsPrivateParam. Because it is a public field,
        /// assigning it directly skips the nonzero-to-true conversion of the param setter.
        /// </summary>
        public bool _dataIsPrivate = false;

        public bool dataIsPrivate
        {
            get
            {
                return _dataIsPrivate;
            }
        }
            
        /// <summary>
        /// Integer form of the private flag. When private, the getter returns a fresh random number
        /// from Random.Next(1, Int16.MaxValue), so it is always in 1..32766 and differs between
        /// reads. When not private it returns 0. The setter treats any nonzero value as private, so
        /// writing back a value read while private keeps the flag set.
        /// </summary>
        public short dataIsPrivateParam
        {
            get
            {
                if (_dataIsPrivate) {
                    var rnd = new Random();
                    var randomValue = (short)rnd.Next(1, Int16.MaxValue);
                    if (randomValue <= 0) {
                        randomValue = Int16.MaxValue;
                    }
                    return randomValue;
                }
                return 0;
            }
            set
            {
                _dataIsPrivate = (value != 0);
            }
        }
        #endregion

        /// <summary>
        /// Only subclasses can assign this. The EQ update paths below reset
        /// isSecondaryModuleActivated to false, moving focus back to this module.
        /// </summary>
        public ModuleBase secondaryModule { get; protected set; }

        public bool isSecondaryModuleActivated
        {
            get; set;
        }

        #region EQ
        /// <summary>
        /// Returns null here. eqGroupLabel and UpdateAllEQParam handle null, but eqCanBeChanged,
        /// UpdateEQ, ResetEQGroup and UpdateEQByPass dereference it directly.
        /// </summary>
        public virtual EQGroup eqGroup { get {
            return null;
        } }

        public EQGraphic eqGraphic {
            get { return _eqGraphic; }
        }

        public virtual Color themeColor
        {
            get
            {
                return _themeColor;
            }
        }

        /// <summary>
        /// Default returned by themeColor unless a subclass changes the field or overrides the
        /// property.
        /// </summary>
        protected Color _themeColor = Color.White;
        
        public virtual void ResetData() {

        }

        /// <summary>
        /// Fills the localized "eqGroupPanel.xBandEq" template with the band count; for example, a
        /// 10-band group passes 10 as the format argument. Returns an empty string when there is no
        /// eqGroup.
        /// </summary>
        public virtual string eqGroupLabel {
            get {
                return eqGroup != null ? String.Format(localization["eqGroupPanel.xBandEq"], eqGroup.eqBandCount) : String.Empty;
            }
        }

        public virtual HighPassFilter hpf {
            get { return null; }
        }

        public virtual LowPassFilter lpf {
            get { return null; }
        }

        /// <summary>
        /// False while the EQ group is bypassed. It needs a non-null eqGroup.
        /// </summary>
        public virtual bool eqCanBeChanged {
            get {
                return !eqGroup.isBypass;
            }
        }

        /// <summary>
        /// True only when a subclass supplies a high-pass filter.
        /// </summary>
        public virtual bool hpfFreqCanBeChanged {
            get { return hpf != null;}
        }

        /// <summary>
        /// Calls the inherited CheckFreqResp so that freqResp exists before UpdateFreqResp, which
        /// asserts it, is called.
        /// </summary>
        public virtual void InitFreqResp()
        {
            CheckFreqResp();
        }

        /// <summary>
        /// Base version only asserts that freqResp exists. Subclasses override it to combine their
        /// parts, usually with the static helpers below.
        /// </summary>
        public virtual void UpdateFreqResp() {
            Debug.Assert(freqResp != null);
        }

        /// <summary>
        /// Full refresh: makes sure the response exists, then pushes every band to the device, then
        /// rebuilds both graphic views and tells observers, but only if a graphic has been created.
        /// </summary>
        public void UpdateAllEQFromControlPanel() {
            activeItem = ActiveItem.EQ;
            isSecondaryModuleActivated = false;
            InitFreqResp();
            UpdateAllEQParam();
            if (this.eqGraphic != null)
            {
                eqGraphic.InitNormal();
                eqGraphic.InitThumbnail();
                eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());
            }
        }

        /// <summary>
        /// Control-panel edit of one band: marks EQ active and asks observers to redraw. The
        /// graphic-panel variant instead raises CurrEQChangedFromGraphicArgs so the control panel
        /// can resync.
        /// </summary>
        public void UpdateEQFromControlPanel(EQ eq)
        {
            activeItem = ActiveItem.EQ;
            isSecondaryModuleActivated = false;
            UpdateEQ(eq);

            eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());
        }

        /// <summary>
        /// Updates the group response, combined response and graphic for a dynamic band. It sends
        /// nothing on effectorEvent; device updates for DEQ go through UpdateDEQParam.
        /// </summary>
        public void UpdateDEQFromControlPanel(DEQ deq)
        {
            activeItem = ActiveItem.EQ;
            isSecondaryModuleActivated = false;
            eqGroup.UpdateEQFreqResp(deq);
            UpdateFreqResp();
            this.eqGraphic.UpdateEQ(deq);
            eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());
        }

        public void UpdateEQFromGraphicPanel(EQ eq) {
            UpdateEQ(eq);
            eventBus.NotifyObserver(new CurrEQChangedFromGraphicArgs());
        }

        /// <summary>
        /// The order matters: the group response must be current before UpdateFreqResp combines it,
        /// and the graphic reads the combined result. The device notification comes last.
        /// </summary>
        protected virtual void UpdateEQ(EQ eq) {
            eqGroup.UpdateEQFreqResp(eq);
            UpdateFreqResp();
            eqGraphic.UpdateEQ(eq);
            UpdateEQParam(eq);
        }

        public void UpdateEQParam(EQ eq) {
            if (effectorEvent != null) {
                effectorEvent.NotifyObserver(new EQChangedArgs(moduleIndex, eq));
            }
        }

        /// <summary>
        /// Sends one EQChangedArgs per band from the last band down to index 0. For example, with 3
        /// bands the bands go out in the order 2, 1, 0.
        /// </summary>
        public void UpdateAllEQParam() {
            if (effectorEvent != null && eqGroup != null) {
                for (var i = eqGroup.eqBandCount - 1; i >= 0; i--) {
                    effectorEvent.NotifyObserver(new EQChangedArgs(moduleIndex, eqGroup.eqList[i]));
                }
            }
        }

        public void UpdateDEQParam(DEQ deq, DeqParamType type) {
            if (effectorEvent != null) {
                effectorEvent.NotifyObserver(new DEQParamChangedArgs(moduleIndex, deq, type));
            }
        }

        /// <summary>
        /// Updates the filter first, then marks HPF or LPF as the active item by filter type, then
        /// asks observers to redraw.
        /// </summary>
        public virtual void UpdateXPFromControlPanel(XPFilterType xpFilterType, FilterElement filterElement) {
            UpdateXPFilter(xpFilterType, filterElement);

            activeItem = xpFilterType == XPFilterType.HighPass ? ActiveItem.HPF : ActiveItem.LPF;

            eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());
        }

        /// <summary>
        /// Graphic-panel path. It leaves activeItem unchanged and sends XPFChangedFromGraphicArgs
        /// carrying the filter type and element so the control panel can resync.
        /// </summary>
        public void UpdateXPFFromGraphicPanel(XPFilterType xpFilterType, FilterElement filterElement)
        {
            UpdateXPFilter(xpFilterType, filterElement);
            eventBus.NotifyObserver(new XPFChangedFromGraphicArgs(xpFilterType, filterElement));
        }

        /// <summary>
        /// Refreshes the chosen filter's own response before recomputing the combined response and
        /// redrawing that filter's curve. filterElement is not read here.
        /// </summary>
        public virtual void UpdateXPFilter(XPFilterType xpFilterType, FilterElement filterElement) {
            if (xpFilterType == XPFilterType.HighPass) {
                Debug.Assert(hpf != null);
                hpf.UpdateFreqResp();
            }
            else {
                Debug.Assert(lpf != null);
                lpf.UpdateFreqResp();
            }

            UpdateFreqResp();
            eqGraphic.UpdateXPF(xpFilterType);
        }

        /// <summary>
        /// Restores the group defaults, recomputes the response and graphic, then pushes every band
        /// to the device from the last band down.
        /// </summary>
        public virtual void ResetEQGroup() {
            isSecondaryModuleActivated = false;
            eqGroup.Reset();
            UpdateFreqResp();
            eqGraphic.UpdateEQGroup();
            eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());

            if (effectorEvent != null) {
                for (var i = eqGroup.eqBandCount - 1; i >= 0; i--) {
                    effectorEvent.NotifyObserver(new EQChangedArgs(moduleIndex, eqGroup.eqList[i]));
                }
            }
        }

        /// <summary>
        /// Only resends all bands to the device and selects band 0. It recomputes no responses and
        /// redraws no graphics. Does nothing without an eqGroup or effectorEvent.
        /// </summary>
        public void UpdateEQGroup() {
            if (eqGroup != null && effectorEvent != null) {
                for (var i = eqGroup.eqBandCount - 1; i >= 0; i--) {
                    effectorEvent.NotifyObserver(new EQChangedArgs(moduleIndex, eqGroup.eqList[i]));
                }
                eqGroup.currEQIndex = 0;
            }
        }

        public void UpdateFreqRespAndInitGraphic()
        {
            this.UpdateFreqResp();
            if (this.eqGraphic != null)
            {
                eqGraphic.InitNormal();
                eqGraphic.InitThumbnail();
                eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());
            }    
        }

        /// <summary>
        /// Sets bypass through isBypassParam, then recomputes the combined response, redraws the
        /// curve and notifies observers. It sends no band changes on effectorEvent.
        /// </summary>
        public void UpdateEQByPass(bool isPass_)
        {
            isSecondaryModuleActivated = false;
            eqGroup.isBypassParam = isPass_;
            UpdateFreqResp();
            eqGraphic.UpdateFreqRespCurve();
            eventBus.NotifyObserver(new EQGraphicNeedToBeUpdatedArgs());
        }

        /// <summary>
        /// Handler for data-parameter changes; it passes the event unchanged to the device bus when
        /// one exists.
        /// </summary>
        protected virtual void OnParamChanged(object sender, DataParamChangedArgs e) {
            if (effectorEvent != null) {
                effectorEvent.NotifyObserver(e);
            }
        }

        /// <summary>
        /// A bypassed group contributes nothing, so the result is cleared instead of copied.
        /// </summary>
        protected static void EQGroupFreqResp(FreqResp result, EQGroup eqGroup) {
            if (eqGroup.isBypass) {
                result.Reset();
            }
            else {
                result.CopyFrom(eqGroup.freqResp);
            }
        }

        /// <summary>
        /// Four cases, leaving out any part that contributes nothing. For example, a bypassed group
        /// with a non-zero filter gives just the filter response, and an active group with a
        /// non-zero filter gives their sum.
        /// </summary>
        protected static void EQGroupAddFilterFreqResp(FreqResp result, EQGroup eqGroup, XPFilterBase filter) {
            if (filter.freqRespIsZero) {
                if (eqGroup.isBypass) {
                    result.Reset();
                }
                else {
                    result.CopyFrom(eqGroup.freqResp);
                }
            }
            else {
                if (eqGroup.isBypass) {
                    result.CopyFrom(filter.freqResp);
                }
                else {
                    result.Sum(eqGroup.freqResp, filter.freqResp);
                }
            }
        }

        /// <summary>
        /// Eight cases over three parts. Only the parts that contribute are copied or summed; for
        /// example, an active group with only the high-pass non-zero gives the group plus
        /// high-pass, and all three inactive or zero gives a reset.
        /// </summary>
        protected static void EQGroupAddHLPFilterFreqResp(FreqResp result, EQGroup eqGroup,
            XPFilterBase lowPass, XPFilterBase highPass) {
            if (lowPass.freqRespIsZero) {
                if (highPass.freqRespIsZero) {
                    if (eqGroup.isBypass) {
                        result.Reset();
                    }
                    else {
                        result.CopyFrom(eqGroup.freqResp);
                    }
                }
                else {
                    if (eqGroup.isBypass) {
                        result.CopyFrom(highPass.freqResp);
                    }
                    else {
                        result.Sum(eqGroup.freqResp, highPass.freqResp);
                    }
                }
            }
            else {
                if (highPass.freqRespIsZero) {
                    if (eqGroup.isBypass) {
                        result.CopyFrom(lowPass.freqResp);
                    }
                    else {
                        result.Sum(eqGroup.freqResp, lowPass.freqResp);
                    }
                }
                else {
                    if (eqGroup.isBypass) {
                        result.Sum(highPass.freqResp, lowPass.freqResp);
                    }
                    else {
                        result.Sum(eqGroup.freqResp, highPass.freqResp, lowPass.freqResp);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as EQGroupAddHLPFilterFreqResp, but the first part is a tone-control
        /// filter, which is left out when its response is zero rather than when bypassed.
        /// </summary>
        protected static void ToneControlAddXPFilterFreqResp(FreqResp result, ToneControlFilter toneControlFilter,
            XPFilterBase lowPass, XPFilterBase highPass) {
            if (lowPass.freqRespIsZero) {
                if (highPass.freqRespIsZero) {
                    if (toneControlFilter.freqRespIsZero) {
                        result.Reset();
                    }
                    else {
                        result.CopyFrom(toneControlFilter.freqResp);
                    }
                }
                else {
                    if (toneControlFilter.freqRespIsZero) {
                        result.CopyFrom(highPass.freqResp);
                    }
                    else {
                        result.Sum(toneControlFilter.freqResp, highPass.freqResp);
                    }
                }
            }
            else {
                if (highPass.freqRespIsZero) {
                    if (toneControlFilter.freqRespIsZero) {
                        result.CopyFrom(lowPass.freqResp);
                    }
                    else {
                        result.Sum(toneControlFilter.freqResp, lowPass.freqResp);
                    }
                }
                else {
                    if (toneControlFilter.freqRespIsZero) {
                        result.Sum(highPass.freqResp, lowPass.freqResp);
                    }
                    else {
                        result.Sum(toneControlFilter.freqResp, highPass.freqResp, lowPass.freqResp);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared by all modules, taken once from the Config singleton when the type is first used.
        /// </summary>
        protected static Localization localization = Config.GetInstance().localization;
    }

    /// <summary>
    /// Adds an abstract work mode and selection that every music module must provide.
    /// </summary>
    public abstract class MusicModuleBase : ModuleBase {
        public MusicModuleBase(byte index, EventBus effectorEvent_) : base(index, effectorEvent_) {
        }

        public abstract WorkMode workMode { get; set; }
        public abstract WorkSelect workSelect { get; set; }
    }
}
