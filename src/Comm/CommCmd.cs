/*
 * Describes one outgoing command: the bytes to send, an identity the command queue uses to merge
 * repeats, a type, a small parameter, a wait time and two optional callbacks around sending.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

using GARDENIA.Comm.CommDevices;
using GARDENIA.Effectors;
using GARDENIA.Tools;
using GARDENIA.Core;

namespace GARDENIA.Comm
{
    public class CommCmd
    {
        /// <summary>
        /// 2 * 1024 = 2048, used when no wait time is passed.
        /// </summary>
        public const int defWaitTime = 2 * 1024;

        // Properties
        public byte[] cmd;
        /// <summary>
        /// Unlike these read-only fields, cmd can be reassigned, and CmdQueue.Push overwrites it on
        /// a queued command with the same identity.
        /// </summary>
        public readonly int identity;
        public readonly CmdType type;
        public readonly int commWaitTime;
        public readonly Int16 param;
        public readonly CommCmd.VoidCallback StartSendCmd;
        public readonly CommCmd.VoidCallback SendCmdComplete;

        // CTOR
        public CommCmd(byte[] cmd_, int identity_,
            CmdType type_ = CmdType.Normal, Int16 param_ = 0,
            int commWaitTime_ = CommCmd.defWaitTime,
            CommCmd.VoidCallback StartSendCmd_ = null, CommCmd.VoidCallback SendCmdComplete_ = null)
        {
            this.cmd = cmd_;

            this.identity = identity_;
            this.type = type_;
            this.param = param_;
            this.commWaitTime = commWaitTime_;
            this.StartSendCmd = StartSendCmd_;
            this.SendCmdComplete = SendCmdComplete_;
        }

        // Nested
        public delegate void VoidCallback();
    }
}
