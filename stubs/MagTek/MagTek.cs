// Stand-in for the MagTek PIN pad libraries (MagTek.MTPPSCRA and IPADLib), not the maker's code: only
// the members 005_EFTPinPad calls. The pads it lists come from MAGTEK_DEVICES (comma-separated, e.g.
// "USB://MAGTEK/1"; empty = no pad); the PIN the customer "enters" comes from MAGTEK_PIN (default 1234).
// The PIN block is ISO 9564 format 0 of that PIN and the PAN, encrypted with TripleDES under a demo key.
using System;
using System.Linq;
using System.Security.Cryptography;

namespace MagTek.MTPPSCRA
{
    public struct PIN_DATA
    {
        public string EPB;
        public string KSN;
    }

    public class IPADInfoData
    {
        public string FWVersion = "STANDIN-1.0";
        public int PID = 0x30;
        public string Model = "IPAD STAND-IN";
    }

    public delegate void PinRequestCompleteHandler(string pinData);

    public class IPAD
    {
        // Demo base key of the stand-in; a real pad holds its key in secure hardware.
        private static readonly byte[] DemoKey = Enumerable.Range(0, 16).Select(i => (byte)(0x01 * i + 0x10)).ToArray();
        private static int ksnCounter;
        private string openPath;
        private string pan = "";

        public event PinRequestCompleteHandler onPinRequestComplete;

        public string getDeviceList()
        {
            return Environment.GetEnvironmentVariable("MAGTEK_DEVICES") ?? "";
        }

        public int openDevice(string path)
        {
            if (!getDeviceList().Split(',').Contains(path))
                return 1;
            openPath = path;
            return 0;
        }

        public bool isDeviceOpened() => openPath != null;

        public IPADInfoData getIPADInfoData() => new IPADInfoData();

        public void setPAN(string pan) => this.pan = pan ?? "";

        public void requestPINSync(int timeout, int tone, byte minLen, byte maxLen, int prompt, int options, ref PIN_DATA data, ref int result)
        {
            var pin = Environment.GetEnvironmentVariable("MAGTEK_PIN") ?? "1234";
            if (openPath == null || pin.Length < minLen || pin.Length > maxLen)
            {
                result = 1;
                return;
            }
            var pinField = ("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F');
            var digits = new string(pan.Where(char.IsDigit).ToArray());
            var panField = "0000" + digits.Substring(Math.Max(0, digits.Length - 13)).PadLeft(13, '0').Substring(0, 12);
            var block = new byte[8];
            for (var i = 0; i < 8; i++)
                block[i] = (byte)(Convert.ToByte(pinField.Substring(2 * i, 2), 16) ^ Convert.ToByte(panField.Substring(2 * i, 2), 16));
            using (var des = TripleDES.Create())
            {
                des.Key = DemoKey;
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                data.EPB = Hex(des.CreateEncryptor().TransformFinalBlock(block, 0, 8));
            }
            data.KSN = "FFFF9876543210E" + (++ksnCounter).ToString("X5");
            result = 0;
            onPinRequestComplete?.Invoke(data.KSN + data.EPB);
        }

        public void endSession(int reason) { }

        public void clearBuffer() { }

        public void closeDevice() => openPath = null;

        private static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "");
    }
}

namespace IPADLib
{
    public class DeviceManager
    {
        public string FindIPAD() => (Environment.GetEnvironmentVariable("MAGTEK_DEVICES") ?? "").Split(',')[0];
    }

    public class IPAD
    {
        private string path;
        public string FWVersion => "STANDIN-1.0";
        public string Serial => "MT00000001";
        public string Product => "IPAD STAND-IN";
        public string Pid => "0030";

        public void Connect(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("no IPAD connected");
            this.path = path;
        }

        public void EndSession() { }

        public void Close() => path = null;
    }
}
