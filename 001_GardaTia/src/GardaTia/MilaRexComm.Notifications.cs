/*
 * Handles traffic coming back from a payment-card device and turns it into status codes and host
 * callbacks. Command replies are scanned for an extended error code. Multipart replies are
 * stitched together across reads in the shared response63 buffer, and split notifications in
 * notificationBuffer, so frames must be passed in arrival order. Unsolicited frames (function
 * keys, ICC events, notifications, device log text, EMV prompts) are recognized by fixed byte
 * positions and forwarded through ZALNORIA_Device callbacks, with EMV frames decoded field by
 * field into EMV_Callback objects. Replies are validated by length plus LRC and additive sum, or
 * by a CRC for frames opening 0x56 0x69 0x56, and a background task enforces a PIN-entry deadline.
 */
using HidSharp;
using GardaTia.HID;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        #region _Entry Points
        /// <summary>
        /// Sends a command through the comm held in Profile.KioskIIIComm and, when the reply
        /// carries an error status, stores a 32-bit extended code in lastExtendedErrorCode. When
        /// that comm is null, returns RETURN_CODE_ERR_INVALID_PARAMETER without sending. Otherwise
        /// the processCommand result is returned unchanged whatever the reply bytes hold, so
        /// callers read lastExtendedErrorCode separately.
        /// </summary>
        public static RETURN_CODE sendCommandKIII(byte[] command, ref byte[] response, bool wrapNGA, int timeout)
        {
            MilaRexComm comm = Profile.KioskIIIComm;
            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // Cleared before sending so that a code from an earlier command never survives a reply
            // that carries none.
            lastExtendedErrorCode = 0;
            RETURN_CODE retVal = comm.processCommand(command, ref response, wrapNGA, timeout, false, false, false, false, false, false, false, 0, false);
            if (response != null)
            {
                // First layout: byte 8 is 0x32, byte 11 is 0x0A and byte 13 holds status 4, with
                // the code big-endian in bytes 14 to 17. A length above 17 guarantees that index
                // 17 exists.
                if (response.Length > 17)
                {
                    if (response[11] == 0x0A)
                    {
                        if (response[13] == 4) // status = error
                        {
                            if (response[8] == 0x32)
                            {
                                // Big-endian assembly: bytes 00 00 01 2C give 0x0000012C = 300.
                                lastExtendedErrorCode = (response[14] * 0x01000000 + response[15] * 0x00010000 + response[16] * 0x00000100 + response[17]);
                            }
                        }                        
                    }                    
                }

                // Second layout, one byte further on, for replies whose byte 8 is 0x33 or 0x34.
                // Byte 8 differs between the two layouts, so at most one of them can set the code.
                if (response.Length > 18)
                {
                    if (response[12] == 0x0A)
                    {
                        if (response[14] == 4)  // status = error
                        {
                            if (response[8] == 0x33 || response[8] == 0x34)
                            { 
                                lastExtendedErrorCode = (response[15] * 0x01000000 + response[16] * 0x00010000 + response[17] * 0x00000100 + response[18]);
                            }
                        }                        
                    }
                }
            }

            return retVal;
        }      

        /// <summary>
        /// Looks up a comm through Profile.getComm under the syncRoot7 lock, creating that lock
        /// object on first use. An empty ip is replaced by ZALNORIA_Device._path before the lookup,
        /// while a null ip is passed through as null.
        /// </summary>
        public static MilaRexComm currentComm(string ip = "")
        {
            Profile.DebugWriteLine("", sGetTimestamp() + " before syncroot 7a ");
            if (syncRoot7 == null) syncRoot7 = new object();
            lock (syncRoot7)
            {
                Profile.DebugWriteLine("", sGetTimestamp() + " after syncroot 7 ");
                if (ip != null)
                {
                    if (ip.Length == 0)
                        ip = ZALNORIA_Device._path;
                }
                return Profile.getComm(ip);
            }
        }
        #endregion _Entry Points

        #region _Calc_flags
        /// <summary>
        /// Clears the three calcNext flags together, so none of them carries over to the next
        /// exchange.
        /// </summary>
        private void resetFlags()
        {
            this.calcNextITP = false;
            this.calcNextNGA = false;
            this.calcNextIDG = false;
        }
        #endregion

        #region _Recieve_Subs

        /// <summary>
        /// Classifies one received frame. True means the frame was consumed here and the caller
        /// should not treat it as the awaited reply. Frames under 18 bytes are rejected at once.
        /// Multipart chunks, marked by GRSI_P2_MULTIPART_END_GET in byte 10, are gathered in
        /// response63 first; fixed function-key frames and notifications are checked after that.
        /// Because readData is passed by ref, the final chunk replaces the caller's array with the
        /// reassembled reply.
        /// </summary>
        public bool isNotification(ref byte[] readData)
        {
            if (readData == null || readData.Length < 18)
            {
                return false;
            }
            if (readData[10] == (byte)grsiP2.GRSI_P2_MULTIPART_END_GET)
            {
                // Byte 11 of zero marks the last chunk. When earlier chunks are held, this chunk
                // is appended, the whole payload is rebuilt into a fresh frame with
                // Common.grsiP2Command, and response63 is reset so the next multipart reply starts
                // empty. False is returned so that the rebuilt frame is handled as the reply. With
                // nothing held, the last chunk is left as it arrived.
                if (readData[11] == 0)
                {
                    if (response63 != null && response63.Length > 0)
                    {
                        int count;
                        byte[] hold;
                        // The chunk length is big-endian in bytes 12 and 13, and the data starts
                        // at byte 14. The length is clamped to the bytes actually present, so a
                        // 30-byte frame announcing 00 20 (32) yields only 16 bytes.
                        count = readData[12] * 256 + readData[13];
                        count = Math.Min(count, readData.Length - 14);
                        hold = new byte[response63.Length + count];
                        Array.Copy(response63, hold, response63.Length);
                        Array.Copy(readData, 14, hold, response63.Length, count);
                        response63 = new byte[hold.Length];
                        Array.Copy(hold, response63, hold.Length);
                        readData = Common.grsiP2Command((byte)grsiP2.GRSI_P2_MULTIPART_END_GET, 0, response63);
                        response63 = null;
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (readData[11] == (byte)grsiP2.GRSI_P2_CONTINUE_TO_GET)
                {
                    // An intermediate chunk, marked by GRSI_P2_CONTINUE_TO_GET in byte 11, starts
                    // or extends response63 and returns true, so the caller keeps reading until
                    // the last chunk arrives.
                    int count;
                    byte[] hold;
                    count = readData[12] * 256 + readData[13];                    
                    count = Math.Min(count, readData.Length - 14);
                    if (response63 == null || response63.Length == 0)
                    {
                        response63 = new byte[count];
                        Array.Copy(readData, 14, response63, 0, count);
                        return true;
                    }
                    else
                    {
                        hold = new byte[response63.Length + count];
                        Array.Copy(response63, hold, response63.Length);
                        Array.Copy(readData, 14, hold, response63.Length, count);
                        response63 = new byte[hold.Length];
                        Array.Copy(hold, response63, hold.Length);
                        return true;
                    }
                }
            }

            // Two fixed five-byte prefixes map to function keys 'C' and 'E'. For each,
            // sendDataReceiveCallback receives a fixed 4-byte sequence, then a FunctionKey
            // callback carries the key letter. A multipart frame whose byte 11 matched neither
            // chunk marker also reaches these checks.
            if (readData[0] == 0x01 && readData[1] == 0x02 && readData[2] == 0x03 && readData[3] == 0x4B && readData[4] == 0x0E)
            {
                ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, Common.getByteArray("02034B0E"), this.ident);
                ZALNORIA_Device.sendCallback(DeviceState.FunctionKey, new Byte[] { (byte)'C' }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                return true;
            }
            else if (readData[0] == 0x01 && readData[1] == 0x02 && readData[2] == 0x02 && readData[3] == 0x5B && readData[4] == 0x2F)
            {
                ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, Common.getByteArray("02025B2F"), this.ident);
                ZALNORIA_Device.sendCallback(DeviceState.FunctionKey, new Byte[] { (byte)'E' }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                return true;
            }
            else if (processNotification(readData))
            {
                // processNotification has already raised its Notification callback. In addition,
                // frames starting 00 0A pass their next 10 bytes to sendDataReceiveCallback. A
                // recognized notification without that prefix still ends in false.
                if (readData != null && readData.Length > 11)
                {
                    if (readData[0] == 0 && readData[1] == 10)
                    {
                        byte[] ret = new byte[10];
                        Array.Copy(readData, 2, ret, 0, 10);
                        ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, ret, this.ident);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reassembles multipart replies in response63 the same way as the ref overload of
        /// isNotification. It only handles frames of at least 16 bytes whose first byte is 0x56,
        /// and it does no function-key or notification matching. True is returned for an
        /// intermediate chunk. Any frame that is not a chunk returns false with readData untouched.
        /// </summary>
        public bool is63(ref byte[] readData)
        {
            if (readData == null || readData.Length < 16)
            {
                return false;
            }
            if (readData[0] != 0x56)
            {
                return false;
            }
            if (readData[10] == (byte)grsiP2.GRSI_P2_MULTIPART_END_GET)
            {
                if (readData[11] == 0)
                {
                    if (response63 != null && response63.Length > 0)
                    {
                        int count;
                        byte[] hold;
                        byte hold2;
                        count = readData[12] * 256 + readData[13];
                        count = Math.Min(count, readData.Length - 14);
                        hold = new byte[response63.Length + count];
                        Array.Copy(response63, hold, response63.Length);
                        Array.Copy(readData, 14, hold, response63.Length, count);
                        response63 = new byte[hold.Length];
                        Array.Copy(hold, response63, hold.Length);
                        readData = Common.grsiP2Command((byte)grsiP2.GRSI_P2_MULTIPART_END_GET, 0, response63);

                        // After rebuilding, the last two bytes of the new frame are exchanged, so
                        // their order differs from what Common.grsiP2Command produced; the ref
                        // overload of isNotification does not do this.
                        hold2 = readData[readData.Length - 1];
                        readData[readData.Length - 1] = readData[readData.Length - 2];
                        readData[readData.Length - 2] = hold2;

                        response63 = null;
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (readData[11] == (byte)grsiP2.GRSI_P2_CONTINUE_TO_GET)
                {
                    int count;
                    byte[] hold;
                    count = readData[12] * 256 + readData[13];
                    count = Math.Min(count, readData.Length - 14);
                    if (response63 == null || response63.Length == 0)
                    {
                        response63 = new byte[count];
                        // response63 was just sized to count, so this copies exactly the clamped
                        // chunk length.
                        Array.Copy(readData, 14, response63, 0, response63.Length);
                        return true;
                    }
                    else
                    {
                        hold = new byte[response63.Length + count];
                        Array.Copy(response63, hold, response63.Length);
                        Array.Copy(readData, 14, hold, response63.Length, count);
                        response63 = new byte[hold.Length];
                        Array.Copy(hold, response63, hold.Length);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Extracts a device log record and hands it to the host. The frame must be longer than 16
        /// bytes and carry 0x4C 0x47 in bytes 10 and 11. The payload length is big-endian in bytes
        /// 12 and 13, clamped to what follows byte 13. When deviceLogCallback is set it gets the
        /// payload decoded as ASCII; otherwise the raw bytes go out as a LogEvent tagged with
        /// this.PATH. A zero-length payload returns false and raises nothing.
        /// </summary>
        private bool processLog(byte[] resData)
        {
            if (resData == null || resData.Length < 14)
            {
                return false;
            }
            bool ret = false;
            if (resData != null && resData.Length > 16)
            {
                if (resData[10] == 0x4C && resData[11] == 0x47)
                {
                    byte[] readData = new byte[Math.Min(((int)resData[12] * 256) + (int)resData[13], resData.Length - 14)];
                    if (readData.Length > 0)
                    {
                        Array.Copy(resData, 14, readData, 0, readData.Length);
                        string path = "";
                        path = this.PATH;
                        if (ZALNORIA_Device.deviceLogCallback != null)
                        {
                            string ss = System.Text.Encoding.ASCII.GetString(readData);
                            ZALNORIA_Device.deviceLogCallback(ss, path);
                        }
                        else
                        {
                            ZALNORIA_Device.sendCallback(DeviceState.LogEvent, readData, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, path);
                        }
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// This non-ref overload classifies a frame without replacing the caller's array and
        /// without multipart handling. It adds two cases of its own: it joins notifications split
        /// across frames and recognizes an ICC status frame. Frames under 18 bytes return false,
        /// and true means the frame was consumed.
        /// </summary>
        public bool isNotification(byte[] readData)
        {
            if (readData == null || readData.Length < 18)
            {
                return false;
            }
            // NGA
            if (readData[0] == 0x03 && notificationBuffer != null)
            {
                // A frame starting 0x03 continues a notification already begun in
                // notificationBuffer: every byte after the first is appended and the frame is
                // consumed. When notificationBuffer is null, 0x03 and 0x04 frames fall through to
                // the checks below instead.
                byte[] hold = new byte[notificationBuffer.Length];
                Array.Copy(notificationBuffer, hold, hold.Length);                
                notificationBuffer = new byte[(readData.Length - 1) + hold.Length];
                Array.Copy(hold, notificationBuffer, hold.Length);
                Array.Copy(readData, 1, notificationBuffer, hold.Length, readData.Length - 1);
                return true;
            }
            else if (readData[0] == 0x04 && notificationBuffer != null)
            {
                // A frame starting 0x04 appends its tail the same way and completes the
                // notification.
                byte[] hold = new byte[notificationBuffer.Length];
                Array.Copy(notificationBuffer, hold, hold.Length);                
                notificationBuffer = new byte[(readData.Length - 1) + hold.Length];
                Array.Copy(hold, notificationBuffer, hold.Length);
                Array.Copy(readData, 1, notificationBuffer, hold.Length, readData.Length - 1);
                // The total length is the big-endian value in bytes 13 and 14 plus 16, clamped to
                // the buffer. With 00 20 there it is 48 bytes, or all 40 if only 40 were gathered.
                // The trimmed notification goes to sendDataReceiveCallback and to the parser, then
                // the buffer is dropped so the next 0x03 or 0x04 frame is not appended to it.
                int len = (notificationBuffer[13] * 256) + notificationBuffer[14] + 16;
                len = Math.Min(len, notificationBuffer.Length);
                byte[] ret = new byte[len];
                Array.Copy(notificationBuffer, ret, len);
                ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, ret, this.ident);                
                parse.processReceivedData(this.deviceType, ret);
                this.notificationBuffer = null;
                return true;
            }
            else if (readData[0] == 0x01 && readData[1] == 0x45 && readData[2] == 0x00 && readData[3] == 0x55)
            {
                // For prefix 01 45 00 55, eleven bytes from index 1 go to sendDataReceiveCallback,
                // and a UniPayICC callback carries bytes 4, 6 and 7. The 18-byte minimum keeps all
                // of these indexes in range.
                byte[] ret = new byte[11];
                Array.Copy(readData, 1, ret, 0, 11);
                ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, ret, this.ident);
                ZALNORIA_Device.sendCallback(DeviceState.UniPayICC, new Byte[] { readData[4], readData[6], readData[7] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                return true;
            }
            else if (readData[0] == 0x01 && readData[1] == 0x02 && readData[2] == 0x03 && readData[3] == 0x4B && readData[4] == 0x0E)
            {
                ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, Common.getByteArray("02034B0E"), this.ident);
                ZALNORIA_Device.sendCallback(DeviceState.FunctionKey, new Byte[] { (byte)'C' }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                return true;
            }
            else if (readData[0] == 0x01 && readData[1] == 0x02 && readData[2] == 0x02 && readData[3] == 0x5B && readData[4] == 0x2F)
            {
                ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, Common.getByteArray("02025B2F"), this.ident);
                ZALNORIA_Device.sendCallback(DeviceState.FunctionKey, new Byte[] { (byte)'E' }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                return true;
            }
            else if (processNotification(readData))
            {
                if (readData != null && readData.Length > 11)
                {
                    if (readData[0] == 0x00 && readData[1] == 0x0A)
                    {
                        byte[] ret = new byte[10];
                        Array.Copy(readData, 2, ret, 0, 10);
                        ZALNORIA_Device.sendDataReceiveCallback(this.deviceType, ret, this.ident);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Arms a PIN-entry deadline and returns at once; the wait runs on a pool task in
        /// _pinTimeout. Timeouts below 5 seconds are raised to 5, so 3 becomes 5 and the deadline
        /// lands 5 seconds from now. Calling again moves endtime, which an already running loop
        /// also reads, and starts one more task.
        /// </summary>
        public void startPINTimeout(int timeout)
        {
            if (timeout < 5) timeout = 5;
            _pinTimeoutValue = timeout;
            this.endtime = DateTime.Now.AddSeconds((double)timeout);
            timeoutValid = true;
            Task.Factory.StartNew(() => this._pinTimeout());
        }

        public void startSwipeTimeout(int timeout)
        {
        }

        /// <summary>
        /// Polls once a second, so the deadline is noticed up to about a second late. If
        /// pinpadEvent is cleared before endtime, the wait ends with no action. If it is still set
        /// afterwards, SDK status is reset, endtime is pushed 2 seconds ahead and a terminate
        /// command is sent with a 3000 ms timeout, its reply ignored. A PINTimeout callback is then
        /// raised and supressCancel is set.
        /// </summary>
        private void _pinTimeout()
        {
            while (pinpadEvent && DateTime.Now < this.endtime)
            {
                Common.pause(1000);
            }

            if (pinpadEvent)
            {
                resetSDKStatus();
                this.endtime = DateTime.Now.AddSeconds(2);
                byte[] command = new byte[1];
                byte[] results = new byte[1];
                command = Common.grsiP2Command((byte)grsiP2.GRSI_P2_ENTRY_OR_EMV_TERMINATE, 0);
                this.processCommand(command, ref results, true, 3000, false, false, false, false, false, false, false, 0, false);
                ZALNORIA_Device.sendCallback(DeviceState.PINTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, this.ident);
                supressCancel = true;
            }
        }

        /// <summary>
        /// Passes a complete reply to the MilaRex_parse instance, creating it on first use and
        /// rebinding its comm to this object each time. When ZALNORIA_Device.clearArrays is set,
        /// the caller's array is zeroed in place after parsing, so it holds no data on return. Null
        /// input is ignored.
        /// </summary>
        public void parseData(byte[] results)
        {
            if (results != null)
            {
                // create the parser obj if needed
                if (parse == null)
                {
                    parse = new MilaRex_parse(this);
                }

                parse.comm = this;
                DebugWriteLine("Parsing Data");
                parse.processReceivedData(this.deviceType, results);

                if (results != null && ZALNORIA_Device.clearArrays)
                {
                    Array.Clear(results, 0, results.Length);
                }
            }
        }
        /// <summary>
        /// Registers a button callback under ID, replacing any earlier one, so a repeated ID never
        /// throws. A null callback is ignored and leaves any existing entry in place. As with any
        /// Dictionary, a null ID throws.
        /// </summary>
        public void addButtonToDict(string ID, buttonCallback cb)
        {
            if (cb == null) return;
            if (this.buttonDict == null)
            {
                this.buttonDict = new Dictionary<string, buttonCallback>();
            }
            if (this.buttonDict.ContainsKey(ID))
            {
                this.buttonDict.Remove(ID);
            }
            this.buttonDict.Add(ID, cb);
        }
        /// <summary>
        /// Removes the entry if present. An absent ID or a never-created dictionary is a no-op,
        /// except that the dictionary is then created empty.
        /// </summary>
        public void removeButtonFromDict(string ID)
        {
            if (this.buttonDict == null)
            {
                this.buttonDict = new Dictionary<string, buttonCallback>();
            }
            if (this.buttonDict.ContainsKey(ID))
            {
                this.buttonDict.Remove(ID);
            }
        }
        /// <summary>
        /// Follows the same replace-on-duplicate rule as addButtonToDict, but a null callback is
        /// stored rather than ignored.
        /// </summary>
        public void addTenKeyToDict(string ID, tenKeyCallback cb)
        {
            if (this.tenKeyDict == null)
            {
                this.tenKeyDict = new Dictionary<string, tenKeyCallback>();
            }
            if (this.tenKeyDict.ContainsKey(ID))
            {
                this.tenKeyDict.Remove(ID);
            }
            this.tenKeyDict.Add(ID, cb);
        }
        public void removeTenKeyFromDict(string ID)
        {
            if (this.tenKeyDict == null)
            {
                this.tenKeyDict = new Dictionary<string, tenKeyCallback>();
            }
            if (this.tenKeyDict.ContainsKey(ID))
            {
                this.tenKeyDict.Remove(ID);
            }
        }
        /// <summary>
        /// Removes 63-byte blocks from results, each recognized by 0xCC at offsets 0, 10, 20, 30,
        /// 40 and 62 from its start. After each removal the scan restarts at the front of the
        /// shortened array, and it stops only when a full pass finds no block. The loop bound means
        /// a block is only recognized when at least two bytes follow it.
        /// </summary>
        private void filterIDGExtraData(ref byte[] results)
        {
            bool done = false;
            while (!done)
            {
                done = true;
                for (int i = 0; i < results.Length - 64; i++)
                {
                    int len = results.Length;
                    if (results[i] == 0xCC                      // different indexes
                        && results[i + 10] == 0xCC              // to minimize
                        && results[i + 20] == 0xCC              // accidental
                        && results[i + 30] == 0xCC              // matches
                        && results[i + 40] == 0xCC
                        && results[i + 62] == 0xCC)
                    {
                        done = false;
                        byte[] temp = new byte[len - 63];  // discard 63 bytes
                        if (i == 0)
                        {
                            if (len == 63)
                            {
                                results = new byte[0];
                                return;
                            }
                            Buffer.BlockCopy(results, 63, temp, 0, len - 63);
                        }
                        else
                        {
                            // Example: in 200 bytes with a block at 50, bytes 0 to 49 are kept, 50
                            // to 112 are dropped and 113 to 199 are appended, leaving 137.
                            Buffer.BlockCopy(results, 0, temp, 0, i);
                            Buffer.BlockCopy(results, i + 63, temp, i, len - i - 63);
                        }
                        // Setting i to len ends the for loop at once, since results now refers to
                        // a shorter array. done is false, so the while loop scans again.
                        i = len;  // stop
                        results = new byte[len - 63];  // get out
                        Buffer.BlockCopy(temp, 0, results, 0, results.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Adapter with the DoWork handler signature. Sender and event args are ignored and no
        /// EMV_Callback is passed, so the stored _emvCallback is what gets sent.
        /// </summary>
        private void _emvCallbackThread(Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            this.emvCallbackThread();
        }

        /// <summary>
        /// Asks Common.checkNotification whether respI is a notification and of which type. Every
        /// recognized type raises one Notification callback carrying a ZALNORIATransactionData with
        /// that type and return code 0. Card seated and card not seated also update the ICC seat
        /// state first. Unrecognized frames return false and raise nothing.
        /// </summary>
        private bool processNotification(byte[] respI)
        {
            EVENT_NOTIFICATION_Types notify1 = 0;
            bool isNotification = Common.checkNotification(respI, ref notify1);
            if (isNotification)
            {
                RETURN_CODE rt = 0;
                ZALNORIATransactionData res2 = new ZALNORIATransactionData(null);
                res2.Notification = notify1;
                switch (notify1)
                {
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Card_Not_Seated:
                        ZALNORIA_Device.iccSeated(false, ident);
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Card_Seated:
                        ZALNORIA_Device.iccSeated(true, ident);
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Insert_Tap_Card:
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Swipe_Card:
                        break;
                }
                ZALNORIA_Device.sendCallback(DeviceState.Notification, null, res2, null, rt, ident);
            }
            return isNotification;
        }

        /// <summary>
        /// Decodes one EMV callback frame into an EMV_Callback and delivers it to the host. Returns
        /// false only for a null buffer or when called before lastCancel, which drops frames
        /// arriving in the window after a cancel. Every other path, including a caught exception,
        /// returns true. Fields sit at offsets shifted by add, each as a 2-byte little-endian
        /// length followed by its value.
        /// </summary>
        public bool parserEMVCallback(byte[] buffer)
        {
            try
            {
                if (buffer == null)
                {
                    return false;
                } if (DateTime.Now < lastCancel)
                {
                    DebugWriteLine("Ignoring parser EMV Callback Last Cancel>>>>>>>>>>>>>>>>>>>>>>>>");
                    return false;
                }
                // IDG frames carry 6 extra header bytes, or 7 when byte 8 is 0x33 or 0x34, and
                // every later offset shifts by add. For such an IDG frame with 0x33, the callback
                // type is read from byte 12 and the display mode from byte 15.
                int add = 0;
                if (this.protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                {
                    add = 6;
                    if (buffer.Length > 8 && (buffer[8] == 0x33 || buffer[8] == 0x34))
                    {
                        add++;
                    }
                }
                bool isQuickChip = false;
                // emv auto process
                if (buffer.Length > 15 && buffer[10] == 0xF2)
                {
                    // Frames with 0xF2 in byte 10 skip decoding and go whole to the parser, and no
                    // EMV callback is raised for them.
                    parse.processReceivedData(this.deviceType, buffer);
                    return true;
                }
                EMV_Callback res2 = new EMV_Callback();
                // Byte 5 of 0xB0 marks the QuickChip layout, which is always an LCD callback.
                // Otherwise the type is taken from byte 5 + add. The two checks that follow can
                // still override the type.
                if (buffer.Length > 5 && buffer[5] == 0xB0)
                {
                    isQuickChip = true;
                    res2.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD;
                }
                else
                {
                    res2.callbackType = (EMV_CALLBACK_TYPE)buffer[5 + add];
                }
                // Bytes 10 and 11 of 0x63 0x0A force PINPAD_ETC at any length above 11, while 0x63
                // 0x0B forces GET_KSN only when the frame is exactly 19 bytes.
                if (buffer.Length > 11 && buffer[10] == 0x63 && buffer[11] == 0x0A)
                {
                    res2.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_PINPAD_ETC;
                }
                if (buffer.Length == 19 && buffer[10] == 0x63 && buffer[11] == 0x0B)
                {
                    res2.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_GET_KSN;
                }
                // emv LCD callback
                bool singleCallback;
                // The display mode is read from byte 8 + add when present. For menu, prompt and
                // language-select modes, a '#' at byte 19 + add clears lcdMode, and anything else
                // sets it. A CANCEL mode decodes no further fields.
                if (res2.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD)
                {
                    if (buffer.Length > 8 + add)
                    {
                        res2.lcd_displayMode = (EMV_LCD_DISPLAY_MODE)buffer[8 + add];
                    }
                    DebugWriteLine("parserEMVCallback: LCD Display =" + res2.lcd_displayMode.ToString());
                    if (res2.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MENU
                        || res2.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_PROMPT
                        || res2.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT)
                    {
                        if (buffer[19 + add] == '#')
                        {
                            lcdMode = false;
                        }
                        else
                        {
                            lcdMode = true;
                        }
                    }
                    if (res2.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CANCEL)
                    {

                        if (res2.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MESSAGE
                        || res2.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_AMOUNT
                        || res2.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CLEAR_SCREEN)
                        {
                            // For message, amount and clear-screen modes, the device is told to
                            // continue without waiting for a host reply, unless
                            // _lcdDisplayDetected is set.
                            if (!_lcdDisplayDetected)
                            {
                                emvCallbackContinueWhenNoResponse();
                            }
                        }
                        int len;
                        Int32 pos = 9 + add;
                        // Because && binds tighter than ||, this reads: not QuickChip, or
                        // QuickChip with a mode other than AR_MESSAGE2, menu, language select,
                        // prompt and cancel. So non-QuickChip frames always carry the
                        // entry-timeout field here, and QuickChip frames of those modes go
                        // straight to the language field.
                        if (isQuickChip == false
                            || (isQuickChip == true && res2.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_AR_MESSAGE2)
                            && res2.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MENU
                            && res2.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT
                            && res2.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_PROMPT
                            && res2.lcd_displayMode != EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CANCEL
                            )
                        {
                            // Length-prefixed value: length 1 reads one byte, length 2 reads a
                            // little-endian pair, and any other length skips only the 2-byte
                            // length, not a value. Example: 02 00 2C 01 gives length 2 and timeout
                            // 0x012C = 300, with pos advancing by 4.
                            len = buffer[pos] + (buffer[pos + 1] * 256);
                            if (len == 1)
                            {
                                res2.lcd_entryTimeout = buffer[pos + 2];
                                pos = pos + 3;
                            }
                            else if (len == 2)
                            {
                                res2.lcd_entryTimeout = buffer[pos + 2] + (buffer[pos + 3] * 256);
                                pos = pos + 4;
                            }
                            else
                            {
                                pos = pos + 2;
                            }

                            // entry timeout 2
                            if (isQuickChip)
                            {
                                // QuickChip frames carry a second, minor entry timeout in the same
                                // encoding.
                                len = buffer[pos] + (buffer[pos + 1] * 256);
                                if (len == 1)
                                {
                                    res2.lcd_entryTimeoutMinor = buffer[pos + 2];
                                    pos = pos + 3;
                                }
                                else if (len == 2)
                                {
                                    res2.lcd_entryTimeoutMinor = buffer[pos + 2] + (buffer[pos + 3] * 256);
                                    pos = pos + 4;
                                }
                                else
                                {
                                    pos = pos + 2;
                                }
                            }
                        }
                        // The language follows as 1 or 2 raw bytes, kept as an array; other
                        // lengths leave res2.language unset.
                        len = buffer[pos] + (buffer[pos + 1] * 256);
                        if (len == 1)
                        {
                            res2.language = new byte[1] { buffer[pos + 2] };
                            pos = pos + 3;
                        }
                        else if (len == 2)
                        {
                            res2.language = new byte[2] { buffer[pos + 2], buffer[pos + 3] };
                            pos = pos + 4;
                        }
                        else
                        {
                            pos = pos + 2;
                        }

                        // Message bytes follow their 2-byte little-endian length and are copied as
                        // is. pos then steps past them to the backlight timeout.
                        int msgLen = buffer[pos] + (buffer[pos + 1] * 256);

                        res2.lcd_messages = new byte[msgLen];
                        pos = pos + 2;
                        for (int i = 0; i < res2.lcd_messages.Length; i++)
                        {
                            res2.lcd_messages[i] = buffer[pos + i];
                        }
                        pos += msgLen;
                        if (msgLen > 1)
                        {
                            DebugWriteLine("++++++++++++++++++++++++++++++++ MESSAGE_ID= " + Common.getHexStringFromBytes(res2.lcd_messages));
                            // A message starting 0x81 0x17 sets emvTerminate.
                            if (res2.lcd_messages[0] == 0x81 && res2.lcd_messages[1] == 0x17)
                            {
                                this.emvTerminate = true;
                            }
                            // 255 means no override is pending. A set messageOverride replaces the
                            // second message byte once and is reset, so it affects a single
                            // message. Messages shorter than 2 bytes are never overridden and
                            // leave the override for a later one.
                            if (messageOverride != 255)
                            {
                                res2.lcd_messages[1] = (byte)messageOverride;
                                messageOverride = 255;
                            }
                        }
                        len = buffer[pos] + (buffer[pos + 1] * 256);
                        if (len == 1)
                        {
                            res2.lcd_backlightTimeout = buffer[pos + 2];
                            pos = pos + 3;
                        }
                        else if (len == 2)
                        {
                            res2.lcd_backlightTimeout = (ushort)(buffer[pos + 2] + (buffer[pos + 3] * 256));
                            pos = pos + 4;
                        }
                        else
                        {
                            pos = pos + 2;
                        }

                        // Mask entry
                        if (isQuickChip)
                        {
                            // QuickChip frames end with a mask flag byte, where only 0x01 enables
                            // masking.
                            res2.maskEntry = buffer[pos] == 0x01 ? true : false;
                        }
                    }
                }

                // emv PIN callback
                if (res2.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_PINPAD || res2.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_PINPAD_ETC)
                {
                    // PIN frames read the mode from byte 8 + add. For any mode but CANCEL, the
                    // device is told to continue before the fields are decoded.
                    res2.pin_pinMode = (EMV_PIN_MODE)buffer[8 + add];
                    DebugWriteLine("parserEMVCallback: PINPAD =" + res2.pin_pinMode.ToString());
                    int pos = 9 + add;
                    if (res2.pin_pinMode != EMV_PIN_MODE.EMV_PIN_MODE_CANCEL)
                    {
                        emvCallbackContinueWhenNoResponse();

                        int len;
                        // Modes other than offline, bypass and POG carry a KSN length first. Zero
                        // means the truncated PAN length and bytes follow at once. A positive
                        // value means that many KSN bytes come before the truncated PAN.
                        if (res2.pin_pinMode != EMV_PIN_MODE.EMV_PIN_MODE_OFFLINE && res2.pin_pinMode != EMV_PIN_MODE.EMV_PIN_MODE_BYPASS && res2.pin_pinMode != EMV_PIN_MODE.EMV_PIN_MODE_POG)
                        {
                            // KSN - only 25F
                            int KSNLen = buffer[pos] + buffer[pos + 1] * 256;
                            int TrLen = 0;
                            if (KSNLen == 0)
                            {
                                pos += 2;
                                TrLen = buffer[pos] + buffer[pos + 1] * 256;
                                pos += 2;
                                res2.pin_truncatedPAN = new byte[TrLen];
                                Array.Copy(buffer, pos, res2.pin_truncatedPAN, 0, TrLen);
                                pos += TrLen;
                            }
                            else if (KSNLen > 0)
                            {
                                pos += 2;
                                res2.pin_KSN = new byte[KSNLen];
                                Array.Copy(buffer, pos, res2.pin_KSN, 0, KSNLen);
                                pos += KSNLen;
                                TrLen = buffer[pos] + buffer[pos + 1] * 256;
                                pos += 2;
                                res2.pin_truncatedPAN = new byte[TrLen];
                                Array.Copy(buffer, pos, res2.pin_truncatedPAN, 0, TrLen);
                                pos += TrLen;
                            }
                        }

                        // Next come the start timeout, the entry interval and the language, each
                        // in the same length-prefixed form as the LCD fields.
                        len = buffer[pos] + (buffer[pos + 1] * 256);
                        if (len == 1)
                        {
                            res2.pin_entryStartTimeout = buffer[pos + 2];
                            pos = pos + 3;
                        }
                        else if (len == 2)
                        {
                            res2.pin_entryStartTimeout = buffer[pos + 2] + (buffer[pos + 3] * 256);
                            pos = pos + 4;
                        }
                        else
                        {
                            pos = pos + 2;
                        }

                        len = buffer[pos] + (buffer[pos + 1] * 256);
                        if (len == 1)
                        {
                            res2.pin_entryInterval = buffer[pos + 2];
                            pos = pos + 3;
                        }
                        else if (len == 2)
                        {
                            res2.pin_entryInterval = buffer[pos + 2] + (buffer[pos + 3] * 256);
                            pos = pos + 4;
                        }
                        else
                        {
                            pos = pos + 2;
                        }

                        len = buffer[pos] + (buffer[pos + 1] * 256);
                        if (len == 1)
                        {
                            res2.language = new byte[1] { buffer[pos + 2] };
                            pos = pos + 3;
                        }
                        else if (len == 2)
                        {
                            res2.language = new byte[2] { buffer[pos + 2], buffer[pos + 3] };
                            pos = pos + 4;
                        }
                        else
                        {
                            pos = pos + 2;
                        }
                    }
                }

                // Single message from device
                if (res2.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_MSR)
                {
                    // process the same way as a pin request
                    parserEMVCallback(Common.getByteArray("02150049720110000300000200454e030081131c02000000af1903"));
                    this.DebugWriteLine("Parse 9 done");
                    // With useSecureMag, the first KIOSKIII comm found over USB, or else over IP,
                    // gets a fixed command. On success, that comm's swipe, EMV and PIN-pad flags
                    // are cleared and isSMFallback is set. A failed command or an absent comm
                    // leaves everything unchanged.
                    if (this.useSecureMag)
                    {
                        // this resumes Secure Mag after EMV stalls the KIOSK III
                        MilaRexComm comm = Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
                        if (comm == null)
                            comm = Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, "");
                        if (comm != null)
                        {
                            byte[] command2 = Common.getByteArray("531A0131");
                            byte[] results = new byte[] { };
                            if (comm.processCommand(command2, ref results, true, 3000, false, false, false, false, false, false, false, 0, false) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                comm.cardSwiped = false;
                                comm.emvEvent = false;
                                comm.pinpadEvent = false;
                                comm.isSMFallback = true;
                            }
                        }
                    }
                    emvCallbackContinueWhenNoResponse();
                    // MSR fields start at 8 + add, with no mode byte: start timeout, language and
                    // message, in the same length-prefixed encoding.
                    int pos = 8 + add;
                    var len = buffer[pos] + (buffer[pos + 1] * 256);
                    if (len == 1)
                    {
                        res2.pin_entryStartTimeout = buffer[pos + 2];
                        pos = pos + 3;
                    }
                    else if (len == 2)
                    {
                        res2.pin_entryStartTimeout = buffer[pos + 2] + (buffer[pos + 3] * 256);
                        pos = pos + 4;
                    }
                    else
                    {
                        pos = pos + 2;
                    }
                    len = buffer[pos] + (buffer[pos + 1] * 256);
                    if (len == 1)
                    {
                        res2.language = new byte[1] { buffer[pos + 2] };
                        pos = pos + 3;
                    }
                    else if (len == 2)
                    {
                        res2.language = new byte[2] { buffer[pos + 2], buffer[pos + 3] };
                        pos = pos + 4;
                    }
                    else
                    {
                        pos = pos + 2;
                    }
                    var msgLen = buffer[pos] + (buffer[pos + 1] * 256);
                    res2.lcd_messages = new byte[msgLen];
                    pos = pos + 2;
                    for (int i = 0; i < res2.lcd_messages.Length; i++)
                    {
                        res2.lcd_messages[i] = buffer[pos + i];
                    }
                    pos = pos + msgLen;
                }

                // With useSecureMag, a 3-byte LCD message whose second byte is 0x0F is withheld
                // and arms _skipTermMessage. The next such message with second byte 0x17 is also
                // withheld and disarms it. Everything else keeps singleCallback true.
                singleCallback = true;
                if (this.useSecureMag)
                {
                    if (res2.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD)
                    {
                        if (res2 != null)
                        {
                            if (res2.lcd_messages != null)
                            {
                                if (res2.lcd_messages.Length == 3)
                                {
                                    if (res2.lcd_messages[1] == 0x0F)  // if PLEASE TAP CARD message
                                    {
                                        _skipTermMessage = true;
                                        singleCallback = false;
                                    }
                                    if (res2.lcd_messages[1] == 0x17 && _skipTermMessage == true)
                                    {
                                        _skipTermMessage = false;
                                        singleCallback = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Nothing is delivered unless a global callback or one registered for this.PATH
                // exists. With emvCallbackWaiting set, the result is stored in _emvCallback and
                // sent from a pool task after a delay. Otherwise it goes out at once through
                // sendCallback.
                if (ZALNORIA_Device.myCallback != null ||
                    ZALNORIA_Device.getIPCallback(this.PATH, false) != null)
                {
                    if (emvCallbackWaiting & singleCallback)
                    {
                        _emvCallback = res2;
                        Task.Factory.StartNew(() => this.emvCallbackThread(res2));
                    }
                    else
                    {
                        if (singleCallback)
                            ZALNORIA_Device.sendCallback(DeviceState.EMVCallback, null, null, res2, RETURN_CODE.RETURN_CODE_DO_SUCCESS, this.ident);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while decoding is logged with its message and then
                // swallowed, so the method still returns true.
                Profile.logManager.GetDeviceLogger(ident).Error("evmParse exception: {}", ex.Message);
            }
            return true;
        }

        // Without a callback given, the one last stored in _emvCallback is sent.
        private async void emvCallbackThread(EMV_Callback emvCallback = null)
        {
            await Common.pauseAsync(500);
            emvCallback = emvCallback ?? _emvCallback;
            if (ZALNORIA_Device.myCallback != null)
                ZALNORIA_Device.myCallback(this.deviceType, DeviceState.EMVCallback, null, null, emvCallback, RETURN_CODE.RETURN_CODE_DO_SUCCESS, this.ident);
            CallBackIP cb = ZALNORIA_Device.getIPCallback(this.PATH, false);
            if (cb != null)
                cb(this.deviceType, DeviceState.EMVCallback, null, null, emvCallback, RETURN_CODE.RETURN_CODE_DO_SUCCESS, this.ident);
        }

        /// <summary>
        /// Unwraps a reply in the other framing. body is assigned on every path, and true means a
        /// recognized frame. Single-byte C15 or C06 replies are accepted whole. Anything else under
        /// 3 bytes is copied and rejected.
        /// </summary>
        private bool IsEligibleITP(byte[] res5, ref byte[] body)
        {
            if (res5.Length == 1)
            {
                if (res5[0] == (byte)ITP_CMD_Types.ITP_CMD_C15 || res5[0] == (byte)ITP_CMD_Types.ITP_CMD_C06)
                {
                    body = new byte[res5.Length];
                    Array.Copy(res5, body, body.Length);
                    return true;
                }
            }
            if (res5.Length < 3)
            {
                body = new byte[res5.Length];
                Array.Copy(res5, body, body.Length);
                return false;
            }
            // For C06 or CLAC16 followed by 0x02, with 0x03 second from the end, the two leading
            // bytes and the last two are dropped, so [C06, 02, A, B, 03, X] yields [A, B].
            if (res5[0] == (byte)ITP_CMD_Types.ITP_CMD_C06 || res5[0] == (byte)ITP_CMD_Types.ITP_CMD_CLAC16)
            {
                if (res5[1] == 0x02 && res5[res5.Length - 2] == 0x03)
                {
                    body = new byte[res5.Length - 4];
                    Array.Copy(res5, 2, body, 0, body.Length);
                    return true;
                }
            }
            // A frame opening 0x02 with 0x03 second from the end loses its leading byte and its
            // last two: [02, A, B, 03, X] yields [A, B]. Other frames are copied whole and
            // rejected.
            if (res5[0] == 0x02 && res5[res5.Length - 2] == 0x03)
            {
                body = new byte[res5.Length - 3];
                Array.Copy(res5, 1, body, 0, body.Length);
                return true;
            }
            body = new byte[res5.Length];
            Array.Copy(res5, body, body.Length);
            return false;
        }
        /// <summary>
        /// Checks a frame of the 0x56 0x69 0x56 layout; fewer than 5 bytes fail. Text starting
        /// "*PAE|" passes at once without setting body. Otherwise a CRC over all but the last two
        /// bytes must match them, high byte first and low byte last. body then receives the frame
        /// minus the CRC. On failure body is left as it was.
        /// </summary>
        private bool IsEligibleIDG(byte[] res5, ref byte[] body)
        {
            if (res5.Length < 5) return false;
            if (res5[0] == '*' && res5[1] == 'P' && res5[2] == 'A' && res5[3] == 'E' && res5[4] == '|') return true;
            UInt16 crcC = Common.CalculateCRC(res5, res5.Length - 2);
            Byte crcLB = (Byte)(crcC & 0xff);
            Byte crcHB = (Byte)((crcC & 0xff00) >> 8);
            if (crcLB != res5[res5.Length - 1])
            {
                return false;
            }
            if (crcHB != res5[res5.Length - 2])
            {
                return false;
            }
            body = new byte[res5.Length - 2];
            for (int i = 0; i < body.Length; i++)
            {
                body[i] = res5[i];
            }
            return true;
        }

        /// <summary>
        /// Decides whether res5 is a complete reply and extracts its body. With isPAE, any non-null
        /// data is accepted whole. A frame over 10 bytes is also accepted whole if it ends in 0x0D
        /// or inRKI is set. That check comes before the 0x56 0x69 0x56 check, so a frame matching
        /// both takes this branch. Remaining frames use the length, LRC and sum layout.
        /// </summary>
        private bool IsEligible(byte[] res5, ref byte[] body)
        {
            if (this.isPAE && res5 != null)
            {
                body = new byte[res5.Length];
                Array.Copy(res5, body, body.Length);
                return true;
            }
            if (res5 == null)
            {
                return false;
            }
            if (res5.Length < 3)
            {
                return false;
            }
            else if (res5.Length > 10)
            {
                if (res5[res5.Length - 1] == 0x0D || inRKI)
                {
                    body = new byte[res5.Length];
                    Array.Copy(res5, body, body.Length);
                    return true;
                }
            }

            if (res5[0] == 0x56 && res5[1] == 0x69 && res5[2] == 0x56)
            {
                return IsEligibleIDG(res5, ref body);
            }

            // Layout: one lead byte, a little-endian body length in bytes 1 and 2, the body, an
            // LRC byte, a sum byte and one trailing byte. A body of 4 therefore gives a 10-byte
            // frame.
            int len = (res5[2] * 256) + res5[1];  // LRC  //CkSum  len
            if (res5.Length != len + 6)
            {
                return false;
            }
            // The frame is rejected only when the lead byte is neither 6 nor 21 and the last byte
            // is not 3; meeting any one of these is enough.
            if (res5[0] != 6 && res5[0] != 21 && res5[res5.Length - 1] != 3)  // allow 06 and 0x15 in eligibility
            {
                return false;
            }
            body = new byte[len];
            for (int i = 0; i < body.Length; i++)
            {
                body[i] = res5[i + 3];
            }
            // The LRC byte, third from the end, must equal the XOR of the body, and the sum byte,
            // second from the end, must equal its byte sum.
            if (res5[res5.Length - 3] != this.computeLRC(body))
            {
                return false;
            }
            if (res5[res5.Length - 2] != this.computeSUM(body))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports whether res5 forms a finished reply. IDG frames defer to the CRC check. Other
        /// frames must have the exact length of the length-prefixed layout, with a body length of 0
        /// assumed when fewer than 3 bytes arrived. A matching length still fails when byte 0 or
        /// byte 3 is 0x15. The length match guarantees at least 6 bytes, so byte 3 exists. No LRC
        /// or sum is checked, and only the IDG path writes body.
        /// </summary>
        private bool IsEligibleToWaitAddtionalData(byte[] res5, ref byte[] body)
        {
            if (this.isPAE)  //  we will not wait for any othe response
            {
                return true;
            }
            if (res5 == null || res5.Length == 0)
            {
                return false;
            }
            if (this.protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                return IsEligibleIDG(res5, ref body);
            }
            int len = 0;
            if (res5.Length > 2)
            {
                len = (res5[2] * 256) + res5[1];  // LRC  //CkSum  len
            }

            if (res5.Length != len + 6)
            {
                return false;
            }
            else if (res5[0] == 0x15)
            {
                return false;
            }
            else if (res5[3] == 0x15)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// XOR of every byte, e.g. 0x12 ^ 0x34 = 0x26. Empty input gives 0, as the loop would.
        /// </summary>
        private byte computeLRC(byte[] data)
        {
            if (data.Length == 0)
            {
                return 0;
            }
            byte sum = 0x00;
            for (int i = 0; i < data.Length; ++i)
            {
                sum ^= data[i];
            }
            return sum;
        }

        /// <summary>
        /// Byte sum that wraps modulo 256 in C#'s default unchecked context: 0xF0 + 0x20 = 0x110
        /// keeps 0x10.
        /// </summary>
        private byte computeSUM(byte[] data)
        {
            if (data.Length == 0)
            {
                return 0;
            }
            byte sum = 0x00;
            for (int i = 0; i < data.Length; ++i)
            {
                sum += data[i];
            }
            return sum;
        }
        #endregion


        #region Send_Subs
        /// <summary>
        /// Closes the USB device only when one exists and is open, so repeated calls do nothing.
        /// </summary>
        public void usb_Close()
        {
            if (this.usbDevice != null)
            {
                if (this.usbDevice.isOpen == true)
                {
                    this.usbDevice.Close();
                }
            }
        }
        /// <summary>
        /// Opens the USB device with usbDeviceInfo and commDevice only when one exists and is
        /// closed.
        /// </summary>
        public void usb_Open()
        {
            if (this.usbDevice != null)
            {
                if (this.usbDevice.isOpen == false)
                {
                    this.usbDevice.Open(usbDeviceInfo, this.commDevice);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sends data through processCommand with a 1000 ms timeout and the sixth flag set, and
        /// discards any reply.
        /// </summary>
        public void WriteUSBRaw(byte[] data)
        {
            byte[] res = null;
            processCommand(data, ref res, false, 1000, false, true, false, false, false, false, false, 0, false);
        }

        /// <summary>
        /// Sends a fixed frame with the same flags and timeout as WriteUSBRaw. The processCommand
        /// result is returned, and any reply is left in response.
        /// </summary>
        public RETURN_CODE sendPing(ref byte[] response)
        {
            byte[] command = Common.getByteArray("5669564f74656368320018010000b3cd");
            return processCommand(command, ref response, false, 1000, false, true, false, false, false, false, false, 0, false);
        }
    }
}
