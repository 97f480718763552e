/*
 * Provides the receive path for a device connection. Read, or ReadAsync writing into the
 * asyncResponse field, polls readQueue under queueLock until a frame arrives or a deadline passes.
 * For the IDG protocol, chunks are gathered in buffer until the queue runs dry. On timeout the
 * last bytes saved in lastSerialData are returned. verifySerialData decides whether received bytes
 * form a complete frame, carrying leftovers between calls in verifyBufferTemp, verifyBufferSize
 * and verifyBuffer. DataReceived sends incoming frames to file-transfer handling, the enter-key
 * callback, or multi-part 0x63 reassembly before dispatching them to _DataReceived.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GardaTia;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        /// <summary>
        /// Sets the shared deadline to now plus timeoutVal under endTimeoutLock. Read reads the
        /// deadline back through getEndTimeout on every loop pass instead of keeping a local copy.
        /// </summary>
        public void setEndTimeout()
        {
            lock (endTimeoutLock)
            {
                endTimeout = DateTime.Now.AddMilliseconds(timeoutVal);
            }
        }


        /// <summary>
        /// Blocks the calling thread for ms milliseconds by waiting synchronously on Task.Delay.
        /// </summary>
        public void delay(int ms)
        {
            Task.Delay(ms).Wait();
        }

        /// <summary>
        /// Returns the next frame in data with RETURN_CODE_DO_SUCCESS. It returns
        /// RETURN_CODE_NOT_ATTACHED if the connection is closed before or during the wait. On
        /// timeout it returns RETURN_CODE_ERR_TIMEDOUT with either a copy of lastSerialData or an
        /// empty array, so data is never null on that path.
        /// </summary>
        public RETURN_CODE Read(ref byte[] data, int timeout, bool fromThread = false)
        {
            bool useWaitOne = false;
            if (IsClosed)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            NLog.Logger devlog = Profile.logManager.GetDeviceLogger(string.IsNullOrEmpty(ident) ? PATH : ident);
            devlog.Info("Read, timeout: {}", timeout);
            // A timeout of 0 means the default of 3000 ms. Any other value, including a negative
            // one, is used as given.
            if (timeout == 0)
            {
                timeout = 3000;
            }
            data = null;
            // Resets the reassembly area. Only the first 1000 bytes of buffer are cleared, but the
            // fit check below is made against buffer.Length.
            Array.Clear(buffer, 0, 1000);
            bufferPos = 0;
            if (useWaitOne)
            {
                devlog.Debug("Read: useWaitOne = true, start ReadLoopThread");
                readData = null;
                Thread thread = new Thread(ReadLoop);
                thread.Start();
                AutoEvent.WaitOne();
                if (readData != null)
                {
                    data = new byte[readData.Length];
                    Array.Copy(readData, data, data.Length);
                }
            }
            else
            {
                devlog.Debug("Read: useWaitOne = false");
                // Stores the timeout in timeoutVal before calling setEndTimeout, because that
                // method builds the deadline from the field and not from this parameter.
                timeoutVal = timeout;
                setEndTimeout();
                timeoutReached = false;
                while (!timeoutReached && data == null)
                {
                    if (IsClosed)
                    {
                        return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
                    }
                    // The deadline is checked before the dequeue. This gives the loop one last
                    // look at the queue on the pass where time runs out.
                    timeoutReached = DateTime.Now > getEndTimeout();
                    lock (queueLock)
                    {
                        try
                        {
                            if (readQueue.Count > 0)
                            {
                                devlog.Info("Read: deque elem");
                                data = readQueue.Dequeue();
                                devlog.Info("Read: dequeued: {}", Common.getHexStringFromBytes(data));
                            }
                            else
                            {
                                devlog.Info("Read: no readData available in readQueue now");
                            }
                        }
                        catch (Exception ex)
                        {
                            devlog.Error("Read: dequeue exception: {}", ex.Message);
                            data = null;
                        }
                    }
                    // For IDG, each dequeued chunk is appended to buffer and data is set back to
                    // null, so the loop keeps collecting. The frame counts as complete only on a
                    // later pass that finds the queue empty while bufferPos > 0. For example,
                    // chunks of 20 and 12 bytes give a 32-byte result.
                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && data != null)
                    {
                        devlog.Info("Read: Received partial data: {}", Common.getHexStringFromBytes(data));
                        // A chunk that would overflow buffer is logged and dropped. The bytes
                        // already gathered are kept.
                        if (bufferPos + data.Length <= buffer.Length)
                        {
                            Array.Copy(data, 0, buffer, bufferPos, data.Length);
                            Common.pause(30);
                            bufferPos += data.Length;
                        }
                        else
                        {
                            devlog.Error("Read: partial data does not fit in buffer, discarded");
                        }
                        data = null;
                    }
                    else if (data == null && bufferPos > 0)
                    {
                        // Builds the result from the bytes gathered so far. Because data is now
                        // non-null, the loop ends on this pass.
                        data = new byte[bufferPos];
                        Array.Copy(buffer, data, bufferPos);
                    }
                    else if (data == null && !timeoutReached)
                    {
                        // The queue is empty and nothing has been buffered, so the loop sleeps 50
                        // ms before polling again.
                        devlog.Info("Read: waiting more for data");
                        Common.pause(50);
                    }
                    // If a frame was found on the pass where the deadline expired, it still counts
                    // as success and not as a timeout.
                    if (data != null)
                    {
                        timeoutReached = false;
                    }
                }
            }
            if (timeoutReached)
            {
                devlog.Error("Read: Timeout reached");
                // When verifySerialData has saved bytes from an incomplete frame, those bytes are
                // handed back on timeout, still with the timeout code. lastSerialData is then
                // cleared.
                if (lastSerialData != null)
                {
                    DebugWriteLine("Timeout, but data in serial buffer", 0);
                    if (lastSerialData != null)
                    {
                        data = new byte[lastSerialData.Length];
                    }
                    if (lastSerialData != null)
                    {
                        Array.Copy(lastSerialData, data, data.Length);
                    }
                    string msg = GetTimestamp() + ": " + "Timeout Data: " + Common.getHexStringFromBytes(data);
                    DebugWriteLine(msg, 0);
                    lastSerialData = null;
                    // Records bufPos in resetBuffer before zeroing bufPos. The next
                    // verifySerialData call uses resetBuffer as a start offset into its data.
                    resetBuffer = bufPos;
                    bufPos = 0;
                    return RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT;
                }
                // With no saved bytes, data becomes a zero-length array rather than null.
                devlog.Error("Read: return fake empty data and report timeout");
                data = Array.Empty<byte>();
                return RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT;

            }
            devlog.Info("Read: data dequeued: {}", Common.getHexStringFromBytes(data));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }




        /// <summary>
        /// Works like the polling branch of Read, but the result goes into the asyncResponse field
        /// and no status is returned. Callers must read asyncResponse after awaiting: it holds the
        /// frame, a copy of lastSerialData, or an empty array on timeout. The deadline is a local
        /// value fixed at entry, so setEndTimeout has no effect here.
        /// </summary>
        private async Task ReadAsync(int timeout)
        {
            var devlog = Profile.logManager.GetDeviceLogger(ident);
            devlog.Info("ReadAsync, timeout: {}", timeout);
            if (timeout == 0)
            {
                timeout = 3000;
            }
            DateTime end = DateTime.Now.AddMilliseconds((double)timeout);
            asyncResponse = null;
            bool timeoutReached = false;
            Array.Clear(buffer, 0, 1000);
            bufferPos = 0;
            while (!timeoutReached && asyncResponse == null)
            {
                devlog.Info("ReadAsync wait read");
                timeoutReached = DateTime.Now > end;
                lock (queueLock)
                {
                    DebugWriteLine("After queueLock1", 0);
                    try
                    {
                        if (readQueue.Count > 0)
                        {
                            asyncResponse = readQueue.Dequeue();
                            devlog.Debug("ReadAsync data dequeued: {}", Common.getHexStringFromBytes(asyncResponse));
                        }
                    }
                    catch (Exception ex)
                    {
                        devlog.Error("ReadAsync dequeue data exception: {}", ex.Message);
                        asyncResponse = null;
                    }
                }

                // Same IDG gathering as in Read. Chunks collect in buffer until a pass finds
                // readQueue empty, and each append is followed by a non-blocking 30 ms pause.
                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && asyncResponse != null)
                {
                    devlog.Error("ReadAsync DB partial data received: {}", Common.getHexStringFromBytes(asyncResponse));
                    if (bufferPos + asyncResponse.Length <= buffer.Length)
                    {
                        Array.Copy(asyncResponse, 0, buffer, bufferPos, asyncResponse.Length);
                        await Common.pauseAsync(30);
                        bufferPos += asyncResponse.Length;
                    }
                    else
                    {
                        devlog.Error("ReadAsync partial data does not fit in buffer, discarded");
                    }
                    asyncResponse = null;
                }
                else if (asyncResponse == null && bufferPos > 0)
                {
                    asyncResponse = new byte[bufferPos];
                    Array.Copy(buffer, asyncResponse, bufferPos);
                }
                else if (asyncResponse == null && !timeoutReached)
                {
                    await Common.pauseAsync(50);
                }
            }
            // As in Read, a timeout prefers the saved lastSerialData, clears it, and moves bufPos
            // into resetBuffer for the next verifySerialData call.
            if (timeoutReached)
            {
                if (lastSerialData != null)
                {
                    devlog.Debug("ReadAsync timeout, lastSerialData set");
                    if (lastSerialData != null)
                    {
                        asyncResponse = new byte[lastSerialData.Length];
                        Array.Copy(lastSerialData, asyncResponse, asyncResponse.Length);
                    }
                    devlog.Debug("ReadAsync timeout data: {}", Common.getHexStringFromBytes(asyncResponse));
                    
                    lastSerialData = null;
                    resetBuffer = bufPos;
                    bufPos = 0;
                    return;
                }
                devlog.Warn("ReadAsync exit, timeout, return emptry fake data");
                asyncResponse = Array.Empty<byte>();
            }
            else
            {
                devlog.Warn("ReadAsync exit, data: {}", Common.getHexStringFromBytes(asyncResponse));
            }
        }

        /// <summary>
        /// Decides whether the first res bytes of data form a complete frame. It may also rewrite
        /// data and res: it prepends leftovers, trims extra bytes, and moves a frame's start to
        /// offset 0. Bytes left over from one call are stored in verifyBufferTemp and
        /// verifyBufferSize and put in front of the next call's data. A false result means the
        /// caller should keep reading.
        /// </summary>
        public bool verifySerialData(ref byte[] data, ref int res)
        {
            Profile.logManager.GetDeviceLogger(ident).Info("verifySerialData");

            // For these two device types outside NGA, a frame longer than 13 bytes whose last byte
            // is 13 is accepted at once, before any buffered leftovers are merged in.
            if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_210 || deviceType == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_210_BLE)
            {
                if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA && res > 13 && data[res - 1] == 13)
                {
                    return true;
                }
            }


            // After a timeout in Read or ReadAsync, the frame starts resetBuffer bytes into data.
            // The next res bytes are copied down to offset 0.
            if (resetBuffer > 0)
            {
                byte[] tmp = new byte[res];
                Array.Copy(data, resetBuffer, tmp, 0, res);
                Array.Copy(tmp, data, tmp.Length);
                resetBuffer = 0;
            }

            // Prepends the bytes held from an earlier call, growing data if needed. For example, 8
            // saved bytes plus res 10 gives res 18, with the saved bytes first.
            if (verifyBufferSize > 0)
            {
                byte[] temp = new byte[res];
                Array.Copy(data, temp, res);
                if (data.Length < verifyBufferSize + res)
                {
                    Array.Resize(ref data, verifyBufferSize + res);
                }
                Array.Copy(verifyBufferTemp, data, verifyBufferSize);
                Array.Copy(temp, 0, data, verifyBufferSize, temp.Length);

                res += verifyBufferSize;
                verifyBufferSize = 0;
            }

            // Nothing to check. Clearing lastSerialData stops a later timeout from returning stale
            // bytes.
            if (res == 0)
            {
                lastSerialData = null;
                return false;
            }

            // These device types accept any non-empty input without framing checks, and they skip
            // saving lastSerialData.
            if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_210_SSCRA || deviceType == IDT_DEVICE_Types.IDT_DEVICE_RAPTOR)
            {
                return true;
            }

            // Keeps a copy of the bytes seen so far, so that Read and ReadAsync can return them if
            // the wait times out.
            lastSerialData = new byte[res];
            Array.Copy(data, lastSerialData, res);

            // A frame that starts with byte 42 and holds both PAE markers is accepted as is. Note
            // that the ASCII decode covers the whole array, including any bytes past res.
            if (res > 15 && data[0] == 42)
            {
                string txt535 = Encoding.ASCII.GetString(data);
                if (txt535.Contains("*PAE|") && txt535.Contains("|*!PAE!*"))
                {
                    return true;
                }
            }



            // Length-prefixed frame: data[1] is the low length byte and data[2] the high one, plus
            // 6 bytes of overhead. For example, data[1]=10 and data[2]=0 expects exactly 16 bytes.
            if (res > 6 && data[0] == 2 && res == data[1] + data[2] * 256 + 6)
            {
                return true;
            }

            // When the last command sent starts with 0x56 0x69 and is longer than 8 bytes, the
            // reply is checked with the NGA rules below, even under another protocol.
            bool isSendData60_03 = false;
            if (lastProcessCommand != null && lastProcessCommand.Length > 8 && lastProcessCommand[0] == 0x56 && lastProcessCommand[1] == 0x69 && !isPAE)
            {
                isSendData60_03 = true;
            }

            // Once isPAE is set, every later chunk must hold both markers or it is rejected.
            string txt = Encoding.ASCII.GetString(data) ?? "";
            if (isPAE || txt.Contains("*PAE|"))
            {

                Profile.DebugWriteLine("", txt, 0);

                // Moves the frame so it starts at "*PAE|" and drops the bytes before it. For
                // example, a marker at position 3 with res 40 leaves 37 bytes at offset 0.
                if (txt.Contains("*PAE|") && txt.Contains("|*!PAE!*"))
                {
                    isPAE = true;
                    int pos = txt.IndexOf("*PAE|");
                    byte[] temp = new byte[res - pos];
                    Array.Copy(data, pos, temp, 0, temp.Length);
                    Array.Clear(data, 0, data.Length);
                    Array.Copy(temp, data, temp.Length);
                    res -= pos;
                    return true;
                }
                return false;
            }




            // NGA rules, with the command type at data[8]. Type 0 frames are exactly 16 bytes.
            // Type 0x32 lengths are 16 plus the big-endian length at [12..13]. Types 0x33 and 0x34
            // are 17 plus the length at [13..14].
            if ((_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA || isSendData60_03) && !enablePassthrough && !isPAE)
            {
                if (res == 16 && data[8] == 0)
                {
                    return true;
                }

                // For example, data[12]=0 and data[13]=4 gives a complete 0x32 frame of 20 bytes.
                if (res > 13 && data[8] == 0x32 && res == 16 + data[13] + data[12] * 256)
                {
                    return true;
                }

                if (res > 14 && (data[8] == 0x33 || data[8] == 0x34) && res == 17 + data[14] + data[13] * 256)
                {
                    return true;
                }

                // Two or more frames arrived together. The first 0x32 frame is sent to
                // DataReceived and the rest is moved to offset 0 and checked again. For example,
                // res 30 with a 20-byte first frame leaves 10 bytes. This splitting is nested to
                // handle at most three leading 0x32 frames.
                if (res > 13 && data[8] == 0x32 && res > 16 + data[13] + data[12] * 256)
                {
                    int len53 = 16 + data[13] + data[12] * 256;
                    byte[] data53 = new byte[len53];
                    int len105 = res - len53;
                    data53 = new byte[len53];
                    Array.Copy(data, data53, len53);
                    DataReceived(data53);
                    byte[] data105 = new byte[len105];
                    Array.Copy(data, len53, data105, 0, len105);
                    Array.Clear(data, 0, data.Length);
                    res = len105;
                    Array.Copy(data105, 0, data, 0, res);
                    if (res == 16 && data[8] == 0)
                    {
                        return true;
                    }
                    if (res > 13 && data[8] == 0x32 && res == 16 + data[13] + data[12] * 256)
                    {
                        return true;
                    }
                    if (res > 14 && (data[8] == 0x33 || data[8] == 0x34) && res == 17 + data[14] + data[13] * 256)
                    {
                        return true;
                    }
                    if (res > 13 && data[8] == 0x32 && res > 16 + data[13] + data[12] * 256) 
                    {
                        len53 = 16 + data[13] + data[12] * 256;
                        len105 = res - len53;
                        data53 = new byte[len53];
                        Array.Copy(data, data53, len53);
                        DataReceived(data53);
                        byte[] data106 = new byte[len105];
                        Array.Copy(data, len53, data106, 0, len105);
                        Array.Clear(data, 0, data.Length);
                        res = len105;
                        Array.Copy(data106, 0, data, 0, res);
                        if (res == 16 && data[8] == 0)
                        {
                            return true;
                        }
                        if (res > 13 && data[8] == 0x32 && res == 16 + data[13] + data[12] * 256)
                        {
                            return true;
                        }
                        if (res > 14 && (data[8] == 0x33 || data[8] == 0x34) && res == 17 + data[14] + data[13] * 256)
                        {
                            return true;
                        }
                        // The third split leaves the remainder in data with its reduced res. The
                        // checks below then handle it.
                        if (res > 13 && data[8] == 0x32 && res > 16 + data[13] + data[12] * 256)
                        {
                            len53 = 16 + data[13] + data[12] * 256;
                            len105 = res - len53;
                            data53 = new byte[len53];
                            Array.Copy(data, data53, len53);
                            DataReceived(data53);
                            byte[] data107 = new byte[len105];
                            Array.Copy(data, len53, data107, 0, len105);
                            Array.Clear(data, 0, data.Length);
                            res = len105;
                            Array.Copy(data107, 0, data, 0, res);
                        }
                    }
                }

                // A 0x33 or 0x34 frame followed by extra bytes is trimmed to its own length. The
                // extra bytes are saved for the next call only if they fit in verifyBufferTemp;
                // otherwise they are lost.
                if (res > 14 && (data[8] == 0x33 || data[8] == 0x34) && res >= 17 + data[14] + data[13] * 256)
                {
                    int len104 = 17 + data[14] + data[13] * 256;
                    if (verifyBufferSize + res - len104 <= verifyBufferTemp.Length)
                    {
                        Array.Copy(data, len104, verifyBufferTemp, verifyBufferSize, res - len104);
                        verifyBufferSize += res - len104;
                    }
                    res = len104;
                    return true;
                }

                return false;
            }
            else
            {
                // KB or passthrough, outside PAE mode, uses the same length-prefix rule as above.
                // Fewer than 7 bytes, or fewer than the declared length plus 6, means keep
                // reading.
                if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB || enablePassthrough)
                {
                    if (!isPAE)
                    {
                        if (res < 7 || (res > 3 && res < data[1] + data[2] * 256 + 6))
                        {
                            return false;
                        }

                        if (res > 6 && res == data[1] + data[2] * 256 + 6)
                        {
                            return true;
                        }

                        // Extra bytes after a complete length-prefixed frame go to
                        // verifyBufferTemp when they fit, and res is cut to the frame. For
                        // example, a declared length of 16 (22 bytes) with res 30 saves 8 bytes.
                        if (res > 6 && res > data[1] + data[2] * 256 + 6)
                        {
                            int len106 = data[1] + data[2] * 256 + 6;
                            if (verifyBufferSize + res - len106 <= verifyBufferTemp.Length)
                            {
                                Array.Copy(data, len106, verifyBufferTemp, verifyBufferSize, res - len106);
                                verifyBufferSize += res - len106;
                            }
                            res = len106;
                            return true;
                        }

                        return true;
                    }
                }

                // For IDG the expected reply depends on the second byte of the last command sent.
                // It is taken only when that command is longer than 3 bytes; otherwise it stays 0.
                if (_protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) {
                    byte lastCommand = 0;
                    bool retVal = false;
                    if ( lastProcessCommand != null && lastProcessCommand.Length > 3) {
                        lastCommand = lastProcessCommand[1];
                    }


                    // Any reply longer than 100 bytes that starts with 0x02 and ends with 0x03
                    // becomes a candidate, whatever the command was.
                    if (res > 100 && data[0] == 0x02 && data[res-1] == 0x03) {
                        retVal = true;
                    }else if (lastCommand == 0x53 || lastCommand == 0x50) {
                        // For commands 0x53 and 0x50, a single-byte reply of 0x06 or 0x15
                        // completes the exchange, with no LRC check.
                        if (res == 1 && (data[0] == 0x06 || data[0] == 0x15)) {
                            return true;
                        }
                    }else if (lastCommand == 0x52 || lastCommand == 0x55 || lastCommand == 0x41) {
                        // For these commands a frame runs from 0x02 to a 0x03 in the next-to-last
                        // position, which leaves the last byte for the LRC.
                        if (res > 3 && data[0] == 0x02 && data[res - 2] == 0x03) {
                            retVal = true;
                        }
                    }
                
                    


                    // Some replies carry a status byte in front of the frame: a value from 6 to
                    // 0x17, or 0xFF.
                    if (lastCommand == 0x52 || lastCommand == 0x37 || lastCommand == 0x55 || lastCommand == 0x41) {
                        if (res > 0) {
                            if ((data[0] > 5 && data[0] < 0x18) || (data[0] == 0xff)) {

                                // A 0xFF prefix on a 0x02..0x03 frame is rewritten to 0x06 and
                                // accepted without an LRC check.
                                if (res > 4 && data[0] == 0xff && data[1] == 0x02 && data[res - 1] == 0x03) {
                                    data[0] = 0x06;
                                    return true;
                                }
                                // If the status byte's low nibble is 6, the frame goes on to the
                                // LRC check. Any other status collapses data to a single 0x15 byte
                                // with res 1, and that is accepted.
                                if (res > 4 && (data[1] == 2 || data[2] == 2) && data[res - 2] == 3) {
                                    if ((data[0] & 0x0f) == 0x06) {
                                        retVal = true;
                                    } else {
                                        Array.Clear(data, 0, data.Length);
                                        data[0] = 0x15;
                                        res = 1;
                                        return true;
                                    }
                                }
                            }
                        }

                    }




                

                    if (retVal) {
                        // When a card has been swiped, candidate frames are accepted without the
                        // LRC check.
                        if (_cardSwiped) {
                            return true;
                        }
                        // The LRC from Common.CalculateLRC over the first res-1 bytes must equal
                        // the last byte. On a mismatch the whole frame is saved, when it fits, so
                        // the next call prepends it to the newly arrived bytes.
                        if (Common.CalculateLRC(data, res-1) != data[res-1]){
                            retVal = false;
                            if (res <= verifyBufferTemp.Length) {
                                Array.Copy(data, verifyBufferTemp, res);
                                verifyBufferSize = res;
                            } else {
                                verifyBufferSize = 0;
                            }
                            return false;
                        } else {
                            return true;
                        }
                    }
                    retVal = false;
                    return retVal;
                }
            }

            
            // Protocols with no rules above, and KB or passthrough outside PAE mode once they
            // reach this point, accept whatever arrived.
            return true;
        }

        /// <summary>
        /// Checks only NGA frames and treats every other protocol as complete. Incomplete input is
        /// kept whole in verifyBuffer and joined in front of the next call's data. The lengths here
        /// use &gt;=, so extra trailing bytes still count as complete.
        /// </summary>
        private bool verifySerialData(ref byte[] data)
        {
            if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                return true;
            }
            if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_210_SSCRA || deviceType == IDT_DEVICE_Types.IDT_DEVICE_RAPTOR)
            {
                return true;
            }

            if (data != null && data.Length != 0)
            {
                string str = Encoding.ASCII.GetString(data) ?? "";
                if (str.Contains("*PAE|") && str.Contains("|*!PAE!*"))
                {
                    return true;
                }
            }

            // A non-null verifyBuffer means the previous call returned false. Its bytes come first
            // in the merged array that replaces data.
            if (verifyBuffer != null)
            {
                byte[] tempb = new byte[verifyBuffer.Length + data.Length];
                Array.Copy(verifyBuffer, tempb, verifyBuffer.Length);
                Array.Copy(data, 0, tempb, verifyBuffer.Length, data.Length);
                data = new byte[tempb.Length];
                Array.Copy(tempb, data, data.Length);
            }
            verifyBuffer = null;

            int res = data.Length;
            if (res == 0)
            {
                return true;
            }
            if (res == 16 && data[8] == 0)
            {
                return true;
            }
            // For example, type 0x32 (50) with data[12]=0 and data[13]=4 needs at least 20 bytes.
            if (res > 13 && data[8] == 50 && res >= 16 + data[13] + data[12] * 256)
            {
                return true;
            }
            if (res > 14 && (data[8] == 51 || data[8] == 52) && res >= 17 + data[14] + data[13] * 256)
            {
                return true;
            }
            // Also accepts the length-prefixed form, where the 16-bit length at [1..2] plus 6
            // equals the total.
            if (res > 5 && res == data[1] + data[2] * 256 + 6)
            {
                return true;
            }
            // Keeps the merged bytes so the next call can finish the frame.
            verifyBuffer = new byte[data.Length];
            data.CopyTo(verifyBuffer, 0);
            return false;
        }

        /// <summary>
        /// Reports file-transfer progress or status through IDT_Device.sendCallback. It does
        /// nothing when IDT_Device.myCallbackIP is null, and with no await inside it runs
        /// synchronously.
        /// </summary>
        public async void sendToCallback(byte[] data, RETURN_CODE transactionResultCode)
        {
            if (IDT_Device.myCallbackIP == null)
            {
                return;
            }
            IDT_Device.sendCallback(DeviceState.FileTransfer, data, null, null, transactionResultCode, ident, true, deviceType);
        }

        public void DataReceived(byte[] data, bool fromRemoteAPI = false, bool fromKB = false)
        {
            Profile.logManager.GetDeviceLogger(ident).Info("DataReceived: {}", Common.getHexStringFromBytes(data));
            // The raw stream callback is sent first, before the null check, so it also sees null
            // input.
            IDT_Device.sendStreamCallback(this, data, true);

            if (data == null)
            {
                return;
            }


            // File-transfer reply: data[10] is 131 and a transfer stream is open. It runs under
            // ftLock so that chunks are written in order and the byte counters stay consistent.
            if (data != null && data.Length > 16 && data[10] == 131 && fileTransferStream != null)
            {
                lock (ftLock)
                {
                    // A non-zero data[11] aborts the transfer. The stream is closed, the partial
                    // file deleted, the state reset, and data[11] is reported as the return code.
                    if (data[11] != 0)
                    {
                        try
                        {
                            fileTransferStream.Close();
                            if (File.Exists(fileTransferPath))
                            {
                                File.Delete(fileTransferPath);
                            }
                            fileTransferStream = null;
                            fileTransfer = false;
                            fileTransferBytesCompleted = 0;
                            fileTransferBytesTotal = 0;
                            sendToCallback(null, (RETURN_CODE)data[11]);
                            return;
                        }
                        catch { ;}
                    }
                    // The payload offset depends on how many decimal digits fileTransferBytesTotal
                    // has. For a total of 12345 (5 digits), type is at data[20], the payload
                    // starts at 22, and its length is the 16-bit value at [12..13] minus 8.
                    int dataLen = fileTransferBytesTotal.ToString().Length;
                    byte type = data[15 + dataLen];
                    int len = data[12] * 256 + data[13] - 3 - dataLen;
                    int pos = 17 + dataLen;
                    byte[] buff = new byte[len];
                    Array.Copy(data, pos, buff, 0, len);
                    try
                    {
                        if (type == 0x32 || type == 0x33)
                        {
                            sendToCallback(null, (RETURN_CODE)27);
                        }

                        // Progress is packed as two 24-bit big-endian counts, completed then
                        // total, taken before this chunk is added. For example, 70000 becomes 0x01
                        // 0x11 0x70.
                        ftStatus[0] = (byte)((fileTransferBytesCompleted >> 16) & 0xFF);
                        ftStatus[1] = (byte)((fileTransferBytesCompleted >> 8) & 0xFF);
                        ftStatus[2] = (byte)(fileTransferBytesCompleted & 0xFF);
                        ftStatus[3] = (byte)((fileTransferBytesTotal >> 16) & 0xFF);
                        ftStatus[4] = (byte)((fileTransferBytesTotal >> 8) & 0xFF);
                        ftStatus[5] = (byte)(fileTransferBytesTotal & 0xFF);
                        sendToCallback(ftStatus, RETURN_CODE.RETURN_CODE_APPLYING_FILE_TRANSFER);


                        fileTransferStream.Write(buff, 0, len);

                        // Types 0x31 and 0x33 mark the last chunk. The stream is closed and
                        // progress is reported once more with completed set equal to total,
                        // followed by code 28.
                        if (type == 0x31 || type == 0x33)
                        {
                            fileTransferStream.Close();
                            fileTransferStream = null;
                            fileTransfer = false;
                            fileTransferBytesCompleted = 0;
                            fileTransferBytesTotal = 0;
                            ftStatus[0] = ftStatus[3];
                            ftStatus[1] = ftStatus[4];
                            ftStatus[2] = ftStatus[5];
                            sendToCallback(ftStatus, RETURN_CODE.RETURN_CODE_APPLYING_FILE_TRANSFER);
                            sendToCallback(null, (RETURN_CODE)28);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugWriteLine("Transfer Exception: " + ex.Message, 0);
                        if (ex.InnerException != null)
                        {
                            DebugWriteLine("Inner Exception: " + ex.InnerException.Message, 0);
                        }
                        sendToCallback(null, RETURN_CODE.RETURN_CODE_FAILED);
                        return;
                    }
                    // The completed count grows only after the chunk has been written without an
                    // exception.
                    fileTransferBytesCompleted += len;
                }
            }else if (data != null && data.Length==4 && data[2]==0x5b && data[3]== 0x2f) {
                // A 4-byte frame with 0x5b and 0x2f in its last two bytes raises DataReceived and
                // then EnterKeyPressed, and resets the SDK status. When IDT_Device.clearArrays is
                // set, the bytes are zeroed afterwards.
                IDT_Device.sendCallback(DeviceState.DataReceived, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, false);
                IDT_Device.sendCallback(DeviceState.EnterKeyPressed, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, false);
                IDT_Device.resetSDKStatus(ident);
                if (data != null && IDT_Device.clearArrays)
                {
                    Array.Clear(data, 0, data.Length);
                }
            } else { 










                // A frame with 0x56 at [0], 0x63 at [11] and total length equal to the 16-bit
                // length at [12..13] plus 16 is one part of a longer message. Its payload, from
                // offset 14, is appended to data63Buffer and nothing is dispatched yet.
                if (data != null && data.Length > 50 && data[0] == 0x56 && data[11] == 0x63 && data.Length == data[12] * 256 + data[13] + 16)
                {
                    int dataLen = data[12] * 256 + data[13];
                    // On overflow the partial message is dropped and the buffer reset, so the next
                    // part starts fresh.
                    if (data63pointer + dataLen > data63Buffer.Length)
                    {
                        Array.Clear(data63Buffer, 0, data63Buffer.Length);
                        data63pointer = 0;
                        return;
                    }
                    Array.Copy(data, 14, data63Buffer, data63pointer, dataLen);
                    data63pointer += dataLen;
                    return;
                }else if (data63pointer>0 && data != null && data.Length > 15 && data[0] == 0x56 && (data[11]==0x00 || data[11]==0x23) && data.Length == data[12] * 256 + data[13] + 16)
                {
                    // A closing part with subcommand 0x00 or 0x23 ends a started message. The
                    // collected payload is rebuilt with Common.grsiP2Command, using this part's
                    // command and subcommand, and that result is what gets dispatched.
                    int dataLen = data[12] * 256 + data[13];
                    if (data63pointer + dataLen > data63Buffer.Length)
                    {
                        Array.Clear(data63Buffer, 0, data63Buffer.Length);
                        data63pointer = 0;
                        return;
                    }
                    Array.Copy(data, 14, data63Buffer, data63pointer, dataLen);
                    data63pointer += dataLen;
                    byte command = data[10];
                    byte subcommand = data[11];
                    byte[] data63 = new byte[data63pointer];
                    Array.Copy(data63Buffer, data63, data63pointer);
                    Array.Clear(data63Buffer, 0, data63Buffer.Length);
                    data63pointer = 0;
                    data = Common.grsiP2Command(command, subcommand, data63, true);
                }







                // On the Android platforms _DataReceived runs on the calling thread. Elsewhere it
                // is queued to the default task scheduler, so this method returns before it runs.
                if (Profile.XamarinAndroid || Profile.MauiAndroid)
                {
                    _DataReceived(data, fromKB, false);
                }
                else
                {
                    Task.Factory.StartNew(() =>
                    {
                        _DataReceived(data, fromKB, false);
                    }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                }

            }
        }


        /// <summary>
        /// Empties the pending command queue under commandLock.
        /// </summary>
        public void clearCommandQueue()
        {
            lock (commandLock)
            {
                commandQueue.Clear();
            }
        }

        /// <summary>
        /// True only for a 16-byte frame with 0xC7 at [10] and 0x63 at [11].
        /// </summary>
        private bool isC7_63(byte[] data)
        {
            if (data != null && data.Length == 16 && data[10] == 0xC7 && data[11] == 0x63)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calls resetSDKStatus for a 16-byte frame with 0x60 at [10] and 0x00 at [11]; any other
        /// input is ignored.
        /// </summary>
        private void check60_00(byte[] data)
        {
            if (data != null && data.Length == 16 && data[10] == 0x60 && data[11] == 0x00)
            {
                resetSDKStatus();
            }
        }



    }
}
