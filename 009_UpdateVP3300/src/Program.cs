/*
 * Runs a console utility that upgrades a USB-attached card reader in two firmware steps and prints
 * the SDK's progress reports. Main first registers MessageCallBack with the SDK. It then detects
 * the device, picks an intermediate and a final firmware file name from the device's USB product
 * ID, and sends each file with device_updateFirmwareType. The intermediate step is skipped when
 * the version string already ends in the bootloader suffix. The final step runs only if the
 * version read back after a five-second pause ends in that suffix. Every failure path prints a
 * message, waits for a key and then returns.
 */
using System;
using System.Linq;
using System.Text;
using GardaTia;
using System.IO;
using System.Reflection;

namespace UpdateVP3300
{
    class Program
    {
        /// <summary>
        /// All output goes through here, from both Main and the callback, and is written straight
        /// to standard output, one line per call.
        /// </summary>
        public static void logMessage(string str)
        {
            Console.WriteLine(str);
        }

        /// <summary>
        /// Called by the SDK once registered in Main. It only reports and changes no state. The
        /// outer switch picks by device state and the inner one by result code. States other than
        /// firmware update, RKI and configuration output are ignored.
        /// </summary>
        public static void MessageCallBack(IDT_DEVICE_Types type, DeviceState state, byte[] data, GardaTia.IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string ident)
        {
            switch (state)
            {
                case DeviceState.FirmwareUpdate:

                    switch (transactionResultCode)
                    {
                        case RETURN_CODE.RETURN_CODE_FW_STARTING_UPDATE:
                            logMessage(" Starting Firmware Update");
                            break;

                        case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                            logMessage(" Firmware Update Successful");
                            // The reboot notice is added only when the reporting device type is
                            // this device type, after the success line.
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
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

                        case RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS:

                            // Short payloads carry the block number and count as single bytes, so
                            // data needs at least two bytes here. With four or more bytes, both
                            // are read as big-endian 16-bit values: {0x01, 0x02, 0x00, 0x10} gives
                            // block 258 of 16.
                            int block = (int)data[0];
                            int blockCount = (int)data[1];
                            if (data.Length > 3)
                            {
                                block = data[0] * 256 + data[1];
                                blockCount = data[2] * 256 + data[3];
                            }
                            string firmwareString = "";
                            // A fifth byte, when present, is turned into a firmware type name and
                            // prefixed to the message; otherwise the prefix is empty.
                            if (data.Length > 4)
                            {
                                firmwareString = Common.FirmwareType((FIRMWARE_TYPE)(int)data[4]);
                            }
                            logMessage(firmwareString + " Sent block " + block + " of " + blockCount);
                            break;

                        case RETURN_CODE.RETURN_CODE_ERASING_SPI:
                            // A payload of one to three bytes gives the percentage directly in its
                            // first byte. A four-byte payload holds it big-endian in the first two
                            // bytes, so {0x00, 0x32, s, t} reports 50%. Only the percentage is
                            // printed.
                            int percent = (int)data[0];
                            int status = data.Length > 1 ? (int)data[1] : 0;
                            if (data.Length == 4)
                            {
                                percent = (int)data[0] * 256 + (int)data[1];
                                status = (int)data[2];
                                int status2 = (int)data[3];
                            }

                            logMessage(" Erasing SPI Flash: " + percent + "% complete");
                            break;

                        default:
                            // Any other code during a firmware update is treated as an error. The
                            // cast to ushort formats it in hex, so a code of 300 prints as 0x12C,
                            // followed by the library's text for that code.
                            logMessage("<ERROR>  Firmware Update Error Code: 0x" + string.Format("{0:X}", (ushort)transactionResultCode) + ": " + errorCode.getErrorString(transactionResultCode));
                            break;
                    }
                    break;

                case GardaTia.DeviceState.RKI:

                    // These are separate ifs rather than a switch, but each compares against a
                    // different code, so at most one of these messages is printed per call.
                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_STARTING_RKI_UPDATE)
                    {
                        logMessage(" Staring RKI Process.  Please Wait....");
                    }

                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER)
                    {
                        logMessage("<ERROR> RKI Error: Could not retrieve serial number");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES)
                    {
                        logMessage("<ERROR>  RKI Error: Could not retrieve certificates");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_KEY_DEVICE_GROUP)
                    {
                        logMessage("<ERROR>  RKI Error: Could not retrieve key device group");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDI_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDI Failed");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_INVALID_RSA)
                    {
                        logMessage("<ERROR>  RKI Error: Invalid RSA");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDK Failed");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_SET_KEYS_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDK Set Keys Failed");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDV Failed");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_VERIFY_KEYS_FAILED)
                    {
                        logMessage("<ERROR>  RKI Error: PEDV Verify Keys Failed");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS)
                    {
                        logMessage(" RKI Update Finished: Success");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS_MORE_KEYS_AVAILABLE)
                    {
                        logMessage("  RKI Update Finished:  More Keys Availble. Run RKI again.");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_ENDING_SECURE_TASK)
                    {
                        logMessage("<ERROR>  RKI Error: Could not end secure task mode");
                    }

                    if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_UNKNOWN_FAILURE)
                    {
                        logMessage("<ERROR>  RKI Error: Unknown Failure");
                    }

