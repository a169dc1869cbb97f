/*
 * Base class for a device's effect model. Subclasses supply the mute flags, copying, serialization
 * and the system and processing modules, while this class offers shared helpers over them. Several
 * properties read straight from system, so a subclass must set system before those properties are
 * used. The frequency response and graphic EQ setup hooks run in a fixed order through
 * InitFreqRespAndEQGraphic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GARDENIA.Core;
using GARDENIA.Comm;
using GARDENIA.Misc;
using GARDENIA.XMLData;

namespace GARDENIA.Common
{
    public abstract class EffectorModelBase
    {
        public abstract bool mainOutputIsMute { get; set; }
        public abstract bool aux1OutputIsMute { get; set; }
        public abstract bool aux2OutputIsMute { get; set; }
        public abstract bool surOutputIsMute { get; set; }

        public abstract void CopyFrom(EffectorModelBase other, bool isCopyAllSystem = false);
        public abstract byte[] Serialize(string model, bool isContainAllSystemData = false);
        public abstract void InitTempModel();

        /// <summary>
        /// Set only by subclasses. The device-state properties below dereference it without a null
        /// check.
        /// </summary>
        public SystemModuleBase system { get; protected set; }
        public ModuleBase[] nonSystemModules { get; protected set; }
        /// <summary>
        /// The modules treated as one group by GetOtherModulesInTheGroup. It may be left null, in
        /// which case that method returns null.
        /// </summary>
        protected List<ModuleBase> outputModules { get; set; }

        public virtual string modelLabel
        {
            get { return "BelreLio"; }
        }

        public bool isSupportDataEncryption
        {
            get { return system.isSupportDataEncryption; }
        }

        /// <summary>
        /// By default this always reads false, and the setter ignores the value unless overridden.
        /// </summary>
        public virtual bool dataIsPrivate
        {
            get { return false; }
            set { }
        }

        public bool deviceIsActivated
        {
            get { return system.deviceIsActivated; }
        }

        public bool deviceKeyIsLocked
        {
            get { return system.isLockKeyboard.value; }
        }

        public bool isLockUserOperation
        {
            get { return system.isLockUserOperation; }
        }

        public EffectorModelBase()
        {
        }

        /// <summary>
        /// Calls ResetData on every non-system module in array order; the system module is not
        /// reset. nonSystemModules must be set first.
        /// </summary>
        public void ResetNonSystemModuleData()
        {
            Debug.Assert(null != nonSystemModules);

            foreach (ModuleBase mb in nonSystemModules)
            {
                mb.ResetData();
            }
        }

        /// <summary>
        /// 初始化频响
        /// </summary>
        protected virtual void InitFreqResp()
        {
        }

        /// <summary>
        /// 初始化EQGraphic
        /// </summary>
        protected virtual void InitEQGraphic()
        {
        }

        /// <summary>
        /// 初始化FreqResp和EQGraphic(每个效果器中频响和EQGraphic的初始化数据不一样)
        /// </summary>
        public void InitFreqRespAndEQGraphic()
        {
            // Frequency response is set up before the graphic EQ. Both steps do nothing unless
            // overridden.
            InitFreqResp();
            InitEQGraphic();
        }

        /// <summary>
        /// 通过一个Module获取同组内的其它Module
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public ModuleBase[] GetOtherModulesInTheGroup(ModuleBase module)
        {
            // Returns null, not an empty array, when there is no group or the module is not in it,
            // so callers must check for null.
            if (module == null || outputModules == null)
            {
                return null;
            }

            if (outputModules.Contains(module))
            {
                // Works on a copy, so outputModules itself is unchanged, and Remove drops only the
                // first occurrence. For example, the group {main, aux1, aux2} with aux1 gives
                // {main, aux2}.
                List<ModuleBase> others = new List<ModuleBase>(outputModules);
                others.Remove(module);

                return others.ToArray();
            }

            return null;
        }
    }
}
