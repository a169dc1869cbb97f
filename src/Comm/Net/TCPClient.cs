using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GARDENIA.Tools;

namespace GARDENIA.Comm.Net
{
    /// <summary>
    /// 客户端
    /// </summary>
    public class TCPClient : IDisposable
    {
        bool noDelay;
        int sendTimeout;
        TcpClient _client;
        byte[] recvBuffer;
        bool disposed;

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool Connected
        {
            get
            {
                // After Close or a disconnect, _client is null, so this reports false rather than
                // throwing.
                if (_client == null) return false;
                return _client.Client.Connected;
            }
        }

        /// <summary>
        /// Gets the remote address.
        /// </summary>
        /// <value>The address.</value>
        public IPAddress Address
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the remote port.
        /// </summary>
        /// <value>The port.</value>
        public int Port
        {
            get;
            private set;
        }

        /// <param name="noDelay_">true: disable the Nagle algorithm for send coalescing; otherwise, false</param>
        /// <param name="sendTimeout_">A Timeout in milliseconds to abort a send, if data is not sent successfully</param>
        public TCPClient(bool noDelay_ = false, int sendTimeout_ = 0)
        {
            noDelay = noDelay_;
            sendTimeout = sendTimeout_;
        }

        /// <summary>
        /// 异步连接到服务器
        /// </summary>
        /// <param name="remoteIPAddress">IP address of the remote end point ID.</param>
        /// <param name="remotePort">Port number of the remote end point ID.</param>
        public IAsyncResult Connect(IPAddress remoteIPAddress, int remotePort)
        {
            // Any earlier client, connected, pending, failed or dropped, is closed first.
            Close();
            _client = new TcpClient();
            _client.NoDelay = noDelay;
            // A value of 0, the default, means no send timeout.
            _client.SendTimeout = sendTimeout;
            Address = remoteIPAddress;
            Port = remotePort;
            // The TcpClient is passed as state, but the callback reads the _client field instead.
            // If Connect is called again before the callback runs, the callback works on the newer
            // client.
            return _client.BeginConnect(Address, Port, HandleTcpServerConnected, _client);
        }

        /// <summary>
        /// Closes the Client device connection.
        /// </summary>
        public void Close()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        /// <summary>
        /// asynchronous callback
        /// </summary>
        /// <param name="ar">asynchronous result of the connect operation</param>
        private void HandleTcpServerConnected(IAsyncResult ar)
        {
            try
            {
                // EndConnect throws when the connect fails. In that case only ConnectionRefused is
                // raised and no read is started.
                _client.EndConnect(ar);
                RaiseServerConnected();
            }
            catch (Exception)
            {
                RaiseServerRefused();
                return;
            }
            // The buffer is sized once from the socket's receive buffer size and is reused by
            // every later read, so each read overwrites the data of the one before it.
            recvBuffer = new byte[_client.ReceiveBufferSize];
            //开始从IP为remoteIP和端口为remotePort的TcpServer读取数据
            _client.GetStream().BeginRead(recvBuffer, 0, recvBuffer.Length, HandleDataReceived, recvBuffer);
        }