                    if (transactionResultCode == GardaTia.RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_REQUEST)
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

                    // Whatever the result code, any non-empty payload is then printed as UTF-8
                    // text after the ident string.
                    if (data != null && data.Length > 0)
                    {
                        logMessage(ident + System.Text.Encoding.UTF8.GetString(data));
                    }
                    break;

                case GardaTia.DeviceState.ViVOconfig:
                    // Requires a non-null payload, since Encoding.GetString throws
                    // ArgumentNullException on a null array. The whole payload is decoded as
                    // UTF-8.
                    logMessage(Encoding.UTF8.GetString(data, 0, data.Length));

                    break;

                default:
                    break;
            }
        }

        static void Main(string[] args)
        {
            // Each argument overwrites isSilent, so only the last argument decides its value.
            // ToUpper makes the comparison case-insensitive.
            foreach (string arg in args)
            {
                isSilent = arg.ToUpper().Equals("-SILENT");
            }

            // Registered before any device call, so callbacks from the calls below are routed to
            // MessageCallBack.
            IDT_Device.setCallbackIP(new CallBackIP(MessageCallBack), "");

            // These stay null until the product ID check assigns them; an unrecognised ID returns
            // before they are used.
            string FWInter = null;
            string FWFinal = null;

            string sdk = IDT_Device.SDK_Version();
            string app = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            logMessage("MilaRex VP3300 Firmware Update Utilty");
            logMessage("SDK: " + sdk + "  /  App: " + app);
            logMessage("");
            logMessage("This utility will update a VP3300 from Firmware Version 1.01.xxx to version");
            logMessage("1.10.xxx. This will require an intermediate firmware update to 1.05.007 prior");
            logMessage("to the final firmware update.");
            logMessage("");
            logMessage("Please attach a VP3300 to the USB port and hit any key to continue...");
            // Blocks until a key is pressed, giving time to attach the device before detection
            // starts.
            Console.ReadKey();

            // The USB check, device type setup and connection lookup run in this order. A null
            // result means no matching device was found, and the program stops.
            Profile.checkUSB();
            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "", -1);
            MilaRexComm comm = Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
            if (comm == null)
            {
                logMessage("VP3300 not detected.  Please check your connection and try again.");
                logMessage("Press a key to exit...");
                Console.ReadKey();
                return;
            }

            // The product ID selects the model variant. Each branch sets an exact intermediate
            // file name and a final-file prefix ending in "v1.10.", so any 1.10 build in the
            // folder can match later.
            int PID = comm.pid;
            if (PID == 13600)
            {
                logMessage("VP3300: Audio Jack Model Detected");
                FWInter = "VP3300 Audio Jack NEO v1.05.007_USBHID.txt";
                FWFinal = "VP3300 Audio Jack NEO v1.10.";
            }
            else if (PID == 13616)
            {
                logMessage("VP3300/VP8300: USB Model Detected");
                FWInter = "VP3300 USB NEO v1.05.007_USBHID.txt";
                FWFinal = "VP3300 USB NEO v1.10.";

            }
            else if (PID == 13632)
            {
                logMessage("VP3300: Bluetooth Model Detected");
                FWInter = "VP3300 Bluetooth NEO v1.05.007_USBHID.txt";
                FWFinal = "VP3300 Bluetooth NEO v1.10.";
            }
            else
            {
                logMessage("Device USB PID not detected.  Please consult with MilaRex on solution.");
                logMessage("Press a key to exit...");
                Console.ReadKey();
                return;
            }

            // The intermediate file is looked up in a Firmware folder under the current working
            // directory.
            string file = Directory.GetCurrentDirectory() + "\\Firmware\\" + FWInter;
            string fwVersion = "";

            // Reads the current version from the device; the suffix check below decides whether
            // the intermediate update is sent.
            IDT_Device.SharedController.device_getFirmwareVersion(ref fwVersion, "");
            bool intFirmwareUpdate = true;
            if (fwVersion.EndsWith("-BL-V3.10.003"))
            {
                // We are in boot loader mode.  This means we can not send intermediate file
                intFirmwareUpdate = false;
            }

            if (intFirmwareUpdate)
            {

                logMessage("Updating Intermediate Firmware....  ");
                if (!File.Exists(file))
                {
                    logMessage("<FW_ERROR> FW Update Failed. Unable to locate " + FWInter + " in the Firmware directory");
                    logMessage("Press a key to exit...");
                    Console.ReadKey();
                    return;
                }

                byte[] fwBytes = File.ReadAllBytes(file);
                // Only RETURN_CODE_DO_SUCCESS counts as success. Any other code is printed in hex,
                // and the program ends without attempting the final update.
                RETURN_CODE resultCode = IDT_Device.SharedController.device_updateFirmwareType(FIRMWARE_TYPE.FIRMWARE_TYPE_K81, fwBytes, comm.ident, 0, true);

                if (resultCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    logMessage("<FW_SUCCESS> Firmware Update Successful");
                }
                else
                {
                    logMessage("<FW_ERROR> Firmware Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)resultCode));
                    logMessage("Press a key to exit...");
                    Console.ReadKey();
                    return;
                }
            }

            logMessage("Updating Final Firmware.  Preparing...");
            // Waits five seconds before re-reading the version, giving the device time after the
            // intermediate step.
            Common.pause(5000);

            fwVersion = "";
            IDT_Device.SharedController.device_getFirmwareVersion(ref fwVersion, "");
            // When final becomes true, the run is aborted. It is set when the version is null or
            // lacks the bootloader suffix, so the final file is sent only to a device that reports
            // that suffix.
            bool final = false;
            if (fwVersion == null)
            {
                final = true;
            }

            if (fwVersion != null && !fwVersion.EndsWith("-BL-V3.10.003"))
            {
                final = true;
            }

            if (final)
            {
                logMessage("Detecting a communication issues preventing final firmware update from completing.");
                logMessage("Please exit this application, unplug/replug the USB cable to device, and re-run this utility.");
                logMessage("Press a key to exit...");
                Console.ReadKey();
                return;
            }

            // Scans every file in the Firmware folder for a path containing the prefix; if several
            // match, the last one in GetFiles order is used. If none match, file keeps the bare
            // prefix, which File.Exists then checks relative to the working directory.
            string[] filePaths = Directory.GetFiles(Directory.GetCurrentDirectory() + "\\Firmware\\");
            file = FWFinal;
            foreach (string fwfile in filePaths)
            {
                if (fwfile.Contains(FWFinal))
                {
                    file = fwfile;
                }
            }

            if (!File.Exists(file))
            {
                logMessage("<FW_ERROR> FW Update Failed. Unable to locate " + FWFinal + " in the Firmware directory");
                logMessage("Press a key to exit...");
                Console.ReadKey();
                return;
            }

            byte[] fwBytes2 = File.ReadAllBytes(file);
            // Uses the same firmware type, connection ident and result handling as the
            // intermediate update.
            RETURN_CODE resultCode2 = IDT_Device.SharedController.device_updateFirmwareType(FIRMWARE_TYPE.FIRMWARE_TYPE_K81, fwBytes2, comm.ident, 0, true);

            if (resultCode2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                logMessage("<FW_SUCCESS> Firmware Update Successful");
            }
            else
            {
                logMessage("<FW_ERROR> Firmware Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)resultCode2));
                logMessage("Press a key to exit...");
                Console.ReadKey();
                return;
            }

            logMessage("All Operations Finished.");
        }

        private static StringBuilder log = new StringBuilder();
        /// <summary>
        /// Set from the command-line arguments at the start of Main.
        /// </summary>
        private static Boolean isSilent = false;

    }
}
