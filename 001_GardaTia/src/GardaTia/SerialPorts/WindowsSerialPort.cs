/*
 * ISerialPort over System.IO.Ports.SerialPort, for Windows COM ports. The Abstractions enums
 * have the same values as the System.IO.Ports ones.
 */
using System.IO;
using GardaTia.SerialPorts.Abstractions;

namespace GardaTia.SerialPorts.WindowsSerialPort
{
    /// <summary>
    /// Each property reads and writes the wrapped SerialPort directly, with nothing copied or
    /// cached here. The values are whatever that object holds, including its port name and any
    /// settings made on it before it was passed in.
    /// </summary>
    public class WindowsSerialPort : ISerialPort
    {
        private readonly System.IO.Ports.SerialPort port;

        public WindowsSerialPort(System.IO.Ports.SerialPort serialPort)
        {
            port = serialPort;
        }

        public int BaudRate { get => port.BaudRate; set => port.BaudRate = value; }
        public int DataBits { get => port.DataBits; set => port.DataBits = value; }
        public Parity Parity { get => (Parity)port.Parity; set => port.Parity = (System.IO.Ports.Parity)value; }
        public StopBits StopBits { get => (StopBits)port.StopBits; set => port.StopBits = (System.IO.Ports.StopBits)value; }
        public Handshake Handshake { get => (Handshake)port.Handshake; set => port.Handshake = (System.IO.Ports.Handshake)value; }
        public bool DtrEnable { get => port.DtrEnable; set => port.DtrEnable = value; }
        public bool RtsEnable { get => port.RtsEnable; set => port.RtsEnable = value; }
        public int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
        public bool IsOpen { get => port.IsOpen; }
        public Stream BaseStream { get => port.BaseStream; }

        /// <summary>
        /// Open and Close go straight to SerialPort. Its BaseStream is only usable while the port
        /// is open; otherwise SerialPort throws InvalidOperationException.
        /// </summary>
        public void Open()
        {
            port.Open();
        }

        public void Close()
        {
            port.Close();
        }
    }
}
