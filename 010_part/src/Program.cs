/*
 * Runs an interactive console test of USB device detection and reboot handling through the
 * GardaTia device library. Main registers CallbackData.deviceCallback, starts USB monitoring, and
 * asks the user to plug, unplug and replug a device. It then reboots the device and reads its
 * firmware version. The callback and Main share the CallbackData fields and its ManualResetEvent.
 * Each accepted Connected or Disconnected callback records flags and signals the event, and Main
 * resets and waits on it between steps. The event must exist before the callback is registered,
 * because the callback calls Set on it.
 */
using System;
using GardaTia;

class Program
{
    //-------------------------------------------------------------------------------------------------------------------------
    internal static void write(string msg)
    {
        Console.WriteLine(msg);
    }

    /// <summary>
    /// Holds the state shared between deviceCallback and Main. didConnect makes repeated Connected
    /// callbacks no-ops, currentIdent keeps the ident of the last accepted Connected device, and
    /// connectionEvent records whether any accepted connection change has occurred since Main last
    /// cleared it.
    /// </summary>
    private sealed class CallbackData
    {
        public bool didConnect;
        public string currentIdent;
        public bool connectionEvent;

        /// <summary>
        /// Signalled by the callback on each accepted Connected or Disconnected. It is a
        /// manual-reset event, so it stays signalled until Main calls Reset.
        /// </summary>
        public System.Threading.ManualResetEvent connectDone;

