// Example of the GardaTia library: connect to a reader on serial port 0, read its firmware version and serial number,
// run a contactless transaction and print what the callback gets; it ends when the reader is unplugged.
// On Linux GARDATIA_COM0=<tty> points serial port 0 at the reader (e.g. the stand-in's pty, see the README).
using System;
using System.Threading;
using GardaTia;

static class Program
{
    static readonly ManualResetEvent transactionDone = new ManualResetEvent(false), disconnected = new ManualResetEvent(false);

    static void OnEvent(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData card, EMV_Callback emv, RETURN_CODE rc, string ident)
    {
        if (state == DeviceState.DataSent || state == DeviceState.DataReceived || state == DeviceState.StreamSent || state == DeviceState.StreamReceived)
            return; // every frame written and read
        Console.WriteLine("callback: " + state + " " + rc + " " + ident);
        if (state == DeviceState.TransactionData && card != null)
        {
            // For the NEO2 the card data comes as the reader's frame, in Base64: header, command, status, length, TLV, CRC.
            byte[] frame = Convert.FromBase64String(card.Base64);
            byte[] tlv = new byte[frame[12] << 8 | frame[13]];
            Array.Copy(frame, 14, tlv, 0, tlv.Length);
            Console.WriteLine("  card data (status " + frame[11].ToString("X2") + "): " + Common.getHexStringFromBytes(tlv));
            foreach (var tag in Common.processTLVUnencrypted(tlv))
                Console.WriteLine("  tag " + tag.Key + " = " + tag.Value);
            transactionDone.Set();
        }
        if (state == DeviceState.TransactionFailed)
            transactionDone.Set();
        if (state == DeviceState.Disconnected)
            disconnected.Set();
    }

    static int Main()
    {
        IDT_Device.setCallback(OnEvent);
        if (!IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_NEO2, 0, 115200))
        {
            Console.WriteLine("cannot open serial port 0");
            return 1;
        }
        string fw = "", serial = "";
        RETURN_CODE rc = IDT_Device.SharedController.device_getFirmwareVersion(ref fw);
        Console.WriteLine("firmware version: " + fw + " (" + rc + ")");
        rc = IDT_Device.SharedController.config_getSerialNumber(ref serial);
        Console.WriteLine("serial number: " + serial + " (" + rc + ")");

        rc = IDT_Device.SharedController.ctls_startTransaction(1.00, 0, 2, 0, 30, null, false);
        Console.WriteLine("contactless transaction of 1.00: " + rc + "; tap a card");
        if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS || !transactionDone.WaitOne(35000))
            return 1;
        Console.WriteLine("unplug the reader to end");
        disconnected.WaitOne();
        return 0;
    }
}