        /// <summary>
        /// 从TcpClient接受数据
        /// </summary>
        /// <param name="ar">Invokes when data receives</param>
        private void HandleDataReceived(IAsyncResult ar)
        {
            // When Close or Disconnected has already cleared _client, a pending read completes
            // here and is dropped without touching the stream; a socket that no longer reports
            // connected is closed as a disconnect.
            if (_client == null) return;
            if (!_client.Connected) { Disconnected(); return; }
            NetworkStream ns = _client.GetStream();

            int bytesRead = 0;
            try
            {
                // EndRead returns how many bytes were actually read, which can be fewer than the
                // buffer length. If it throws, the read loop ends as a disconnect.
                bytesRead = ns.EndRead(ar);//返回实际读取到的字节总数
            }
            catch (Exception ex)//操作系统关闭连接导致信息读取失败
            {
                LogHelper.WriteDebug("TCPClient.ReceiveCallback()...Exception: ", ex);
                Disconnected();
                return;
            }

            /*没有收到任何数据。一般情况下收到0字节表示连接已断开
             当出现网络不稳定、TCP超时等情况时也可能出现此情形。
             这是需要将其当作连接断开处理。否则该socket将变成一个死掉的连接，并消耗系统资源 */
            if (bytesRead == 0)
            {
                Disconnected();
                return;
            }

            // AsyncState is the same array as recvBuffer, because both BeginRead calls pass
            // recvBuffer as the state.
            byte[] receiveBuffer = (byte[])ar.AsyncState;

            //Send received information to a new byte array
            byte[] datagram = new byte[bytesRead];
            //只复制实际读取到的字节
            Buffer.BlockCopy(receiveBuffer, 0, datagram, 0, bytesRead);
            //发送当前连接信息RaisedEvent
            RaiseDataReceived(_client, datagram);

            try
            {
                //Next read operation(again)
                ns.BeginRead(recvBuffer, 0, recvBuffer.Length, HandleDataReceived, recvBuffer);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug("TCPClient.HandleDataReceived()...Exception: ", e);
            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        private void Disconnected()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
                RaiseServerDisconnected();
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="datagram">The data.</param>
        public void Send(byte[] datagram)
        {
            if (datagram == null) throw new ArgumentNullException("datagram");
            // A send while disconnected is dropped silently and raises no event. A null array
            // still throws first.
            if (!Connected) return;
            // Writes are started without waiting for earlier ones to finish. CompletedSend is
            // raised once for each write that completes.
            _client.GetStream().BeginWrite(datagram, 0, datagram.Length, SendDataEnd, _client);
        }

        /// <summary>
        /// Completes an asynchronous send.
        /// </summary>
        /// <param name="ar">asynchronous result</param>
        private void SendDataEnd(IAsyncResult ar)
        {
            try
            {
                TcpClient client = ar.AsyncState as TcpClient;
                // A write finishing after the client was closed raises no event and does not call
                // EndWrite.
                if (client == null || !client.Connected) return;
                client.GetStream().EndWrite(ar);
                RaiseCompletedSend();
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug("SendDataEnd()...Exception: ", e);
            }
        }

        /// <summary>
        /// Raised when [server connected].
        /// </summary>
        public event EventHandler ServerConnected;

        /// <summary>
        /// Raised when [connection refused].
        /// </summary>
        public event EventHandler ConnectionRefused;

        /// <summary>
        /// Raised when [server disconnected].
        /// </summary>
        public event EventHandler ServerDisconnected;

        /// <summary>
        /// RaisesServerConnected event.
        /// </summary>
        private void RaiseServerConnected()
        {
            if (ServerConnected != null)
                ServerConnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the server refused event.
        /// </summary>
        private void RaiseServerRefused()
        {
            if (ConnectionRefused != null)
                ConnectionRefused(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the server disconnected event.
        /// </summary>
        private void RaiseServerDisconnected()
        {
            if (ServerDisconnected != null)
                ServerDisconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when [data received].
        /// </summary>
        public event EventHandler<TcpClientDatagramReceivedEventArgs<byte[]>> DatagramReceived;

        private void RaiseDataReceived(TcpClient sender, byte[] datagram)
        {
            if (DatagramReceived != null)
                DatagramReceived(this, new TcpClientDatagramReceivedEventArgs<byte[]>(sender, datagram));
        }

        /// <summary>
        /// Raised when [completed send].
        /// </summary>
        public event EventHandler CompletedSend;

        private void RaiseCompletedSend()
        {
            if (CompletedSend != null)
                CompletedSend(this, EventArgs.Empty);
        }

        /// <summary>
        /// Releases the connection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        Close();
                    }
                    catch (SocketException)
                    {
                    }
                }
                disposed = true;
            }
        }
    }
}
