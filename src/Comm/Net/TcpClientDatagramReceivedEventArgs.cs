using System;
using System.Net.Sockets;

namespace GARDENIA.Comm.Net
{
    /// <summary>
    /// Carries the underlying socket client together with one received chunk, copied so that its
    /// length equals the number of bytes read.
    /// </summary>
    public class TcpClientDatagramReceivedEventArgs<T> : EventArgs
    {
        public TcpClientDatagramReceivedEventArgs(TcpClient tcpClient, T datagram)
        {
            TcpClient = tcpClient;
            Datagram = datagram;
        }

        /// <summary>
        /// Gets the TcpClient.
        /// </summary>
        /// <value>The TcpClient.</value>
        public TcpClient TcpClient { get; private set; }

        /// <summary>
        /// Gets the datagram.
        /// </summary>
        /// <value>The datagram.</value>
        public T Datagram { get; private set; }
    }
}
