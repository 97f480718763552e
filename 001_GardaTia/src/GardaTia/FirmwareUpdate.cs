/*
 * Flashes firmware onto the connected USB readers by sending each framed command to every device's
 * HidStream before moving on to the next command, and reports progress through the callback as a
 * five-byte status array. sendCommandWithRetry drives each step: it calls sendCommand2, which
 * resets the static USBComm.responses dictionary and writes through USBComm. The USBComm methods
 * only make blocking HidSharp calls and await one another, so the dictionary is already filled
 * when the status check reads it. There are two wire formats: 64-byte output reports, read back
 * until a report whose ID is not 0x02 or 0x03, and 9-byte feature reports on the isKB path, which
 * are polled and reassembled with verifyData. The private static Write/Read helpers return the
 * reply directly, while USBComm stores it per stream. Profile.noUSBMonitoring, each device's
 * pauseForFW and Profile.connectionDict are shared state that the update flows set before sending
 * and restore around rediscovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HidSharp;
using static GardaTia.Common;
using NLog;

namespace GardaTia
{
    /// <summary>
    /// All members are static apart from the nested USBComm. The readData and readTimeout fields
    /// are shared by every caller of the static read helpers, so those helpers must not run
    /// concurrently.
    /// </summary>
    public class FirmwareUpdate
    {
        /// <summary>
        /// Nine-byte poll buffer for the static ReadUSBKB. That method replaces it with a fresh
        /// array on each call and clears it before and after every GetFeature.
        /// </summary>
        static byte[] readData = null;

        /// <summary>
        /// Milliseconds used both as ReadUSB's HidStream.ReadTimeout and as ReadUSBKB's inactivity
        /// window. It starts at 300, but ReadUSBKB sets it to 300000 and no method here sets it
        /// back, so a ReadUSB that follows a keyboard-path read waits up to 300 seconds per report.
        /// </summary>
        static int readTimeout = 300;

        #region "read/write USB functions"

        
            /// <summary>
            /// Find the length of a TLV structure
            /// </summary>
            private static int pos03Len(byte[] data, int len)
        {

            // Returns how many leading bytes form a complete frame within the first len bytes, or
            // -1 while the frame is still incomplete. For a frame starting 0x06 0x02 with byte 3
            // zero, byte 2 is the body length: with byte 2 = 10 it needs len of at least 16,
            // expects 0x03 at index 14 and returns 15.
            if (data[0] == 0x06 && data[1] == 0x02 && data[3] == 0)
            {
                int len1 = data[2];
                // The bound asks for one byte more than the returned length, which matches the len
                // + 1 bytes that verifyData copies out.
                if (len < len1 + 6)
                {
                    return -1;
                }

                if (data[len1 + 4] == 0x03)
                {
                    return len1 + 5;
                }
                else
                {
                    return -1;
                }
            }
            else if (data[0] == 0x02 && data[2] == 0)
            {
                // For a frame starting 0x02 with byte 2 zero, byte 1 is the body length: with byte
                // 1 = 4 it needs 9 bytes, expects 0x03 at index 7 and returns 8.
                int len1 = data[1];
                if (len < len1 + 5)
                {
                    return -1;
                }

                if (data[len1 + 3] == 0x03)
                {
                    return len1 + 4;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (data == null || data.Length == 0)
                {
                    return 0;
                }
                else
                {
                    // Scans only the accumulated bytes and keeps the position just past the last
                    // 0x03 found. With len 8 and a 0x03 at index 5 the result is 6, and with no
                    // 0x03 it stays -1.
                    int resul = -1;
                    for (int i = 0; i < len; i++)
                    {
                        if (data[i] == 0x03)
                        {
                            resul = i + 1;
                        }
                    }
                    // A 0x03 found only in the last accumulated byte gives len itself, and that
                    // result is turned into -1. With len 8 and the 0x03 at index 7, the caller
                    // therefore treats the frame as incomplete and reads another chunk.
                    if (resul == len)
                    {
                        resul = -1;
                    }

                    return resul;
                }
            }
        }


            /// <summary>
            /// Decides whether the reassembly buffer now holds a whole reply. pos is the number of
            /// bytes stored before the 8-byte chunk the caller just copied to buffer[pos], and data
            /// receives a copy of the finished frame. For multi-report layouts pos advances by 8
            /// whether or not the frame is complete, so the next chunk lands after this one. For
            /// single-byte replies and unrecognised starts pos stays where it is, so the next chunk
            /// overwrites this one.
            /// </summary>
            private static bool verifyData(byte[] buffer, ref int pos, ref byte[] data)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("verifyData");

            // When pos is 0 only the first chunk is present, so single-byte replies are accepted
            // only here. Later chunks can only extend the two multi-byte layouts.
            if (pos == 0)
            {
                fwlog.Debug("POS == 0");
                //normal command
                if ((buffer[0] == 0x15 && buffer[1] != 0x02) ||
                    (buffer[0] == 0x06 && buffer[1] != 0x02) ||
                    (buffer[0] == 0x18) ||
                       (buffer[0] == 0x5A) ||
                       (buffer[0] == 0x5C))//confirm/
                {
                    // The first byte alone is the reply and pos stays 0. ReadUSBKB therefore keeps
                    // writing later chunks at the start of the buffer while it waits for
                    // confirmation.
                    data = new byte[1];
                    data[0] = buffer[0];
                    fwlog.Debug("POS == 0,  POS += 0, RETURN TRUE 1");
                    return true;
                }//TLV is here
                else if ((buffer[0] == 0x15 && buffer[1] == 0x02) ||
                   (buffer[0] == 0x06 && buffer[1] == 0x02))
                {
                    // pos + 8 is the number of bytes in the buffer, counting the chunk just
                    // copied. The copy takes one byte beyond the length that pos03Len returns.
                    int len = pos03Len(buffer, pos + 8);
                    if (len != -1)
                    {
                        data = new byte[len + 1];
                        Array.Copy(buffer, data, data.Length);
                        // pos advances even on success, so the caller sees progress. The frame
                        // stays at index 0 and is checked again, now with the next chunk added.
                        pos += 8;
                        fwlog.Debug("POS == 0,  POS += 8, RETURN TRUE 2");
                        return true;
                    }
                    else
                    {
                        pos += 8;
                        fwlog.Debug("POS == 0, POS += 8 RETURN FALSE 1");
                        return false;
                    }
                }//IDGs command is here
                else if ((buffer[0] == 0x56) && (buffer[1] == 0x69) && (buffer[2] == 0x56))
                {
                    // A frame starting with the 0x56 0x69 0x56 marker cannot be finished by one
                    // 8-byte chunk because its header is 16 bytes, so only pos moves on.
                    pos += 8;
                    fwlog.Debug("POS == 0, POS += 8 RETURN FALSE 2");
                    return false;
                }
                else
                {
                    // Unrecognised first chunk: pos stays 0 and the next poll overwrites it.
                    fwlog.Debug("POS == 0, POS += 0 RETURN FALSE 3");
                    return false;
                }
            }
            else
            {
                // For later chunks, the frame is always re-read from index 0 using everything
                // stored so far.
                if ((buffer[0] == 0x15 && buffer[1] == 0x02) ||
                    (buffer[0] == 0x06 && buffer[1] == 0x02))
                {

                    int len = pos03Len(buffer, pos + 8);
                    if (len != -1)
                    {
                        data = new byte[len + 1];
                        Array.Copy(buffer, data, data.Length);
                        pos += 8;
                        fwlog.Debug("POS > 0, POS += 8 RETURN TRUE 1");
                        return true;
                    }
                    else
                    {
                        pos += 8;
                        fwlog.Debug("POS > 0, POS += 8 RETURN false 1");
                        return false;
                    }
                }
                else if ((buffer[0] == 0x56) && (buffer[1] == 0x69) && (buffer[2] == 0x56))
                {
                    // When byte 8 is 0x33 or 0x34, the two length bytes sit one place later: at 13
                    // and 14 instead of 12 and 13.
                    int size = 0;
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        size = 1;
                    }
                    // The frame size is a 16-byte header plus a big-endian payload length. Bytes
                    // 0x00 0x05 give 21, which counts as complete once pos is 16, because pos + 8
                    // then reaches 24.
                    int expectedLength = buffer[12 + size] * 256 + buffer[13 + size] + 16;
                    if (expectedLength <= (pos + 8))
                    {
                        data = new byte[expectedLength];
                        Array.Copy(buffer, data, data.Length);
                        fwlog.Debug("POS > 0, POS += 8 RETURN TRUE 2");
                        pos += 8;
                        return true;
                    }
                    else
                    {
                        pos += 8;
                        fwlog.Debug("POS > 0, POS += 8 RETURN false 2");
                        return false;
                    }
                }
                else
                {
                    // A start that is not recognised here leaves pos unchanged.
                    fwlog.Debug("END, POS += 0 RETURN FALSE");
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads one reply from the 64-byte report interface and returns it trimmed to its declared
        /// size. Byte 0 of each report is its ID and the other 63 bytes are data. Reports are
        /// appended while the ID is 0x02 or 0x03, the first and middle IDs WriteUSB uses. The first
        /// report with any other ID is copied as well and ends the loop.
        /// </summary>
        private static byte[] ReadUSB(HidStream hidStream)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("ReadUSB");

            // Uses the shared readTimeout, which is 300 ms unless ReadUSBKB has raised it.
            hidStream.ReadTimeout = readTimeout;
            byte[] buffer = new byte[2000];
            byte[] usbData = new byte[64];
            int pos = 0;

            // Seeding the ID with 0x02 makes the loop read at least once.
            usbData[0] = 0x02;
            while ((usbData[0] == 0x02) || (usbData[0] == 0x03))
            {
                usbData = hidStream.Read();
                fwlog.Debug("ReadUSB usbData: {}", getHexStringFromBytes(usbData));
                // The 2000-byte buffer holds 31 full reports (1953 bytes). A 32nd report would
                // overrun it, so this throws instead.
                if (pos + 63 > buffer.Length)
                {
                    throw new System.IO.InvalidDataException("USB response exceeds buffer size");
                }
                Array.Copy(usbData, 1, buffer, pos, 63);
                pos += 63;
            }
            fwlog.Debug("ReadUSB end");
            // The declared size is bytes 12 and 13 read big-endian, plus a 16-byte header. For
            // example, 0x01 0x00 gives 272 bytes.
            int finalLen = buffer[12] * 256 + buffer[13] + 16;
            // A declared size within 2000 is copied as given, taking bytes from the buffer whether
            // or not they were filled by the reads.
            if (finalLen > buffer.Length)
            {
                throw new System.IO.InvalidDataException("USB response length exceeds buffer size");
            }
            byte[] finalData = new byte[finalLen];
            Array.Copy(buffer, finalData, finalLen);
            fwlog.Debug("ReadUSB finalData: {}", getHexStringFromBytes(finalData));
            return finalData;
        }

        /// <summary>
        /// Polls 9-byte feature reports until a complete reply appears. It returns that reply,
        /// whatever finaldata holds if an exception occurs, or null when the inactivity window
        /// passes. Frames starting with the 0x56 0x69 0x56 marker are read straight through using
        /// their length field. Every other reply goes chunk by chunk through bigBuffer and
        /// verifyData, which must report a complete frame on two successive polls before the frame
        /// is returned.
        /// </summary>
        private static byte[] ReadUSBKB(HidStream hidStream)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("ReadUSBKB");
            byte[] extracteddata = null;
            
            pause(300);

            byte[] finaldata = null;
            // Each feature report is a report ID followed by 8 data bytes, which is why chunks are
            // stored and counted in steps of defaultPackageSize - 1.
            int defaultPackageSize = 9;
            readData = new byte[defaultPackageSize];
            byte[] idgPackage = new byte[defaultPackageSize];

            
            // Reassembly buffer for frames without the marker. verifyData always reads the frame
            // starting at index 0.
            byte[] bigBuffer = new byte[4000];
            Array.Clear(bigBuffer, 0x00, bigBuffer.Length);
            int currpos = 0;
            int oldpos = currpos;
            // Set on the first pass where verifyData finds a complete frame. The frame is returned
            // only if the next pass confirms it, either by finding it complete again or, for a
            // single byte, through a following 0x15.
            bool lookingForConfirmation = false;
            // Raises the shared readTimeout to a five-minute window. This also changes the timeout
            // that any later ReadUSB call uses.
            readTimeout = 300000;
            DateTime endTime;
            // The deadline moves forward whenever a pass adds data, so it limits idle time rather
            // than total time.
            endTime = DateTime.Now.AddMilliseconds(readTimeout);
            while ((DateTime.Now < endTime))
            {
                System.Array.Clear(readData, 0x00, readData.Length);
                oldpos = currpos;
                try
                {
                    if (readData != null)
                    {
                        System.Array.Clear(readData, 0x00, readData.Length);
                    }

                    if (hidStream == null)
                    {
                        fwlog.Error("ReadUSBKB hidstream is null, returning: {}", getHexStringFromBytes(finaldata));
                        return finaldata;
                    }

                    // GetFeature fills readData. Index 0 is the report ID and indices 1 to 8 are
                    // the data bytes used below.
                    hidStream.GetFeature(readData);
                    
                    // The marker is only recognised on the very first chunk, and the next report
                    // completes the 16-byte header.
                    if ((readData != null) && (currpos == 0)
                        && (readData[1] == 0x56)
                        && (readData[2] == 0x69)
                        && (readData[3] == 0x56))
                    {
                        if (hidStream == null)
                             return finaldata;

                        hidStream.GetFeature(idgPackage);
                        // Header bytes 12 and 13 arrive at idgPackage indices 5 and 6, because the
                        // second report carries frame bytes 8 to 15 at indices 1 to 8.
                        int payload = (idgPackage[5] * 256) + idgPackage[6];
                        int finalLen = 16 + payload;
                        finaldata = new byte[finalLen];
                        Array.Copy(readData, 1, finaldata, 0, 8);
                        Array.Copy(idgPackage, 1, finaldata, 8, 8);

                        if (payload > 0)
                        {
                            currpos = 16;
                            // Copies 8 bytes per report. The report that would reach or pass the
                            // end supplies only the remainder. With payload 10 the frame is 26
                            // bytes: one full copy brings currpos to 24, and the next report gives
                            // the last 2 bytes.
                            while (true)
                            {
                                if (hidStream == null)
                                    return finaldata;
                               
                                hidStream.GetFeature(readData);
                                if ((currpos + 8) >= finalLen)
                                    break;
                                Array.Copy(readData, 1, finaldata, currpos, 8);
                                currpos += 8;
                            }
                            int remains = finalLen - currpos;
                            Array.Copy(readData, 1, finaldata, currpos, remains);
                            fwlog.Debug("ReadUSBKB IDG finalData: {}", getHexStringFromBytes(finaldata));
                            return finaldata;
                        }
                        else
                        {
                            // With a zero payload, the bare 16-byte header is the reply.
                            fwlog.Debug("ReadUSBKB data len = 0, returning: {}", getHexStringFromBytes(finaldata));
                            return finaldata;
                        }
                    }
                    else
                    {
                        fwlog.Debug("ReadUSBKB data is not IDG command: {}", getHexStringFromBytes(readData));
                    }

                    // A first chunk of 0x15 or 0x06 followed by three zero bytes is returned at
                    // once as that single byte, with no confirmation pass.
                    if ((currpos == 0)
                             && (readData != null)
                             && (readData.Length > 5))
                    {
                        if ((readData[1] == 0x15) || (readData[1] == 0x06))
                        {
                            if (readData[2] == 0x00 && readData[3] == 0x00 && readData[4] == 0x00)
                            {
                                //null data
                                lookingForConfirmation = false;
                                finaldata = new byte[1];
                                finaldata[0] = readData[1];
                                fwlog.Debug("ReadUSBKB nulldata", getHexStringFromBytes(finaldata));
                                return finaldata;
                            }
                        }
                    }
                    // This applies after a single-byte reply has armed confirmation, so currpos is
                    // still 0. A following chunk starting with 0x15 ends the read and returns the
                    // earlier byte, not the new one.
                    if (((currpos == 0) && lookingForConfirmation) && (readData != null)
                         && (readData.Length > 2)
                         && (readData[1] == 0x15))
                    {
                        // If no byte was captured, finaldata is returned unchanged and may be
                        // null.
                        if (extracteddata != null && extracteddata.Length > 0)
                        {
                            finaldata = new byte[extracteddata.Length];
                            Array.Copy(extracteddata, finaldata, finaldata.Length);
                        }
                        fwlog.Debug("ReadUSBKB confirmation readData[1] == 0x15 finaldata: {}", getHexStringFromBytes(finaldata));
                        return finaldata;
                    }
                    // Compares the new chunk with the one stored 8 bytes back, matching
                    // readData[x] against stored byte x - 1 for seven bytes. If the chunks are
                    // identical and the earlier one contained a 0x03, the new chunk is zeroed
                    // before it is stored.
                    if (lookingForConfirmation)
                    {
                        bool isTheSame = true;
                        bool end2 = false;

                        for (int x = 1; x < 8; x++)
                        {
                            if (readData[x] != bigBuffer[currpos - defaultPackageSize + x])
                            {
                                isTheSame = false;
                            }
                            if (bigBuffer[currpos - defaultPackageSize + x] == 0x03)
                            {
                                end2 = true;
                            }
                        }

                        //May receive the duplicate data in a few cases.
                        if (isTheSame && end2)
                        {
                            // The zeroed chunk is still copied into bigBuffer and checked by
                            // verifyData.
                            System.Array.Clear(readData, 0x00, readData.Length);
                        }
                    }

                    // bigBuffer holds 500 chunks. Before a copy would run past index 3999, the
                    // read returns what it has.
                    if (currpos + defaultPackageSize - 1 > bigBuffer.Length)
                    {
                        fwlog.Error("ReadUSBKB response exceeds buffer size, returning: {}", getHexStringFromBytes(finaldata));
                        return finaldata;
                    }
                    // Stores data bytes 1 to 8 at currpos. verifyData then judges the frame and
                    // may advance currpos.
                    System.Array.Copy(readData, 1, bigBuffer, currpos, defaultPackageSize - 1);
                    System.Array.Clear(readData, 0x00, readData.Length);
                    if (verifyData(bigBuffer, ref currpos, ref extracteddata))
                    {
                        // A second consecutive complete result returns the frame and clears
                        // bigBuffer. The first complete result only arms lookingForConfirmation.
                        if (lookingForConfirmation)
                        {
                            finaldata = new byte[extracteddata.Length];
                            Array.Copy(extracteddata, finaldata, finaldata.Length);
                            Array.Clear(bigBuffer, 0x00, bigBuffer.Length);
                            fwlog.Debug("ReadUSBKB confirmation: {}", getHexStringFromBytes(finaldata));
                            return finaldata;
                        }
                        else
                        {
                            lookingForConfirmation = true;
                        }
                    }
                    else
                    {
                        // An incomplete result disarms confirmation, so the two complete passes
                        // have to be adjacent.
                        lookingForConfirmation = false;
                    }
                    // Any pass that added data moves the deadline a full readTimeout into the
                    // future.
                    if (oldpos != currpos)
                    {
                        endTime = DateTime.Now.AddMilliseconds(readTimeout);
                    }
                    // NEO rev1 keyboard mode sometimes respond that there is no response data. It is just waiting for its data. we have to pause for a while and read back again
                    if (oldpos == currpos)
                    {
                        fwlog.Debug("ReadUSBKB sleep 500");
                        pause(500);
                    }
                }
                catch (System.Exception e)
                {
                    // Any exception, including a failed GetFeature, ends the read and returns
                    // finaldata as it stands, possibly null.
                    fwlog.Error("ReadUSBKB exception: {}, returning: {}", e.Message, getHexStringFromBytes(finaldata));
                    return finaldata;
                }
            }
            // Reached only when the inactivity window runs out without a reply being returned.
            fwlog.Debug("ReadUSBKB return null");
            return null;
        }


        /// <summary>
        /// Sends data as 9-byte feature reports, each a report ID of 0 followed by up to 8 data
        /// bytes, then reads one reply with ReadUSBKB. The report count is the length divided by 8,
        /// rounded up: 8 bytes take 1 report, 9 take 2 and 17 take 3. Returns false for empty data
        /// or a write exception, and true otherwise, even when the reply is null.
        /// </summary>
        private static bool WriteUSBKB(byte[] data, HidStream hidStream, ref byte[] response)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("WriteUSBKB");
            if (data == null || data.Length == 0)
            {
                fwlog.Debug("WriteUSBKB empty, return false");
                return false;
            }
            //SendData MSR OTG Keyboard Mode.
            int pos = 0;
            int numReports = data.Length / 8 + 1;
            if (data.Length % 8 == 0)
            {
                numReports--;
            }
            if (numReports == 1)
            {
                fwlog.Debug("WriteUSBKB one report");
                // The array starts zeroed, so a report shorter than 8 data bytes is padded with
                // zeros.
                byte[] datatowrite = new byte[9];
                datatowrite[0] = 0x00; //Report ID
                Array.Copy(data, 0, datatowrite, 1, data.Length);
                try
                {
                    fwlog.Debug("WriteUSBKB sending: {}", getHexStringFromBytes(datatowrite));
                    hidStream.SetFeature(datatowrite);
                    response = ReadUSBKB(hidStream);
                    fwlog.Debug("WriteUSBKB receiving: {}", getHexStringFromBytes(response));
                    return true;
                }
                catch(System.Exception e)
                {
                    fwlog.Error("WriteUSBKB exception: {}", e.Message);
                    return false;
                }
            }
            else
            {
                fwlog.Debug("WriteUSBKB numReports: {}", numReports);
                for (int i = 0; i < numReports; i++)
                {
                    byte[] datatowrite = new byte[9];
                    datatowrite[0] = 0x00; //Report ID
                    // The last report takes whatever remains, between 1 and 8 bytes.
                    if (i == numReports - 1)
                    {
                        Array.Copy(data, pos, datatowrite, 1, data.Length - pos);
                        pos += (data.Length - pos);
                    }
                    else
                    {
                        datatowrite[1] = 0xBF;
                        Array.Copy(data, pos, datatowrite, 1, 8);
                        pos += 8;

                    }
                    try
                    {
                        fwlog.Debug("WriteUSBKB x: {}, sending: {}", i, getHexStringFromBytes(datatowrite));
                        hidStream.SetFeature(datatowrite);
                    }
                    catch(System.Exception e)
                    {
                        fwlog.Debug("WriteUSBKB x :{} exception: {}", i, e.Message);
                        return false;
                    }
                }
                // The reply is read once, after the last report has been written.
                response = ReadUSBKB(hidStream);
                fwlog.Debug("WriteUSBKB receiving: {}", getHexStringFromBytes(response));
                return true;
            }
        }


        /// <summary>
        /// Copies the request, then hands it to WriteUSBKB when isKB is set. Otherwise it splits
        /// the request into 64-byte output reports of 63 data bytes each and reads the reply with
        /// ReadUSB. response is cleared first, so a failure leaves the caller with null.
        /// </summary>
        private static bool WriteUSB(byte[] dataOrg, HidStream hidStream, ref byte[] response, bool isKB)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("WriteUSB");
            response = null;
            // Framing works on this copy, so the caller's array is not modified.
            byte[] data = new byte[dataOrg.Length];
            Array.Copy(dataOrg, data, data.Length);

            if (isKB)
            {
                fwlog.Debug("WriteUSB isKB");
                return WriteUSBKB(data, hidStream, ref response);
            }

            if (data == null || data.Length == 0)
            {
                return false;
            }
            //SendData MSR HID-based Interface.
            byte[] mydata = new byte[64];
            // pos is the data offset inside each report, just after the report ID byte.
            int pos = 1;
            int num = 0;
            // The report count is the length divided by 63, rounded up. 63 bytes fit in one
            // report, and 130 need three (63, 63 and 4 bytes).
            int numReports = data.Length / 63 + 1;
            if (data.Length % 63 == 0)
            {
                numReports--;
            }
            if (numReports == 1)
            {

                // A lone report uses ID 0x01. Multi-report requests use 0x02 for the first report,
                // 0x03 for middle ones and 0x04 for the last.
                mydata[0] = 0x01; //Report ID
                Array.Copy(data, 0, mydata, pos, data.Length);
                try
                {
                    fwlog.Debug("WriteUSB numReports = 1, write: {}", getHexStringFromBytes(mydata));
                    hidStream.Write(mydata);
                    fwlog.Debug("WriteUSB read response init");
                    response = ReadUSB(hidStream);
                    fwlog.Debug("WriteUSB read response: {}", getHexStringFromBytes(mydata));
                    return true;
                }
                catch (System.Exception e)
                {
                    fwlog.Debug("WriteUSB exception: {}", e.Message);
                    return false;
                }
            }
            else
            {
                bool isFirst = true;
                for (int i = 0; i < numReports; i++)
                {
                    // Zeroing the buffer on every pass pads the shorter last report with zeros.
                    for (int j = 0; j < mydata.Length; j++)
                    {
                        mydata[j] = 0x00;
                    }

                    bool isLast = false;
                    if (i == (numReports - 1))
                    {
                        isLast = true;
                    }
                    if (isFirst)
                    {
                        mydata[0] = 0x02;
                    }
                    else
                    {
                        mydata[0] = 0x03;
                    }
                    if (isLast)
                    {
                        // The last-report ID overrides the first/middle ID, so a two-report
                        // request goes out as 0x02 then 0x04.
                        mydata[0] = 0x04;
                        Array.Copy(data, num, mydata, pos, data.Length - num);
                        num += data.Length - num;
                    }
                    else
                    {
                        Array.Copy(data, num, mydata, pos, 63);
                        num += 63;
                    }
                    isFirst = false;
                    try
                    {
                        fwlog.Debug("WriteUSB report: {}, write: {}", i, getHexStringFromBytes(mydata));
                        hidStream.Write(mydata);
                    }
                    catch (System.Exception e)
                    {
                        fwlog.Error("WriteUSB report: {}, exception: {}", i, e.Message);
                        return false;
                    }
                }
                fwlog.Error("WriteUSB reading response");
                // The reply is read only after every report has been written.
                response = ReadUSB(hidStream);
                fwlog.Error("WriteUSB response: {}", getHexStringFromBytes(response));
                return true;
            }
        }



        /// <summary>
        /// Instance versions of the write and read helpers that store each reply in the static
        /// responses dictionary, keyed by HidStream, instead of returning it. Its async methods
        /// await only one another, and every HID call they make is blocking. Each returned Task is
        /// therefore complete when the call returns, and the reply is already in responses.
        /// </summary>
        public class USBComm
        {
            /// <summary>
            /// Shared by all instances and replaced with a new dictionary by sendCommand2 at the
            /// start of each round. A stream with no entry had no reply stored during that round.
            /// </summary>
            public static Dictionary<HidStream, byte[]> responses = new Dictionary<HidStream, byte[]>();
            /// <summary>
            /// Inactivity window for this class's ReadUSBKB. It is separate from the outer
            /// readTimeout, and no method of this class changes it.
            /// </summary>
            static int readTimeout = 300; // DEFAULT VALUE

            /// <summary>
            /// Poll buffer shared by every call on one instance. sendCommand2 uses a single
            /// instance for all streams, which works because each stream's read finishes before the
            /// next stream is written.
            /// </summary>
            byte[] readData;

            /// <summary>
            /// Find the length of a TLV structure
            /// </summary>
            private int pos03Len(byte[] data, int len)
                {
                // Applies the same frame-length rules as FirmwareUpdate.pos03Len. It returns the
                // size of a complete frame within len bytes, or -1 while the frame is incomplete.
                if (data[0] == 0x06 && data[1] == 0x02 && data[3] == 0)
                {
                    int len1 = data[2];
                    if (len < len1 + 6)
                    {
                        return -1;
                    }

                    if (data[len1 + 4] == 0x03)
                    {
                        return len1 + 5;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (data[0] == 0x02 && data[2] == 0)
                {
                    int len1 = data[1];
                    if (len < len1 + 5)
                    {
                        return -1;
                    }

                    if (data[len1 + 3] == 0x03)
                    {
                        return len1 + 4;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (data == null || data.Length == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        // Takes the position after the last 0x03. A 0x03 only in the last
                        // accumulated byte still counts as incomplete.
                        int resul = -1;
                        for (int i = 0; i < len; i++)
                        {
                            if (data[i] == 0x03)
                            {
                                resul = i + 1;
                            }
                        }
                        if (resul == len)
                        {
                            resul = -1;
                        }

                        return resul;
                    }
                }
            }

            /// <summary>
            /// Applies the same rules as FirmwareUpdate.verifyData. pos is the byte count stored
            /// before the current 8-byte chunk; it advances by 8 for multi-report frames and stays
            /// at 0 for single-byte replies.
            /// </summary>
            private bool verifyData(byte[] buffer, ref int pos, ref byte[] data)
            {
                Logger _ndefLogger = LogManager.GetLogger("FirmwareFlash");
                _ndefLogger.Debug("USBComm verifyData");
                if (pos == 0)
                {
                    //normal command
                    if ((buffer[0] == 0x15 && buffer[1] != 0x02) ||
                        (buffer[0] == 0x06 && buffer[1] != 0x02) ||
                        (buffer[0] == 0x18) ||
                           (buffer[0] == 0x5A) ||
                           (buffer[0] == 0x5C))//confirm/
                    {
                        // Single-byte reply: pos stays 0 so later chunks overwrite the first.
                        data = new byte[1];
                        data[0] = buffer[0];
                        return true;
                    }//TLV is here
                    else if ((buffer[0] == 0x15 && buffer[1] == 0x02) ||
                       (buffer[0] == 0x06 && buffer[1] == 0x02))
                    {
                        int len = pos03Len(buffer, pos + 8);
                        if (len != -1)
                        {
                            data = new byte[len + 1];
                            Array.Copy(buffer, data, data.Length);
                            pos += 8;
                            return true;
                        }
                        else
                        {
                            pos += 8;
                            return false;
                        }
                    }//IDGs command is here
                    else if ((buffer[0] == 0x56) && (buffer[1] == 0x69) && (buffer[2] == 0x56))
                    {
                        pos += 8;
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if ((buffer[0] == 0x15 && buffer[1] == 0x02) ||
                        (buffer[0] == 0x06 && buffer[1] == 0x02))
                    {

                        int len = pos03Len(buffer, pos + 8);
                        if (len != -1)
                        {
                            data = new byte[len + 1];
                            Array.Copy(buffer, data, data.Length);
                            pos += 8;
                            return true;
                        }
                        else
                        {
                            pos += 8;
                            return false;
                        }
                    }
                    else if ((buffer[0] == 0x56) && (buffer[1] == 0x69) && (buffer[2] == 0x56))
                    {
                        // The length field is at bytes 12-13, or at 13-14 when byte 8 is 0x33 or
                        // 0x34. The frame is complete once 16 + length bytes are stored.
                        int size = 0;
                        if (buffer[8] == 0x33 || buffer[8] == 0x34)
                        {
                            size = 1;
                        }
                        int expectedLength = buffer[12 + size] * 256 + buffer[13 + size] + 16;
                        if (expectedLength <= (pos + 8))
                        {
                            
                            data = new byte[expectedLength];
                            Array.Copy(buffer, data, data.Length);
                            pos += 8;
                            return true;
                        }
                        else
                        {
                            pos += 8;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Reads a reply over the feature-report path and stores it in responses under
            /// hidStream. Nothing is stored on timeout, a null stream, buffer overflow, an
            /// exception or an empty marker frame. markMissingResponses later gives such a stream
            /// an empty entry.
            /// </summary>
            public async Task ReadUSBKB(HidStream hidStream)
            {
                Logger fwlog = LogManager.GetLogger("FirmwareFlash");
                fwlog.Debug("async USBComm ReadUSBKB start, sleep 300");

                byte[] extracteddata = null;

                Common.pause(300);

                byte[] finaldata = null;
                int defaultPackageSize = 9;
                // The poll buffer is the instance field, reallocated here. The marker frame's
                // second report goes into idgPackage.
                readData = new byte[defaultPackageSize];
                byte[] idgPackage = new byte[defaultPackageSize];


                byte[] bigBuffer = new byte[4000];
                Array.Clear(bigBuffer, 0x00, bigBuffer.Length);
                int currpos = 0;
                int oldpos = currpos;
                bool lookingForConfirmation = false;
                DateTime endTime;
                // The window is this class's 300 ms and starts after the initial pause. Any pass
                // that adds no data sleeps 500 ms, which outlasts the window, so such a pass ends
                // the loop.
                endTime = DateTime.Now.AddMilliseconds(readTimeout);
                while ((DateTime.Now < endTime))
                {
                    System.Array.Clear(readData, 0x00, readData.Length);
                    oldpos = currpos;
                    try
                    {
                        if (readData != null)
                        {
                            System.Array.Clear(readData, 0x00, readData.Length);
                        }

                        if (hidStream == null)
                        {
                            fwlog.Info("async USBComm ReadUSBKB hidStream null");
                            return;
                        }
                        
                        hidStream.GetFeature(readData);
                        fwlog.Info("async USBComm ReadUSBKB readData: {}", getHexStringFromBytes(readData));
                        if ((readData != null) && (currpos == 0)
                            && (readData[1] == 0x56)
                            && (readData[2] == 0x69)
                            && (readData[3] == 0x56))
                        {
                            fwlog.Info("async USBComm ReadUSBKB IDG command");
                            if (hidStream == null)
                            {
                                fwlog.Info("async USBComm ReadUSBKB hidStream null 2");
                                return;
                            }
                            
                            fwlog.Info("async USBComm ReadUSBKB IDG command, second packet read");
                            hidStream.GetFeature(idgPackage);
                            fwlog.Info("async USBComm ReadUSBKB IDG command, second packet: {}", getHexStringFromBytes(idgPackage));
                            // Payload length comes from header bytes 12 and 13, found at indices 5
                            // and 6 of the second report.
                            int payload = (idgPackage[5] * 256) + idgPackage[6];
                            int finalLen = 16 + payload;
                            finaldata = new byte[finalLen];
                            Array.Copy(readData, 1, finaldata, 0, 8);
                            Array.Copy(idgPackage, 1, finaldata, 8, 8);

                            if (payload > 0)
                            {
                                currpos = 16;
                                while (true)
                                {
                                    if (hidStream == null)
                                    {
                                        fwlog.Info("async USBComm ReadUSBKB hidStream null 3");
                                        return;
                                    }
                                       
                                    fwlog.Info("async USBComm ReadUSBKB IDG command, payload read");
                                    hidStream.GetFeature(readData);
                                    fwlog.Info("async USBComm ReadUSBKB IDG command, payload readData: {}", getHexStringFromBytes(readData));   
                                    if ((currpos + 8) >= finalLen)
                                        break;
                                    Array.Copy(readData, 1, finaldata, currpos, 8);
                                    currpos += 8;
                                }
                                int remains = finalLen - currpos;
                                Array.Copy(readData, 1, finaldata, currpos, remains);
                               
                                
                                // Removing the old entry first stops Dictionary.Add from throwing
                                // on a duplicate key. The dictionary therefore holds exactly one
                                // reply per stream.
                                if (responses.ContainsKey(hidStream))
                                {
                                    fwlog.Info("async USBComm ReadUSBKB IDG command remove old Response");
                                    responses.Remove(hidStream);
                                }
                                fwlog.Info("async USBComm ReadUSBKB IDG command add new Response: {}", getHexStringFromBytes(finaldata));
                                responses.Add(hidStream, finaldata);
                                return;
                            }
                            else
                            {
                                // An empty marker frame stores nothing. markMissingResponses then
                                // gives the stream an empty array, which the status check treats
                                // as a disconnect.
                                fwlog.Info("async USBComm ReadUSBKB IDG command empty, do nothing");
                                return;
                            }
                        }
                        else
                        {
                            fwlog.Info("async USBComm ReadUSBKB not IDG command");
                        }

                        // A reply of 0x15 or 0x06 followed by three zero bytes is stored as that
                        // single byte.
                        if ((currpos == 0)
                                 && (readData != null)
                                 && (readData.Length > 5))
                        {
                            if ((readData[1] == 0x15) || (readData[1] == 0x06))
                            {
                                if (readData[2] == 0x00 && readData[3] == 0x00 && readData[4] == 0x00)
                                {
                                    //null data
                                    lookingForConfirmation = false;
                                    finaldata = new byte[1];
                                    finaldata[0] = readData[1];
                                    if (responses.ContainsKey(hidStream))
                                    {
                                        fwlog.Info("async USBComm ReadUSBKB remove old Response 1");
                                        responses.Remove(hidStream);
                                    }
                                    fwlog.Info("async USBComm ReadUSBKB add Response: {}", getHexStringFromBytes(finaldata));
                                    responses.Add(hidStream, finaldata);
                                    return;
                                }
                            }
                        }
                        // Once a single-byte reply has armed confirmation, a following 0x15 stores
                        // the earlier byte.
                        if (((currpos == 0) && lookingForConfirmation) && (readData != null)
                             && (readData.Length > 2)
                             && (readData[1] == 0x15))
                        {
                            if (extracteddata != null && extracteddata.Length > 0)
                            {
                                finaldata = new byte[extracteddata.Length];
                                Array.Copy(extracteddata, finaldata, finaldata.Length);
                            }
                            if (responses.ContainsKey(hidStream))
                            {
                                fwlog.Info("async USBComm ReadUSBKB remove old Response 2");
                                responses.Remove(hidStream);
                            }
                            fwlog.Info("async USBComm ReadUSBKB add Response 2: {}", getHexStringFromBytes(finaldata));
                            responses.Add(hidStream, finaldata);
                            return;
                        }
                        // The check runs only once at least one full chunk is stored, so looking
                        // back 8 bytes stays inside bigBuffer.
                        if (lookingForConfirmation && currpos >= defaultPackageSize - 1)
                        {
                            bool isTheSame = true;
                            bool end2 = false;

                            for (int x = 1; x < 8; x++)
                            {
                                if (readData[x] != bigBuffer[currpos - defaultPackageSize + x])
                                {
                                    isTheSame = false;
                                }
                                if (bigBuffer[currpos - defaultPackageSize + x] == 0x03)
                                {
                                    end2 = true;
                                }
                            }

                            //May receive the duplicate data in a few cases.
                            if (isTheSame && end2)
                            {
                                System.Array.Clear(readData, 0x00, readData.Length);
                            }
                        }

                        // If the next 8 bytes would pass index 3999, the read ends without storing
                        // anything.
                        if (currpos + defaultPackageSize - 1 > bigBuffer.Length)
                        {
                            fwlog.Error("async USBComm ReadUSBKB response exceeds buffer size");
                            return;
                        }
                        System.Array.Copy(readData, 1, bigBuffer, currpos, defaultPackageSize - 1);
                        System.Array.Clear(readData, 0x00, readData.Length);
                        // Same two-pass confirmation as the static reader. The confirmed frame
                        // replaces any earlier entry for the stream.
                        if (verifyData(bigBuffer, ref currpos, ref extracteddata))
                        {
                            if (lookingForConfirmation)
                            {
                                finaldata = new byte[extracteddata.Length];
                                Array.Copy(extracteddata, finaldata, finaldata.Length);
                                Array.Clear(bigBuffer, 0x00, bigBuffer.Length);

                                if (responses.ContainsKey(hidStream))
                                {
                                    fwlog.Info("async USBComm ReadUSBKB remove old Response 3 confirmation");
                                    responses.Remove(hidStream);
                                }
                                fwlog.Info("async USBComm ReadUSBKB add Response 3 confirmation: {}", getHexStringFromBytes(finaldata));
                                responses.Add(hidStream, finaldata);


                                return;
                            }
                            else
                            {
                                lookingForConfirmation = true;
                            }
                        }
                        else
                        {
                            lookingForConfirmation = false;
                        }
                        if (oldpos != currpos)
                        {
                            endTime = DateTime.Now.AddMilliseconds(readTimeout);
                        }
                        //NEO rev1 keyboard mode sometimes respond that there is no response data. It is just waiting for its data. we have to pause for a while and read back again
                        if (oldpos == currpos)
                        {
                            fwlog.Info("async USBComm ReadUSBKB sleep 500");
                            Common.pause(500);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // An exception ends the read with nothing stored.
                        fwlog.Error("async USBComm ReadUSBKB exception: {}", e.Message);
                        return;
                    }
                }
                fwlog.Info("async USBComm ReadUSBKB return");
            }

            /// <summary>
            /// Uses the same 8-byte feature-report framing as the static WriteUSBKB. With
            /// noResponse set, no read follows. Failures are only logged, so a missing entry in
            /// responses is the only trace they leave.
            /// </summary>
            public async Task WriteUSBKB(byte[] data, HidStream hidStream, bool noResponse)
            {
                Logger fwlog = LogManager.GetLogger("FirmwareFlash");
                fwlog.Debug("async USBComm WriteUSBKB, noResponse: {}, data: {}", noResponse, getHexStringFromBytes(data));
                if (data == null || data.Length == 0)
                {
                    fwlog.Debug("data empty, leave");
                    return;
                }
                //SendData MSR OTG Keyboard Mode.
                int pos = 0;
                // The report count is the length divided by 8, rounded up, so exactly 16 bytes
                // take 2 reports.
                int numReports = data.Length / 8 + 1;
                if (data.Length % 8 == 0)
                {
                    numReports--;
                }
                if (numReports == 1)
                {

                    byte[] datatowrite = new byte[9];
                    datatowrite[0] = 0x00; //Report ID
                    Array.Copy(data, 0, datatowrite, 1, data.Length);
                    try
                    {
                        fwlog.Debug("async USBComm WriteUSBKB, numReports == 1, sendData: {}", getHexStringFromBytes(datatowrite));
                        hidStream.SetFeature(datatowrite);
                        if (!noResponse)
                        {
                            fwlog.Debug("async USBComm WriteUSBKB, reading response");
                            await ReadUSBKB(hidStream);
                        }
                        fwlog.Debug("async USBComm WriteUSBKB done");
                    }
                    catch (System.Exception e)
                    {
                        fwlog.Debug("async USBComm WriteUSBKB exception: {}", e.Message);
                    }
                }
                else
                {
                    for (int i = 0; i < numReports; i++)
                    {
                        byte[] datatowrite = new byte[9];
                        datatowrite[0] = 0x00; //Report ID
                        // The last report carries the remaining 1 to 8 bytes. The array starts
                        // zeroed, so the rest of the report stays zero.
                        if (i == numReports - 1)
                        {
                            Array.Copy(data, pos, datatowrite, 1, data.Length - pos);
                            pos += (data.Length - pos);
                        }
                        else
                        {
                            datatowrite[1] = 0xBF;
                            Array.Copy(data, pos, datatowrite, 1, 8);
                            pos += 8;

                        }
                        try
                        {
                            fwlog.Debug("async USBComm WriteUSBKB, report: {}, sendData: {}", i, getHexStringFromBytes(datatowrite));
                            hidStream.SetFeature(datatowrite);
                            fwlog.Debug("async USBComm WriteUSBKB, ok, go next");
                        }
                        catch
                        {
                            // A failed report stops the send, and both the remaining reports and
                            // the read are skipped.
                            fwlog.Debug("async USBComm WriteUSBKB, report: {}, exception: {}", i, getHexStringFromBytes(datatowrite));
                            return;
                        }

                    }
                    if (!noResponse)
                    {
                        fwlog.Debug("async USBComm WriteUSBKB, read final");
                        await ReadUSBKB(hidStream);
                        fwlog.Debug("async USBComm WriteUSBKB, read ok");

                    }
                    fwlog.Debug("async USBComm WriteUSBKB, return");
                }
            }




            /// <summary>
            /// Reassembles a 64-byte-report reply in the same way as the static ReadUSB, using the
            /// caller's timeout for each HidStream.Read, and stores it in responses. Exceptions,
            /// including the InvalidDataException thrown here, leave this method; WriteUSB catches
            /// them, and no entry is stored.
            /// </summary>
            public async Task ReadUSB(HidStream hidStream, int timeout = 3000)
            {
                Logger fwlog = LogManager.GetLogger("FirmwareFlash");
                fwlog.Debug("async ReadUSB timeout = {}", timeout);
                hidStream.ReadTimeout = timeout;
                byte[] buffer = new byte[2000];
                byte[] usbData = new byte[64];
                int pos = 0;

                usbData[0] = 0x02;
                while ((usbData[0] == 0x02) || (usbData[0] == 0x03))
                {
                    usbData = hidStream.Read();
                    fwlog.Debug("async ReadUSB usbdata: {}", usbData);
                    if (pos + 63 > buffer.Length)
                    {
                        throw new System.IO.InvalidDataException("USB response exceeds buffer size");
                    }
                    Array.Copy(usbData, 1, buffer, pos, 63);
                    pos += 63;
                }
                // The declared size is bytes 12 and 13 read big-endian, plus 16.
                int finalLen = buffer[12] * 256 + buffer[13] + 16;
                if (finalLen > buffer.Length)
                {
                    throw new System.IO.InvalidDataException("USB response length exceeds buffer size");
                }
                byte[] finalData = new byte[finalLen];
                Array.Copy(buffer, finalData, finalLen);
                // Removing before adding replaces an earlier reply for the same stream.
                if (responses.ContainsKey(hidStream))
                {
                    fwlog.Debug("async ReadUSB remove old data");
                    responses.Remove(hidStream);
                }
                fwlog.Debug("async ReadUSB add new data");
                responses.Add(hidStream, finalData);
            }








            /// <summary>
            /// The send entry point that sendCommand2 uses. It copies the request and either hands
            /// it to WriteUSBKB when isKB is set or frames it as 64-byte output reports, then reads
            /// the reply unless noResponse is set. Write and read exceptions are logged and
            /// swallowed, so a stream that fails has no entry in responses.
            /// </summary>
            public async Task WriteUSB(byte[] dataOrg, HidStream hidStream, bool isKB, bool noResponse, int timeout = 3000, bool secondTry = false)
            {
                Logger fwlog = LogManager.GetLogger("FirmwareFlash");
                fwlog.Debug("async WriteUSB isKB = {}, noResponse = {}, timeout = {}, secondTry = {}", isKB, noResponse, timeout, secondTry);
                fwlog.Debug("async WriteUSB data: {}", getHexStringFromBytes(dataOrg));

                // Framing works on a copy of the caller's bytes.
                byte[] data = new byte[dataOrg.Length];
                Array.Copy(dataOrg, data, data.Length);

                if (data == null || data.Length == 0)
                {
                    fwlog.Debug("async WriteUSB empty data, skip");
                    return;
                }

                if (isKB)
                {
                    await WriteUSBKB(data, hidStream, noResponse);
                    return;
                }

                //SendData MSR HID-based Interface.
                byte[] mydata = new byte[64];
                int pos = 1;
                int num = 0;
                int numReports = data.Length / 63 + 1;
                if (data.Length % 63 == 0)
                {
                    numReports--;
                }
                if (numReports == 1)
                {
                    mydata[0] = 0x01; //Report ID
                    Array.Copy(data, 0, mydata, pos, data.Length);
                    try
                    {
                        fwlog.Debug("async WriteUSB writing sendData: {}", getHexStringFromBytes(mydata));
                        hidStream.Write(mydata);
                        fwlog.Debug("async WriteUSB writing done");

                        if (!noResponse)
                        {
                            fwlog.Debug("async WriteUSB read response");
                            // The single-report reply is read with ReadUSB's default 3000 ms
                            // timeout.
                            await ReadUSB(hidStream);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception from the write or the read is swallowed, leaving the
                        // stream without an entry in responses.
                        fwlog.Debug("async WriteUSB exception: {}", e.Message);
                        return;
                    }
                }
                else
                {
                    bool isFirst = true;
                    for (int i = 0; i < numReports; i++)
                    {
                        for (int j = 0; j < mydata.Length; j++)
                        {
                            mydata[j] = 0x00;
                        }

                        bool isLast = false;
                        if (i == (numReports - 1))
                        {
                            isLast = true;
                        }
                        if (isFirst)
                        {
                            mydata[0] = 0x02;
                        }
                        else
                        {
                            mydata[0] = 0x03;
                        }
                        if (isLast)
                        {
                            // IDs 0x02, 0x03 and 0x04 mark the first, middle and last reports,
                            // matching the IDs that ReadUSB keeps reading on.
                            mydata[0] = 0x04;
                            Array.Copy(data, num, mydata, pos, data.Length - num);
                            num += data.Length - num;
                        }
                        else
                        {
                            Array.Copy(data, num, mydata, pos, 63);
                            num += 63;
                        }
                        isFirst = false;
                        try
                        {
                            fwlog.Debug("async WriteUSB writing x: {}, sendData: {}", i, getHexStringFromBytes(mydata));
                            hidStream.Write(mydata);
                            fwlog.Debug("async WriteUSB writing done");
                        }
                        catch (System.Exception e)
                        {
                            fwlog.Debug("async WriteUSB exception: {}", e.Message);
                            return;
                        }
                    }

                    if (!noResponse)
                    {
                        fwlog.Debug("async WriteUSB reading response");
                        // The caller's timeout is passed on to each report read.
                        await ReadUSB(hidStream, timeout);
                        fwlog.Debug("async WriteUSB reading response done");
                    }
                }
            }

        }



        /// <summary>
        /// Flashes a 1050 image to every connected device. It first checks the firmware version and
        /// aborts if the version cannot be read or contains "Boot" or "-BL-". It then announces the
        /// image size with C7-48, falling back to C7-45 if any device fails, and sends 1024-byte
        /// blocks with C7-46, each tagged with its block index. A trailing partial block and C7-47
        /// follow. After a 22-second wait it clears and rediscovers the connections and reports
        /// success through the callback.
        /// </summary>
        private static RETURN_CODE _updateFirmwareNEOII1050(byte[] fwFile, FirmwareUpdateCallback callback, string verifyString, FIRMWARE_TYPE type)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("_updateFirmwareNEOII1050 verifyString = {}", verifyString);
            FIRMWARE_TYPE fwType = type;

            // Second argument to grsiP2Command for the size announcement. It becomes 0x45 if the
            // first announcement fails.
            byte arqn = 0x48;

            string oldVersion = null;

            RETURN_CODE rt = IDT_Device.SharedController.device_getFirmwareVersion(ref oldVersion, "");
            // If no version is returned or the query fails, the method aborts before any device is
            // paused. Before returning it restores USB monitoring, rediscovers devices and clears
            // pauseForFW on every connection.
            if (oldVersion == null || (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS))
            {
                fwlog.Error("_updateFirmwareNEOII1050 failed, could not get fw ver: {}", rt);
                // On this path the callback receives a null status array.
                callback(null, RETURN_CODE.RETURN_CODE_ERR_DISCONNECT, null);
                fwlog.Info("_updateFirmwareNEOII1050 call to discoverDevice");
                Profile.noUSBMonitoring = false;
                Profile.discoverDevice();
                lock (Profile.connectionDict)
                {
                    foreach (MilaRexComm comm in Profile.connectionDict)
                    {
                        if (comm.usbDevice != null)
                        {
                            comm.usbDevice.pauseForFW = false;
                        }
                    }
                }
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }

            // This aborts with RETURN_CODE_APPLYING_FIRMWARE_UPDATE after the same restore steps.
            if (oldVersion.Contains("Boot") || oldVersion.Contains("-BL-"))
            {
                fwlog.Error("_updateFirmwareNEOII1050 failed, bootloader?: {}", oldVersion);
                callback(null, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE, null);
                fwlog.Info("_updateFirmwareNEOII1050 Boot call to discoverDevice");
                Profile.noUSBMonitoring = false;
                Profile.discoverDevice();
                lock (Profile.connectionDict)
                {
                    foreach (MilaRexComm comm in Profile.connectionDict)
                    {
                        if (comm.usbDevice != null)
                        {
                            comm.usbDevice.pauseForFW = false;
                        }
                    }
                }
                return RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE;
            }

            // Status array passed to every callback: bytes 0-1 hold blocks done and bytes 2-3 the
            // block total, both big-endian, and byte 4 holds the firmware type.
            byte[] strData = new byte[5];
            strData[4] = (byte)type;
            byte lenL, lenH, lenHH, lenHHH;

            Profile.noUSBMonitoring = true;
            List<HidStream> streamList = new List<HidStream>();
            byte[] response = null;

            lock (Profile.connectionDict)
            {
                foreach (MilaRexComm s in Profile.connectionDict)
                {
                    if (s.usbDevice != null)
                    {
                        s.usbDevice.pauseForFW = true;
                    }
                    // This fixed command string goes to each device with the same processCommand
                    // arguments in every update flow here, and its reply is not checked.
                    s.processCommand(Common.getByteArray("5669564f74656368320029000000dea0"), ref response, false, 50, false, false, false, false, false, false, false, 0, false);
                    streamList.Add(s.usbDevice.hidStream);
                }
            }

            int img_data_len = fwFile.Length;
            // The size is sent little-endian whatever the variable names suggest: lenHHH is the
            // lowest byte and lenL the highest. 0x00123456 goes out as 56 34 12 00 after the type
            // byte.
            lenL = (byte)((img_data_len & 0xFF000000) >> 24); //4th byte firmware size
            lenH = (byte)((img_data_len & 0xFF0000) >> 16); //3nd byte firmware size
            lenHH = (byte)((img_data_len & 0xFF00) >> 8); //2nd byte firmware size
            lenHHH = (byte)(img_data_len & 0xFF);//LOWEST byte firmware size
            byte[] strData1 = new byte[1];
            strData1 = Common.grsiP2Command(0xC7, arqn, new byte[] { (byte)fwType, lenHHH, lenHH, lenH, lenL }, false);

            // With bypassFailure set, this first attempt returns RETURN_CODE_ERR_DISCONNECT as
            // soon as any device fails, without retrying.
            rt = sendCommandWithRetry(ref streamList, strData1, false, false, 3000, callback, strData, true);

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ////Bank2
                arqn = 0x45;
                // The fallback rebuilds the list from every connection, including devices that
                // failed the first attempt.
                streamList = new List<HidStream>();
                lock (Profile.connectionDict)
                {
                    foreach (MilaRexComm s in Profile.connectionDict)
                    {
                        streamList.Add(s.usbDevice.hidStream);
                    }
                }
                strData1 = Common.grsiP2Command(0xC7, arqn, new byte[] { (byte)fwType, lenHHH, lenHH, lenH, lenL }, false);
                rt = sendCommandWithRetry(ref streamList, strData1, false, false, 3000, callback, strData, false);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    callback(strData, rt, "");
                    Profile.logManager.GetCommonLogger().Info("_updateFirmwareNEOII1050 Success call to discoverDevice");
                    Profile.noUSBMonitoring = false;
                    Profile.discoverDevice();
                    return rt;
                }
            }
            Common.pause(1000);



            // The image is sent as numBlock full 1024-byte blocks plus one block of leftOver
            // bytes. A 3000-byte image gives 2 full blocks and 952 bytes left over.
            int maxSize = 1024;
            int position = 0;
            int packetStart = 0;
            byte[] data2 = new byte[maxSize + 4];

            int numBlock = (img_data_len - position) / maxSize;
            int leftOver = (img_data_len - position) % maxSize;
            int num = 0;
            // xx is the number of blocks per percent and is used only when numBlock exceeds
            // 150000.
            int xx = numBlock / 100;
            int server_packet_sent = 0;
            int totalSize = 0;

            for (int i = 0; i < numBlock; i++)
            {
                // Above 150000 blocks, progress is reported as a percentage with a total of 100.
                // Otherwise the real block total goes in bytes 2-3.
                if (numBlock > 150000)
                {
                    strData[2] = 0x00;
                    strData[3] = 100;
                }
                else
                {
                    strData[2] = (byte)(((numBlock) & 0xFF00) >> 8);
                    strData[3] = (byte)(((numBlock) & 0xFF));

                }
                data2[0] = (byte)fwType;
                data2[1] = 0x00;
                // The block index follows the type byte and a zero byte, in little-endian order in
                // bytes 2 and 3.
                data2[2] = (byte)((i + packetStart) & 0xFF);
                data2[3] = (byte)((i + packetStart) >> 8 & 0xFF);

                // Keeps the low and high bytes of the latest index, so the trailing block can be
                // numbered right after it.
                server_packet_sent = data2[2];
                totalSize = data2[3];

                // Block i is copied from file offset num, which equals i × 1024.
                Array.Copy(fwFile, num, data2, 4, maxSize);
                strData1 = Common.grsiP2Command(0xC7, 0x46, data2, false);

                // A failing block returns at once. When several devices are flashed,
                // sendCommandWithRetry may instead drop the failing ones from streamList and
                // continue.
                rt = sendCommandWithRetry(ref streamList, strData1, false, false, 3000, callback, strData, false);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }

                num += maxSize;

                if (numBlock > 150000)
                {

                    // A report is made every xx blocks, with isf = i / xx + 1 capped at 100. With
                    // 200000 blocks, xx is 2000, and block 4000 reports 3.
                    if (i % xx == 0)
                    {
                        int isf = i / xx + 1;
                        if (isf > 100)
                        {
                            isf = 100;
                        }

                        //First byte is the current size, and Second byte is the total size.
                        strData[0] = 0x00;
                        strData[1] = (byte)((isf) & 0xFF);
                        callback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS, "");
                    }
                }
                else
                {
                    //First byte is the current size, and Second byte is the total size.
                    strData[0] = (byte)(((i + 1) >> 8) & 0xFF);
                    // Blocks done is i + 1, stored big-endian.
                    strData[1] = (byte)((i + 1) & 0xFF);
                    callback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS, "");
                }
            }
            // Increments the last index and carries into the high byte, so the trailing block gets
            // index numBlock. After index 255 (0xFF, 0x00) the next index is (0x00, 0x01).
            server_packet_sent++;
            if (server_packet_sent == 256)
            {
                server_packet_sent = 0;
                totalSize++;
            }

            // The trailing block is sent even when leftOver is 0, in which case it is just the
            // four header bytes.
            byte[] data = new byte[leftOver + 4];
            data[0] = (byte)fwType;
            data[1] = 0x00;
            data[2] = (byte)server_packet_sent;
            data[3] = (byte)totalSize;
            Array.Copy(fwFile, num, data, 4, leftOver);

            // Progress switches to the applying state before the last block goes out.
            callback(strData, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE, "");
            strData1 = Common.grsiP2Command(0xC7, 0x46, data, false);

            Common.pause(1000);
            rt = sendCommandWithRetry(ref streamList, strData1, false, false, 3000, callback, strData, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            // After the last block, C7-47 carries a single 0x10 byte.
            strData1 = Common.grsiP2Command(0xC7, 0x47, new byte[] { 0x10 }, false);

            Profile.rebootCounter = 0;

            Common.pause(1000);
            rt = sendCommandWithRetry(ref streamList, strData1, false, false, 3000, callback, strData, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            Common.pause(22000);
            Logger commonLog = Profile.logManager.GetCommonLogger();
            commonLog.Info("_updateFirmwareNEOII1050 Success 1 call to discoverDevice");

            // After the wait, the connection list is emptied and rebuilt by discoverDevice and
            // success is reported. Discovery then runs once more with monitoring back on.
            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Clear();
            }
            Profile.discoverDevice();

            callback(strData, RETURN_CODE.RETURN_CODE_DO_SUCCESS, null);
            commonLog.Info("_updateFirmwareNEOII1050 Success 2 call to discoverDevice");
            Profile.noUSBMonitoring = false;

            Profile.discoverDevice();

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Flashes an image of type 0 to 10, the range _updateFirmwareNEOII_All_USB routes here, as
        /// one or more capsules. Each capsule is announced with C7-11 carrying its type and size,
        /// streamed in 2048-byte pieces with C7-14 and closed with C7-15. If any step fails, the
        /// method returns at once. An External_EMV_CTL2 file that starts 0xFF 0xFE 0xFD is split
        /// into the number of length-prefixed capsules given in byte 3, each with its own type
        /// byte.
        /// </summary>
        private static RETURN_CODE _updateFirmwareKernel(FIRMWARE_TYPE _fwtype, byte[] fwFile, FirmwareUpdateCallback callback, string verifyString)
        {
            
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("_updateFirmwareKernel fwtype: {}, verifyString: {}", _fwtype, verifyString);

            byte[] strData = new byte[5];
            byte[] response2 = null;
            List<HidStream> streamList = new List<HidStream>();

            // force firmware update active every connected device
            lock (Profile.connectionDict)
            {
                foreach (MilaRexComm s in Profile.connectionDict)
                {
                    fwlog.Debug("Sending 29000000dea0 command to: {}, {}, {}", s.ident, s.deviceName, s.ProductName);
                    if (s.usbDevice != null)
                    {
                        s.usbDevice.pauseForFW = true;
                    }
                    s.processCommand(getByteArray("5669564f74656368320029000000dea0"), ref response2, false, 50, false, false, false, false, false, false, false, 0, false);
                    streamList.Add(s.usbDevice.hidStream);
                }
            }

            int numCapsule = 1;
            int capsuleCount = 0;
            int offset = 0;
            FIRMWARE_TYPE fwType = _fwtype;

            // Without the embedded header, the whole file is sent as a single capsule.
            byte[] TempbufferSource = new byte[fwFile.Length];
            Array.Copy(fwFile, TempbufferSource, fwFile.Length);

            // The header form also requires the file to be longer than 100 bytes.
            bool embededInHeader = _fwtype == FIRMWARE_TYPE.FIRMWARE_TYPE_External_EMV_CTL2 && fwFile != null && fwFile.Length > 100 && fwFile[0] == 0xff && fwFile[1] == 0xfe && fwFile[2] == 0xfd;

            if (embededInHeader)
            {
                numCapsule = fwFile[3];
            }
            // Capsule records start after the 4-byte header, which is three marker bytes and the
            // count.
            offset = 4;

            while (capsuleCount < numCapsule)
            {
                capsuleCount++;

                if (embededInHeader)
                {
                    // Each capsule is a 4-byte big-endian length, a type byte and then that many
                    // bytes. A length of 00 00 10 00 gives 4096 bytes, and the next capsule starts
                    // 4101 bytes later.
                    TempbufferSource = new byte[fwFile[offset] * 256 * 256 * 256 + fwFile[offset + 1] * 256 * 256 + fwFile[offset + 2] * 256 + fwFile[offset + 3]];
                    offset += 4;
                    fwType = (FIRMWARE_TYPE)fwFile[offset];
                    offset++;
                    Array.Copy(fwFile, offset, TempbufferSource, 0, TempbufferSource.Length);
                    offset += TempbufferSource.Length;
                }

                strData[4] = (byte)fwType;

                byte[] firmwareRequest = new byte[1];
                byte[] final = new byte[12];
                int newSize = TempbufferSource.Length;

                // The C7-11 payload is the type byte, a 3-byte little-endian size and eight zero
                // bytes. Only the low 24 bits of the size are carried.
                byte byteLarge = (byte)((newSize & 0xFF0000) >> 16);
                byte byteMedium = (byte)((newSize & 0xFF00) >> 8);
                byte byteSmall = (byte)(newSize & 0xFF); //LOWEST byte
                byte byteSmall2 = 0;
                byte byteSmall3 = 0;
                byte byteSmall4 = 0;
                byte byteSmall5 = 0;

                final[0] = (byte)fwType;
                final[1] = byteSmall;
                final[2] = byteMedium;
                final[3] = byteLarge;
                final[4] = byteSmall2;
                final[5] = byteSmall3;
                final[6] = byteSmall4;
                final[7] = byteSmall5;
                final[8] = 0; // capsule SecureCounter[0]
                final[9] = 0; // capsule SecureCounter[1]
                final[10] = 0; // capsule SecureCounter[2]
                final[11] = 0; // capsule SecureCounter[3]

                firmwareRequest = Common.grsiP2Command(0xC7, 0x11, final, false);

                // The announcement waits 15000 ms for a reply. Retries inside sendCommandWithRetry
                // use 3000 ms.
                RETURN_CODE rt = sendCommandWithRetry(ref streamList, firmwareRequest, false, false, 15000, callback, strData, false);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    fwlog.Error("_updateFirmwareKernel could not send C7-11 to device");
                    return rt;
                }

                int totalSize1 = 0;
                // numBlock rounds down, so a 5000-byte capsule reports a total of 2 while three
                // pieces (2048, 2048 and 904 bytes) are sent. totalSize1 is capped so progress
                // never shows 3 of 2.
                int numBlock = newSize / 2048;

                strData[0] = 0x00;
                strData[1] = 0x00;
                strData[2] = (byte)((numBlock >> 8) & 0xFF);
                strData[3] = (byte)(numBlock & 0xFF);

                int num = 0;
                int remaining = newSize;
                byte[] data2 = new byte[2048 + 4];
                // Pieces carry no block index: the header is the type byte followed by three
                // zeros.
                data2[0] = (byte)fwType;
                data2[1] = 0x00;
                data2[2] = 0x00;
                data2[3] = 0x00;
                while (remaining > 0)
                {
                    Profile._indiscoverDevice = true;
                    if (remaining >= 2048)
                    {
                        Array.Copy(TempbufferSource, num, data2, 4, 2048);
                        remaining -= 2048;
                        num += 2048;
                    }
                    else
                    {
                        // The last short piece gets its own buffer of exactly the right size, with
                        // the same 4-byte header.
                        data2 = new byte[remaining + 4];
                        data2[0] = (byte)fwType;
                        data2[1] = 0x00;
                        data2[2] = 0x00;
                        data2[3] = 0x00;
                        Array.Copy(TempbufferSource, num, data2, 4, remaining);
                        remaining = 0;
                    }

                    firmwareRequest = Common.grsiP2Command(0xC7, 0x14, data2, false); //Send image
                    rt = sendCommandWithRetry(ref streamList, firmwareRequest, false, false, 3000, callback, strData, false);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        fwlog.Error("_updateFirmwareKernel could not send C7-14 to device");
                        return rt;
                    }

                    totalSize1++;
                    if (totalSize1 > numBlock)
                    {
                        totalSize1 = numBlock;
                    }
                    strData[0] = (byte)((totalSize1 >> 8) & 0xFF);
                    strData[1] = (byte)(totalSize1 & 0xFF);

                    callback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS, null);
                }

                pause(1000);

                // C7-15 with the type byte closes the capsule, after a one-second pause.
                byte[] data5 = new byte[1];
                data5[0] = (byte)fwType;
                firmwareRequest = Common.grsiP2Command(0xC7, 0x15, data5, false);
                rt = sendCommandWithRetry(ref streamList, firmwareRequest, false, false, 3000, callback, strData, false);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    fwlog.Error("_updateFirmwareKernel could not send C7-15 to device");
                    return rt;
                }

            }

            // Devices are released from pauseForFW once every capsule has been sent.
            lock (Profile.connectionDict)
            {
                foreach (MilaRexComm s in Profile.connectionDict)
                {
                    if (s.usbDevice != null)
                    {
                        s.usbDevice.pauseForFW = false;
                    }
                }
            }

            callback(strData, RETURN_CODE.RETURN_CODE_DO_SUCCESS, null);
            fwlog.Debug("_updateFirmwareKernel SUCCESS");
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Routes an update by firmware type and runs the application-image flow itself. Every
        /// connection must be a USB device of type SREDKEY2 or NEO2, otherwise it fails without
        /// sending anything. Types 0-10 go to _updateFirmwareKernel and the two 1050 types to
        /// _updateFirmwareNEOII1050. For any other type it sends C7-41, rediscovers devices, sends
        /// two 256-byte header parts and numBlock 1024-byte blocks with C7-43, and finally a last
        /// 256-byte part whose prefix is four 0xFF bytes. It then waits 10 seconds and rediscovers.
        /// </summary>
        private static RETURN_CODE _updateFirmwareNEOII_All_USB(FIRMWARE_TYPE type, byte[] firmwareFile, FirmwareUpdateCallback callback, string verifyString)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("_updateFirmwareNEOII_All_USB fwtype: {}, verifyString: {}", type, verifyString);
            // Validation failures return RETURN_CODE_ERR_INVALID_PARAMETER without invoking the
            // callback.
            if (Profile.connectionDict == null)
            {
                fwlog.Error("connectionDict empty, failure");
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (firmwareFile == null)
            {
                fwlog.Error("firmwareFile empty, failure");
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (Profile.connectionDict.Count == 0)
            {
                fwlog.Error("connectionDict empty 2, failure");
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            bool isKB = false;
            bool bypass = false;

            lock (Profile.connectionDict)
            {
                foreach (MilaRexComm comm in Profile.connectionDict)
                {
                    // A single device of another type or interface fails the whole update.
                    if ((comm.getDeviceType() != IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2) && (comm.getDeviceType() != IDT_DEVICE_Types.IDT_DEVICE_NEO2))
                    {
                        fwlog.Error("device is not sredkey2 or neo2, failure");
                        bypass = true;
                        break;
                    }
                    if (comm.getDeviceConnection() != GardaTia.DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                    {
                        fwlog.Error("interface of device is not USB, failure");
                        bypass = true;
                        break;
                    }
                    // isKB is set when any device is a NEO2, and it is used only for the C7-41
                    // send.
                    if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2)
                    {
                        isKB = true;
                    }
                }
            }
            if (bypass)
            {
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Type values 0 to 10 are treated as kernel images.
            if ((int)type >= 0 && (int)type <= 10)
            {
                fwlog.Debug("fw is kernel, going to update kernel");
                return _updateFirmwareKernel(type, firmwareFile, callback, verifyString);
            }
            if (type == FIRMWARE_TYPE.FIRMWARE_TYPE_1050 || type == FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE)
            {
                fwlog.Debug("fw is neo2_1050 fw, going to update 1050");
                return _updateFirmwareNEOII1050(firmwareFile, callback, verifyString, type);
            }

            fwlog.Debug("fw is NEO2 firmware");
            Profile.noUSBMonitoring = true;

            // The progress total comes from file bytes 16-17, which are little-endian in the file
            // and written big-endian into status bytes 2-3. 0x20, 0x01 gives 288 blocks.
            byte[] strData = new byte[] { 0x00, 0x00, firmwareFile[17], firmwareFile[16], (byte)type };
            byte[] firmwareAppHeader = new byte[1];
            byte[] response2 = null;
            List<HidStream> streamList = new List<HidStream>();

            lock (Profile.connectionDict)
            {
                foreach (MilaRexComm s in Profile.connectionDict)
                {
                    // Devices with pid 0x4470 are neither sent C7-41 nor marked for reboot.
                    if (s.pid != 0x4470)
                    {
                        fwlog.Debug("device pid is {}, getting firmware?", s.pid);
                        if (s.usbDevice != null)
                        {
                            s.usbDevice.pauseForFW = true;
                        }
                        s.processCommand(Common.getByteArray("5669564f74656368320029000000dea0"), ref response2, false, 50, false, false, false, false, false, false, false, 0, false);
                        streamList.Add(s.usbDevice.hidStream);
                        s.markForReboot = MilaRexComm.RebootDisconnectExpectingState.ExpectingReboot;
                    }
                    else
                    {
                        fwlog.Debug("device pid is 4470, skip");
                    }
                }
            }

            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // Reboot device to bootloader
            if (streamList.Count > 0)
            {
                fwlog.Debug("reboot device to bootloader c7-41");
                firmwareAppHeader = Common.grsiP2Command(0xC7, 0x41, null, false); //to bootloader;
                Profile.rebootCounter = 0;
                Profile.noUSBMonitoring = true;
                // C7-41 is sent with noResponse set, so no reply is read and responses stays
                // empty. The send therefore always counts as success.
                rt = sendCommandWithRetry(ref streamList, firmwareAppHeader, isKB, true, 3000, callback, strData, false);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    fwlog.Error("reboot to bootloader failed: {}", rt);
                    return rt;
                }
                fwlog.Debug("sleep 5secs");
                pause(5000);
            }

            fwlog.Info("_updateFirmwareNEOII_All_USB 1 call to discoverDevice");
            Profile.noUSBMonitoring = false;

            // After the five-second wait, the connection list is cleared and rebuilt with
            // monitoring back on.
            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Clear();
            }
            Profile.discoverDevice();

            // Streams from before the reboot are dropped. Every rediscovered connection is then
            // paused and added, whatever its pid.
            streamList.Clear();
            fwlog.Info("after device discovery");
            lock (Profile.connectionDict)
            {
                foreach (MilaRexComm s in Profile.connectionDict)
                {
                    if (s.usbDevice != null)
                    {
                        s.usbDevice.pauseForFW = true;
                    }
                    fwlog.Info("getting fw in bootloader?");
                    // The reply to the fixed command is only logged.
                    RETURN_CODE fwRt = s.processCommand(Common.getByteArray("5669564f74656368320029000000dea0"), ref response2, false, 50, false, false, false, false, false, false, false, 0, false);
                    fwlog.Info("getting fw result: {}, res: {}", fwRt, EncodeBytesToString(response2));
                    fwlog.Info("adding device to stream list: {}", s.ident);
                    streamList.Add(s.usbDevice.hidStream);
                }
            }

            // Each header part is a 4-byte prefix plus 256 file bytes. The prefix is 0 for the
            // first part and 1 for the second, and all four bytes are 0xFF for the last part.
            byte[] ourCommandToSend = new byte[260];

            byte[] fwData = new byte[1028];
            int numBlock = firmwareFile[16] + firmwareFile[17] * 256;
            // Layout read from the file: two 256-byte parts at offsets 64 and 320, blocks from
            // offset 576, then a final 256-byte part after the last block. The file must therefore
            // hold at least 832 + 1024 × numBlock bytes.
            int fwPosition = 64;

            ourCommandToSend[0] = 0x00;
            ourCommandToSend[1] = 0x00;
            ourCommandToSend[2] = 0x00;
            ourCommandToSend[3] = 0x00;
            Array.Copy(firmwareFile, fwPosition, ourCommandToSend, 4, 256);
            fwPosition += 256;
            firmwareAppHeader = Common.grsiP2Command(0xC7, 0x43, ourCommandToSend, false);
            fwlog.Warn("sending unknown C7-43");
            rt = sendCommandWithRetry(ref streamList, firmwareAppHeader, false, false, 3000, callback, strData, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                fwlog.Error("C7-43 return error: {}", rt);
                return rt;
            }

            // Only byte 0 changes, so the second prefix is 01 00 00 00.
            ourCommandToSend[0] = 0x01;
            Array.Copy(firmwareFile, fwPosition, ourCommandToSend, 4, 256);
            fwPosition += 256;

            pause(50);
            firmwareAppHeader = Common.grsiP2Command(0xC7, 0x43, ourCommandToSend, false);
            fwlog.Warn("sending second unknown C7-43");
            rt = sendCommandWithRetry(ref streamList, firmwareAppHeader, false, false, 3000, callback, strData, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                fwlog.Warn("second unknown C7-43 returns error: {}", rt);
                return rt;
            }

            // p0 is read big-endian from file bytes 18-21 and written little-endian into each
            // block's prefix. 00 01 00 00 gives 0x10000, which is sent as 00 00 01 00, and p0 then
            // rises by 1024 for each block.
            int p0 = (firmwareFile[18] * 65536 * 256) + (firmwareFile[19] * 65536) + (firmwareFile[20] * 256) + firmwareFile[21];

            for (int i = 0; i < numBlock; i++)
            {
                // The block total is rewritten from the file header on every pass.
                strData[2] = firmwareFile[17];
                strData[3] = firmwareFile[16];
                
                fwData[0] = (byte)(p0 & 0xFF);
                fwData[1] = (byte)((p0 >> 8) & 0xFF);
                fwData[2] = (byte)((p0 >> 16) & 0xFF);
                fwData[3] = (byte)((p0 >> 24) & 0xFF);

                // Copies 1024 bytes starting at fwPosition, which is 576 for block 0.
                Array.Copy(firmwareFile, fwPosition, fwData, 4, 1024);

                firmwareAppHeader = Common.grsiP2Command(0xC7, 0x43, fwData, false);
                rt = sendCommandWithRetry(ref streamList, firmwareAppHeader, false, false, 3000, callback, strData, false);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    fwlog.Error("failed to send block: {}", i);
                    return rt;
                }
                fwPosition += 1024;
                p0 += 1024;
                // Blocks done is i + 1, stored big-endian in bytes 0-1.
                strData[0] = (byte)(((i + 1) >> 8) & 0xFF);
                strData[1] = (byte)((i + 1) & 0xFF);
                callback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS, null);
            }



            // The final prefix is four 0xFF bytes.
            ourCommandToSend[0] = 0xFF;
            ourCommandToSend[1] = 0xFF;
            ourCommandToSend[2] = 0xFF;
            ourCommandToSend[3] = 0xFF;
            Array.Copy(firmwareFile, fwPosition, ourCommandToSend, 4, 256);
            // The callback reports the applying state before the last part is sent.
            callback(strData, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE, null);

            //The device will reboot after the last block. Needs to reconnect.
            lock (Profile.connectionDict)
            {
                // Every connection whose stream is in streamList is marked as expecting a reboot
                // before the last send.
                foreach (MilaRexComm comm in Profile.connectionDict)
                {
                    foreach (HidStream hs in streamList)
                    {
                        if (hs.Equals(comm.usbDevice.hidStream))
                        {
                            comm.markForReboot = MilaRexComm.RebootDisconnectExpectingState.ExpectingReboot;
                        }
                    }   
                }
            }
            fwlog.Info("sending final unknown C7-43");
            firmwareAppHeader = Common.grsiP2Command(0xC7, 0x43, ourCommandToSend, false);
            Profile.rebootCounter = 0;
            Profile.noUSBMonitoring = true;
            // On success the method waits 10 seconds, empties connectionDict, reports success and
            // rediscovers devices with monitoring on.
            rt = sendCommandWithRetry(ref streamList, firmwareAppHeader, false, false, 3000, callback, strData, false);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                fwlog.Error("last C7-43 failed: {}", rt);
                // If the last part fails, monitoring is restored and devices are rediscovered
                // before the code is returned.
                Profile.noUSBMonitoring = false;
                Profile.discoverDevice();
                return rt;
            }

            fwlog.Info("last C7-43 success, sleep 10s");
            pause(10000);
            lock (Profile.connectionDict)
            {
                Profile.connectionDict.Clear();
            }
            callback(strData, RETURN_CODE.RETURN_CODE_DO_SUCCESS, null);
            fwlog.Info("_updateFirmwareNEOII_All_USB 2 call to discoverDevice");
            Profile.noUSBMonitoring = false;
            Profile.discoverDevice();
            fwlog.Info("after monitoring, success");
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Public entry point. In the foreground it runs the update on the caller's thread and
        /// retries once after 2 seconds if the result is RETURN_CODE_P2_COMMAND_NOT_ALLOWED.
        /// Otherwise it starts the update on a task and returns success at once, and the outcome
        /// then reaches the caller only through the callback.
        /// </summary>
        public static RETURN_CODE updateFirmwareNEOII_All_USB(FIRMWARE_TYPE type, byte[] firmwareFile, FirmwareUpdateCallback callback, bool isForeground = false, string verifyString = null)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("updateFirmwareNEOII_All_USB type = {}, fwsize = {}, foreground = {}, verifyString = {}", type, firmwareFile.Length, isForeground, verifyString);

            if (isForeground)
            {
                RETURN_CODE rv = _updateFirmwareNEOII_All_USB(type, firmwareFile, callback, verifyString);
                if (rv == RETURN_CODE.RETURN_CODE_P2_COMMAND_NOT_ALLOWED)
                {
                    fwlog.Debug("updateFirmwareNEOII_All_USB RETURN_CODE_P2_COMMAND_NOT_ALLOWED, retry");
                    Common.pause(2000);
                    rv = _updateFirmwareNEOII_All_USB(type, firmwareFile, callback, verifyString);
                }
                fwlog.Debug("updateFirmwareNEOII_All_USB rv = {}", rv);
                return rv;
            }
            // The continuation runs only when the task faults, turning the exception into a
            // RETURN_CODE_FAILED callback. The error code the update returns is not passed on
            // here; only the callbacks the update itself makes are.
            Task.Factory.StartNew(() => _updateFirmwareNEOII_All_USB(type, firmwareFile, callback, verifyString))
                .ContinueWith(t =>
                {
                    fwlog.Error("updateFirmwareNEOII_All_USB background task failed: {}", t.Exception.GetBaseException().Message);
                    callback(null, RETURN_CODE.RETURN_CODE_FAILED, null);
                }, TaskContinuationOptions.OnlyOnFaulted);
            fwlog.Debug("updateFirmwareNEOII_All_USB task started in background, report success");

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Passes the zip to IDT_Device.SharedController.device_updateFirmwareFromZip with an empty
        /// string argument and the fourth flag set to true, forwarding foreground, callback and
        /// bypassCheck.
        /// </summary>
        public static RETURN_CODE device_updateFirmwareFromZip__All_USB(byte[] zipfile, FirmwareUpdateCallback callback, bool isForeground = false, bool bypassCheck = false)
        {
            
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("device_updateFirmwareFromZip__All_USB");

            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, "", isForeground, true, callback, bypassCheck);
        }

        #endregion




        /// <summary>
        /// Starts a fresh responses dictionary, which discards the previous round's replies, then
        /// writes cmd to every stream through one USBComm. Each WriteUSB call finishes
        /// synchronously, so the streams are served one after another and the returned Task is
        /// already complete.
        /// </summary>
        private static Task sendCommand2(List<HidStream> streamList, byte[] cmd, bool isKB, bool noRespose, int timeout = 3000)
        {
            USBComm.responses = new Dictionary<HidStream, byte[]>();
            USBComm comm = new USBComm();
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("sendCommand2 hidstreams: {}, isKB = {}, noResponse = {}, timeout = {}", streamList.Count, isKB, noRespose, timeout);
            fwlog.Debug("sendCommand2 cmd: {}", getHexStringFromBytes(cmd));
            return Task.WhenAll(streamList.Select(i => comm.WriteUSB(cmd, i, isKB, noRespose, timeout, false)));
        }

        /// <summary>
        /// Gives each stream without a stored reply an empty array. The status check reads that as
        /// RETURN_CODE_ERR_DISCONNECT because it is not longer than 15 bytes. With noResponse set
        /// nothing is added, so those streams cannot fail.
        /// </summary>
        private static void markMissingResponses(List<HidStream> streams, bool noResponse)
        {
            if (noResponse)
            {
                return;
            }
            foreach (HidStream s in streams)
            {
                if (!USBComm.responses.ContainsKey(s))
                {
                    USBComm.responses.Add(s, new byte[0]);
                }
            }
        }

        /// <summary>
        /// Sends cmd to every stream, judges each reply, then resends up to twice, each time after
        /// a one-second pause and only to the streams that failed. A reply longer than 15 bytes is
        /// judged by its byte 11; anything shorter counts as a disconnect. If failures remain and
        /// only one device is left, the update ends: the callback gets that device's first-round
        /// code, devices are rediscovered and unpaused, and the code is returned. Otherwise each
        /// failing device is removed from the caller's list through ref, and the step returns
        /// success.
        /// </summary>
        private static RETURN_CODE sendCommandWithRetry(ref List<HidStream> streamList, byte[] cmd, bool isKB, bool noRespose, int timeout, FirmwareUpdateCallback callback, byte[] fwStatus, bool bypassFailure = false)
        {
            Logger fwlog = LogManager.GetLogger("FirmwareFlash");
            fwlog.Debug("sendCommand2 hidstreams: {}, isKB = {}, noResponse = {}, timeout = {}, fwstatus", streamList.Count, isKB, noRespose, timeout, fwStatus);

            // The Task from sendCommand2 is not awaited; the check below relies on responses
            // having been filled during the call.
            sendCommand2(streamList, cmd, isKB, noRespose, timeout);
            markMissingResponses(streamList, noRespose);


            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            List<HidStream> failedStreams = new List<HidStream>();

            // oldResponses keeps the first-round replies, because each retry's sendCommand2
            // replaces USBComm.responses.
            Dictionary<HidStream, byte[]> oldResponses = new Dictionary<HidStream, byte[]>();
            oldResponses.Clear(); // to copy them after deducttion of device having problem
            failedStreams.Clear();
            foreach (KeyValuePair<HidStream, byte[]> pair in USBComm.responses)
            {
                oldResponses.Add(pair.Key, pair.Value);
                if (pair.Value.Length > 15)
                {
                    // Status byte 11 is shifted into the 0xD00 range: 0x0A becomes 0xD0A, while 0
                    // stays 0. RETURN_CODE_ENTERING_BOOTLOADER_MODE counts as success.
                    rt = (RETURN_CODE)pair.Value[11];
                    if (rt > 0)
                    {
                        rt = rt + 0xD00;
                    }
                    if (rt == RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE)
                    {
                        rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                }
                else
                {
                    rt = RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    failedStreams.Add(pair.Key);
                }
            }

            if (failedStreams.Count > 0)
            {
                // With bypassFailure set, a first-round failure returns RETURN_CODE_ERR_DISCONNECT
                // without retries, callback or rediscovery.
                if (bypassFailure)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }
                fwlog.Debug("sendCommand2 failed streams: {}, retry 1", failedStreams.Count);
                Common.pause(1000);
                // Retries wait for a reply with a 3000 ms timeout, whatever timeout the first send
                // used.
                sendCommand2(failedStreams, cmd, isKB, false, 3000);
                markMissingResponses(failedStreams, false);
                failedStreams.Clear();
                // responses now holds only the retried streams, so failedStreams is rebuilt from
                // those alone.
                foreach (KeyValuePair<HidStream, byte[]> pair in USBComm.responses)
                {
                    if (pair.Value.Length > 15)
                    {
                        rt = (RETURN_CODE)pair.Value[11];
                        if (rt > 0)
                        {
                            rt = rt + 0xD00;
                        }
                        if (rt == RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE)
                        {
                            rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                    }
                    else
                    {
                        rt = RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                    }
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        failedStreams.Add(pair.Key);
                    }
                }
            }

            if (failedStreams.Count > 0)
            {
                // The second and last retry works exactly like the first.
                fwlog.Debug("sendCommand2 failed streams: {}, retry 2", failedStreams.Count);
                Common.pause(1000);
                sendCommand2(failedStreams, cmd, isKB, false, 3000);
                markMissingResponses(failedStreams, false);
                failedStreams.Clear();
                foreach (KeyValuePair<HidStream, byte[]> pair in USBComm.responses)
                {
                    if (pair.Value.Length > 15)
                    {
                        rt = (RETURN_CODE)pair.Value[11];
                        if (rt > 0)
                        {
                            rt = rt + 0xD00;
                        }
                        if (rt == RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE)
                        {
                            rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                    }
                    else
                    {
                        rt = RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                    }
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        failedStreams.Add(pair.Key);
                    }
                }
            }

            if (failedStreams.Count > 0)
            {
                fwlog.Debug("sendCommand2 failed streams: {}, retry 3", failedStreams.Count);
                //report failed devices
                foreach (var os in oldResponses)
                {
                    // The reported code comes from the first-round reply, not from the latest
                    // retry.
                    if (os.Value.Length > 15)
                    {
                        rt = (RETURN_CODE)os.Value[11];
                        if (rt > 0)
                        {
                            rt = rt + 0xD00;
                        }
                        if (rt == RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE)
                        {
                            rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                    }
                    else
                    {
                        rt = RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                    }
                    if (failedStreams.Contains(os.Key))
                    {
                        // Count is read after any earlier removals. If two devices both fail, the
                        // first is dropped and the second then takes this abort path.
                        if (streamList.Count == 1)
                        {
                            fwlog.Error("sendCommand2 failed, streams == 1, sending callback");
                            callback(fwStatus, rt, null);

                            fwlog.Error("sendCommand2 failed, streams == 1, discoverDevice");
                            Profile.noUSBMonitoring = false;
                            Profile.discoverDevice();
                            lock (Profile.connectionDict)
                            {
                                foreach (MilaRexComm s in Profile.connectionDict)
                                {
                                    if (s.usbDevice != null)
                                    {
                                        s.usbDevice.pauseForFW = false;
                                    }
                                }
                            }
                            fwlog.Error("sendCommand2 failed, return: {}", rt);
                            return rt;
                        }
                        else
                        {
                            fwlog.Error("sendCommand2 , streams != 1 ({}) =====, removing device from next attempts", streamList.Count);
                            // Removing the stream through ref drops the device from the remaining
                            // steps of the same update.
                            streamList.Remove(os.Key);
                        }
                    }
                }
            }
            // Reached when nothing failed, or when every failed device was dropped from a list
            // that still holds others.
            fwlog.Debug("sendCommand2 return success");
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Closes and rediscovers all devices after a one-second pause, then reads the version that
        /// matches type from each connection. It uses device_getRT1050FirmwareVersion for the 1050
        /// types, device_getBootloaderVersion for the three boot loader types and
        /// device_getFirmwareVersion for FIRMWARE_TYPE_K81. It returns true as soon as one device's
        /// version contains verString; any other type, or no match, gives false.
        /// </summary>
        private static bool verifyVersions(FIRMWARE_TYPE type, string verString)
        {
            Profile.closeAllDevices();
            Common.pause(1000);
            Profile.logManager.GetCommonLogger().Info("verifyVersions call to discoverDevice");
            Profile.discoverDevice();
            bool isSame = false;

            lock (Profile.connectionDict)
            {
                foreach (var conn in Profile.connectionDict)
                {
                    string ver = "";
                    switch (type)
                    {
                        case FIRMWARE_TYPE.FIRMWARE_TYPE_1050:
                        case FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE:
                            IDT_Device.SharedController.device_getRT1050FirmwareVersion(ref ver, conn.ident);
                            if (ver != null && ver.Length > 0)
                            {
                                if (ver.Contains(verString))
                                {
                                    isSame = true;
                                }
                            }
                            break;
                        case FIRMWARE_TYPE.FIRMWARE_TYPE_K81_BOOTLOADER_A:
                        case FIRMWARE_TYPE.FIRMWARE_TYPE_K81_BOOTLOADER_B:
                        case FIRMWARE_TYPE.FIRMWARE_TYPE_NEO3_BOOTLOADER:
                            IDT_Device.SharedController.device_getBootloaderVersion(ref ver, conn.ident);
                            if (ver != null && ver.Length > 0)
                            {
                                if (ver.Contains(verString))
                                {
                                    isSame = true;
                                }
                            }
                            break;
                        case FIRMWARE_TYPE.FIRMWARE_TYPE_K81:
                            IDT_Device.SharedController.device_getFirmwareVersion(ref ver, conn.ident);
                            if (ver != null && ver.Length > 0)
                            {
                                if (ver.Contains(verString))
                                {
                                    isSame = true;
                                }
                            }
                            break;

                    }
                    if (isSame)
                    {
                        break;
                    }
                }
            }

            return isSame;
        }
    }
}
