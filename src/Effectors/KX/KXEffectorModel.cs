/*
 * Defines the KX effector model. KXEffectorModel creates one system module, one music module and
 * four output modules on the given event buses. It lists the modules for iteration and forwards
 * the mute and private flags to the modules that own them. CopyFrom copies module by module, and
 * InitFreqResp and InitEQGraphic run over the five non-system modules. Each parameter is addressed
 * by its module index plus an address within the module. The system module adds volume events on
 * the main bus, the music module holds a 10-band EQ with work mode and select, and each output
 * module holds a 7-band EQ, two filters and an output channel.
 */
using System;
using System.Drawing;
using GARDENIA.Comm;
using GARDENIA.Common;
using GARDENIA.Core;

namespace GARDENIA.Effectors.KX
{
    /// <summary>
    /// The KX effector: the system module, the music module and the four output modules. The
    /// modules report their changes on effectorEvent; the staging copy passes null for both buses.
    /// </summary>
    public class KXEffectorModel : EffectorModelBase
    {
        /// <summary>
        /// Each constant is both the module's moduleIndex and the first argument of every parameter
        /// the module creates. It is also the index attribute that KXDataStorage writes and then
        /// matches when reading.
        /// </summary>
        public const byte MusicModuleIndex = 0;
        public const byte MainModuleIndex = 1;
        public const byte Aux1ModuleIndex = 2;
        public const byte Aux2ModuleIndex = 3;
        public const byte SurModuleIndex = 4;

        public readonly KXMusicModule music;
        public readonly KXOutputModule main;
        public readonly KXOutputModule aux1;
        public readonly KXOutputModule aux2;
        public readonly KXOutputModule sur;

        public KXEffectorModel(EventBus effectorEvent, EventBus mainEvent)
        {
            // The system module takes its index from CommProtocolBase rather than from the
            // constants above, and it is the only module given the main bus.
            system = new KXSystemModule(CommProtocolBase.DefaultSystemModuleIndex, effectorEvent, mainEvent);
            music = new KXMusicModule(MusicModuleIndex, effectorEvent);
            main = new KXOutputModule(MainModuleIndex, effectorEvent, Color.FromArgb(3, 168, 243));
            aux1 = new KXOutputModule(Aux1ModuleIndex, effectorEvent, Color.FromArgb(139, 195, 74));
            aux2 = new KXOutputModule(Aux2ModuleIndex, effectorEvent, Color.FromArgb(255, 193, 7));
            sur = new KXOutputModule(SurModuleIndex, effectorEvent, Color.FromArgb(233, 30, 99));
            // This order, music first, is the order in which Effector2Buffer writes Module
            // elements. outputModules is the same list without music.
            nonSystemModules = new ModuleBase[] { music, main, aux1, aux2, sur };
            outputModules = new System.Collections.Generic.List<ModuleBase> { main, aux1, aux2, sur };
            // Must run after every module is assigned, because it walks nonSystemModules.
            InitTempModel();
        }

        public override bool mainOutputIsMute
        {
            get { return main.outputChannel.mute.value; }
            set { main.outputChannel.mute.value = value; }
        }

        public override bool aux1OutputIsMute
        {
            get { return aux1.outputChannel.mute.value; }
            set { aux1.outputChannel.mute.value = value; }
        }

        public override bool aux2OutputIsMute
        {
            get { return aux2.outputChannel.mute.value; }
            set { aux2.outputChannel.mute.value = value; }
        }

        public override bool surOutputIsMute
        {
            get { return sur.outputChannel.mute.value; }
            set { sur.outputChannel.mute.value = value; }
        }

        public override bool dataIsPrivate
        {
            get { return system.dataIsPrivate; }
            set { system.dataIsPrivate = value; }
        }

        public override void CopyFrom(EffectorModelBase other, bool isCopyAllSystem = false)
        {
            // The cast throws InvalidCastException when other is not a KX model. isCopyAllSystem
            // affects only the system module; the other five copy everything.
            KXEffectorModel kx = (KXEffectorModel)other;
            system.CopyFrom(kx.system, isCopyAllSystem);
            music.CopyFrom(kx.music);
            main.CopyFrom(kx.main);
            aux1.CopyFrom(kx.aux1);
            aux2.CopyFrom(kx.aux2);
            sur.CopyFrom(kx.sur);
        }

