/*
 * Wraps a UDPClient as a CommDevice that talks to one remote endpoint. The constructor builds the
 * client and hooks its DatagramReceived event. Open binds the client to a local port chosen by the
 * operating system, and Close tears it down so the next Open builds a fresh one. UpdateRemoteEP
 * sets the address and port that both filter incoming datagrams and serve as the send target, so
 * it should run before Send. Accepted datagrams reach the base class through AppendRecvData.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GARDENIA.Tools;

namespace GARDENIA.Comm.CommDevices
{
    /// <summary>
    /// UDP communication device implement
    /// </summary>
    class UDPDevice : CommDevice
    {
        /// <summary>
        /// const: default remote ip
        /// </summary>
        public const string DEF_REMOTE_IPADDRESS = "0.0.0.0";
        /// <summary>
        ///  const : default remote port
        /// </summary>
        public const int DEF_REMOTE_PORT = 0;

        private GARDENIA.Comm.Net.UDPClient udpClient;
        private IPAddress remoteIpAddress;
        private int remotePort;
        /// <summary>
        /// Send target built by UpdateRemoteEP; it stays null until that call.
        /// </summary>
        private IPEndPoint remoteEndPoint;

        /// <summary>
        /// Get the device information
        /// </summary>
        public override string connectionInfo
        {
            get 
            {
                return string.Format("UDP {0}:{1}", remoteIpAddress.ToString(), remotePort);
            }
        }

        /// <summary>
        /// Construct 
        /// </summary>
        /// <param name="detector_"></param>
        /// <param name="recvBuffer_"></param>
        public UDPDevice(CommProtocolDetector detector_, List<byte> recvBuffer_)
            : base(detector_, recvBuffer_)  
        {
            Init();           
        }

        private void Init()
        {
            udpClient = new GARDENIA.Comm.Net.UDPClient();
            // The handler is wired here, before Open binds the socket and starts receiving.
            udpClient.DatagramReceived += udpClient_DatagramReceived;
            remoteIpAddress = IPAddress.Parse(UDPDevice.DEF_REMOTE_IPADDRESS);
            remotePort = DEF_REMOTE_PORT;
        }

        void udpClient_DatagramReceived(object sender, Net.UdpClientDatagramReceivedEventArgs<byte[]> e)
        {
            System.Diagnostics.Debug.Assert(e.remoteEndPoint != null);

            if (!e.remoteEndPoint.Address.Equals(remoteIpAddress) ||
                e.remoteEndPoint.Port != remotePort)
            {
                return;
            }

            byte[] dataGram = e.Datagram;
            // Null or empty datagrams are skipped and never appended.
            if (dataGram != null && dataGram.Length > 0)
            {
                LogHelper.WriteDebug("UDPDevice.Recv()... Receive Data (Length: {0})", dataGram.Length);
                AppendRecvData(dataGram);
                LogHelper.WriteDebug("UDPDevice.Recv(). Data Received OK : {0}", Core.Utils.ByteArrayToHexStr(dataGram, " "));
            }
        }

        /// <summary>
        /// Update remote endpoint
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public void UpdateRemoteEP(string ip, int port)
        {
            IPAddress ipAddr;
            if (IPAddress.TryParse(ip, out ipAddr))
            {
                this.remoteIpAddress = ipAddr;
            }

            this.remotePort = port;
            this.remoteEndPoint = new IPEndPoint(this.remoteIpAddress, this.remotePort);
        }

        private void InitClient()
        {
            LogHelper.WriteInfo("UDPDevice.InitClient()...port:{0}", Net.UDPClient.DefBindPort);
            // Close leaves udpClient null, so reopening needs a new client with the handler
            // subscribed again.
            if (udpClient == null)
            {
                udpClient = new GARDENIA.Comm.Net.UDPClient();
                udpClient.DatagramReceived += udpClient_DatagramReceived;
            }
            // DefBindPort is 0, so the operating system picks a free port; the next log line shows
            // the port actually bound.
            udpClient.Init(GARDENIA.Comm.Net.UDPClient.DefBindPort);
            LogHelper.WriteInfo("UDPDevice.InitClient()...Bind port:{0}", udpClient.bindPort);
        }


        /// <summary>
        /// Open device
        /// </summary>
        /// <returns></returns>
        public override bool Open()
        {
            try
            {
                LogHelper.WriteDebug("UDPDevice.Open()...");
                InitClient();
                return true;
            }
            catch (Exception ex)
            {
                // A bind failure is logged and reported as false instead of propagating.
                LogHelper.WriteDebug("UDPDevice.Open()... Exception: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Close device
        /// </summary>
        public override void Close()
        {
            if (udpClient != null)
            {
                LogHelper.WriteDebug("UDPDevice.Close()...");
                udpClient.Close();
                LogHelper.WriteDebug("UDPDevice.Close(). OK");

                // After Close, udpClient is null until Open builds a new one in InitClient.
                udpClient = null;
            }
            
        }

        /// <summary>
        /// Send data to device
        /// </summary>
        /// <param name="data"></param>
        protected override void Send(byte[] data)
        {
            try
            {
                LogHelper.WriteDebug("UDPDevice.Send()... Send Data : {0}", Core.Utils.ByteArrayToHexStr(data, " "));
                // After Close, udpClient is null and nothing is sent; socket exceptions are logged
                // and not rethrown.
                if (udpClient != null)
                {
                    udpClient.SyncSendData(remoteEndPoint, data);
                }
                LogHelper.WriteDebug("UDPDevice.Send(). Send Data (Length: {0}) OK.", data.Length);
            }
            catch (Exception ex)
            {
                Tools.LogHelper.WriteDebug("UDPDevice.Send().... Exception: ", ex);
            }
        }
    }
}
