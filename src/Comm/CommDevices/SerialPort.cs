/*
 * Wraps a System.IO.Ports.SerialPort as a CommDevice. It opens, closes and writes the port and
 * hands each received chunk to the base class through AppendRecvData. Incoming data normally
 * arrives through the DataReceived event wired in the constructor; under Mono a background thread
 * calls the same handler every 5 ms instead. Settings start at COM1, 57600 baud, 8 data bits, one
 * stop bit and no parity. Errors in open, close, send and receive are logged and swallowed, so
 * callers only see the bool returned by Open.
 */
#region Using
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections.Generic;

using GARDENIA.Comm;
using GARDENIA.Tools;
using GARDENIA.Properties;
using GARDENIA.Effectors;
using GARDENIA.Core;
#endregion

namespace GARDENIA.Comm.CommDevices
{
    class SerialPort : CommDevice
    {
        #region 成员变量
        private System.IO.Ports.SerialPort sp = new System.IO.Ports.SerialPort();
        #endregion

        // ctor
        public SerialPort(
            CommProtocolDetector detector_, List<byte> recvBuffer_
            ) : base(detector_, recvBuffer_)
        {
            // Subscribed once here; Open and Close leave the handler alone, so a reopened port
            // still delivers data.
            sp.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);

            // These static readonly fields are initialized before any instance constructor runs,
            // so the defaults declared at the end of the class are already set here.
            sp.PortName = defPortName;
            sp.BaudRate = baudRate;
            sp.DataBits = dataBits;
            sp.StopBits = stopBits;
            sp.Parity = parity;
            sp.WriteTimeout = CommDevice.writeTimeout;
        }

        #region 属性

        public override string connectionInfo
        {
            get { return this.portName; }
        }

        public string portName
        {
            get
            {
                return this.sp.PortName;
            }
            set
            {
                // A name assigned while the port is open is dropped without notice, so close the
                // port, set the name, then call Open.
                if (!this.sp.IsOpen)
                {
                    this.sp.PortName = value;
                }
            }
        }
        #endregion

        #region 接收数据线程
        private void serialPort_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            System.IO.Ports.SerialPort sp_ = (System.IO.Ports.SerialPort)sender;
            
            try
            {
                // The Mono poll passes null event args, so only the sender and the port state are
                // used here, and nothing is read once the port has been closed.
                if (IsOpen &&
                    sp_.BytesToRead > 0)
                {
                    Recv();
                }
            }
            catch (Exception exp)
            {
                LogHelper.WriteDebug("SerialPort.serialPort_DataReceived()... Exception: ", exp);
            }
        }
        #endregion

        private void PollReceive()
        {
            while (IsOpen)
            {
                serialPort_DataReceived(sp, null);
                System.Threading.Thread.Sleep(5);
            }
        }

        #region 重载的虚方法
        public bool IsOpen
        {
            get { return this.sp.IsOpen; }
        }
        private int RecvBufferCount
        {
            get { return this.sp.BytesToRead; }
        }

        #region Recv
        public void Recv()
        {
            int buflen = this.RecvBufferCount;
            if (buflen > 0)
            {
                LogHelper.WriteDebug("SerialPort.Recv()... Receive Data (Length: {0})", buflen);

                byte[] buffer = new byte[buflen];

                // Read may return fewer bytes than BytesToRead reported, so the buffer is cut to
                // the count actually read. For example, 10 reported and 7 read leaves a 7-byte
                // array for AppendRecvData.
                Array.Resize(ref buffer, sp.Read(buffer, 0, buflen));

                LogHelper.WriteDebug("SerialPort.Recv(). Data Received OK : {0}", Utils.ByteArrayToHexStr(buffer, " "));

                this.AppendRecvData(buffer);
            }
        }
        #endregion

        #region Open / Close
        public override bool Open()
        {
            // Open on an already open port counts as success and returns before the Mono branch,
            // so no second poll thread is started.
            if (this.IsOpen) { return true; }

            try
            {
                LogHelper.WriteDebug("SerialPort.Open()... Open Port: \"{0}\"", sp.PortName);
                sp.Open();
                LogHelper.WriteDebug("SerialPort.Open(). Open Port: \"{0}\" OK.", sp.PortName);
                // Mono never raises DataReceived, so there a reader thread polls the port.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // This is a background thread, so it does not keep the process alive. It
                    // leaves its loop at the first check after Close makes IsOpen false.
                    new System.Threading.Thread(PollReceive) { IsBackground = true }.Start();
                }

                return true;
            }
            catch (Exception exp)
            {
                LogHelper.WriteDebug("SerialPort.Open()... Exception: ", exp);
            }

            return false;
        }

        public override void Close()
        {
            if (this.IsOpen)
            {
                try
                {
                    LogHelper.WriteDebug("SerialPort.Close()...");
                    sp.Close();
                    LogHelper.WriteDebug("SerialPort.Close(). OK");
                }
                catch (Exception exp)
                {
                    LogHelper.WriteDebug("SerialPort.Close()... Exception: ", exp);
                }
            }
        }
        #endregion

        #region Send
        protected override void Send(byte[] data)
        {
            // Data sent while the port is closed is dropped silently, and a write that throws, for
            // example on WriteTimeout, is only logged.
            if (this.IsOpen == false) { return; }

            try
            {
                LogHelper.WriteDebug("SerialPort.Send()... Send Data : {0}", Utils.ByteArrayToHexStr(data, " "));
                sp.Write(data, 0, data.Length);
                LogHelper.WriteDebug("SerialPort.Send(). Send Data (Length: {0}) OK.", data.Length);
            }
            catch (Exception exp)
            {
                LogHelper.WriteDebug("SerialPort.Send().... Exception: ", exp);
            }
        }
        #endregion
        #endregion

        public static string[] GetValidPorts()
        {
            string[] portsAll = System.IO.Ports.SerialPort.GetPortNames();
            List<string> portsValid = new List<string>();

            System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort();

            foreach (string pa in portsAll)
            {
                port.PortName = pa;

                try
                {
                    // A port counts as valid only if it can be opened and closed right now; a port
                    // held by another program fails Open and is left out.
                    port.Open();
                    port.Close();

                    portsValid.Add(pa);
                }
                catch (Exception )
                {
                }
            }

            return portsValid.ToArray();
        }

        public static string[] GetOrderedPortName(string lastPort)
        {
            return GetValidPorts();
        }

        // 默认串口通信参数
        private static readonly string defPortName = "COM1";

        private static readonly int baudRate = 57600;
        private static readonly int dataBits = 8;
        private static readonly StopBits stopBits = StopBits.One;
        private static readonly Parity parity = Parity.None;
    }
}
