/*
 * USB HID transport of a MilaRexComm over the HidSharp package. Open starts a read thread that
 * joins the 64-byte input reports of one message (byte 0: 0x01 single, 0x02 first, 0x03 middle,
 * 0x04 last; 63 payload bytes each) and hands the message to comm.DataReceived. WriteUSB frames
 * outgoing data the same way. While pauseHID or pauseForFW is set the thread leaves the stream
 * to the caller that reads hidStream directly (directWrite, the firmware update).
 */
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace GardaTia.HID
{
    public class Tech_HIDDevice
    {
        /// <summary>Alternate HID modes of a reader; 0 (no member) means none.</summary>
        public enum HIDAlternate
        {
            ALTERNATE_SM_KB = 1,
            ALTERNATE_EPP_KB_MIMIC = 2,
        }
    }

    public class HIDDev
    {
        private const int REPORT_LENGTH = 64;
        private const int PAYLOAD_LENGTH = 63;

        private readonly MilaRexComm comm;
        private HidDevice device;
        private Thread readThread;

        public volatile HidStream hidStream;
        public volatile bool pauseHID;
        public volatile bool pauseForFW;

        public HIDDev(MilaRexComm comm)
        {
            this.comm = comm;
        }

        /// <summary>Device path of the opened HID device; it identifies the USB port the reader is on.</summary>
        public string USBPhysicalAddress { get; private set; }

        public bool isOpen { get => hidStream != null; }

        /// <summary>
        /// Opens the HID device and starts the read thread. commDevice is the host's companion
        /// device object of the comm; HidSharp needs only the HID device.
        /// </summary>
        public bool Open(HidDevice usbDeviceInfo, object commDevice)
        {
            if (usbDeviceInfo == null)
            {
                return false;
            }
            if (isOpen)
            {
                return true;
            }
            HidStream stream;
            if (!usbDeviceInfo.TryOpen(out stream))
            {
                return false;
            }
            stream.ReadTimeout = Timeout.Infinite;
            device = usbDeviceInfo;
            USBPhysicalAddress = usbDeviceInfo.DevicePath;
            hidStream = stream;
            readThread = new Thread(readLoop);
            readThread.IsBackground = true;
            readThread.Start(stream);
            return true;
        }

        public void Close()
        {
            HidStream stream = hidStream;
            hidStream = null;
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// True when the device talks through feature reports instead of 64-byte output reports
        /// (a reader in keyboard mode).
        /// </summary>
        public bool isKBFormat()
        {
            if (device == null)
            {
                return false;
            }
            return device.GetMaxOutputReportLength() < REPORT_LENGTH && device.GetMaxFeatureReportLength() > 0;
        }

        public bool WriteUSB(byte[] data)
        {
            HidStream stream = hidStream;
            if (stream == null || data == null || data.Length == 0)
            {
                return false;
            }
            int numReports = (data.Length + PAYLOAD_LENGTH - 1) / PAYLOAD_LENGTH;
            try
            {
                for (int i = 0; i < numReports; i++)
                {
                    byte[] report = new byte[REPORT_LENGTH];
                    if (numReports == 1)
                    {
                        report[0] = 0x01;
                    }
                    else if (i == 0)
                    {
                        report[0] = 0x02;
                    }
                    else if (i == numReports - 1)
                    {
                        report[0] = 0x04;
                    }
                    else
                    {
                        report[0] = 0x03;
                    }
                    int pos = i * PAYLOAD_LENGTH;
                    Array.Copy(data, pos, report, 1, Math.Min(PAYLOAD_LENGTH, data.Length - pos));
                    stream.Write(report);
                }
            }
            catch (Exception ex)
            {
                comm.DebugWriteLine("WriteUSB exception: " + ex.Message);
                return false;
            }
            return true;
        }

        private void readLoop(object owner)
        {
            HidStream stream = (HidStream)owner;
            MemoryStream message = new MemoryStream();
            while (hidStream == stream)
            {
                if (pauseHID || pauseForFW)
                {
                    Thread.Sleep(10);
                    continue;
                }
                byte[] report;
                try
                {
                    report = stream.Read();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    if (hidStream == stream)
                    {
                        comm.DebugWriteLine("HID read ended: " + ex.Message);
                        Close();
                    }
                    break;
                }
                if (report == null || report.Length < 2)
                {
                    continue;
                }
                message.Write(report, 1, Math.Min(PAYLOAD_LENGTH, report.Length - 1));
                if (report[0] == 0x02 || report[0] == 0x03)
                {
                    continue;
                }
                byte[] data = messageOf(message.ToArray());
                message.SetLength(0);
                if (data.Length > 0)
                {
                    comm.DataReceived(data);
                }
            }
        }

        /// <summary>
        /// Cuts the joined payload to the length its header gives (ViVOtech2 frame, or 02 len len ...
        /// frame); any other data loses the zero padding of its last report.
        /// </summary>
        private static byte[] messageOf(byte[] payload)
        {
            int len = payload.Length;
            if (len > 13 && payload[0] == 0x56 && payload[1] == 0x69)
            {
                int n = 16 + payload[12] * 256 + payload[13];
                if ((payload[8] == 0x33 || payload[8] == 0x34) && len > 14)
                {
                    n = 17 + payload[13] * 256 + payload[14];
                }
                len = Math.Min(n, len);
            }
            else if (len > 3 && payload[0] == 0x02)
            {
                len = Math.Min(payload[1] + payload[2] * 256 + 6, len);
            }
            else
            {
                while (len > 0 && payload[len - 1] == 0x00)
                {
                    len--;
                }
            }
            byte[] data = new byte[len];
            Array.Copy(payload, data, len);
            return data;
        }
    }
}