        /// <summary>
        /// Dispatches on state. Only Connected and Disconnected change fields or signal
        /// connectDone. FirmwareUpdate, RKI and ViVOconfig only print progress or error text, and
        /// every other state is ignored.
        /// </summary>
        internal void deviceCallback(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, String ident)
        {
            switch (state)
            {
                   
                case DeviceState.Connected:
                    {
                        // A Connected arriving while didConnect is already true is dropped
                        // entirely: currentIdent is not replaced, connectionEvent is not set and
                        // Main is not woken. Main clears didConnect before the reboot so that a
                        // reconnect during it is counted.
                        if(didConnect)
                        {
                            break;
                        }
                        Console.WriteLine("Connected : " + ident);
                        // The fields are written before Set, so when WaitOne returns in Main,
                        // currentIdent already holds this device's ident for the reboot and
                        // version calls.
                        currentIdent = ident;
                        didConnect = true;
                        connectionEvent = true;
                        connectDone.Set();
                      
                        break;
                    }
                    
                // Unlike Connected, this branch has no didConnect guard. Clearing didConnect here
                // lets the next Connected through.
                case DeviceState.Disconnected:
                    {
                        Console.WriteLine("Disconnected : " + ident);
                        didConnect = false;
                        connectionEvent = true;
                        connectDone.Set();
                        break;
                    }
                    
                case DeviceState.FirmwareUpdate:
                    // Maps each listed firmware update progress code to a message. Any code not
                    // listed falls through to the default branch and is reported as an error.
                    switch (transactionResultCode)
                    {
                        case RETURN_CODE.RETURN_CODE_FW_STARTING_UPDATE: write(" Starting Firmware Update"); break;
                        case RETURN_CODE.RETURN_CODE_DO_SUCCESS: write(" Firmware Update Successful");
                            // Only the VP3300 gets the extra notice about the reboot and
                            // validation wait after a successful update.
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                write("The device will now reboot and validate the firmware file.  This process may take up to 5 minutes. You may proceed once device is recognized");
                            break;
                        case RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE: write(" Applying Firmware Update...."); break;
                        case RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE: write(" Entering Bootloader Mode...."); break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_COMPLETE: write(" Multiple Firmware Update Sequence Complete"); break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_STARTING_NEXT: write(" Starting Next Firmware Update..."); break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_FAILED: write(" Multi Firmware Update process failed"); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR: write("PID Mismatch in Manifest"); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND: write("Script Not Found in Manifest"); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS: write("Update From Archive In Process"); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED: write("Update From Archive Started..."); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS: write("Update From Archive Completed Successfully"); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE: write("Update From Archive Completed With Failure"); break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_COULD_NOT_RETRIEVE_DEVICE_INFO: write("Update From Archive Problem Retrieving Device Info"); break;

                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE:
                            // The archive message text arrives in data as ASCII and is printed
                            // only when data is non-empty.
                            if (data != null && data.Length != 0)
                                write(System.Text.Encoding.ASCII.GetString(data) ?? "");
                           

                            break;

                        case RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS:
                            // With two or three bytes, block and total are single bytes. With more
                            // than three, each is a big-endian 16-bit value, e.g.
                            // {0x01,0x02,0x00,0x10} gives block 258 of 16. At least two bytes are
                            // read before any length check.
                            int block = data[0];
                            int totalBlocks = data[1];
                            if (data.Length > 3) //large firmware files
                            {
                                block = (int)(data[0]) * 256 + (int)(data[1]);
                                totalBlocks = (int)(data[2]) * 256 + (int)(data[3]);
                            }
                            string fType = "";
                            // A fifth byte, when present, is converted to a firmware type name
                            // that prefixes the message. Otherwise the prefix is empty.
                            if (data.Length > 4)
                            {
                                fType = Common.FirmwareType((FIRMWARE_TYPE)data[4]);
                            }
                            write(fType + ": Sent block " + block + " of " + totalBlocks);
                            break;
                       
                        case RETURN_CODE.RETURN_CODE_ERASING_SPI:
                            // By default the percentage is the first byte. When data has exactly
                            // four bytes, it is the big-endian value of the first two, e.g.
                            // {0x00,0x32,x,y} prints 50%.
                            int p = data[0];
                            int s = data.Length > 1 ? data[1] : 0;
                            if (data.Length == 4)
                            {
                                p = (int)(data[0]) * 256 + (int)(data[1]);
                                s = (int)(data[2]);
                                s = (int)(data[3]);
                            }
                            write(" Erasing SPI Flash: " + p + "% complete");
                            break;

                        default:

                            // The code is printed as uppercase hex of its 16-bit value with no
                            // zero padding, followed by the library's error string for it.
                            write("<ERROR>  Firmware Update Error Code: 0x" + ((ushort)transactionResultCode).ToString("X") + ": " + errorCode.getErrorString(transactionResultCode));
                            break;
                    }
                    
                    break;

                case DeviceState.RKI:
                    {
                       
                        // The code is compared against each listed RKI result in turn. A code
                        // matching none of them prints nothing from these checks, but the data
                        // text below is still printed.
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_STARTING_RKI_UPDATE)
                        {
                            write(" Staring RKI Process.  Please Wait....");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER)
                        {
                            write("<ERROR> RKI Error: Could not retrieve serial number");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES)
                        {
                            write("<ERROR>  RKI Error: Could not retrieve certificates");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_KEY_DEVICE_GROUP)
                        {
                            write("<ERROR>  RKI Error: Could not retrieve key device group");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDI_FAILED)
                        {
                            write("<ERROR>  RKI Error: PEDI Failed");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_INVALID_RSA)
                        {
                            write("<ERROR>  RKI Error: Invalid RSA");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_FAILED)
                        {
                            write("<ERROR>  RKI Error: PEDK Failed");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_SET_KEYS_FAILED)
                        {
                            write("<ERROR>  RKI Error: PEDK Set Keys Failed");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_FAILED)
                        {
                            write("<ERROR>  RKI Error: PEDV Failed");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_VERIFY_KEYS_FAILED)
                        {
                            write("<ERROR>  RKI Error: PEDV Verify Keys Failed");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS)
                        {
                            write(" RKI Update Finished: Success");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS_MORE_KEYS_AVAILABLE)
                        {
                            write("  RKI Update Finished:  More Keys Availble. Run RKI again.");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_ENDING_SECURE_TASK)
                        {
                            write("<ERROR>  RKI Error: Could not end secure task mode");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_UNKNOWN_FAILURE)
                        {
                            write("<ERROR>  RKI Error: Unknown Failure");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_REQUEST)
                        {
                            write("<ERROR>  Failed on device key request, symmetric RKI.");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_RECEIVE_KEY)
                        {
                            write("<ERROR>  Failed to get keys from the server, symmetric RKI.");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_SET)
                        {
                            write("<ERROR>  Failed on device to set key, symmetric RKI.");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_VALIDATE_KEY)
                        {
                            write("<ERROR>  Failed to validate key with server, symmetric RKI.");
                        }
                        if (transactionResultCode == RETURN_CODE.RETURN_CODE_RKI_FAILURE)
                        {
                            write("<ERROR>  RKI Failure.");
                        }
                        // Independently of the result code, any payload in data is printed as
                        // UTF-8, directly after the ident with no separator.
                        if (data != null && data.Length != 0)
                        {
                            write((ident + System.Text.Encoding.UTF8.GetString(data)));
                        }
                        
                        break;
                    }

                case DeviceState.ViVOconfig:
                    {
                        // Prints the whole configuration payload decoded as UTF-8.
                        write(System.Text.Encoding.UTF8.GetString(data, 0, data.Length));
                        
                        break;
                    }    
                    
                default:
                    {
                       
                        break;
                    }
                    
            }
            

        }
       
    }

    //-------------------------------------------------------------------------------------------------------------------------

    private static void Main(string[] args)
    {

        // The flags are set explicitly so that Main's later checks start from a known state.
        CallbackData cbd = new CallbackData();
        cbd.connectionEvent = false;
        cbd.didConnect = false;
        cbd.currentIdent = "";


        // The event starts unsignalled, so the first WaitOne blocks until a Connected or
        // Disconnected callback arrives.
        cbd.connectDone = new System.Threading.ManualResetEvent(false);

        // The callback is registered before monitoring starts so that the connection callbacks
        // monitoring produces reach cbd.
        IDT_Device.setCallbackIP(cbd.deviceCallback, "");

        Profile.checkUSB();
        IDT_Device.startUSBMonitoring();

        // Profile.checkUSB runs before Profile.connectionDict is counted. A non-zero count skips
        // every test step, prints only the unplug request and ends the run.
        if (Profile.connectionDict.Count > 0)  //if there are devices already connected when starting 
        {
            Console.WriteLine("Please unplug all devices before starting test");
        }
        else
        {
            Console.WriteLine("Testing Device Detection:  Please plug in device");
            // Waits with no timeout. Either accepted connection event wakes it, so a Disconnected
            // would also be reported here as detection.
            cbd.connectDone.WaitOne();  //should get callback when device is plugged in
            Console.WriteLine("DEVICE DETECTED");

            Console.WriteLine("Testing Device Removal:  Please unplug device");

            // Without Reset the manual-reset event would still be signalled from the previous
            // step, and WaitOne would return at once.
            cbd.connectDone.Reset();
            cbd.connectDone.WaitOne();  //should get callback when device unplugged
            Console.WriteLine("DEVICE REMOVED");

            Console.WriteLine("Please plug in device");
            cbd.connectDone.Reset();
            cbd.connectDone.WaitOne();  //should get callback when device is plugged in
            Console.WriteLine("DEVICE DETECTED");

            Console.WriteLine("Testing Device Reboot: No disconnect/connect events should happen");

            cbd.connectDone.Reset();
            TimeSpan ts = new TimeSpan(0, 0, 3);
            // The result of the timed wait is ignored. This is only a pause of up to three seconds
            // after the replug, and any event during it is cleared by the next Reset.
            cbd.connectDone.WaitOne(ts);    // not expecting any events... just waiting

            // Clearing connectionEvent means any Connected or Disconnected from now on marks the
            // reboot as having caused connection events. Clearing didConnect keeps a post-reboot
            // Connected from being dropped by the guard in the callback.
            cbd.connectionEvent = false;
            cbd.connectDone.Reset();
            cbd.didConnect = false;

            
            // Targets the device whose ident was captured by the last accepted Connected callback.
            RETURN_CODE returnCode = IDT_Device.SharedController.device_rebootDevice(cbd.currentIdent);
            
            // Returns early if a connection event fires, or after three seconds otherwise. The
            // outcome is judged from connectionEvent and returnCode, not from this wait.
            cbd.connectDone.WaitOne(ts);     // not expecting any events... just waiting

            // A pass needs both a successful reboot command and no connection callback during the
            // reboot window.
            if (returnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS && cbd.connectionEvent == false)
            {
                Console.WriteLine("Device Rebooted Successfully without connection events");
                Console.WriteLine("Testing communication after reboot");

                string version = null;
                // The version string is filled through the ref argument and is only printed when
                // the call succeeds. connectionEvent is checked again on failure, so it also
                // catches connection events that fired after the timed wait ended.
                returnCode = IDT_Device.SharedController.device_getFirmwareVersion(ref version, cbd.currentIdent);

                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    //if this doesn't work, communication is messed up.  Also check for any disconnect/connect eventes, means reboot caused a disconnect.  Can sometimes happen.  Then it probably doesn't work.
                    if (cbd.connectionEvent == true)
                        Console.WriteLine("Getting FW version failed. Connection events fired from previous reboot. Communication Bad");
                    else
                        Console.WriteLine("Getting FW version failed. Communication Bad");
                }
                else
                {
                    Console.WriteLine("Getting FW version success. Communication Good");
                    Console.WriteLine(version);
                    Console.WriteLine("All Tests Passed");
                }
            }
            else
            {
                // These two checks are independent, so a failed reboot command combined with a
                // connection event prints both lines.
                if(returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Console.WriteLine("Reboot Attempt Failed");
                }

                if (cbd.connectionEvent == true)
                    Console.WriteLine("Reboot successful, but connect/disconnect events fired");

            }
        }

        // Printed on every path, including the early exit when devices were already attached.
        Console.WriteLine("Application Finished Running");


    }
}