        public override byte[] Serialize(string model, bool isContainAllSystemData = false)
        {
            return KXDataStorage.Effector2Buffer(this, model, isContainAllSystemData);
        }

        /// <summary>
        /// Makes every module's response from its data.
        /// </summary>
        public override void InitTempModel()
        {
            // Builds only the frequency responses; InitEQGraphic is not called here.
            InitFreqResp();
        }

        protected override void InitFreqResp()
        {
            foreach (ModuleBase module in nonSystemModules)
            {
                module.InitFreqResp();
            }
        }

        protected override void InitEQGraphic()
        {
            foreach (ModuleBase module in nonSystemModules)
            {
                module.InitEQGraphic();
            }
        }
    }

    /// <summary>
    /// Tells the main bus when a volume or a maximum volume changes.
    /// </summary>
    public class KXSystemModule : SystemModuleBase
    {
        private readonly EventBus mainEvent;

        public KXSystemModule(byte index, EventBus effectorEvent_, EventBus mainEvent_)
            : base(index, effectorEvent_)
        {
            mainEvent = mainEvent_;
        }

        protected override void OnParamChanged(object sender, DataParamChangedArgs e)
        {
            base.OnParamChanged(sender, e);
            // Copies built without a main bus, such as parsed or staging models, still run the
            // base handling but send no volume events.
            if (mainEvent == null)
            {
                return;
            }
            // The two arrays are parallel: the parameter at position i raises the event at i. For
            // example, micVolume at position 4 raises MicVolumeChanged, and a parameter not in the
            // list raises nothing.
            ShortParam[] volumeParams = { musicMaxVolume, micMaxVolume, effectMaxVolume, musicVolume, micVolume, effectVolume };
            EventType[] volumeEvents = { EventType.MusicMaxVolumeChanged, EventType.MicMaxVolumeChanged, EventType.EffectMaxVolumeChanged,
                EventType.MusicVolumeChanged, EventType.MicVolumeChanged, EventType.EffectVolumeChanged };
            int index = Array.IndexOf(volumeParams, e.param);
            if (index >= 0)
            {
                mainEvent.NotifyObserver(new EventBusArgs(volumeEvents[index]));
            }
        }
    }

    public class KXMusicModule : MusicModuleBase
    {
        /// <summary>
        /// Ten EQ centre frequencies in Hz, one per band, shared by every music module through the
        /// static field.
        /// </summary>
        public static readonly double[] eqFreqs = { 31, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };
        private readonly EQGroup _eqGroup = new EQGroup(eqFreqs);
        public readonly ShortParam workModeParam;
        public readonly ShortParam workSelectParam;

        public KXMusicModule(byte index, EventBus effectorEvent_)
            : base(index, effectorEvent_)
        {
            _themeColor = Color.FromArgb(255, 152, 0);
            // Addresses 0x01 to 0x03 hold work mode, work select and EQ bypass, and every change
            // goes through OnParamChanged.
            workModeParam = new ShortParam(index, 0x01, 1, OnParamChanged);
            workSelectParam = new ShortParam(index, 0x02, 1, OnParamChanged);
            _eqGroup.BindingBypassParam(new BoolParam(index, 0x03, OnParamChanged));
        }

        public override EQGroup eqGroup
        {
            get { return _eqGroup; }
        }

        public override WorkMode workMode
        {
            get { return DataConverter.Short2WorkMode(workModeParam.v); }
            // The setter stores the enum's underlying number, and the getter maps the short back
            // through DataConverter.
            set { workModeParam.v = (short)value; }
        }

        public override WorkSelect workSelect
        {
            get { return DataConverter.Short2WorkSelect(workSelectParam.v); }
            set { workSelectParam.v = (short)value; }
        }

