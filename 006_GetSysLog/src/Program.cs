/*
 * Connects to a USB device through the GardaTia SDK, reads its syslog directory listing, and
 * downloads each entry whose name contains "SYS" as a .txt file into a timestamped folder under
 * Logs. Main registers MessageCallBack with the SDK first, so firmware update, RKI and other
 * device messages reach the console for the whole run. The static fields currentDirectory, slash
 * and ident are written by Main and then reused to build paths and to tag every device call. Each
 * later step depends on the one before it: path setup, USB check, connection, directory listing,
 * then one read per log.
 */
using GardaTia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GetSysLog
{
    class Program
    {
        //----------------------------------------------------------------------------------
        private static String currentDirectory = "";
        /// <summary>
        /// Path separator used for every path built in Main. It starts as a forward slash and
        /// becomes a backslash when the executable's directory contains one.
        /// </summary>
        private static String slash = "/";
        /// <summary>
        /// Connection identifier, set from the comm object once a device is found and passed as the
        /// last argument to each device call.
        /// </summary>
        private static String ident = "";
        //----------------------------------------------------------------------------------
        public static void logMessage(String str)
        {
            // Every status and error line goes through this method, so changing where output goes
            // only needs a change here.
            Console.WriteLine(str);
        }
        //----------------------------------------------------------------------------------
        public static void MessageCallBack(IDT_DEVICE_Types type, DeviceState state, Byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, String ident)
        {
            // Chooses output by device state. FirmwareUpdate maps return codes to fixed texts, RKI
            // prints any matching status and then echoes data, and every other state prints data
            // as UTF-8. Inside this method, ident refers to the parameter, which hides the static
            // field of the same name.
            switch (state)
            {
                case DeviceState.FirmwareUpdate:
                    {
                        switch (transactionResultCode)
                        {
                            //----------------------------------------------------------------------
                            case RETURN_CODE.RETURN_CODE_FW_STARTING_UPDATE:
                                {
                                    logMessage(" Starting Firmware Update");
                                    break;
                                }
                            //----------------------------------------------------------------------
                            case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                                {
                                    logMessage(" Firmware Update Successful");
                                    // For the kiosk-family device types named in this condition, a
                                    // second line tells the user that the device reboots and
                                    // validates the new firmware.
                                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII || type == IDT_DEVICE_Types.IDT_DEVICE_K100 || type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                    {
                                        logMessage("The device will now reboot and validate the firmware file.  This process may take up to 5 minutes. You may proceed once device is recognized");
                                    }
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE:
                                {
                                    logMessage(" Applying Firmware Update....");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE:
                                {
                                    logMessage(" Entering Bootloader Mode....");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_COMPLETE:
                                {
                                    logMessage(" Multiple Firmware Update Sequence Complete");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_STARTING_NEXT:
                                {
                                    logMessage(" Starting Next Firmware Update...");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_FAILED:
                                {
                                    logMessage(" Multi Firmware Update process failed");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR:
                                {
                                    logMessage("PID Mismatch in Manifest");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND:
                                {
                                    logMessage("Script Not Found in Manifest");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS:
                                {
                                    logMessage("Update From Archive In Process");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED:
                                {
                                    logMessage("Update From Archive Started...");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS:
                                {
                                    logMessage("Update From Archive Completed Successfully");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE:
                                {
                                    logMessage("Update From Archive Completed With Failure");
                                    break;
                                }
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_COULD_NOT_RETRIEVE_DEVICE_INFO:
                                {
                                    logMessage("Update From Archive Problem Retrieving Device Info");
                                    break;
                                }
                            //----------------------------------------------------------------------
                            case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE:
                                {
                                    // Archive messages carry their text in data, decoded as ASCII.
                                    // Null or empty data prints nothing.
                                    if (data != null && data.Length > 0) { logMessage(System.Text.Encoding.ASCII.GetString(data)); }
                                    break;
                                }
                            //----------------------------------------------------------------------
                            case RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS:
                                {
                                    // By default the block number and total are single bytes, so
                                    // this branch needs data to hold at least two bytes.
                                    Int32 a = data[0];
                                    Int32 b = data[1];

                                    // With four or more bytes, each count is a big-endian 16-bit
                                    // value. For example, {0x00,0x05,0x01,0x00} gives a = 0*256+5
                                    // = 5 and b = 1*256+0 = 256, which prints "Sent block 5 of
                                    // 256".
                                    if (data.Length > 3)
                                    {
                                        a = (data[0] * 256) + data[1];
                                        b = (data[2] * 256) + data[3];
                                    }

                                    String type_ = "";
                                    // A fifth byte names the firmware type through
                                    // Common.FirmwareType. Without one, the prefix is empty and
                                    // the message begins with ": ".
                                    if (data.Length > 4)
                                    {
                                        type_ = Common.FirmwareType((FIRMWARE_TYPE)data[4]);
                                    }

                                    logMessage(type_ + ": Sent block " + a.ToString() + " of " + b.ToString());
                                    break;
                                }

                            case RETURN_CODE.RETURN_CODE_ERASING_SPI:
                                {
                                    Int32 a = data[0];
                                    // The percentage is one byte unless data is exactly four bytes
                                    // long. In that case the first two bytes form a big-endian
                                    // value, so {0x00,0x32,..} gives 50.
                                    if (data.Length == 4)
                                    {
                                        a = (data[0] * 256) + data[1];
                                    }

                                    logMessage(" Erasing SPI Flash: " + a.ToString() + "% complete");
                                    break;
                                }
                            default:
                                {
                                    // Unlisted codes are printed in hex from their low 16 bits
                                    // (the UInt16 cast), followed by the text
                                    // errorCode.getErrorString returns for the code.
                                    logMessage("<ERROR>  Firmware Update Error Code: 0x" + ((UInt16)transactionResultCode).ToString("X") + ": " + errorCode.getErrorString(transactionResultCode));
                                    break;
                                }
                            //----------------------------------------------------------------------
                        }
                        break;
                    }
                case DeviceState.RKI:
                    {
                        // Each check stands on its own and only prints a line. A code that matches
                        // none of them prints no status line, but the data echo below still runs.
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_STARTING_RKI_UPDATE) { logMessage(" Staring RKI Process.  Please Wait...."); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER) { logMessage("<ERROR> RKI Error: Could not retrieve serial number"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES) { logMessage("<ERROR>  RKI Error: Could not retrieve certificates"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_KEY_DEVICE_GROUP) { logMessage("<ERROR>  RKI Error: Could not retrieve key device group"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDI_FAILED) { logMessage("<ERROR>  RKI Error: PEDI Failed"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_INVALID_RSA) { logMessage("<ERROR>  RKI Error: Invalid RSA"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_FAILED) { logMessage("<ERROR>  RKI Error: PEDK Failed"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_SET_KEYS_FAILED) { logMessage("<ERROR>  RKI Error: PEDK Set Keys Failed"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_FAILED) { logMessage("<ERROR>  RKI Error: PEDV Failed"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_VERIFY_KEYS_FAILED) { logMessage("<ERROR>  RKI Error: PEDV Verify Keys Failed"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS) { logMessage(" RKI Update Finished: Success"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS_MORE_KEYS_AVAILABLE) { logMessage("  RKI Update Finished:  More Keys Availble. Run RKI again."); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_ENDING_SECURE_TASK) { logMessage("<ERROR>  RKI Error: Could not end secure task mode"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_UNKNOWN_FAILURE) { logMessage("<ERROR>  RKI Error: Unknown Failure"); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_REQUEST) { logMessage("<ERROR>  Failed on device key request, symmetric RKI."); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_RECEIVE_KEY) { logMessage("<ERROR>  Failed to get keys from the server, symmetric RKI."); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_SET) { logMessage("<ERROR>  Failed on device to set key, symmetric RKI."); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_VALIDATE_KEY) { logMessage("<ERROR>  Failed to validate key with server, symmetric RKI."); }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_FAILURE) { logMessage("<ERROR>  RKI Failure."); }

                        // Any text in data is printed as UTF-8, prefixed with the ident the
                        // callback received.
                        if (data != null && data.Length > 0) { logMessage(ident + System.Text.Encoding.UTF8.GetString(data)); }

                        break;
                    }
                //----------------------------------------------------------------------
                default:
                    {
                        // Unlike the RKI branch, this branch does not check data for null before
                        // decoding it.
                        logMessage(System.Text.Encoding.UTF8.GetString(data, 0, data.Length));
                        break;
                    }
            }
        }

        //----------------------------------------------------------------------------------
        static void Main(string[] args)
        {
            // Any argument that contains "1050", such as "1050" or "-rt1050", switches the target
            // from K81 to RT1050. All other arguments are ignored.
            Boolean useRT1050 = false;
            for(Int32 i = 0; i < args.Length; i++)
            {
                if(args[i].Contains("1050")) { useRT1050 = true; }
            }

            DEVICE_INTERFACE_Types interfaceType = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB;
            // The callback is registered before any device call, so messages raised during
            // discovery, listing and reads are printed.
            IDT_Device.setCallbackIP(MessageCallBack, "");

            // The base directory is the folder that holds the running assembly. The Logs folder is
            // created relative to it.
            currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (currentDirectory.Contains("\\")) { slash = "\\"; }

            // If the folder name starts with NET in any case, the base moves three levels up. For
            // example, ...\proj\bin\Debug\net6.0 becomes ...\net6.0\..\..\.., which resolves to
            // ...\proj.
            if (System.IO.Path.GetFileName(currentDirectory).ToUpper().StartsWith("NET")) { currentDirectory = currentDirectory + slash + ".." + slash + ".." + slash + ".."; }

            String sdkVersion = IDT_Device.SDK_Version();
            String appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            logMessage("MilaRex SysLog Reader");
            logMessage("SDK: " + sdkVersion + "  /  App: " + appVersion);

            // check for a usb device
            Profile.checkUSB();

            // The device type comes from getDeviceType with a null argument, and the interface is
            // fixed to USB. A null result means no device answered, so the program stops before
            // any folder is created.
            MilaRexComm comm = Profile.getComm(IDT_Device.getDeviceType((String)null), interfaceType, "");
            if (comm == null)
            {
                logMessage("<ERROR> No Communication Established.  Cannot locate device.");
                return;
            }

            // Every later SDK call in Main passes this ident to target the connected device.
            ident = comm.ident;

            String logDirectory = currentDirectory + slash + "Logs";
            // Directory.CreateDirectory also creates any missing parent folders. The Exists check
            // only skips the call when Logs is already present.
            if (!Directory.Exists(logDirectory)) { Directory.CreateDirectory(logDirectory); }

            String sysLogList = "";
            // The listing comes back in sysLogList through the ref parameter, with useRT1050
            // selecting the target. Any result other than success stops the program.
            if (IDT_Device.SharedController.device_SyslogList(true, true, useRT1050, ref sysLogList, ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS) { logMessage("<ERROR> Could not retrieve " + (useRT1050 ? "1050" : "K81") + " SysLog Directory."); return; }
            // Commas become CRLF and the text is then split on '\n', so entries may keep a
            // trailing '\r'. For example, "SYSLOG0:1024,SYSLOG1:2048" becomes "SYSLOG0:1024\r" and
            // "SYSLOG1:2048", and both yield clean names below.
            sysLogList = sysLogList.Replace(",", "\r\n");
            String[] lines = sysLogList.Split('\n');

            List<String> sysLogs = new List<String>();
            foreach(String line in lines)
            {
                // The match ignores case, so "sys" anywhere in a line, including after the colon,
                // selects it.
                if (line.ToUpper().Contains("SYS"))
                {
                    // Only the text before the first colon is kept as the log name. A selected
                    // line with no colon makes IndexOf return -1, and Substring then throws
                    // ArgumentOutOfRangeException.
                    Int32 index = line.IndexOf(":");
                    sysLogs.Add(line.Substring(0, index));
                }
            }

            // A listing that succeeds but holds no SYS entries is reported as a failure and ends
            // the run without creating the target folders.
            if (sysLogs.Count == 0) { logMessage("<ERROR> Could not retrieve " + (useRT1050 ? "RT1050" : "K81") + " SysLog Directory."); return; }

            // The output path is Logs/<K81 or RT1050>/<timestamp>, and each level is created in
            // turn. The timestamp format is year, month and day, then an underscore, then
            // hours_minutes_seconds.
            logDirectory = currentDirectory + slash + "Logs" + slash + (useRT1050 ? "RT1050" : "K81");
            if (!Directory.Exists(logDirectory)) { Directory.CreateDirectory(logDirectory); }
            // The timestamp has one-second resolution, so two runs started within the same second
            // write into the same folder.
            logDirectory = currentDirectory + slash + "Logs" + slash + (useRT1050 ? "RT1050" : "K81") + slash + DateTime.Now.ToString("yyyyMMdd_HH_mm_ss");
            if (!Directory.Exists(logDirectory)) { Directory.CreateDirectory(logDirectory); }

            // Each log is saved as <name>.txt in the timestamped folder. The first failed read
            // returns at once: files already saved stay on disk and the remaining logs are
            // skipped.
            foreach (String sysLog in sysLogs)
            {
                logMessage("Retrieving " + sysLog + "...");
                // Reads use the same useRT1050 flag and ident as the listing, so names from one
                // target are never read from the other.
                if (IDT_Device.SharedController.device_readSyslog(useRT1050, sysLog, logDirectory + slash + sysLog + ".txt", true, ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS) { logMessage("<ERROR> Could not retrieve " + (useRT1050 ? "1050" : "K81") + " SysLog Files " + sysLog + "."); return; }
                logMessage("Saving " + sysLog + " Complete.");
            }
            // This is reached only after every listed log was read successfully. The folder path
            // is printed so the user can find the files.
            logMessage("All SysLog files successful read:");
            logMessage(logDirectory);
        }
        //----------------------------------------------------------------------------------
    }
}
