using System.Collections.Generic;
using System.Threading;

namespace GARDENIA.Comm
{
    /// <summary>
    /// Says whether the bytes received so far hold a complete frame.
    /// </summary>
    public delegate bool CommProtocolDetector(List<byte> recvBuffer);

    public enum CmdType
    {
        Normal,
        ReadSystemStatus
    }

    /// <summary>
    /// A transport to the device. Received bytes are appended to the shared receive buffer, and
    /// SyncSend returns once the detector says a frame is complete or the wait ends.
    /// </summary>
    public abstract class CommDevice
    {
        public const int writeTimeout = 1000;

        private readonly CommProtocolDetector detector;
        private readonly List<byte> recvBuffer;
        private readonly AutoResetEvent frameReceived = new AutoResetEvent(false);

        protected CommDevice(CommProtocolDetector detector_, List<byte> recvBuffer_)
        {
            this.detector = detector_;
            this.recvBuffer = recvBuffer_;
        }

        public abstract string connectionInfo { get; }

        public abstract bool Open();

        public abstract void Close();

        protected abstract void Send(byte[] data);

        protected void AppendRecvData(byte[] data)
        {
            lock (recvBuffer)
            {
                recvBuffer.AddRange(data);
                if (detector == null || detector(recvBuffer))
                {
                    frameReceived.Set();
                }
            }
        }

        /// <summary>
        /// Clears the receive buffer, sends and waits; true when a complete frame came in time.
        /// </summary>
        public bool SyncSend(byte[] data, int waitTime)
        {
            lock (recvBuffer)
            {
                recvBuffer.Clear();
                frameReceived.Reset();
            }
            Send(data);
            return frameReceived.WaitOne(waitTime);
        }

        /// <summary>
        /// Waits for a complete frame without sending; true when one came in time.
        /// </summary>
        public bool WaitResponse(int waitTime)
        {
            return frameReceived.WaitOne(waitTime);
        }
    }
}
