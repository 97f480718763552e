/*
 * The serial port as MilaRexComm holds it (MilaRexComm.myPort): the line settings, open/close
 * and the stream the read thread and Write use. LinuxSerialPort and WindowsSerialPort implement it.
 */
using System.IO;
using GardaTia.SerialPorts.Abstractions;

namespace GardaTia.SerialPorts
{
    public interface ISerialPort
    {
        int BaudRate { get; set; }
        int DataBits { get; set; }
        Parity Parity { get; set; }
        StopBits StopBits { get; set; }
        Handshake Handshake { get; set; }
        bool DtrEnable { get; set; }
        bool RtsEnable { get; set; }
        int ReadTimeout { get; set; }
        bool IsOpen { get; }
        Stream BaseStream { get; }
        void Open();
        void Close();
    }
}
