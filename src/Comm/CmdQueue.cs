/*
 * Holds commands waiting to be sent and is shared between threads, so every access to the internal
 * queue takes a lock on it. Push wakes a sender through the EventWaitHandle given at construction.
 * A command whose identity is already queued is not added again: the queued entry takes the new
 * payload and keeps its place, so only the latest bytes for each identity go out. Pop returns
 * commands in arrival order and returns null when the queue is empty.
 */
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using GARDENIA.Comm.CommDevices;
using GARDENIA.Effectors;
using GARDENIA.Tools;
using GARDENIA.Core;

namespace GARDENIA.Comm
{
    class CmdQueue
    {
        private Queue<CommCmd> _cmds = new Queue<CommCmd>();

        /// <summary>
        /// Set after every Push, a merge included, so a waiting sender wakes even when the queue
        /// length did not change.
        /// </summary>
        private EventWaitHandle sendCmdEvent;

        public CmdQueue(EventWaitHandle eventWaitHandle)
        {
            this.sendCmdEvent = eventWaitHandle;
        }

        public bool isEmpty { get { return (this.count == 0); } }
        public bool isNotEmpty { get { return (this.count > 0); } }

        public bool IsContainNormalCmd()
        {
            lock (_cmds)
            {
                // count locks _cmds again, but Monitor locks are reentrant on the same thread, so
                // this does not block.
                if (isEmpty) { return false; }
                
                foreach (CommCmd cmd in _cmds)
                {
                    if (cmd.type == CmdType.Normal)
                    {
                        LogHelper.WriteInfo("The queue contains general commands.");
                        return true;
                    }
                }

                return false;
            }
        }

        public void Clear()
        {
            lock (_cmds)
            {
                this._cmds.Clear();
            }
        }

        public void Push(CommCmd cmd)
        {
            lock(_cmds)
            {
                bool isPush = true;
                // ToArray copies references, so writing cmd through the array changes the object
                // still held in the queue. For example, if identity 5 is queued with bytes A and
                // identity 5 is pushed with bytes B, one entry remains and it sends B with the
                // older entry's type, wait time and callbacks.
                CommCmd[] cmdArray = _cmds.ToArray();

                for (int i = 0; i < cmdArray.Length; i ++)
                {
                    if (cmdArray[i].identity == cmd.identity)
                    {
                        cmdArray[i].cmd = cmd.cmd;
                        isPush = false;
                    }
                }

                if (isPush)
                {
                    this._cmds.Enqueue(cmd);
                }
            }

            sendCmdEvent.Set();
        }

        public CommCmd Pop()
        {
            CommCmd cmd = null;

            lock (_cmds)
            {
                if(this.isNotEmpty)
                {
                    cmd = this._cmds.Dequeue();
                }
            }

            return cmd;
        }

        public int count
        {
            get
            {
                int c = 0;

                lock(_cmds)
                {
                    c = this._cmds.Count;
                }

                return c;
            }
        }
    }
}