        /// <summary>
        /// The EQ group's own responses are built before UpdateFreqResp, which then combines them
        /// into this module's freqResp.
        /// </summary>
        public override void InitFreqResp()
        {
            CheckFreqResp();
            _eqGroup.InitFreqResp();
            UpdateFreqResp();
        }

        public override void UpdateFreqResp()
        {
            EQGroupFreqResp(freqResp, _eqGroup);
        }

        /// <summary>
        /// Defaults are set through initV, with both work parameters starting at 0.
        /// </summary>
        public override void ResetData()
        {
            _eqGroup.ResetData();
            workModeParam.initV = 0;
            workSelectParam.initV = 0;
        }

        public void CopyFrom(KXMusicModule other)
        {
            _eqGroup.CopyFrom(other._eqGroup);
            // Reads the source's current v but writes initV, so the source's present values become
            // this module's starting values.
            workModeParam.initV = other.workModeParam.v;
            workSelectParam.initV = other.workSelectParam.v;
            // The private flag is copied along with the data.
            _dataIsPrivate = other._dataIsPrivate;
        }
    }

    /// <summary>
    /// An output: EQ, high-pass and low-pass filters (addresses 0x01..0x06) and the channel's delay,
    /// mute and phase (0x07..0x09).
    /// </summary>
    public class KXOutputModule : ModuleBase
    {
        /// <summary>
        /// Seven EQ centre frequencies in Hz, shared by all output modules.
        /// </summary>
        public static readonly double[] eqFreqs = { 63, 160, 400, 1000, 2500, 6300, 16000 };
        /// <summary>
        /// The highest delay index, passed to OutputChannel as the limit of its delay parameter.
        /// </summary>
        public const short MaxDelayIndex = 1000;
        private readonly EQGroup _eqGroup = new EQGroup(eqFreqs);
        private readonly HighPassFilter _hpf;
        private readonly LowPassFilter _lpf;
        public readonly OutputChannel outputChannel;

        public KXOutputModule(byte index, EventBus effectorEvent_, Color themeColor)
            : base(index, effectorEvent_)
        {
            _themeColor = themeColor;
            // The high-pass filter starts at 0x01 and the low-pass filter at 0x04. The channel
            // starts at 0x07 and the EQ bypass sits at 0x0A, after the channel's three addresses.
            _hpf = new HighPassFilter(index, 0x01, OnParamChanged);
            _lpf = new LowPassFilter(index, 0x04, OnParamChanged);
            outputChannel = new OutputChannel(index, 0x07, MaxDelayIndex, OnParamChanged);
            _eqGroup.BindingBypassParam(new BoolParam(index, 0x0A, OnParamChanged));
        }

        public override EQGroup eqGroup
        {
            get { return _eqGroup; }
        }

        public override HighPassFilter hpf
        {
            get { return _hpf; }
        }

        public override LowPassFilter lpf
        {
            get { return _lpf; }
        }

        public override void InitFreqResp()
        {
            CheckFreqResp();
            _eqGroup.InitFreqResp();
            // Both filter responses are refreshed before UpdateFreqResp, so the combined curve
            // includes the EQ and both filters.
            _hpf.UpdateFreqResp();
            _lpf.UpdateFreqResp();
            UpdateFreqResp();
        }

        public override void UpdateFreqResp()
        {
            EQGroupAddHLPFilterFreqResp(freqResp, _eqGroup, _lpf, _hpf);
        }

        public override void ResetData()
        {
            _eqGroup.ResetData();
            _hpf.Reset();
            _lpf.Reset();
            outputChannel.delay.initV = 0;
            outputChannel.mute.initV = 0;
            // Phase resets to 1, while delay and mute reset to 0.
            outputChannel.phase.initV = 1;
        }

        public void CopyFrom(KXOutputModule other)
        {
            _eqGroup.CopyFrom(other._eqGroup);
            _hpf.CopyFrom(other._hpf);
            _lpf.CopyFrom(other._lpf);
            outputChannel.CopyFrom(other.outputChannel);
            _dataIsPrivate = other._dataIsPrivate;
        }
    }
}
