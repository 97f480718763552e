/*
 * Decides whether an outgoing command will make the device reboot and, for USB connections, sends
 * it while watching the device drop off and come back. processCommand runs willReboot under
 * processCommandLock; a pending USB reboot goes to usbRebootRequest under rebootLock, which either
 * hands off to usbRebootRequestIDG or usbRebootRequestNGA or writes the command itself. The device
 * is taken out of Profile.connectionDict and restored if the command fails. The static
 * rebootCommObject and foundrebootCommObject pair mark the target and report its reappearance.
 * Profile.noUSBMonitoring and Profile.pauseUSBLoop are reset on the exit paths. Other commands go
 * to _processCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;
using GardaTia.HID;
using HidSharp;
using NLog;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        //check if command requires a reboot
        public bool willReboot(byte[] command, ZALNORIA_DEVICE_Types deviceType, ref bool isFWReboot)
        {
            // rv starts false and each matching pattern can only set it to true, so a later check
            // never clears an earlier match; a null command returns false.
            bool rv = false;
            if (command != null)
            {
                // Most patterns need 'V' at byte 0 and compare the pair at bytes 10 and 11, which
                // the Length > 11 test guards. This match also sets the isC775 field as a side
                // effect, which later keeps the object in connectionDict and routes
                // usbRebootRequest to waitForC775.
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x75)  //for C775
                {
                    isC775 = true;
                    rv = true; //makes the future command work ok
                }

                // Only an exactly four-byte command qualifies here; only its first two bytes are
                // compared.
                if (command.Length == 4 && command[0] == 0x53 && command[1] == 0xAE)   //for fw update request
                    rv = true;

                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0x04 && command[11] == 0xF0)  //for kb16 reset(changeUSBProtocol)
                    rv = true;

                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0x04 && command[11] == 0x0A)  //for kb16 reset
                    rv = true;

                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xD1 && command[11] == 0x30)   //for VP3300 reset
                    rv = true;
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xD1 && command[11] == 0x27)   //for VP3300 reset
                    rv = true;

                //new profile integrated 
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0x01 && command[11] == 0x01 && deviceType != ZALNORIA_DEVICE_Types.IDT_DEVICE_SHUTTLE_CREDIT)
                    rv = true;
                // Unlike the 0x01/0x01 pattern just above, this 0x01/0x0a pair counts for every
                // device type.
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0x01 && command[11] == 0x0a)
                    rv = true;
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x15)
                    rv = true;
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x41)
                    rv = true;
                // Length > 17 guards the four 0xFF bytes at 14 to 17. The match also sets
                // isFWReboot through the ref parameter, which lengthens the later waits and the
                // read timeout in usbRebootRequest. processCommand tests this same pattern again
                // to choose doubleReboot.
                if (command.Length > 17 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x43 && command[14] == 0xFF && command[15] == 0xFF && command[16] == 0xFF && command[17] == 0xFF)
                {
                    isFWReboot = true;
                    rv = true;
                }
                // A firmware reboot is flagged only when byte 14 is 0x10 or 0x11; other values at
                // byte 14 do not mark a reboot here.
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x47 && (command[14] == 0x10 || command[14] == 0x11))
                {
                    isFWReboot = true;
                    rv = true;
                }
                // Checks from the next one on look at short ASCII prefixes instead of the 'V'
                // framed layout, for example 'r','S' followed by the bytes 0x01 and 0x29.
                if (command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x16)
                    rv = true;
                if (command.Length > 3 && 'r' == (char)command[0] && 'S' == (char)command[1] && (byte)0x01 == command[2] && (byte)0x29 == command[3])
                    rv = true;
                if (command.Length > 3 && 'x' == (char)command[0] && 'S' == (char)command[1] && (byte)0x01 == command[2] && (byte)0x10 == command[3])
                    rv = true;
                // Three-byte prefix: 'S', '#', then the raw byte 0x01.
                if (command.Length > 2 && (byte)'S' == command[0] && (byte)'#' == command[1] && (byte)0x01 == command[2])
                    rv = true;
                // Six-character ASCII prefix compared one character at a time, so "xFzIRF"
                // followed by anything matches.
                if (command.Length > 5 && 'x' == (char)command[0] && 'F' == (char)command[1] && 'z' == (char)command[2] && 'I' == (char)command[3] && 'R' == (char)command[4] && 'F' == (char)command[5])
                    rv = true;
                // 'B' followed by four 0xFF bytes.
                if (command.Length > 4 && 'B' == (char)command[0] && 0xFF == command[1] && 0xFF == command[2] && 0xFF == command[3] && 0xFF == command[4])
                    rv = true;
                // Any command starting with the three characters 'x','F','I' matches, which also
                // covers longer commands with that start.
                if (command.Length > 2 && 'x' == (char)command[0] && 'F' == (char)command[1] && 'I' == (char)command[2])
                    rv = true;
                // handle SRED reebot commands
                if (command.Length > 3 && 'v' == (char)command[0] && 'F' == (char)command[1] && '.' == (char)command[2] && (byte)0x00 == command[3])
                    rv = true;
                // Back to the 'V' framed layout with the pair 0x77/0x05.
                if ((command.Length > 11 && 'V' == (char)command[0] && command[10] == 0x77 && command[11] == 0x05))
                    rv = true;
                // The pair C7/C7 with byte 14 = 0xFF flags a firmware reboot when byte 15 is 0x01
                // here or 0x00 in the next check.
                if ((command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0xC7 && command[14] == 0xFF && command[15] == 0x01))
                {
                    isFWReboot = true;
                    rv = true;
                }
                if ((command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0xC7 && command[14] == 0xFF && command[15] == 0x00))
                {
                    isFWReboot = true;
                    rv = true;
                }
                // The 0x25/0x07 pair counts only when byte 13 is nonzero, so the same pair with
                // byte 13 = 0x00 does not reboot.
                if ((command.Length > 13 && 'V' == (char)command[0] && command[10] == 0x25 && command[11] == 0x07 && command[13] > 0x00))
                {
                    rv = true;
                }
                // Tried only when nothing matched and the command starts with "*P" and is longer
                // than 10 bytes. The whole command is decoded as ASCII and uppercased before
                // searching for "PAE|RBT", so a lowercase "pae|rbt" matches too.
                if (rv == false && command.Length > 10 && '*' == (char)command[0] && 'P' == (char)command[1])
                    rv = Encoding.ASCII.GetString(command).ToUpper().Contains("PAE|RBT");
            }
            return rv;
        }

        /// <summary>
        /// Polls the HID list up to six times, 5 s apart, for a device whose DevicePath equals
        /// currentUSBAddress and rebinds to it with updateHIDDevice. It returns on the first
        /// success, otherwise the last code, ERR_DISCONNECT if the path never showed.
        /// </summary>
        private RETURN_CODE DeviceRebootMonitorByUSBPath(string currentUSBAddress, Logger sdklog)
        {
            int count = 0;
            RETURN_CODE rv = RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            HidDevice hidDevice;

            while (count<6)
            {
                var HIDDevices = DeviceList.Local.GetHidDevices();

                // String equality on the full device path; a device that comes back under a
                // different path is never matched.
                if (HIDDevices.Any(s => currentUSBAddress.Equals(s.DevicePath)))
                {
                    // Errors from the lookup or from updateHIDDevice are logged and swallowed so
                    // polling continues on the next pass.
                    try
                    {
                        hidDevice = HIDDevices.First(s => currentUSBAddress.Equals(s.DevicePath));
                        rv = updateHIDDevice(hidDevice, false);
                        
                    }
                    catch
                    {
                        sdklog.Info("Try to retrieve usb informaion failed");
                    }
                }

                if (rv == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rv;
                }

                // The pause runs after the sixth failed check as well, so a failure returns after
                // about 30 s.
                Common.pause(5000);
                count++;
            }
            return rv;
        }


        /// <summary>
        /// Closes the reboot target, waits 5 s (30 s for a firmware reboot), then checks
        /// foundrebootCommObject three times 5 s apart. The flag is reset when consumed so the next
        /// reboot starts from false; worst case is about 20 s, or 45 s for firmware, before the
        /// final rescan.
        /// </summary>
        private RETURN_CODE DeviceRebootMonitorByEvent( Logger sdklog )
        {
            if (rebootCommObject != null)
            {
                rebootCommObject.deviceClose();
            }

            Common.pause(5000);//wait for break usb connection
            if (isFWReboot)//extra wait for fw reboot
            {
                Common.pause(25000);
            }

            for (int i = 0; i < 3; i++)
            {
                if (MilaRexComm.foundrebootCommObject)
                {
                    MilaRexComm.foundrebootCommObject = false;
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                Common.pause(5000);
            }

            // Forces a device list scan as the last chance for the flag to be set before giving up
            // with ERR_DISCONNECT.
            Profile.devListChanged(null, null);
            if (MilaRexComm.foundrebootCommObject)
            {
                MilaRexComm.foundrebootCommObject = false;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
        }


        //wait for new device to show up in usb list - timeout given in seconds
        //returns null if originalList does not vary
        private HidDevice getNewDevice(HidDevice[] originalList, int timeout)
        {
            // timeout is in seconds and the list is rescanned every second, so 60 gives up after
            // about a minute and returns null.
            DateTime endTime = DateTime.Now.AddSeconds(timeout);
            while (DateTime.Now < endTime)
            {
                var HIDDevices = DeviceList.Local.GetHidDevices().ToArray();
                foreach (var d in HIDDevices)
                {
                    // Whichever device not in the snapshot is enumerated first is returned,
                    // whether or not it is the unit that rebooted.
                    if (!originalList.Contains(d))
                    {
                        return d;
                    }
                }
                Common.pause(1000);
            }
            return null;
        }


        //request reboot and check if command succeded and usb device restarted
        private RETURN_CODE waitForC775(HidDevice[] usbDev)
        {
            // Expects the device to show up as new twice in a row: first within 60 s of the
            // pre-command snapshot, then as another new device within 90 s. Each is bound with
            // updateHIDDevice; a missing one gives NOT_ATTACHED and a binding error is returned as
            // is.
            HidDevice mfc = getNewDevice(usbDev, 60);
            if (mfc == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }

            RETURN_CODE rv = updateHIDDevice(mfc, false);
            if (rv != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rv;
            }
            // A fresh snapshot that includes the first new device, so the second wait only ends on
            // yet another newly appearing device.
            usbDev = DeviceList.Local.GetHidDevices().ToArray();

            HidDevice sr = getNewDevice(usbDev, 90);
            if (sr == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }

            rv = updateHIDDevice(sr, false);
            if (rv != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rv;
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Turns USB monitoring off for the whole sequence; every return path below turns it back
        /// on. The snapshot splits this device from the rest so the reappearing unit can be picked
        /// out later.
        /// </summary>
        private RETURN_CODE usbRebootRequestNGA(byte[] command, ref byte[] response, bool wrapNGA, bool isFWReboot)
        {
            Profile.noUSBMonitoring = true;
            var DIA = DeviceList.Local.GetHidDevices().ToArray();    //list of hid devices before making request -  to make sure of matching

            HidDevice originalDevice = null;
            List<HidDevice> otherDevices = new List<HidDevice>();


            foreach (HidDevice d in DIA)
            {
                // The entry equal to usbDeviceInfo becomes originalDevice; all others form
                // otherDevices, the baseline that any later device is compared against.
                if (this.usbDeviceInfo != d) { otherDevices.Add(d); }
                else { originalDevice = d; }
            }

            ZALNORIA_Device.sendDataSentCallback(this.deviceType, command, ident);
            //OneTime
            this.deviceClose();

            // The sent-data callback above reports the raw command, while the NGA-wrapped frame
            // built here is what goes to the device.
            byte[] sendCmd = GardaTia.Common.makeCommand(command);
            // for request reboot, log have different output

            try
            {
                // The device was closed just above, so the exchange goes through
                // Profile.sendNGAtoUSB with a 6000 ms limit; any exception is treated as no
                // response.
                response = Profile.sendNGAtoUSB(sendCmd, originalDevice, this.usbDevice, 6000);//for umrtreader
            }
            catch(Exception)
            {
                response = null;
            }

            //response to 0-bytes
            if (response == null)
                response = new byte[16];

            ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, response, ident);
            // Byte 3 of 0x15 means refusal: the code is bytes 4 and 5 big-endian, so 0x01, 0x02
            // gives 258. The device is reopened and monitoring restored because no reboot follows.
            if (response[3] == 0x15 && response.Length > 6)
            {
                deviceOpen(false);
                Profile.noUSBMonitoring = false;
                return (RETURN_CODE)(response[4] * 256 + response[5]); ; 
            }

            //if 0x06 is not returned - the device will not reboot
            if (response[3] != 0x06)
            {
                deviceOpen(false);
                Profile.noUSBMonitoring = false;
                // Any other byte 3 except 0x06 becomes 0x0C00 + 256 + byte 11; for example byte 11
                // = 0x05 gives 0x0D05.
                return (RETURN_CODE)(0x0C00 + 256 + response[11]);
            }

            //expected result:
            //close device, re-open
            //preferably sync (via timer) for testing
            this.usbDevice = null; //to avoid nodevice messages due to usb port closing

             // The initial wait is 5 s, or 15 s when isFWReboot is set.
             Common.pause(5000);//wait for device to break conection
            if (isFWReboot)
                Common.pause(10000);

            // evenResp holds the length of the latest check reply; 9 or more bytes counts as a
            // live device, and the outer loop makes at most 7 attempts.
            int evenResp = 0;
            int i;
            HidDevice newInfo = null;
            //try and open 7 times - after 10s - before assuming reboot didn't work
            for (i = 0; evenResp < 9 && i < 7; i++)
            {
                //get the device
                newInfo = null;


                // Up to 10 scans 3 s apart, about 30 s, look for a device missing from
                // otherDevices. When one shows, the object is closed and reopened before the check
                // command.
                for (int j = 0; newInfo == null && j < 10; j++)
                {
                    var DIB = DeviceList.Local.GetHidDevices().ToArray();    //list of hid devices after reboot request
                    //isolate new device
                    foreach (HidDevice d in DIB)
                    {
                        // If several devices are new, the last one in enumeration order wins; the
                        // original device itself also qualifies because it was never put in
                        // otherDevices.
                        if (!otherDevices.Contains(d)) { newInfo = d; }
                    }

                    if (newInfo == null)
                    {
                        Common.pause(3000);     //wait 3 seconds before trying to see if device showed up
                    }
                    else
                    {
                        deviceClose();
                        deviceOpen(false); //for umrtread
                    }

                }

                // A full scan with no new device ends the sequence. The object is closed and
                // removed from connectionDict, the disconnected callback fires, the device type is
                // reset to NONE and the static reboot target cleared.
                if (newInfo == null)
                {
                    //did not find a new device displayed after monitoring for intended time - converting to timeout error
                    deviceClose();

                    lock (Profile.connectionDict)
                    {
                        Profile.connectionDict.Remove(this);
                    }

                    ZALNORIA_Device.sendCallbackDisconnected(this.getDeviceType(), serialNumber, ident, false);
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);

                    MilaRexComm.rebootCommObject = null;
                    Profile.noUSBMonitoring = false;
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }


                //1-byte query to make sure device reboot
                sendCmd = GardaTia.Common.makeCommand(Common.getByteArray("7831"));   //check after reboot
                // Sends the "7831" query, NGA-wrapped, to the new device with a 3000 ms limit; a
                // null reply leaves evenResp at its previous value.
                byte[] checkResponse = Profile.sendNGAtoUSB(sendCmd, newInfo, this.usbDevice, 3000);  //for umrtreader

                if (checkResponse != null)
                    evenResp = checkResponse.Length;

                // Pauses 3 s between failed checks, so seven failures cost at least 21 s on top of
                // the scans.
                if (evenResp < 9)
                    Common.pause(3000); //wait before trying again
            }

            // The reply proved the device alive: PATH and usbDeviceInfo switch to the new device
            // before it is reopened.
            if (evenResp > 8)
            {
                PATH = newInfo.DevicePath;
                this.usbDeviceInfo = newInfo;
                deviceOpen(false);                    //need to do open for NGA update 
                Profile.noUSBMonitoring = false;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // Seven checks without a long enough reply: the same teardown as when no device
            // appeared.
            deviceClose();

            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Remove(this);
            }
            ZALNORIA_Device.sendCallbackDisconnected(this.getDeviceType(), serialNumber, ident, false);
            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);

            MilaRexComm.rebootCommObject = null;
            Profile.noUSBMonitoring = false;
            return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
        }

        /// <summary>
        /// Same sequence as usbRebootRequestNGA with three differences: the command goes out
        /// unwrapped through sendIDGtoUSB, acceptance is read from byte 11, and the check after
        /// reboot alternates two commands and needs 16 or more bytes.
        /// </summary>
        private RETURN_CODE usbRebootRequestIDG(byte[] command, ref byte[] response, bool wrapNGA, bool isFWReboot)
        {
            Profile.noUSBMonitoring = true;
            var DIA = DeviceList.Local.GetHidDevices().ToArray();    //list of hid devices before making request -  to make sure of matching

            HidDevice originalDevice = null;
            List<HidDevice> otherDevices = new List<HidDevice>();

            foreach (HidDevice d in DIA)
            {
                if (this.usbDeviceInfo != d) { otherDevices.Add(d); }
                else { originalDevice = d; }
            }

            ZALNORIA_Device.sendDataSentCallback(this.deviceType, command, ident);
            //OneTime
            this.deviceClose();

            // for request reboot, log have different output

            try
            {
                // A 6000 ms limit; an exception is treated like an empty reply.
                response = Profile.sendIDGtoUSB(command, originalDevice, this.usbDevice, 6000);
            }
            catch (Exception)
            {
                response = null;
            }

            //response to 0-bytes
            if (response == null)
                response = new byte[16];

            ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, response, ident);

            // grsi(p41) returns a 0 at byte 11. ITP(reboot) returns a 99. Not a 6 like NGA
            if (response[11] != 0 && response[11] != 99)
            {
                deviceOpen(false);
                Profile.noUSBMonitoring = false;
                // Any byte 11 other than 0 or 99 aborts the reboot with 0x0C00 + 256 + byte 11;
                // for example 0x0A gives 0x0D0A.
                return (RETURN_CODE)(0x0C00 + 256 + response[11]);
            }

            //expected result:
            //close device, re-open
            //preferably sync (via timer) for testing
            this.usbDevice = null; //to avoid nodevice messages due to usb port closing

            // 5 s wait, or 15 s for a firmware reboot, before scanning for the device.
            Common.pause(5000);//wait for device to break conection
            if (isFWReboot)
                Common.pause(10000);

            int evenResp = 0;
            int i;
            HidDevice newInfo = null;
            //try and open 7 times - after 10s - before assuming reboot didn't work
            for (i = 0; evenResp < 16 && i < 7; i++)
            {
                //get the device
                newInfo = null;


                // Up to 10 scans 3 s apart for a device missing from otherDevices; the last new
                // one found is taken and the object is reopened.
                for (int j = 0; newInfo == null && j < 10; j++)
                {
                    var DIB = DeviceList.Local.GetHidDevices().ToArray();    //list of hid devices after reboot request
                    //isolate new device
                    foreach (HidDevice d in DIB)
                    {
                        if (!otherDevices.Contains(d)) { newInfo = d; }
                    }

                    if (newInfo == null)
                    {
                        Common.pause(3000);     //wait 3 seconds before trying to see if device showed up
                    }
                    else
                    {
                        deviceClose();
                        deviceOpen(false); //for umrtread
                    }

                }

                // No new device after the scans: close, drop from connectionDict, report the
                // disconnect and reset the device type.
                if (newInfo == null)
                {
                    //did not find a new device displayed after monitoring for intended time - converting to timeout error
                    deviceClose();

                    lock (Profile.connectionDict)
                    {
                        Profile.connectionDict.Remove(this);
                    }

                    ZALNORIA_Device.sendCallbackDisconnected(this.getDeviceType(), serialNumber, ident, false);
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);

                    MilaRexComm.rebootCommObject = null;
                    Profile.noUSBMonitoring = false;
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }


                //1-byte query to make sure device reboot
                byte[] sendCmd = GardaTia.Common.grsiP2Command((byte)0x29, (byte)0x00);   //check after reboot
                // Even attempts (0, 2, 4, 6) send the 0x18 query and odd ones the 0x29 query, so
                // the first check uses 0x18.
                if (i % 2 == 0)
                {
                    sendCmd = GardaTia.Common.grsiP2Command((byte)0x18, (byte)0x00);   //check after reboot
                }


                // A null reply keeps the previous evenResp, so only a reply of 16 or more bytes
                // ends the loop early.
                byte[] try21response = Profile.sendIDGtoUSB(sendCmd, newInfo, this.usbDevice, 3000);

                if (try21response != null)
                    evenResp = try21response.Length;

                if (evenResp < 16)
                    Common.pause(3000); //wait before trying again
            }

            // A reply of 16 or more bytes adopts the new device's path and info and reopens it.
            if (evenResp > 15)
            {
                PATH = newInfo.DevicePath;
                this.usbDeviceInfo = newInfo;
                deviceOpen(false);                    //need to do open for NGA update 
                Profile.noUSBMonitoring = false;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // All seven attempts failed: the same teardown as the no-device case.
            deviceClose();

            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Remove(this);
            }
            ZALNORIA_Device.sendCallbackDisconnected(this.getDeviceType(), serialNumber, ident, false);
            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);

            MilaRexComm.rebootCommObject = null;
            Profile.noUSBMonitoring = false;
            return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
        }

        //request reboot and sense drop 
        private RETURN_CODE usbRebootRequest(byte[] command, ref byte[] response, bool wrapNGA, bool isFWReboot)
        {
            // Logger chosen by ident or PATH, following the condition as written.
            NLog.Logger sdklog = Profile.logManager.GetDeviceLogger(string.IsNullOrEmpty(ident) ? ident : PATH);

            if (command == null)
            {
                sdklog.Warn( "command is null, return RETURN_CODE_INVALID_INPUT_PARAMETERS");
                return RETURN_CODE.RETURN_CODE_INVALID_INPUT_PARAMETERS;
            }

            // Non-KB IDG devices go to usbRebootRequestIDG, and non-KB NGA MPOS or SPP devices go
            // to usbRebootRequestNGA; KB, C775 and all other combinations fall through to the
            // generic path below.
            if (!isKB && protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && !isC775)
            {
                sdklog.Warn("usbRebootRequest: !isC775; command:" + Common.getHexStringFromBytes(command));
                return usbRebootRequestIDG(command, ref response, wrapNGA, isFWReboot);
            }
            else if (!isKB && protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA && !isC775)
            {
                if (deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_MPOS || deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_SPP)
                {
                    sdklog.Warn("usbRebootRequest: !isC775; command:" + Common.getHexStringFromBytes(command));
                    return usbRebootRequestNGA(command, ref response, wrapNGA, isFWReboot);
                }
            }

            byte[] finalCmd = null;

            sdklog.Info("_processCommand: responseOnly == false");
            // Framing order: calcNextNGA with wrapNGA gives makeCommand, calcNextITP with wrapNGA
            // gives makeCommandITP, plain wrapNGA depends on the KB protocol, and without wrapNGA
            // the command is copied unchanged.
            if (calcNextNGA && wrapNGA)
            {
                sdklog.Info("_processCommand: calcNGA && wrapNGA");
                finalCmd = GardaTia.Common.makeCommand(command);
            }
            else if (calcNextITP && wrapNGA)
            {
                sdklog.Info("_processCommand: calcITP && wrapNGA");
                finalCmd = GardaTia.Common.makeCommandITP(command);
            }
            else if (wrapNGA)
            {
                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                {
                    sdklog.Info("_processCommand: wrapNGA && KB");
                    finalCmd = GardaTia.Common.makeCommandITP(command);
                }
                else
                {
                    sdklog.Info("_processCommand: wrapNGA");
                    finalCmd = GardaTia.Common.makeCommand(command);
                }
            }
            else
            {
                sdklog.Info("_processCommand: general command");
                finalCmd = new byte[command.Length];
                Array.Copy(command, finalCmd, command.Length);    //make a copy - in order to preserve the original data
            }

            // Registers one expected response under commandLock; when it is the only pending
            // entry, leftover readQueue data is cleared so the Read below cannot pick up an old
            // reply.
            lock (commandLock)
            {
                sdklog.Info("_processCommand: add elem to commandQueue, expect response");
                commandQueue.Enqueue(true);

                if (commandQueue.Count == 1)
                {
                    sdklog.Warn("_processCommand: CheckIt!! commandQueue has 1 element, clear readQueue, readQueue size: {}", readQueue.Count);
                    readQueue.Clear();
                }
            }

            // DIA is the pre-command snapshot that waitForC775 later compares against.
            var DIA = DeviceList.Local.GetHidDevices().ToArray();
            List<HidDevice> otherDevices = new List<HidDevice>();

            foreach (HidDevice d in DeviceList.Local.GetHidDevices().ToArray())
            {
                if (this.usbDeviceInfo != d) { otherDevices.Add(d); }
            }
            // Publishes this object as the static reboot target and clears the found flag before
            // writing, so the flag only reflects a reappearance after this point.
            rebootCommObject = this;
            foundrebootCommObject = false;

            // Removing the object keeps the reappearing device from resolving to this stale entry;
            // C775 units stay in the dictionary.
            lock (Profile.connectionDict)
            {
            // for devices whose option bits have been setup to maintain cdc setting for rebooting
            //  WP30, WP30x
            // For these devices, do not need to disconnect or remove usbcomm object from contectiondict.
            if (!isC775)
            {
                        Profile.connectionDict.Remove(this);
            }
            }


            // A firmware reboot replaces the read timeout with 15000 ms for the Read below and for
            // later reads on this object.
            if (isFWReboot)
            {
                //4801 - works for non-fw updated idmr devices
                //15000 - 256 should be safe for fw update(slowest is 4801 etimated at 12s)
                this.timeout = 15000;
            }
            if (isC775)
            {
                // C775 units also suspend USB monitoring, which waitForC775's caller turns back
                // on.
                Profile.noUSBMonitoring = true;
            }

            string path = this.usbDevice.USBPhysicalAddress;

            sdklog.Info("_processCommand: Write finalCmd: {}", Common.getHexStringFromBytes(finalCmd));
            // The sent callback reports the framed command here, unlike the IDG and NGA paths
            // which report the raw one.
            ZALNORIA_Device.sendDataSentCallback(this.deviceType, finalCmd, ident);
            RETURN_CODE rv = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            rv = this.Write(finalCmd, false);
            sdklog.Info("_processCommand: Write rv: {}", rv);

            //read response as normal
            sdklog.Info("_processCommand: second read!");
            // The response comes back through the ref parameter and the read limit is the timeout
            // field, not a caller value.
            rv = this.Read(ref response, timeout, false);

            ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, response, ident);

            sdklog.Info("_processCommand: after second read, rv: {}, val: {}", rv, Common.getHexStringFromBytes(response));
            // A 16-byte 'V' reply with a nonzero byte 11 turns success into 0x0C00 + 256 + byte
            // 11, for example 0x0D03 for 0x03.
            if (rv == RETURN_CODE.RETURN_CODE_DO_SUCCESS && response != null &&
                response.Length == 16 && response[0] == (int)'V' && response[11] != 0x00)
            {
                rv = (RETURN_CODE)(response[11] + 0x0C00 + 256);
            }

            // A 9-byte reply starting 0x02 with 0x15 at byte 3 turns success into bytes 5 and 6
            // big-endian; 0x00, 0x0C gives 12.
            if (rv == RETURN_CODE.RETURN_CODE_DO_SUCCESS && response != null &&
                response.Length == 9 && response[0] == (int)0x02 && response[3] == (int)0x15)
            {
                rv = (RETURN_CODE)(response[5] * 256 + response[6]);
            }

            // When ZALNORIA_Device.rebootExecuting() reports true, success is returned at once
            // without the reappearance wait below.
            if (rv == RETURN_CODE.RETURN_CODE_DO_SUCCESS && ZALNORIA_Device.rebootExecuting())
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // A failed command means no reboot: the static target is cleared, the object goes back
            // into connectionDict and both USB loop switches are released.
            if (rv != RETURN_CODE.RETURN_CODE_SUCCESS_WAIT_FOR_REBOOT && rv != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                rebootCommObject = null;
                foundrebootCommObject = false;

                lock (Profile.connectionDict)
                {
                    Profile.connectionDict.Add(this);
                }

                Profile.pauseUSBLoop = false;
                Profile.noUSBMonitoring = false;

                return rv;
            }

            if(isC775)
            {
                // C775 units wait for two re-enumerations instead of the flag; monitoring is
                // restored and isC775 cleared so the next command starts without it.
                rv = waitForC775(DIA);
                Profile.noUSBMonitoring = false;
                isC775 = false;

                return rv;
            }

            // Close usb device immediately after reboot command by making device unavailable
            if (rebootCommObject != null)
            {
                // Closing at once makes the old handle unusable while the device drops off the
                // bus.
                rebootCommObject.deviceClose();
            } 

            // Expected result:
            // Close device, re-open preferably sync (via timer) for testing.
            // Not directly adding a device closing because the device might reconnect and dictionary lookup goes back to then connected device.

            Common.pause(8000);//wait for device to break conection

            // 8 s before polling, 33 s in all when a firmware reboot is flagged.
            if (isFWReboot)
                Common.pause(25000);                                   // extra reboot time to add for updating firmware.


            // Three checks 5 s apart; a set flag is consumed and the USB loop released before
            // returning success.
            for (int i = 0; i < 3; i++)
            {
                if (MilaRexComm.foundrebootCommObject)
                {
                    MilaRexComm.foundrebootCommObject = false;
                    Profile.pauseUSBLoop = false;
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                Common.pause(5000);
            }

            // Forces a device list scan, then checks the flag one last time.
            Profile.devListChanged(null, null);
            if (MilaRexComm.foundrebootCommObject)
            {
                MilaRexComm.foundrebootCommObject = false;
                Profile.pauseUSBLoop = false;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // The device did not come back in time: close, drop from connectionDict, report the
            // disconnect, reset the device type and release the USB loop.
            this.deviceClose();

            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Remove(this);
            }

            ZALNORIA_Device.sendCallbackDisconnected(this.getDeviceType(), serialNumber,  ident, false);
            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);

            rebootCommObject = null;
            Profile.pauseUSBLoop = false;

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Main entry for a command. An attached zmqDevice short-circuits to success without
        /// sending, and an uninitialized object returns ERR_DISCONNECT.
        /// </summary>
        public RETURN_CODE processCommand(byte[] command, ref byte[] response, bool wrapNGA = false, int timeout = 3000, bool possibleResponse = false, bool noResponse = false, bool secondResponse = false,
                                            bool responseOnly = false, bool bypassLogging = false, bool secondAttempt = false, bool bypassReboot = false,
                                            int rebootTime = 0, bool bypassPauseHID = false)
        {
            if (zmqDevice != null)
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            if( this.uninitialized)
            {
                
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }

            // A paused HID reader is resumed and given 1 s before the command, unless the caller
            // passes bypassPauseHID.
            if( !bypassPauseHID && usbDevice != null && usbDevice.pauseHID)
            {
                usbDevice.pauseHID = false;
                Common.pause(1000);
            }

            NLog.Logger sdklog = Profile.logManager.GetDeviceLogger(string.IsNullOrEmpty(ident) ? ident : PATH);
            sdklog.Debug("processCommand: command: {}", Common.getHexStringFromBytes(command));
            sdklog.Debug("processCommand: wrapNGA = {}, timeout = {}, possibleResponse: {}, noResponse: {}, secondResponse: {}",
                                                                   wrapNGA, timeout, possibleResponse, noResponse, secondResponse);
            sdklog.Debug("processCommand: responseOnly: {}, bypassLogging: {}, secondAttempt: {}, bypassReboot: {}, reboottime: {}",
                                                                   responseOnly, bypassLogging, secondAttempt, bypassReboot, rebootTime);

            // Reboot state is cleared on every call so a previous command's result cannot leak
            // into this one.
            this.rebootPending = false;
            this.rebootComplete = false;
            isFWReboot = false;

            RETURN_CODE rv;

            //any commands that trigger a reboot will need to be processed with monitoring
            lock (MilaRexComm.processCommandLock)
            {
                // Held under processCommandLock because willReboot writes the isC775 and
                // isFWReboot fields.
                this.rebootPending = this.willReboot(command, this.deviceType, ref isFWReboot);
            }

            // Reboot monitoring runs only off the Xamarin and MAUI mobile targets and when COM is
            // not 100; bypassReboot turns it off for this call.
            if( !Profile.XamarinAndroid && !Profile.MauiAndroid && !Profile.MauiiOS && COM != 100)
            {
                if( bypassReboot)
                {
                    this.rebootPending = false;
                }

                if (this.rebootPending && (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    RETURN_CODE rv2 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    // rebootLock allows one reboot sequence at a time, which the single static
                    // rebootCommObject needs.
                    lock(MilaRexComm.rebootLock)
                    {
                        // Update for linux
                        if (!String.IsNullOrEmpty(this.usbDevice.USBPhysicalAddress) && Profile.RuntimeOS == Profile.SDKRuntimeOS.Windows)
                        {
                            lock (Profile.FWUpdateRebootDeviceAddress)
                            {
                                if (Profile.FWUpdateRebootDeviceAddress.ContainsKey(this.usbDevice.USBPhysicalAddress))
                                {
                                    Profile.FWUpdateRebootDeviceAddress.Remove(this.usbDevice.USBPhysicalAddress);
                                }
                                Profile.FWUpdateRebootDeviceAddress.Add(this.usbDevice.USBPhysicalAddress, this.ident);
                            }
                        }

                        rv2 = this.usbRebootRequest(command, ref response, wrapNGA, isFWReboot);

                        if (response == null)
                        {
                            sdklog.Debug("usbRebootRequest: no response from device");
                        }
                    }
                    // After a reboot the next-frame flags are cleared so the first command to the
                    // restarted device is not framed by leftover state.
                    this.calcNextNGA = false;
                    this.calcNextITP = false;
                    this.calcNextIDG = false;
                    return rv2;
                }
            }

            // adjustTimeout may change timeout before it is handed to _processCommand.
            this.adjustTimeout(command, ref timeout);
            // A rebootTime of 0 selects Profile.rebootDelaySTD.
            if (rebootTime == 0)
            {
                //get default
                rebootTime = Profile.rebootDelaySTD;
            }

            //rebootTime adjust
            this.doubleReboot = false;
            this.addRebootDelay = false;
            //for FW update in SRED Units
            if (command != null && command.Length > 17 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x43 && command[14] == 0xFF && command[15] == 0xFF && command[16] == 0xFF && command[17] == 0xFF)
            {
                // Same firmware pattern as willReboot; doubleReboot is set only for pid 0x4460,
                // 0x4500 or 0x4501, while addRebootDelay is set for every device.
                sdklog.Debug("processCommand: doublereboot set 1");
                doubleReboot = this.pid == 0x4460 || this.pid == 0x4500 || this.pid == 0x4501;
                // The C7/47 pattern below is checked on command[11] only, without the byte 14 test
                // willReboot applies.
                this.addRebootDelay = true;
            }
            if (command != null && command.Length > 11 && 'V' == (char)command[0] && command[10] == 0xC7 && command[11] == 0x47)
            {
                sdklog.Debug("processCommand: doublereboot set 2");
                doubleReboot = this.pid == 0x4460 || this.pid == 0x4500 || this.pid == 0x4501;
                this.addRebootDelay = true;
            }

            // Each call starts with no reboot or disconnect expected.
            this.markForReboot = MilaRexComm.RebootDisconnectExpectingState.RebootAndDisconnectAreNotExpecting;

            sdklog.Info("processCommand: calling _processCommmand proxy");
            rv = RETURN_CODE.RETURN_CODE_NOT_ATTACHED;

            // On the mobile targets and COM 100 a pending reboot is not monitored here; the flag
            // is dropped and notifyRebootFinish is raised instead.
            if ((Profile.XamarinAndroid || Profile.MauiAndroid || Profile.MauiiOS || COM == 100) && this.rebootPending)
            {
                this.rebootPending = false;
                Profile.notifyRebootFinish = true;
            }
            else
            {
                Profile.notifyRebootFinish = false;
            }   

            // A reboot still pending here was not taken by the USB branch above; if
            // getDeviceConnection reports USB, the call still holds rebootLock.
            if (this.rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
            {
                lock (MilaRexComm.rebootLock)
                {
                    rv = this._processCommand(command, ref response, wrapNGA, timeout, possibleResponse, noResponse, secondResponse, responseOnly, bypassLogging, secondAttempt, this.rebootPending);
                }   
            }
            else
            {
                rv = this._processCommand(command, ref response, wrapNGA, timeout, possibleResponse, noResponse, secondResponse, responseOnly, bypassLogging, secondAttempt, this.rebootPending);
            }
            sdklog.Info("processCommand: after processing _processCommand, return, rv = {}, response: {}", rv, Common.getHexStringFromBytes(response));

            //changed as QP20 does not to rediscover/re-connect as a new device
            if (rv == RETURN_CODE.RETURN_CODE_SUCCESS_WAIT_FOR_REBOOT && getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP && !this.isSecure &&
                    this.simplePing(this.ident))
            {
                // A non-secure IP device that answers a ping after WAIT_FOR_REBOOT is reopened and
                // the same command sent once more. If reopening fails, it is dropped from
                // connectionDict and reported disconnected with an empty serial number.
                this.deviceClose();
                if(this.deviceOpen(false))
                {
                    rv = this._processCommand(command, ref response, wrapNGA, timeout, possibleResponse, noResponse, secondResponse, responseOnly, bypassLogging, secondAttempt, this.rebootPending);
                }
                else
                {
                    this.deviceClose();

                    lock (Profile.connectionDict)
                    {
                        Profile.connectionDict.Remove(this);
                    }

                    ZALNORIA_Device.sendCallbackDisconnected(this.getDeviceType(), "", this.ident, false);
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }
                
            }
            // Returns the code from _processCommand, or from the resend after an IP reopen.
            return rv;
        }

        /// <summary>
        /// Takes the object out of connectionDict; endRB puts it back.
        /// </summary>
        private void startRB(){
            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Remove(this);
            }
		}

        private void endRB(){
            lock (Profile.connectionDict)
            {
                // The Contains check keeps a repeated endRB from adding the object twice.
                if( !Profile.connectionDict.Contains(this))
                {
                    Profile.connectionDict.Add(this);
                }
            }
		}
    }
}
