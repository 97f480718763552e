/*
 * Updates and configures a single card-reader device from the command line. MainSub reads
 * "-name:value" arguments and connects over USB, serial or IP. It then runs the requested steps in
 * a fixed order: start-mode switch, key injection, archive update, firmware files, configuration
 * file, finish-mode switch and log-file write. Progress from the device library reaches
 * MessageCallBack, which logs it through logMessage; logMessage feeds a shared StringBuilder and
 * the console. The static finalReturnCode holds each step's result and becomes the process exit
 * code. Main runs MainSub under a named mutex unless a target serial number is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using GardaTia;
using System.Linq;


namespace UpdateIDT_Core
{
    class Program
    {
        /// <summary>
        /// Starts as success and is overwritten by the key-injection, archive, firmware and
        /// configuration steps. Failed key-injection, archive and firmware steps return at once,
        /// but a failed configuration only stores its code here and the run goes on. The stored
        /// value is what MainSub returns at the end.
        /// </summary>
        private static RETURN_CODE finalReturnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        private static bool hasWarning = false;
        /// <summary>
        /// Base64 text that MainSub decodes and prints when the program gets no arguments. To
        /// change the usage text, replace the whole encoded value, because the string is never read
        /// as plain text.
        /// </summary>
        private static string helpFile = "VXNhZ2U6IGRvdG5ldCBVcGRhdGVJRFRfQ29yZS5kbGwgWy1kZXZpY2U6PGRldmljZSB0eXBlPiBbLWludGVyZmFjZTo8dHlwZT4gIFstcG9ydDo8Q09NIG9yIElQIEFERFJFU1M+IFstYmF1ZDo8YmF1ZCByYXRlPl1dXV0gWy10YXJnZXRTTjo8c2VyaWFsX251bWJlcj5dIFstc2lsZW50XSBbLWxvZzo8bG9nIGZpbGU+XSBbLWFyY2hpdmU6PC56aXAgZmlsZW5hbWU+XSBbLXJraTo8dHlwZT4gWy1ya2lVUkw6PHVsPl0gWy1LZXlOYW1lOjxuYW1lPl1dIFstY29uZmlnOjxmaWxlbmFtZT4gWy1jb25maWdUeXBlOjx0eXBlXSBbLWNvbmZpZ0ZXTWF0Y2hdXSBbLWZ3TmFtZTo8ZmlsZW5hbWU+IFstZndUeXBlOjxmaXJtd2FyZSB0eXBlXV0gWy1zdGFydDo8bW9kZT5dIFstZmluaXNoOjxtb2RlPl0gCgogLWRldmljZTo8ZGV2aWNlIHR5cGU+ICBWYWxpZCB2YWx1ZXMgMCAtIDI2IAogICAgICBTcGVjaWZpZXMgdGhlIGRldmljZSB0eXBlIHRoZSBhcHBsaWNhdGlvbiBpcyBleHBlY3RlZCB0byBjb25uZWN0IHRvLgogICAgICBJZiBub3QgcHJvdmlkZWQsIHdpbGwgYXR0ZW1wdCB0byBhdXRvLWRldGVjdCBVU0IgZGV2aWNlCiAgICAgIAogICAgICAgMD1JRFRfREVWSUNFX0JUUEFZLAogICAgICAgMT1JRFRfREVWSUNFX0JUTUFHLAogICAgICAgMj1JRFRfREVWSUNFX1VOSVBBWSwKICAgICAgIDM9SURUX0RFVklDRV9VTklQQVlJX1YsCiAgICAgICA0PUlEVF9ERVZJQ0VfVU5JTUFHLAogICAgICAgNT1JRFRfREVWSUNFX1NQRUNUUlVNX1BSTywKICAgICAgIDY9SURUX0RFVklDRV9NSU5JU01BUlRJSSwKICAgICAgIDc9SURUX0RFVklDRV9BVUdVU1RBLAogICAgICAgOD1JRFRfREVWSUNFX0FVR1VTVEFfS0IsCiAgICAgICA5PUlEVF9ERVZJQ0VfS0lPU0tJSUksCiAgICAgIDEwPUlEVF9ERVZJQ0VfQ00xMDAsCiAgICAgIDExPUlEVF9ERVZJQ0VfVkVOREksCiAgICAgIDEyPUlEVF9ERVZJQ0VfTDEwMCwKICAgICAgMTM9SURUX0RFVklDRV9WRU5ESUlJLAogICAgICAxND1JRFRfREVWSUNFX1ZQMzMwMCwKICAgICAgMTU9SURUX0RFVklDRV9WUDg4MDAsCiAgICAgIDE2PUlEVF9ERVZJQ0VfU0VDVVJFTUFHLAogICAgICAxNz1JRFRfREVWSUNFX0JUUEFZX01JTkksCiAgICAgIDE4PUlEVF9ERVZJQ0VfSzEwMCwKICAgICAgMTk9SURUX0RFVklDRV9ORU8yLAogICAgICAyMD1JRFRfREVWSUNFX1RNUywKICAgICAgMjE9SURUX0RFVklDRV9TRUNVUkVLRVksCiAgICAgIDIyPUlEVF9ERVZJQ0VfU1JFREtFWTIsCiAgICAgIDIzPUlEVF9ERVZJQ0VfUElQLAogICAgICAyND1JRFRfREVWSUNFX0lNQUcsCiAgICAgIDI1PUlEVF9ERVZJQ0VfVU5JTUFHX1BSTywKICAgICAgMjY9SURUX0RFVklDRV9MODAKCiAtdGFyZ2V0U046PHNlcmlhbF9udW1iZXI+CiAgICAgICBPbmx5IGFwcGx5IHVwZGF0ZSB0byBkZXZpY2Ugd2l0aCBzcGVjaWZpZWQgc2VyaWFsIG51bWJlcgoKIC1pbnRlcmZhY2U6PHR5cGU+ICBWYWxpZCB2YWx1ZXMgMCwgMQogICAgICBSZXF1aXJlZCBpZiBTZXJpYWwgQ29ubmVjdGlvbiBpcyBkZXNpcmVkCiAgICAgIERlZmF1bHQgdmFsdWU6IDAgKFVTQikKICAgICAgVGVsbHMgdGhlIGFwcGxpY2F0aW9uIHdoaWNoIGludGVyZmFjZSB0byBzZWFyY2ggZm9yIHRoZSBkZXZpY2Ugb24KIAogICAgIDAgPSBVU0IKICAgICAxID0gU2VyaWFsCiAgICAgMiA9IElQCiAgICAgMyA9IFRMUyBJUAoKIC1wb3J0OjxDT00gb3IgSVAgQUREUkVTUz4gIFZhbGlkIHZhbHVlcyAwLTk5IHdoZW4gQ09NLCBlbHNlICB4eHgueHh4Lnh4eC54eHggd2hlbiBJUAogICAgICBSZXF1aXJlZCBpZiBpbnRlcmZhY2U6MSwgMiBvciAzLiAgT3RoZXJ3aXNlIHdpbGwgc2VhcmNoIFVTQiBmb3IgZGV2aWNlCiAgICAgIERlZmF1bHQgVmFsdWU6IDAKICAgICAgVGVsbHMgdGhlIGFwcGxpY2F0aW9uIHdoYXQgQ09NIHBvcnQgdGhlIGRldmljZSBpcyBvbiwgb3Igd2hhdCBJUCBhZGRyZXNzIHRoZSBkZXZpY2UgaXMgbG9jYXRlZCBhdAogICAgICBXaGVuIC1wb3J0OjAsIGl0IHdpbGwgdXNlIHRoZSBmaXJzdCBmb3VuZCBDT00gcG9ydAoKIC1iYXVkOjxCYXVkIHJhdGU+ICBWYWxpZCB2YWx1ZXMgOTYwMCwxOTIwMCwzODQwMCwgNTc2MDAsIDExNTIwMAogICAgICBSZXF1aXJlZCBpZiBTZXJpYWwgQ29ubmVjdGlvbiBBTkQgZGV2aWNlIGJhdWQgaGFzIGNoYW5nZWQgZnJvbSBmYWN0b3J5IGRlZmF1bHQgYmF1ZCByYXRlCiAgICAgIERlZmF1bHQgVmFsdWU6IG5vbmUKICAgICAgV2hlbiBubyBiYXVkIHJhdGUgc3BlY2lmaWVkLCB3aWxsIHVzZSBkZXZpY2UgZGVmYXVsdCBiYXVkIHJhdGUKCiAtc2lsZW50CiAgICAgICBTdG9wcyBhbGwgbG9nZ2luZyB0byBjb25zb2xlIGR1cmluZyBwcm9ncmFtIGV4ZWN1dGlvbi4gIFRoaXMgY2FuIGJlIHdpdGggb3Igd2l0aG91dCBsb2cgZmlsZSBvcHRpb24uCgogLWxvZzo8bG9nIGZpbGU+ICBWYWxpZCB2YWx1ZSBhIHN0cmluZyBmaWxlbmFtZQogICAgICBSZXF1aXJlZCBpZiBzYXZpbmcgdGhlIGxvZ2dpbmcgZmlsZSBkZXNpcmVkCiAgICAgIEZpbGUgd2lsbCBiZSBzYXZlZCBpbnRvIExvZ3MgZm9sZGVyCgotYXJjaGl2ZTo8LnppcCBmaWxlbmFtZT4gICAgVmFsaWQgdmFsdWUgYSBzdHJpbmcgZmlsZW5hbWUKICAgICAgUmVxdWlyZWQgaWYgYXJjaGl2ZSB1cGRhdGUgaXMgcmVxdWVzdGVkCiAgICAgIFppcCBnaWxlIG11c3QgZXhpc3QgaW4gQXJjaGl2ZSBmb2xkZXIsIG9yIHRoaXMgY2FuIHNwZWNpZnkgZnVsbCBmaWxlIHBhdGgKCiAtcmtpOjx0eXBlPiAgIFZhbGlkIHZhbHVlcyAwLTUKICAgICAgUmVxdWlyZWQgaWYgUktJIHVwZGF0ZSBpcyByZXF1ZXN0ZWQKICAgICAgVGhpcyB3aWxsIGluaXRpYXRlIGFuIFJLSSB1cGRhdGUgd2l0aCBJRCBUZWNoIFNlcnZlcnMKICAgICAgVGhpcyBvbmx5IHdvcmtzIG9uIHByZS1hdXRob3JpemVkIGRldmljZXMgYWxsb3dlZCB0byBwZWZvcm0gUktJCiAKICAgICAwID0gU3ltbWV0cmljIERlbW8gdi4xCiAgICAgMSA9IFN5bW1ldHJpYyBQcm9kIHYuMQogICAgIDIgPSBTeW1tZXRyaWMgRGVtbyB2LjIKICAgICAzID0gU3ltbWV0cmljIFByb2Qgdi4yCiAgICAgNCA9IFBLSS1SS0kgRGVtbwogICAgIDUgPSBQS0ktUktJIFJlbGVhc2UKICAgICA2ID0gQXV0by1kZXRlY3QgLSBsb2FkcyB0aGUgZmlyc3QgYXZhaWxhYmxlIGtleQoKICAtcmtpVVJMOjxhZGRyZXNzPiAgQWx0ZXJuYXRlIFVSTCBhZGRyZXNzIHRvIGF0dGVtcHQgUktJIGZyb20gKGRldmVsb3BtZW50IHB1cnBvc2VzIG9ubHkpCiAgICAgRXhhbXBsZTogaHR0cDovL3N5bXRlc3QuaWR0ZWNod2ViLmNvbTo4NzMyL2FwaS9zcmtpL3Byb2Nlc3MKCiAgLUtleU5hbWU6PG5hbWU+IFJlcXVlc3RzIGEgc3BlY2lmaWMga2V5IHRvIGxvYWQgZHVyaW5nIFJLSQoKIC1md05hbWU6PGZpcm13YXJlIGZpbGUgbmFtZT4gICAgVmFsaWQgdmFsdWUgYSBzdHJpbmcgZmlsZW5hbWUKICAgICAgUmVxdWlyZWQgaWYgRlcgdXBkYXRlIGlzIHJlcXVlc3RlZAogICAgICBGaWxlIG11c3QgZXhpc3QgaW4gRmlybXdhcmUgZm9sZGVyLCBvciB0aGlzIGNhbiBzcGVjaWZ5IGZ1bGwgZmlsZSBwYXRoCiAgICAgIERlZmF1bHQgZmlyd2FyZSB0eXBlIGlzIEZpcm13YXJlIENQVQogICAgICBOT1RFOiAgTXVsdGlwbGUgaW5zdGFuY2VzIG9mIHRoaXMgcGFyYW1ldGVyIGNhbiBiZSB1c2VkIGZvciBtdWx0aXBsZSBmaXJtd2FyZSB1cGRhdGVzCgogLWZ3VHlwZTo8ZmlybXd3YXJlIHR5cGU+CiAgICAgIERlZmF1bHQgVmFsdWU6IDI1NSAgKEZpcm13YXJlIENQVSkKICAgICAgUmVxdWlyZWQgaWYgRlcgdXBkYXRlIGlzIHJlcXVlc3RlZCBhbmQgZmlybXdhcmUgdHlwZSBpcyBvdGhlciB0aGFuIEZpcm13YXJlIENQVQogICAgICBOT1RFOiBJZiBtdWx0aXBsZSBpbnN0YW5jZXMgb2YgLWZ3TmFtZSwgdGhlbiB0aGVyZSBtdXN0IGJlIG1hdGNoaW5nIG11bHRpcGxlIGluc3RhbmNlcyBvZiAtZndUeXBlCiAgICAgIAogICAgICAgIDA9Q29udGFjdCBLZXJuZWwgQ1RMMiwKICAgICAgICAxPUNvbnRhY3RsZXNzIEtlcm5lbCBQUFNFLAogICAgICAgIDI9Q29udGFjdGxlc3MgS2VybmVsIFZDUFMsCiAgICAgICAgMz1Db250YWN0bGVzcyBLZXJuZWwgTUNoaXAsCiAgICAgICAgND1Db250YWN0bGVzcyBLZXJuZWwgRFBhc3MsCiAgICAgICAgNT1Db250YWN0bGVzcyBLZXJuZWwgQW1leCwKICAgICAgICA2PUNvbnRhY3RsZXNzIEtlcm5lbCBJbnRlcmFjLAogICAgICAgIDc9Q29udGFjdGxlc3MgS2VybmVsIENVUCwKICAgICAgICA4PUNvbnRhY3RsZXNzIEtlcm5lbCBKQ0IsCiAgICAgICAgOT1Db250YWN0bGVzcyBLZXJuZWwgQXBwbGVQYXkgVkFTLAogICAgICAgMTA9Q29udGFjdGxlc3MgS2VybmVsIFNtYXJ0VGFwLAogICAgICAgMTE9S2VybmVsIFNDUlAsCiAgICAgICAxMj1BREYgU0RLLAogICAgICAgMTM9QURGIEFQUCwKICAgICAgIDE2PUZpcm13YXJlIDEwNTAgR1VJLAogICAgICAyNTM9RmlybXdhcmUgQm9vdGxvYWRlciBBLAogICAgICAyNTQ9RmlybXdhcmUgQm9vdGxvYWRlciBCLAogICAgICAyNTU9RmlybXdhcmUgQ1BVCiAgICAgIDI1Nj1aaXAgQXJjaGl2ZQoKLWNvbmZpZzo8VmlWT2NvbmZpZyBmaWxlIG5hbWU+ICAgIFZhbGlkIHZhbHVlIGEgc3RyaW5nIGZpbGVuYW1lCiAgICAgIFJlcXVpcmVkIGlmIFZpVk9jb25maWcgdXBkYXRlIGlzIHJlcXVlc3RlZAogICAgICBGaWxlIG11c3QgZXhpc3QgaW4gQ29uZmlndXJhaW9uIGZvbGRlciwgb3IgdGhpcyBjYW4gc3BlY2lmeSBmdWxsIGZpbGUgcGF0aAoKLWNvbmZpZ1R5cGU6PHR5cGU+ICBDb25maWd1cmF0aW9uIGZpbGUgdHlwZQogICAgIFZhbGlkIHZhbHVlcyBhcmUgMCAtIDMKICAgICAwID0gV3JpdGUgLSBIYXNoIE11c3QgVmFsaWRhdGUKICAgICAxID0gVmVyaWZ5CiAgICAgMiA9IFdyaXRlIGFuZCBJZ25vcmUgSGFzaAogICAgIDMgPSBXcml0ZSBhbmQgRml4IEhhc2gKICAgICBJZiBubyB2YWx1ZSBwcm92aWRlZCwgd2lsbCBleGVjdXRlIGFzICIwIiAtIFdyaXRlCgotY29uZmlnRldNYXRjaAogICAgIElmIHRoaXMgcGFyYW1ldGVyIGlzIGluY2x1ZGVkLCBpdCB3aWxsIHJlcXVpcmUgYSBGaXJtd2FyZSB2ZXJzaW9uIG1hdGNoIHdoZW4gY29uZmlndXJpbmcgZGV2aWNlCgotc3RhcnQ6PG1vZGU+ICBWYWxpZCB2YWx1ZSBhcmUgSElEIGFuZCBLQgogICAgICBPcHRpb25hbCB2YWx1ZQogICAgICBSZXF1ZXN0cyB0aGUgdXRpbGl0eSBwdXQgdGhlIGRldmljZSBpbnRvIHRoZSB0YXJnZXQgbW9kZSBiZWZvcmUgZXhlY3V0aW5nIHNjcmlwdHMuCiAgICAgIE9ubHkgdmFsaWQgb24gZGV2aWNlcyB0aGF0IGhhdmUgYm90aCBISUQgYW5kIEtCIG1vZGUKCi1maW5pc2g6PG1vZGU+ICBWYWxpZCB2YWx1ZSBhcmUgSElEIGFuZCBLQgogICAgICBPcHRpb25hbCB2YWx1ZQogICAgICBSZXF1ZXN0cyB0aGUgdXRpbGl0eSBwdXQgdGhlIGRldmljZSBpbnRvIHRoZSB0YXJnZXQgbW9kZSBhZnRlciBleGVjdXRpbmcgYWxsIHNjcmlwdHMuCiAgICAgIE9ubHkgdmFsaWQgb24gZGV2aWNlcyB0aGF0IGhhdmUgYm90aCBISUQgYW5kIEtCIG1vZGU=";

        /// <summary>
        /// Set at the start of MainSub to the folder of the running assembly, possibly moved up
        /// three levels. It is the base for the Archive, Firmware, Configuration and Logs
        /// subfolders that the steps look in first.
        /// </summary>
        static string currentDirectory = "";
        /// <summary>
        /// Set only by -configFWMatch and passed unchanged to device_sendConfiguration in the
        /// configuration step.
        /// </summary>
        static bool matchFW = false;

        /// <summary>
        /// Every logMessage call appends to this buffer with a timestamp, even when -silent is set.
        /// The buffer is written to disk only when -log was given and MainSub reaches its end, so
        /// any early return leaves no log file.
        /// </summary>
        static StringBuilder log = new StringBuilder();
        /// <summary>
        /// MainSub sets this in a first pass over the arguments, before the banner is logged, so
        /// -silent hides every logMessage console line. The help text and the single-instance
        /// message bypass logMessage and always print.
        /// </summary>
        static bool isSilent = false;

        /// <summary>
        /// Returns everything after the first colon, so "-fwName:C:\fw.bin" yields "C:\fw.bin". It
        /// returns null when there is no colon or the colon is the first character. A trailing
        /// colon such as "-port:" yields an empty string, not null, so it passes the callers' null
        /// checks.
        /// </summary>
        private static string getValueString(string str)
        {
            if (str == null || str.Length == 0) return null;
            int pos = str.IndexOf(":");

            if (pos > 0)
            {
                return str.Substring(pos+1);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Parses the text after the first colon as an int and uses -1 for a missing colon, an
        /// empty value or unparsable text. So "-baud:9600" gives 9600, while "-baud:fast" and
        /// "-device:" both give -1. Callers treat -1 as invalid or out of range.
        /// </summary>
        private static int getValueInt(string str)
        {
            if(str == null || str.Length == 0) return -1;
            int pos = str.IndexOf(":");
            if (pos > 0)
            {
                string val = str.Substring(pos + 1);
                int ret = -1;
                try
                {
                    // Convert.ToInt32 throws on non-numeric or out-of-range text such as
                    // "99999999999"; the catch turns both into -1.
                    ret = Convert.ToInt32(val);
                }
                catch (Exception exp)
                {
                    ret = -1;
                }
                return ret;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Local 24-hour time with milliseconds plus two spaces of padding, for example
        /// "14:05:09.123  ", used as the prefix of each buffered log line.
        /// </summary>
        public static String GetTimestamp()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff") + "  ";
        }

        /// <summary>
        /// The buffered copy is timestamped and the console copy is not. Console output is skipped
        /// when isSilent is set, but the buffer still records the line for the optional log file.
        /// </summary>
        public static void logMessage(string str)
        {
            if (log != null)
            {
                log.AppendLine(GetTimestamp() + str);
            }
            if (!isSilent)
            {
                Console.WriteLine(str);
            }
        }

        /// <summary>
        /// Registered with the device library at the start of MainSub and called by it during
        /// firmware, key-injection and configuration work. It only logs and never changes
        /// finalReturnCode, so the exit code comes solely from the return values MainSub checks.
        /// The ident text is used only in the key-injection branch.
        /// </summary>
        public static void MessageCallBack(IDT_DEVICE_Types type, DeviceState state, Byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string ident)
        {
            switch (state)
            {
                case DeviceState.FirmwareUpdate:
                    // Known progress codes get fixed messages; any other code reaching this switch
                    // is reported as an error by the default case.
                    switch (transactionResultCode)
                    {
                        case RETURN_CODE.RETURN_CODE_FW_STARTING_UPDATE:
                            logMessage(" Starting Firmware Update");
                            break;
                        case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                            logMessage(" Firmware Update Successful");
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_VENDIII)
                            {
                                logMessage("The device will now reboot and validate the firmware file.  This process may take up to 5 minutes. You may proceed once device is recognized");
                            }
                            break;
                        case RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE:
                            logMessage(" Applying Firmware Update....");
                            break;
                        case RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE:
                            logMessage(" Entering Bootloader Mode....");
                            break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_COMPLETE:
                            logMessage(" Multiple Firmware Update Sequence Complete");
                            break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_STARTING_NEXT:
                            logMessage(" Starting Next Firmware Update...");
                            break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_FAILED:
                            logMessage(" Multi Firmware Update process failed");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR:
                            logMessage("PID Mismatch in Manifest");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND:
                            logMessage("Script Not Found in Manifest");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS:
                            logMessage("Update From Archive In Process");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED:
                            logMessage("Update From Archive Started...");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS:
                            logMessage("Update From Archive Completed Successfully");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE:
                            logMessage("Update From Archive Completed With Failure");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_COULD_NOT_RETRIEVE_DEVICE_INFO:
                            logMessage("Update From Archive Problem Retrieving Device Info");
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE:
                            // An empty archive message is dropped; returning here has the same
                            // effect as break, because nothing follows the outer switch.
                            if (data == null || data.Length == 0)
                            {
                                return;
                            }
                            logMessage(Encoding.ASCII.GetString(data));
                            break;

                        case RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS:
                            // The short form has two bytes: the current block and the total. With
                            // four or more bytes, each count is a big-endian 16-bit value, so
                            // {0x01,0x02,0x03,0x04} gives block 258 of 772. Both forms read
                            // data[0] and data[1] first, so the payload must hold at least two
                            // bytes.
                            int curr = data[0];
                            int tot = data[1];
                            if (data.Length > 3)
                            {
                                curr = data[0] * 256 + data[1];
                                tot = data[2] * 256 + data[3];
                            }
                            string tStr = "";
                            // A fifth byte, when present, is the firmware type; it is turned into
                            // a label that prefixes the progress line.
                            if (data.Length > 4)
                            {
                                tStr = Common.FirmwareType((FIRMWARE_TYPE)(int)data[4]);
                            }
                            logMessage(tStr + ": Sent block " + curr + " of " + tot);
                            break;

                        case RETURN_CODE.RETURN_CODE_ERASING_SPI:
                            // The percentage is one byte, or a big-endian 16-bit value when the
                            // payload is exactly four bytes; {0x00,0x32,…} gives 50%.
                            int percent = data[0];
                            int devInd = data.Length > 1 ? data[1] : 0;
                            if (data.Length == 4)
                            {
                                percent = data[0] * 256 + data[1];
                                devInd = data[2];
                                int total = data[3];
                            }
                            logMessage(" Erasing SPI Flash: " + percent + "% complete");
                            break;

                        default:
                            // The code is shown as hex of its low 16 bits together with the
                            // library's error text for it.
                            logMessage("<ERROR>  Firmware Update Error Code: 0x" + string.Format("{0:X}", (ushort)transactionResultCode) + ": " + errorCode.getErrorString(transactionResultCode));
                            break;
                    }
                    break;

                case DeviceState.RKI:
                    // Each result code is compared in turn, so any code equal to one of these
                    // constants gets its message. After that, any text payload is logged as well.
                    if(transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_STARTING_RKI_UPDATE)
                    {
                        logMessage(" Staring RKI Process.  Please Wait....");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER)
                    {
                        logMessage("<ERROR> RKI Error: Could not retrieve serial number");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES)
                    {
                        logMessage("<ERROR>  RKI Error: Could not retrieve certificates");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_KEY_DEVICE_GROUP)
                    {
                        logMessage("<ERROR>  RKI Error: Could not retrieve key device group");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDI_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDI Failed");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_INVALID_RSA)
                    {
                        logMessage("<ERROR>  RKI Error: Invalid RSA");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDK Failed");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_SET_KEYS_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDK Set Keys Failed");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDV Failed");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_VERIFY_KEYS_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDV Verify Keys Failed");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS)
                    {
                        logMessage(" RKI Update Finished: Success");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS_MORE_KEYS_AVAILABLE)
                    {
                        logMessage("  RKI Update Finished:  More Keys Availble. Run RKI again.");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_ENDING_SECURE_TASK)
                    {
                        logMessage("<ERROR>  RKI Error: Could not end secure task mode");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_UNKNOWN_FAILURE)
                    {
                        logMessage("<ERROR>  RKI Error: Unknown Failure");
                    }

                    //for symmetric
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_REQUEST)
                    {
                        logMessage("<ERROR>  Failed on device key request, symmetric RKI.");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_RECEIVE_KEY)
                    {
                        logMessage("<ERROR>  Failed to get keys from the server, symmetric RKI.");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_SET)
                    {
                        logMessage("<ERROR>  Failed on device to set key, symmetric RKI.");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_VALIDATE_KEY)
                    {
                        logMessage("<ERROR>  Failed to validate key with server, symmetric RKI.");
                    }
                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_FAILURE)
                    {
                        logMessage("<ERROR>  RKI Failure.");
                    }
                    // Any text payload is logged after the status message, prefixed with the
                    // device ident, whether or not a status message matched.
                    if (data == null || data.Length == 0)
                    {
                        return;
                    }
                    logMessage(ident + Encoding.UTF8.GetString(data));
                    break;
                case DeviceState.ViVOconfig:
                    // Configuration progress arrives as UTF-8 text and is logged as is; this line
                    // reads data.Length, so it expects a non-null payload.
                    logMessage(Encoding.UTF8.GetString(data, 0, data.Length));
                    break;
            }


        }


        /// <summary>
        /// Returns the process exit code: 10 for help, a failed start-mode switch or an invalid
        /// finish mode, 4 for a bad argument, 1 when no device is found, and 89 for a missing
        /// configuration file. Otherwise it returns the library code of the step that failed or of
        /// the last step run. Steps run in a fixed order whatever the argument order.
        /// </summary>
        private static int MainSub(string[] args)
        {
            // Registered before any connection is made so that progress from every later library
            // call reaches MessageCallBack and the log.
            IDT_Device.setCallbackIP(MessageCallBack);
            currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The separator is inferred from the directory string itself: backslash if the path
            // contains one, otherwise forward slash. It is reused for every path built later.
            string slash = "/";
            if (currentDirectory.Contains("\\"))
            {
                slash = "\\";
            }
            // When the path contains "net6.0" in any case, three ".." segments are appended. For
            // example, ".../bin/Debug/net6.0" then resolves to the folder that holds bin, and the
            // data subfolders are looked up there.
            if(currentDirectory.ToUpper().Contains("NET6.0"))
            {
                currentDirectory = currentDirectory + slash + ".." + slash + ".." + slash + "..";
            }


            IDT_DEVICE_Types device = IDT_DEVICE_Types.IDT_DEVICE_NONE;
            DEVICE_INTERFACE_Types dev_interface = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB;
            FIRMWARE_TYPE type = FIRMWARE_TYPE.FIRMWARE_TYPE_UNKNOWN;
            String firm = null;
            String start = null;
            String stop = null;
            string logFile = null;
            string archive = null;

            String configFile = null;
            // Holds either a serial port number, parsed to int on the serial path, or an address
            // string passed to the IP connect call; "0" is the default when -port is not given.
            string sPort = "0";
            int baud = 0;
            Boolean useTls = false;
            // -1 means no key injection was requested; 0 to 5 pick a mode directly, and 6 is
            // resolved from the server's answer before injection.
            int rkiMode = -1;
            int vcMode = 0;
            string rkiKeyName = "";
            string targetSn = "";
            string targetConnStr = "";
            // Filled in parallel from -fwName and -fwType in argument order and paired by index in
            // the firmware loop. A file with no type at its index falls back to
            // FIRMWARE_TYPE_UNKNOWN there.
            List<string> updateFileList = new List<string>();
            List<FIRMWARE_TYPE> updateFileTypeList = new List<FIRMWARE_TYPE>();

            // With no arguments the usage text is printed and nothing else runs, not even the
            // banner or callback logging.
            if (args == null || args.Length == 0)
            {
                byte[] decodedByteArray = Common.B64ToByteArray(helpFile); //helpFile is a Base64 encoded string due to begin critical of all \ character
                Console.WriteLine(Common.byteToString(decodedByteArray, 0, decodedByteArray.Length));
                Console.WriteLine();
                return 10;
            }

            // Handled in its own pass so that silence applies to the banner logged just below,
            // whatever the position of -silent among the arguments.
            foreach (string s in args)
            {                
                if (s.ToUpper().Equals("-SILENT"))
                {
                    isSilent = true;
                }
            }

            string sdkVersion = IDT_Device.SDK_Version();
            string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            logMessage("Kestrel Device Configuration Utility");
            logMessage("SDK: " + sdkVersion + "  /  App: " + appVersion);


            // -log is read before the other options only to report it early; the file itself is
            // written near the end of MainSub from the buffered log.
            foreach (string s in args)
            {
                if (s.ToUpper().StartsWith("-LOG:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -log parameter.");
                        return 4;
                    }
                    logFile = val;
                    logMessage ("Log file set to " + logFile.ToString());
                }
            }


            // Each argument is tested against every option by a case-insensitive prefix, and the
            // first invalid value returns 4. A repeated option overwrites the earlier one, except
            // -fwName and -fwType, which accumulate. Unrecognised arguments are ignored. The colon
            // keeps prefixes apart, so "-configType:1" does not match "-CONFIG:" and "-rkiURL:x"
            // does not match "-RKI:".
            foreach (string s in args)
            {
                if (s.ToUpper().StartsWith("-DEVICE:"))
                {
                    int val = getValueInt(s);
                    if(val == -1)
                    {
                        logMessage ("Invalid -device parameter.");
                        return 4;
                    }
                    // Any non-negative integer is cast to a device type without a range check; on
                    // USB this value is replaced by auto-detection later.
                    device = (IDT_DEVICE_Types)val;
                    logMessage ("Device type set to " + ((IDT_DEVICE_Types)val).ToString());
                }

                if (s.ToUpper().StartsWith("-BAUD:"))
                {
                    int val = getValueInt(s);
                    // Only the five listed rates pass; unparsable text becomes -1 in getValueInt
                    // and falls into the default case.
                    switch (val)
                    {
                        case 9600:
                        case 19200:
                        case 38400:
                        case 57600:
                        case 115200:
                            break;
                        default:
                            logMessage ("Invalid -baud parameter.");
                            return 4;
                    }
                    baud = val;
                    logMessage ("Baud set to " + baud.ToString());
                }

                if (s.ToUpper().StartsWith("-PORT:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -port parameter.");
                        return 4;
                    }
                    sPort = val;
                    logMessage ("Port set to " + sPort);
                }

                if (s.ToUpper().StartsWith("-RKI:"))
                {
                    int val = getValueInt(s);
                    // Accepts 0 through 6, where 6 means the mode is chosen later from the
                    // server's list of keys available for the device.
                    if (val < 0 || val > 6)
                    {
                        logMessage ("Invalid -rki parameter.");
                        return 4;
                    }
                    rkiMode = val;
                    logMessage("RKI set to " + rkiMode.ToString());
                }

                if (s.ToUpper().StartsWith("-FWTYPE:"))
                {
                    int val = getValueInt(s);
                    // Three checks together leave -1 through 13, 16, and 253 through 255 as the
                    // only accepted values. For example, 17 fails the second check, 14 fails the
                    // third, and 256 fails the first.
                    if (val < -1 || val > 255)
                    {
                        logMessage ("Invalid -fwType parameter.");
                        return 4;
                    }
                    if(val < 253 && val > 16)
                    {
                        logMessage("Invalid -fwType parameter.");
                        return 4;
                    }
                    if (val == 14 || val == 15) 
                    {
                        logMessage("Invalid -fwType parameter.");
                        return 4;
                    }
                    // Appended in argument order, so the nth -fwType pairs with the nth -fwName
                    // regardless of how the two kinds of option interleave.
                    type = (FIRMWARE_TYPE)val;
                    updateFileTypeList.Add(type);
                    logMessage("Firmware type added: " + type.ToString());
                }

                if (s.ToUpper().StartsWith("-INTERFACE:"))
                {
                    int val = getValueInt(s);
                    // Values 0 to 2 map directly to USB, serial and IP; 3 is handled in the else
                    // branch below.
                    if (val < 0 || val > 3)
                    {
                        logMessage ("Invalid -interface parameter.");
                        return 4;
                    }
                    if (val == 0)
                        dev_interface = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB;
                    else if (val == 1)
                        dev_interface = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL;
                    else if (val == 2)
                        dev_interface = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP;
                    else
                    {
                        dev_interface = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP; //interface 3 is a proxy for IP with additional boolean to use SSL for a secure connection
                        useTls = true;
                    }
                    logMessage ("Interface type set to " + dev_interface.ToString());
                }

                if (s.ToUpper().StartsWith("-RKIURL:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -rkiURL parameter.");
                        return 4;
                    }
                    // Set on the library's static RKI_URL as soon as the argument is read, so it
                    // applies to any later key injection in this run.
                    IDT_Device.RKI_URL = val;
                    logMessage ("RKI Url changed to: " + val);
                }

                if (s.ToUpper().StartsWith("-KEYNAME:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage("Invalid -KeyName parameter.");
                        return 4;
                    }
                    rkiKeyName = val;
                    logMessage("RKI Key Name Specified: " + val);
                }

                if (s.ToUpper().StartsWith("-FWNAME:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -fwName parameter.");
                        return 4;
                    }
                    updateFileList.Add(val);
                    logMessage ("Firmware file added: " + val);
                }

                if (s.ToUpper().StartsWith("-START:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -start parameter.");
                        return 4;
                    }
                    // The mode is compared case-insensitively and stored in upper case, so the
                    // later Equals("KB") and Equals("HID") tests are exact matches.
                    if (!val.ToUpper().Equals("HID") && !val.ToUpper().Equals("KB"))
                    {
                        logMessage ("Invalid -start parameter.");
                        return 4;
                    }
                    start = val.ToUpper();

                }

                if (s.ToUpper().StartsWith("-FINISH:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -finish parameter.");
                        return 4;
                    }

                    if (!val.ToUpper().Equals("HID") && !val.ToUpper().Equals("KB"))
                    {
                        logMessage ("Invalid -finish parameter.");
                        return 4;
                    }
                    stop = val.ToUpper();
                }

                if (s.ToUpper().StartsWith("-ARCHIVE:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -archive parameter.");
                        return 4;
                    }
                    archive = val;
                    logMessage ("Archive file set to " + archive.ToString());
                }

                if (s.ToUpper().StartsWith("-CONFIG:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -config parameter.");
                        return 4;
                    }
                    configFile = val;
                    logMessage ("Configuration file set to " + configFile.ToString());
                }

                if (s.ToUpper().StartsWith("-TARGETSN:"))
                {
                    string val = getValueString(s);
                    if (val == null)
                    {
                        logMessage ("Invalid -targetSN parameter.");
                        return 4;
                    }
                    targetSn = val;
                    logMessage ("Target serial number set to " + targetSn.ToString());
                }

                if (s.ToUpper().StartsWith("-CONFIGTYPE:"))
                {
                    int val = getValueInt(s);
                    if (val < 0 || val > 3)
                    {
                        logMessage ("Invalid -configType parameter.");
                        return 4;
                    }
                    vcMode = val;
                    logMessage ("Configuration type set to " + vcMode.ToString());
                }

                // This option takes no value and is matched by prefix without a colon, so any
                // argument starting with "-configFWMatch" turns it on.
                if (s.ToUpper().StartsWith("-CONFIGFWMATCH"))
                {
                    matchFW = true;
                    logMessage ("Configuration match firmware set to TRUE");
                }
            }

            // On USB the library scans for a device and its detected type replaces any -device
            // value; serial and IP instead depend on the -device value given.
            if(dev_interface == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            { 
                Profile.checkUSB();
                device = IDT_Device.getDeviceType(null);
            }
            else
            {
                
                // Serial and IP connections cannot auto-detect, so a device type is required
                // before the connection is attempted.
                if (device == IDT_DEVICE_Types.IDT_DEVICE_NONE)
                {
                    logMessage("<ERROR> Device not specified.  Please provide -device parameter.");
                    return 4;
                }

                if (dev_interface == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                {
                    int p = 0;
                    try
                    {
                        // Convert.ToInt32 throws for non-numeric text, such as an address given
                        // with -interface:1, and the catch turns that into exit code 4.
                        p = Convert.ToInt32(sPort);
                    }
                    catch
                    {
                        logMessage ("<ERROR> Invalid Serial Port!");
                        return 4;
                    }
                    // A baud of 0 means -baud was not given, so the overload without a rate is
                    // used.
                    if (baud > 0)
                    {
                        if (!IDT_Device.useSerialPort(device, p, baud))
                        {
                            logMessage ("<ERROR> No Serial Device Found!");
                            return 1;
                        }
                    }
                    else
                    {
                        if (!IDT_Device.useSerialPort(device, p))
                        {
                            logMessage ("<ERROR> No Serial Device Found!");
                            return 1;
                        }
                    }
                }
                else
                {
                    // sPort is passed as the address together with the TLS flag from -interface:3.
                    // The device type and protocol are fixed here, so the -device value is used
                    // only for the earlier non-none check.
                    if (!IDT_Device.SharedController.ip_connectToSocket(sPort, useTls, 1, IDT_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG))
                    {
                        logMessage ("<ERROR> No IP Device Found!");
                        return 1;
                    }
                }
            }
            // The library's default connection for the device type and interface; it is replaced
            // below when a target serial number is given.
            MilaRexComm connection = Profile.getComm(device, dev_interface, "");

            // With -targetSN, the first entry in the connection list whose ident contains the
            // serial number is chosen, case-insensitively and as a substring. So "123" would also
            // match an ident containing "A1234". The list is locked while it is scanned.
            if (!string.IsNullOrEmpty(targetSn))
            {
                connection = null;
                if (Profile.connectionDict != null && Profile.connectionDict.Count > 0)
                {
                    lock (Profile.connectionDict)
                    {
                        foreach (MilaRexComm comm in Profile.connectionDict)
                        {
                            if (comm.ident != null && comm.ident.ToUpper().Contains(targetSn.ToUpper()))
                            {
                                connection = comm;
                                break;
                            }
                        }
                    }
                }

            }
            if (connection == null)
            {
                logMessage("<ERROR> No Communication Established.  Cannot locate device.");
                return 1;
            }

            logMessage ("Device Located.");
            // The ident of the chosen connection addresses this device in every later library
            // call; the mode-switch calls take it by ref and may rewrite it.
            targetConnStr = connection.ident;
            // some display infromation
            logMessage ("Device Type: " +  Profile.IDT_DEVICE_Names(connection.getDeviceType(), connection.getDeviceConnection(), ""));

            // Reused for each query below; each value is logged only when its call returns
            // success, so a failed query prints nothing.
            string deviceResp = null;

            if (IDT_Device.SharedController.device_getFirmwareVersion(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                logMessage ("Firmware Version: " + deviceResp);
            }
            if (IDT_Device.SharedController.device_getUsbBootLoader(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                logMessage ("USB Bootloader: " + deviceResp);
            }
            if (IDT_Device.SharedController.device_getRT1050FirmwareVersion(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                logMessage ("1050 Version: " + deviceResp);
            }
            if (IDT_Device.SharedController.config_getSerialNumber(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                logMessage("Serial Number: " + deviceResp);
            }

            // Mode switching applies only to USB. The current mode comes from connection.isKB on
            // the object found above, and a failed switch ends the run with code 10 before any
            // update step.
            if (start != null)
            {
                if (connection.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    if (start.Equals("KB"))
                    {
                        if (connection.isKB)
                        {
                            logMessage ("Device already in KB mode. No mode change necessary");
                        }
                        else
                        {
                            logMessage ("Switching into KB mode...");
                            RETURN_CODE r1 = IDT_Device.SharedController.msr_switchUSBInterfaceMode(true, ref targetConnStr);
                            if (r1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                logMessage ("Switching into KB mode successful");
                            }
                            else
                            {
                                logMessage ("<ERROR> Switching into KB mode failed. Error Code: 0x" + string.Format("{0:X}", (ushort)r1) + ": " + errorCode.getErrorString(r1));
                                return 10;
                            }
                        }

                    }
                    else if (start.Equals("HID"))
                    {
                        if (!connection.isKB)
                        {
                            logMessage ("Device already in HID mode. No mode change necessary");
                        }
                        else
                        {
                            logMessage ("Switching into HID mode...");
                            RETURN_CODE r1 = IDT_Device.SharedController.msr_switchUSBInterfaceMode(false, ref targetConnStr);
                            if (r1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                logMessage ("Switching into HID mode successful");
                            }
                            else
                            {
                                logMessage ("<ERROR> Switching into HID mode failed. Error Code: 0x" + string.Format("{0:X}", (ushort)r1) + ": " + errorCode.getErrorString(r1));
                                return 10;
                            }
                        }

                    }
                    else
                    {
                        logMessage ("<ERROR> Invalid -start parameter");
                        return 4;
                    }
                }
                else
                {
                    logMessage ("WARNING: -start parameter not valid on a device that is not connected through USB");
                }
            }
            if(rkiMode != -1)
            {
                // Auto mode asks the server which keys this device may load. The first dictionary
                // entry supplies the key name and type, and the type is mapped to a mode number. A
                // type not listed in the switch leaves rkiMode at 6, which the next test sends to
                // the PKI call with the demo flag off.
                if(rkiMode == 6)
                {
                    logMessage("Verifying with server RKI eligibility and type... " + rkiMode.ToString() + ".");
                    RKI_KEY_TYPE val = RKI_KEY_TYPE.RKI_KEY_TYPE_NONE;
                    string statusMsg = null;
                    Dictionary<string, RKI_KEY_TYPE> dict = null;
                    // A failed eligibility query returns its library code as the exit code, before
                    // any key is injected.
                    finalReturnCode = IDT_Device.SharedController.device_getAnyRKIStatus(false, ref statusMsg, ref dict, targetConnStr);
                    if (finalReturnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        string logMesg = "<RKI_ERROR> Server Validation Error: 0x" + string.Format("{0:X}", (ushort)finalReturnCode);
                        logMessage(logMesg);
                        return (int)finalReturnCode;
                    }
                    if (statusMsg != null && statusMsg.Length > 0)
                    {
                        logMessage(statusMsg);
                    }
                    if (dict != null && dict.Count > 0)
                    {
                        var item = dict.ElementAt(0);
                        rkiKeyName = item.Key;
                        val = item.Value;
                    }
                    // An empty or missing dictionary, or a key type of none, returns 33537 before
                    // any injection is attempted.
                    if(dict == null || dict.Count == 0 || val == RKI_KEY_TYPE.RKI_KEY_TYPE_NONE)
                    {
                        logMessage("No Key Available For This Device");
                        return 33537;
                    }
                    switch (val)
                    {
                        case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_A_PROD:
                            rkiMode = 1;
                            break;
                        case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_B_PROD:
                            rkiMode = 3;
                            break;
                        case RKI_KEY_TYPE.RKI_KEY_TYPE_PKI_PROD:
                            rkiMode = 5;
                            break;
                        case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_A_DEMO:
                            rkiMode = 0;
                            break;
                        case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_B_DEMO:
                            rkiMode = 2;
                            break;
                        case RKI_KEY_TYPE.RKI_KEY_TYPE_PKI_DEMO:
                            rkiMode = 4;
                            break;
                    }

                }
                // Modes 4 and 5 use the PKI call, with the demo flag true only for mode 4; this
                // call is addressed by connection.ident, while the symmetric call below uses
                // targetConnStr.
                if (rkiMode > 3)
                {
                    logMessage("Starting PKI-RKI Update Type " + rkiMode.ToString() + ".");
                    finalReturnCode = IDT_Device.SharedController.device_startRKI(rkiMode == 4, connection.ident, true, rkiKeyName);
                    if (finalReturnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        logMessage ("<RKI_SUCCESS> PKI-RKI Successful.");
                    }
                    else
                    {
                        logMessage ("<RKI_ERROR> PKI-RKI Fail Error Code: 0x" + string.Format("{0:X}", (ushort)finalReturnCode));
                        return (int)finalReturnCode;
                    }
                    
                }
                else
                {
                    logMessage("Starting RKI Update Type " + rkiMode.ToString() + ".");
                    // Modes 0 to 3 go to the symmetric call as an int. A failure here, as with
                    // PKI, returns at once, so no archive, firmware or configuration step runs.
                    finalReturnCode = IDT_Device.SharedController.device_StartRKI((int)rkiMode, targetConnStr, true, rkiKeyName);
                    if (finalReturnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        logMessage ("<RKI_SUCCESS> RKI Successful.");
                    }
                    else
                    {
                        logMessage ("<RKI_ERROR> RKI Fail Error Code: 0x" + string.Format("{0:X}", (ushort)finalReturnCode));
                        return (int)finalReturnCode;
                    }
                    
                }
            }

            if (!string.IsNullOrEmpty(archive) )
            {
                // The Archive subfolder is tried first and then the argument as a path of its own,
                // so "-archive:pkg.zip" and a full path both work.
                string archiveFilePath = currentDirectory + slash + "Archive" + slash + archive;
                logMessage(archiveFilePath);
                bool idtUpdateFilefound = false;
                idtUpdateFilefound = File.Exists(archiveFilePath);
                if (!idtUpdateFilefound)
                {
                    archiveFilePath = archive;
                    idtUpdateFilefound = File.Exists(archiveFilePath);
                }

                // A missing archive is only logged: the run continues to the firmware step and
                // finalReturnCode keeps its earlier value.
                if (!idtUpdateFilefound)
                {
                    logMessage("<ARCHIVE_ERROR> Archive Update Failed. Unable to locate " + archive + " in the Archive directory or specified path");
                }
                else
                {
                    byte[] data = File.ReadAllBytes(archiveFilePath);
                    // The whole zip is read into memory and handed to the library, which reports
                    // progress through the archive codes in MessageCallBack.
                    finalReturnCode = IDT_Device.SharedController.device_updateFirmwareFromZip(data, targetConnStr, true);
                    if (finalReturnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        logMessage("<ARCHIVE_SUCCESS> Archive Update Successful");
                    }
                    else
                    {
                        logMessage("<ARCHIVE_ERROR> Archive Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)finalReturnCode));
                        return (int)finalReturnCode;
                    }
                    
                }

            }

            if (updateFileList.Count > 0)
            {
                // Files are applied in argument order. A file that cannot be found is logged and
                // skipped, but a failed update returns its code at once, so the remaining files
                // are not attempted.
                for(int i = 0; i < updateFileList.Count; i++)
                {
                    
                    firm = updateFileList[i];
                    try
                    {
                        // When there are more files than types, the indexer throws and the file is
                        // sent as FIRMWARE_TYPE_UNKNOWN. For example, two -fwName and one -fwType
                        // give the second file the unknown type.
                        type = updateFileTypeList[i];
                    }
                    catch
                    {
                        type = FIRMWARE_TYPE.FIRMWARE_TYPE_UNKNOWN;
                    }
                    if (firm != null && firm.Length > 0)
                    {
                        string firmFile = currentDirectory + slash + "Firmware" + slash + firm;
                        logMessage(firmFile);
                        bool idtUpdateFilefound = false;
                        idtUpdateFilefound = File.Exists(firmFile);
                        if (!idtUpdateFilefound)
                        {
                            firmFile = firm;
                            idtUpdateFilefound = File.Exists(firmFile);
                        }

                        if (!idtUpdateFilefound)
                        {
                            logMessage("<FW_ERROR> FW Update Failed. Unable to locate " + firm + " in the Firmware directory or specified path");
                        }
                        else
                        {
                            // Types numbered 252 and above, which covers the accepted 253 to 255,
                            // go through the general firmware call. Lower numbers, including -1,
                            // go through the typed call.
                            if ((int)type >= 252)
                            {
                                logMessage("Firmware Update Starting");
                                byte[] data = File.ReadAllBytes(firmFile);
                                finalReturnCode = IDT_Device.SharedController.device_updateDeviceFirmware(data, targetConnStr, true);
                                if (finalReturnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                {
                                    logMessage("<FW_SUCCESS> Firmware Update Complete");
                                }
                                else
                                {
                                    logMessage("<FW_ERROR> Firmware Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)finalReturnCode));
                                    return (int)finalReturnCode;
                                }
                                
                            }
                            else
                            {
                                byte[] data = File.ReadAllBytes(firmFile);

                                finalReturnCode = IDT_Device.SharedController.device_updateFirmwareType(type, data, targetConnStr, 0, true, 0, 0);
                                if (finalReturnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                {
                                    logMessage("<FW_SUCCESS> Firmware Update Successful");
                                }
                                else
                                {
                                    logMessage("<FW_ERROR> Firmware Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)finalReturnCode));
                                    return (int)finalReturnCode;
                                }
                                
                            }
                        }
                    }
                }
                // Versions are read again after the whole list has run, so the log shows the state
                // after the last successful file.
                if (IDT_Device.SharedController.device_getFirmwareVersion(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    logMessage ("Final Firmware Version: " + deviceResp);
                }
                if (IDT_Device.SharedController.device_getUsbBootLoader(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    logMessage("Final USB Bootloader: " + deviceResp);
                }
                if (IDT_Device.SharedController.device_getRT1050FirmwareVersion(ref deviceResp, targetConnStr) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    logMessage("Final 1050 Version: " + deviceResp);
                }
                
            }


            if (configFile != null && configFile.Length > 0)
            {
                // Resolved like the archive: the Configuration subfolder first, then the argument
                // as a path of its own. Unlike the archive, a missing file ends the run with 89,
                // which skips the finish-mode switch and the log file.
                string configFilePath = currentDirectory + slash + "Configuration" + slash + configFile;
                bool vcFilefound = false;
                vcFilefound = File.Exists(configFilePath);
                if (!vcFilefound)
                {
                    configFilePath = configFile;
                    vcFilefound = File.Exists(configFilePath);
                }

                if (!vcFilefound)
                {
                    logMessage("Configuration failed. Unable to locate " + configFile + " in the Configuration directory or specified file path");
                    return 89;
                }
                else
                {
                    logMessage("Starting Configuration Process for " + configFile + ".");
                    
                    // vcMode was limited to 0 to 3 during parsing and is cast straight to the
                    // operation type. The result is stored in finalReturnCode without a check, so
                    // the finish step still runs after a failed configuration.
                    VC_OPERATION_TYPE opType = (VC_OPERATION_TYPE)vcMode;
                    finalReturnCode = IDT_Device.SharedController.device_sendConfiguration(configFilePath, opType, matchFW, targetConnStr, true);
                }

            }


            // Mirrors the start-mode block, except that a failed switch is only logged and the run
            // goes on to write the log. Only an unrecognised mode returns, with 10.
            if (stop != null)
            {
                if (connection.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                {
                    if (stop.Equals("KB"))
                    {
                        if (connection.isKB)
                        {
                            logMessage("Device already in KB mode. No mode change necessary");
                        }
                        else
                        {
                            logMessage("Switching into KB mode...");
                            RETURN_CODE r1 = IDT_Device.SharedController.msr_switchUSBInterfaceMode(true, ref targetConnStr);
                            if (r1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                logMessage("Switching into KB mode successful");
                            }
                            else
                            {
                                logMessage("<ERROR> Switching into KB mode failed. Error Code: 0x" + string.Format("{0:X}", (ushort)r1) + ": " + errorCode.getErrorString(r1));
                            }
                        }

                    }
                    else if (stop.Equals("HID"))
                    {
                        if (!connection.isKB)
                        {
                            logMessage("Device already in HID mode. No mode change necessary");
                        }
                        else
                        {
                            logMessage("Switching into HID mode...");
                            RETURN_CODE r1 = IDT_Device.SharedController.msr_switchUSBInterfaceMode(false, ref targetConnStr);
                            if (r1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                logMessage("Switching into HID mode successful");
                            }
                            else
                            {
                                logMessage("<ERROR> Switching into HID mode failed. Error Code: 0x" + string.Format("{0:X}", (ushort)r1) + ": " + errorCode.getErrorString(r1));
                            }
                        }

                    }
                    else
                    {
                        logMessage("<ERROR> Invalid -finish parameter");
                        return 10;
                    }
                }
                else
                {
                    logMessage("WARNING: -finish parameter not valid on a device that is not connected through USB");
                }
            }

            logMessage("All Operations Finished.");

            // The file goes into a Logs subfolder that is created when missing; File.WriteAllText
            // replaces any file of the same name. The final result line is logged after this
            // write, so it is not in the file.
            if (logFile != null && logFile.Length > 0)
            {
                if (!Directory.Exists(currentDirectory + slash + "Logs"))
                {
                    Directory.CreateDirectory(currentDirectory + slash + "Logs");
                }
                File.WriteAllText(currentDirectory + slash + "Logs" + slash + logFile, log.ToString());
            }

            logMessage("Final Result Code: 0x" + string.Format("{0:X}", (ushort)finalReturnCode) + ": " + errorCode.getErrorString(finalReturnCode));
            
            // The library result of the last step that set finalReturnCode becomes the process
            // exit code; it stays success when no update step ran.
            return (int)finalReturnCode;
        }


        static int Main(string[] args)
        {
            int ret = 36946;
            bool runOnce = true;
            // Any -targetSN argument skips the single-instance guard, so several runs can proceed
            // at once when each addresses a device by serial number.
            foreach (string s in args)
            {
                if (s.ToUpper().StartsWith("-TARGETSN:"))
                {
                    runOnce = false;
                }
            }
            if (runOnce)
            {
                // Need to create only one instance of this application
                using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, "mivoto.com UpdateIDT_Core"))
                {
                    // WaitOne with a zero timeout does not block: if another instance holds the
                    // mutex, the call returns false at once and this run exits with code 10.
                    if (!mutex.WaitOne(TimeSpan.Zero))
                    {
                        Console.WriteLine("Only one instance of this app is allowed.");
                        return 10;
                    }
                    else
                    {
                        ret = MainSub(args);
                        // Released only after MainSub returns, so the mutex stays held for the
                        // whole update sequence.
                        mutex.ReleaseMutex();
                    }
                }
            }
            else
            {
                 ret = MainSub(args);
            }
            return ret;
        }
    }
}
