using System;
using System.Net;
using System.Net.Sockets;

namespace GARDENIA.Comm.Net
{
    /// <summary>
    /// UDP Client
    /// </summary>
    public class UDPClient : IDisposable
    {
        /// <summary>
        /// Constants: Binding port
        /// </summary>
        public const int DefBindPort = 0;
        
        /// <summary>
        /// Cleared by Close so that a receive callback completing after close returns without
        /// touching the socket.
        /// </summary>
        private bool _socketIsValid = false; 
        private UdpClient _client = null;  //This client will receive/send only one net endpoint datagram

        /// <summary>
        /// Construct UDP client 
        /// </summary>
        public UDPClient()
        {
            bindPort = 0;
        }

        /// <summary>
        /// get the port which is bound by this UDP socket
        /// </summary>
        public int bindPort { get; private set; }

        /// <summary>
        /// Init the client
        /// </summary>
        /// <param name="bindPort"></param>
        public void Init(int bindPort = DefBindPort)
        {
            // Port 0 lets the OS pick a free port, which is why the actual port is read back
            // below.
            _client = new UdpClient(bindPort);
            _socketIsValid = true;
            //
            // Get port for local end point
            //
            this.bindPort = ((IPEndPoint)_client.Client.LocalEndPoint).Port;
            _client.EnableBroadcast = true;
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
            // Starts the receive loop; each callback starts the next receive.
            _client.BeginReceive(new AsyncCallback(ReceiveCallback), _client);
 
        }

        /// <summary>
        /// Close UDP client
        /// </summary>
        public void Close()
        {
            _socketIsValid = false;
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }

            bindPort = 0;
        }

        //
        // on data arrived, raise the DatagramReceived event
        //
        private void ReceiveCallback(IAsyncResult iar)
        {
            if (!_socketIsValid)
            {
                return;
            }
            
            // Close sets _client to null, and a callback can race with it.
            if (_client == null || _client.Client == null)
            {
                return;
            }

            if (iar.IsCompleted)
            {
                IPEndPoint remoteEP = null;
                byte[] dataGram = null;
                try
                {
                    dataGram = _client.EndReceive(iar, ref remoteEP);
                }
                catch (Exception ex)
                {
                    Tools.LogHelper.WriteDebug("UDPClient.ReceiveCallback()...Exception: ", ex);
                    // A failed EndReceive drops only that datagram; the next receive is still
                    // posted below.
                }

                // Handlers run on the I/O callback thread, and the next receive is only posted
                // after they return.
                if (dataGram != null && remoteEP != null)
                {
                    RaiseDataReceived(remoteEP, dataGram);
                }

                try
                {
                    _client.BeginReceive(new AsyncCallback(ReceiveCallback), _client);
                }
                catch (Exception ex2)
                {
                    Tools.LogHelper.WriteDebug("UDPClient.ReceiveCallback()...Exception: ", ex2);
                }
            }
        }

        /// <summary>
        /// Sync send the datagram
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        /// <param name="datagram"></param>
        public void SyncSendData(IPEndPoint remoteEndPoint, byte[] datagram)
        {
            System.Diagnostics.Debug.Assert(remoteEndPoint != null &&
                datagram != null);
            if (_client != null)
            {
                _client.Send(datagram, datagram.Length, remoteEndPoint);
            }


        }

        /// <summary>
        /// Asynchronously send datagram
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        /// <param name="datagram"></param>
        public void SendData(IPEndPoint remoteEndPoint, byte[] datagram)
        {
            System.Diagnostics.Debug.Assert(remoteEndPoint != null &&
                datagram != null);
            if (_client != null)
            {
                _client.BeginSend(datagram, datagram.Length, remoteEndPoint, new AsyncCallback(SendCallback), _client);
            }
        }

        /// <summary>
        /// Asynchronously broadcast datagram
        /// </summary>
        /// <param name="port"></param>
        /// <param name="datagram"></param>
        public void Broadcast(int port, byte[] datagram)
        {
            System.Diagnostics.Debug.Assert(datagram != null);
            if (_client != null)
            {
                _client.BeginSend(datagram, datagram.Length, new IPEndPoint(IPAddress.Broadcast, port),
                    new AsyncCallback(SendCallback), _client);
            }
        }

        // Callback function for asynchronous "Send" operations.
        private void SendCallback(IAsyncResult iar)
        {
            try
            {
                UdpClient client = iar.AsyncState as UdpClient;
                if (client != null)
                {
                    client.EndSend(iar);
                    RaiseCompletedSend();
                }
            }
            catch (Exception ex)
            {
                Tools.LogHelper.WriteDebug("SendCallback()...Exception: ", ex);
            }
        }

        /// <summary>
        /// Raise when data arrived
        /// </summary>
        public event EventHandler<UdpClientDatagramReceivedEventArgs<byte[]>> DatagramReceived;
        /// <summary>
        /// Raised from the receive thread, not from the thread that called Init.
        /// </summary>
        private void RaiseDataReceived(IPEndPoint remoteEndPoint, byte[] datagram)
        {
            if (DatagramReceived != null)
            {
                DatagramReceived(this, new UdpClientDatagramReceivedEventArgs<byte[]>(remoteEndPoint, datagram));
            }
        }

        /// <summary>
        /// Raise when send completed
        /// </summary>
        public event EventHandler CompletedSend;
        private void RaiseCompletedSend()
        {
            if (CompletedSend != null)
            {
                CompletedSend(this, EventArgs.Empty);
            }
        }

        //
        // Dispose function
        //
        private bool disposed = false;

        /// <summary>
        /// Dispose function
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose closes the socket but does not reset _socketIsValid, unlike Close.
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_client != null)
                        {
                            _client.Close();
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }

                disposed = true;
            }
        }
    }

    /// <summary>
    /// UDP client received data event argument
    /// </summary>
    public class UdpClientDatagramReceivedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        /// <param name="datagram"></param>
        public UdpClientDatagramReceivedEventArgs(IPEndPoint remoteEndPoint, T datagram)
        {
            this.remoteEndPoint = remoteEndPoint;
            this.Datagram = datagram;
        }

        /// <summary>
        /// Remote UDP endpoint
        /// </summary>
        public IPEndPoint remoteEndPoint { get; private set; }

        /// <summary>
        /// Datagram received
        /// </summary>
        public T Datagram { get; private set; }
    }
}
