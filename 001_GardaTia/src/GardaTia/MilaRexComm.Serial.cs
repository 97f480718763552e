/*
 * Runs the receive side of a device connection and keeps the shared state around it. startReadCOM
 * loops on its own, pulls bytes from an IP stream (plain or secure), an Android USB or audio-jack
 * callback, a virtual-device queue, a queue fed by setReadDataQueue when COM is 100, or the serial
 * port stream, then hands each assembled response to DataReceived or to serialQueue. pauseSerial
 * and resumeSerial toggle a flag that the loop checks at the end of each pass. The last serial
 * response is stored and read back as copies under one lock. Fixed command packets go through
 * processCommand, and CommTimer provides a one-shot timeout flag.
 */
using System;
using System.Net.Security;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using NLog;
using GardaTia.SerialPorts;
using GardaTia.SerialPorts.Abstractions;
using Newtonsoft.Json;
using static GardaTia.IDT_Device;
using System.Runtime.Serialization.Json;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        public static byte serialGen = 0x00;
        private static object syncRoot1 = new object();
        private static object syncRoot2 = new object();
        private static object syncRoot3 = new object();
        public static byte[] cardStatus = new byte[6];
        private static bool _noTimeoutFOID = false;
        private static readonly object syncRoot4 = new object();
        private static readonly object syncRoot4a = new object();
        private static readonly object usbLock = new object();
        private static readonly object attachedLock = new object();
        public static MilaRexComm virtualComm = null;
        private static int _lastExtendedErrorCode = 0;

        private static readonly object syncRootSC = new object();

        private static object syncRoot6 = new object();

        private static readonly object syncRootProcess = new object();

        /// <summary>
        /// Sends a fixed request packet through processCommand with a 1000 ms timeout. The reply
        /// arrives through the ref response, and processCommand's return code is passed back as the
        /// result.
        /// </summary>
        public RETURN_CODE getFW(ref byte[] response)
        {
            byte[] firmwarePacket = Common.getByteArray("5669564f74656368320029000000dea0");
            return processCommand(firmwarePacket, ref response, false, 1000);
        }

        private static object processCommandLock = new object();
        /// <summary>
        /// The same array is passed as both request and ref response, so Packet may be replaced by
        /// the reply. The return code is discarded.
        /// </summary>
        public void writeARResponsePacket()
        {
            byte[] Packet = Common.getByteArray("5669564f74656368320061010003ff0000ead4");
            processCommand(Packet, ref Packet, false, 1000);
        }

        /// <summary>
        /// Returns false both when no USB device is attached and when the device's own check
        /// throws.
        /// </summary>
        public bool isKBFormat()
        {
            if (usbDevice == null)
                return false;
            bool isKBFormat = false;

            try
            {
                isKBFormat = usbDevice.isKBFormat();
            }
            catch { }
            return isKBFormat;
        }

        /// <summary>
        /// Strips the leading run of 0xcc bytes and lowers rc by the number removed. For example,
        /// {cc, cc, 01, 02} with rc 4 becomes {01, 02} with rc 2. A null input becomes an empty
        /// array with rc unchanged, and input that does not start with 0xcc is left as is.
        /// </summary>
        private void filterCC(ref byte[] results, ref int rc)
        {
            if (results == null)
            {
                results = new byte[] { };
                return;
            }
            if (results.Length == 0) return;
            if (results[0] != 0xcc) return;
            int counter = 0;
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i] == 0xcc)
                    counter++;
                else
                    i = results.Length;
            }
            // If every byte is 0xcc, place is empty and results ends up as an empty array.
            byte[] place = new byte[results.Length - counter];
            Array.Copy(results, counter, place, 0, place.Length);
            results = new byte[place.Length];
            Array.Copy(place, results, place.Length);
            rc = rc - counter;
            // results already holds its own copy, so the intermediate array can be zeroed when
            // clearArray is set without affecting the returned data.
            if (place != null && clearArray == true)
                Array.Clear(place, 0, place.Length);
        }
        /// <summary>
        /// These three protected properties only wrap backing fields. serial_IsOpened, ip_IsOpened
        /// and aj_IsOpened expose them read-only.
        /// </summary>
        protected bool _portIsOpened
        {
            get
            {
                return this.__portIsOpened;
            }
            set
            {
                this.__portIsOpened = value;
            }
        }

        public bool disableAugustaLED
        {
            get
            {
                return this._disableAugustaLED;
            }
            set
            {
                this._disableAugustaLED = value;
            }
        }

        public bool serial_IsOpened()
        {
            return this._portIsOpened;
        }

        protected bool _ipIsOpened
        {
            get
            {
                return this.__ipIsOpened;
            }
            set
            {
                this.__ipIsOpened = value;
            }
        }

        public bool ip_IsOpened()
        {
            return this._ipIsOpened;
        }

        protected bool _ajIsOpened
        {
            get
            {
                return this.__ajIsOpened;
            }
            set
            {
                this.__ajIsOpened = value;
            }
        }

        public bool aj_IsOpened()
        {
            return this._ajIsOpened;
        }

        public Stream currentSerialStream()
        {
            return myPortstream;
        }

        /// <summary>
        /// Values run from 0 upward in declaration order. Only the zero value means no reboot or
        /// disconnect is expected.
        /// </summary>
        public enum RebootDisconnectExpectingState
        {
            RebootAndDisconnectAreNotExpecting = 0,
            ExpectingReboot,
            DisconnectedWhileRebooting,
            ExpectingSecondReboot,
            DisconnectedWhileSecondRebooting,
        }

        /// <summary>
        /// These reboot fields are static, so every MilaRexComm instance sees the same object, flag
        /// and queue.
        /// </summary>
        private static Object rebootLock = new Object();
        public static MilaRexComm rebootCommObject = null;
        public static bool foundrebootCommObject = false;
        public static Queue<MilaRexComm> rebootQueue = new Queue<MilaRexComm>();

        /// <summary>
        /// Hands out a copy and then clears the stored response, so each response can be read once.
        /// A second call returns null until setLastSerialResponse stores another.
        /// </summary>
        public byte[] getLastSerialResponse()
        {
            lock (serialBufferLock)
            {
                if (_lastSerialResponse != null)
                {
                    byte[] res = new byte[_lastSerialResponse.Length];
                    Array.Copy(_lastSerialResponse, res, res.Length);
                    _lastSerialResponse = null;
                    return res;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Stores a copy, so later changes to the caller's array do not alter the stored response.
        /// Passing null clears it. This shares serialBufferLock with getLastSerialResponse.
        /// </summary>
        public void setLastSerialResponse(byte[] res)
        {
            lock (serialBufferLock)
            {
                if (res != null)
                {
                    _lastSerialResponse = new byte[res.Length];
                    Array.Copy(res, _lastSerialResponse, res.Length);
                }
                else
                {
                    _lastSerialResponse = null;
                }
            }


        }

        /// <summary>
        /// The flag is checked at the end of each outer pass of startReadCOM, which then waits in
        /// 1-second steps until it is cleared.
        /// </summary>
        public void pauseSerial()
        {
            this.pauseSerialLoop = true;
        }

        private static readonly object usbLocker = new object();
        private static object queueLock = new object();
        
        /// <summary>
        /// Feeds the queue that startReadCOM polls when COM is 100 and that getReadDataQueue
        /// drains. The returned text only reports queue sizes.
        /// </summary>
        public string setReadDataQueue(byte[] data)
        {
            int count1 = VirtualReadQueue.Count;
            lock (VirtualReadQueue)
            {
                VirtualReadQueue.Enqueue(data);
                return "Count Before: " + count1.ToString() + ", Count After = " + VirtualReadQueue.Count.ToString();
            }
        }

        private static readonly object commandLock = new object();
        public static Queue<bool> commandQueue = null;
        public static Queue<byte[]> readQueue = null;

        /// <summary>
        /// Never blocks: returns null when the queue is empty and otherwise removes the oldest
        /// entry.
        /// </summary>
        private byte[] getReadDataQueue()
        {
            byte[] returnByte = null;
            lock (VirtualReadQueue)
            {
                if (VirtualReadQueue.Count > 0)
                {
                    returnByte = VirtualReadQueue.Dequeue();
                }
            }
            return returnByte;
        }

        /// <summary>
        /// With resetSerialTimeout, the serial read timeout becomes infinite, the pause flag is
        /// cleared, and the call waits 1 second. Otherwise, if the USB HID device is paused, its
        /// stream gets an infinite read timeout and the device is closed and reopened after 1
        /// second; this branch leaves pauseSerialLoop unchanged. In any other case only the pause
        /// flag is cleared.
        /// </summary>
        public void resumeSerial(bool resetSerialTimeout = false)
        {
            if (resetSerialTimeout)
            {
                if (myPort != null)
                    myPort.ReadTimeout = -1;
                this.pauseSerialLoop = false;
                Common.pause(1000);
            }
            else if (this.usbDevice != null && this.usbDevice.pauseHID == true)
            {
                this.usbDevice.hidStream.ReadTimeout = -1;
                Common.pause(1000);
                deviceClose();
                deviceOpen();
            }
            else
                this.pauseSerialLoop = false;
        }

        private static readonly object dataReceivedLock = new object();
        private static object syncRoot7 = new object();

        private static readonly object syncRoot8 = new object();

        /// <summary>
        /// Runs until closingIP is set or comDataLoopOn is cleared. serialThreadRunning is set on
        /// entry and cleared on each early return.
        /// </summary>
        private void startReadCOM()
        {
            Logger log = Profile.logManager.GetDeviceLogger(this.ident);
            log.Info("startReadCOM");

            this.comDataLoopOn = true;
            serialThreadRunning = true;
            // One 10000-byte buffer is reused for every read. helper holds the bytes about to be
            // delivered.
            byte[] buffer = new byte[10000];
            byte[] helper = Array.Empty<byte>();
            // closingIP is cleared on entry, so a flag left from an earlier close does not end
            // this loop at once.
            closingIP = false;
            while (!closingIP)
            {
                if (this.comDataLoopOn == false)
                {
                    serialThreadRunning = false;
                    return;
                }
                if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
                {
                    if (ipclient == null)
                    {
                        serialThreadRunning = false;
                        return;
                    }
                    // Start IP LOOP
                    try
                    {
                        ipclient.ReceiveTimeout = 0;
                        int bytes = 0;
                        bool readMore = true;
                        int bufPosIP = 0;
                        // For data starting 0x56 0x69, the full length is 16 plus the big-endian
                        // value in bytes 12 and 13. For example, 0x00 and 0x29 give 16 + 41 = 57,
                        // so reads continue until at least 57 bytes have arrived. Other data ends
                        // after a single read.
                        while (readMore)
                        {
                            if (isSecure)
                            {
                                if (ipstreamS != null)
                                {
                                    bytes = ipstreamS.Read(buffer, bufPosIP, buffer.Length - bufPosIP);
                                    // On the secure stream, a 5-byte read starting 0x17 is
                                    // replaced by the next read, written from offset 0.
                                    if (bytes == 5 && buffer[0] == 0x17)
                                    {
                                        bytes = ipstreamS.Read(buffer, 0, buffer.Length);
                                    }
                                }
                            }
                            else
                            {
                                DebugWriteLine("IP_Read, Before Data:  ", 0);
                                bytes = ipstream.Read(buffer, bufPosIP, buffer.Length - bufPosIP);
                            }
                            readMore = false;
                            bufPosIP += bytes;
                            if (bytes > 0 && buffer[0] == 0x56 && buffer[1] == 0x69 && 16 + (buffer[12] * 256) + buffer[13] > bufPosIP)
                                readMore = true;
                        }
                        // A pass that yields no bytes at all is turned into an IOException, so the
                        // handler below treats it as a closed connection.
                        if (bufPosIP == 0)
                            throw new System.IO.IOException("The reader closed the connection");

                        // A 4-byte message whose bytes 2 and 3 are 0x5b 0x2f goes straight to
                        // parse.processReceivedData, and then the buffer is cleared.
                        if (bytes == 4 && buffer[2] == 0x5b && buffer[3] == 0x2f)
                        {
                            byte[] xBuff_ = new byte[] { buffer[0], buffer[1], buffer[2], buffer[3] };
                            parse.processReceivedData(getDeviceType(), xBuff_);
                            bytes = 0;
                            Array.Clear(buffer, 0, buffer.Length);
                        }

                        // Unframed data is delivered as 4000 bytes. Framed data uses the smaller
                        // of the header length, the bytes read and the buffer size; for example, a
                        // header length of 57 with 60 bytes read gives 57.
                        int answerSize = 4000;
                        if (buffer[0] == 0x56 && buffer[1] == 0x69)
                            answerSize = Math.Min(16 + (buffer[12] * 256) + buffer[13], Math.Min(bufPosIP, buffer.Length));
                        // When the size exceeds 100 and bytes 6 to 9 are all zero, no new helper
                        // is built. DataReceived then gets helper as it stands: empty on the first
                        // pass and null on later ones.
                        if (answerSize > 100 && buffer[6] == 0 && buffer[7] == 0 && buffer[8] == 0 && buffer[9] == 0)
                            answerSize = 0;

                        else
                        {
                            helper = new byte[answerSize];
                            Array.Copy(buffer, helper, answerSize);
                            Array.Clear(buffer, 0, buffer.Length);
                            DebugWriteLine("IP_Read, Data:  " + Common.getHexStringFromBytes(helper), 0);
                        }
                        DataReceived(helper);
                    }
                    catch (ArgumentNullException ane)
                    {
                        log.Error("ArgumentNullException: {}, sending response", ane.Message);
                        DataReceived(helper);
                    }
                    catch (SocketException se)
                    {
                        log.Error("SocketException: {}, sending response", se.Message);
                        DataReceived(helper);
                    }
                    catch (System.IO.IOException s)
                    {
                        // On a 64-bit OS, or on a 32-bit OS when the message lacks "did not
                        // properly respond", a single 0xdd byte is delivered and the thread ends.
                        // On a 32-bit OS with that text, the loop continues without delivering
                        // anything.
                        bool reboot = false;
                        if (!Environment.Is64BitOperatingSystem && !s.Message.Contains("did not properly respond"))
                            reboot = true;

                        if (Environment.Is64BitOperatingSystem || reboot)
                        {
                            log.Error("IOException, sending fake 0xdd, message: {}", s.Message);
                            DataReceived(new byte[] { 0xdd } );
                            serialThreadRunning = false;
                            return;
                        }

                    }
                    catch (Exception e)
                    {
                        log.Error("Exception: {}, sending response", e.Message);
                        DataReceived(helper);
                    }
                    // Resetting helper keeps one pass's bytes from being delivered again by a
                    // later exception handler.
                    helper = null;
                    // END IP LOOP
                }
                else
                {

                    if (myPort != null)
                        myPort.ReadTimeout = Timeout.Infinite;
                    helper = new byte[] { };

                    // The serial path starts every outer pass with an empty buffer. bl records the
                    // last logged position so that debug lines appear only when bufPos moves.
                    Array.Clear(buffer, 0, buffer.Length);
                    bufPos = 0;

                    int bl = 0;
                    try
                    {
                        DebugWriteLine("Before Serial Read:  " + "", 0);
                        int bytes = 0;
                        bool continueBufferLoop = true;

                        while (continueBufferLoop)
                        {
                            DebugWriteLine("Enter Loop:  " + "", 0);
                            if (bufPos != bl)
                            {
                                DebugWriteLine("New Buffer Position start:  " + bufPos.ToString(), 0);
                                bl = (int)bufPos;
                            }
                            DebugWriteLine("Enter Loop:  " + "", 0);
                            // Polls the Android USB or audio-jack source every 50 ms until it
                            // returns data, then appends the data at bufPos.
                            if (Profile.XamarinAndroid || Profile.MauiAndroid || connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK)
                            {
                                bool boolServoloop = true;
                                byte[] bytesResult = null;
                                while (boolServoloop)
                                {
                                    if (connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK)
                                        bytesResult = IDT_Device.myReadAndroidUSB(PATH);
                                    else
                                        bytesResult = myAP6800ReadDataCb();


                                    if (bytesResult != null && bytesResult.Length > 0)
                                    {
                                        setEndTimeout();
                                        bytes = bytesResult.Length;
                                        Array.Copy(bytesResult, 0, buffer, (int)bufPos, (int)bytes);
                                        boolServoloop = false;
                                        comDataLoopOn = true;

                                    }
                                    else { Common.pause(50); }
                                }

                            }
                            else if (virtualDevice == true)
                            {
                                // Waits in 50 ms steps until VirtualReadQueue has data, so this
                                // path blocks until something is queued.
                                byte[] workingByte = null;
                                bytes = 0;
                                bool spinLock = true;
                                while (spinLock)
                                {
                                    lock (VirtualReadQueue)
                                    {
                                        if (VirtualReadQueue.Count > 0)
                                        {
                                            workingByte = VirtualReadQueue.Dequeue();
                                        }
                                    }
                                    if (workingByte != null && workingByte.Length > 0)
                                    {
                                        setEndTimeout();
                                        bytes = workingByte.Length;
                                        Array.Copy(workingByte, 0, buffer, (int)bufPos, (int)bytes);
                                        spinLock = false;
                                    }
                                    else { Common.pause(50); }
                                }
                            }
                            else if (COM == 100)
                            {
                                // Takes a single non-blocking look at the queue filled by
                                // setReadDataQueue. When nothing is there, bytes stays 0 and the
                                // loop takes its 200 ms idle pause.
                                bytes = 0;
                                byte[] bytesResult = getReadDataQueue();
                                if (bytesResult != null && bytesResult.Length > 0)
                                {
                                    setEndTimeout();
                                    bytes = bytesResult.Length;
                                    Array.Copy(bytesResult, 0, buffer, (int)bufPos, (int)bytes);
                                }
                            }
                            else
                            {
                                if (IDT_Device.isUnix())
                                    myPort.ReadTimeout = 0;
                                bytes = myPortstream.Read(buffer, (int)bufPos, buffer.Length - bufPos);
                                // A zero-byte read from the port stream is treated as the end of
                                // the connection. If a reboot is pending, the method just returns.
                                // Otherwise it removes the connection, writes a fixed 16-byte
                                // packet, closes the stream and port, reports the disconnect, and
                                // resets the device type to none over serial.
                                if (bytes == 0)
                                {
                                    serialThreadRunning = false;
                                    if (rebootPending)
                                        return; // the reader hung up to reboot: waitForSerial reopens the port
                                    Profile.connectionDict.Remove(this);

                                    // to cancel read
                                    byte[] helper_Restart = Common.getByteArray("5669564f746563683200770500004f9c");
                                    myPortstream.Write(helper_Restart, 0, 16);
                                    myPortstream.Flush();

                                    // considered any terminal disconnected
                                    myPortstream.Close();
                                    myPortstream = null;
                                    myPort.Close();
                                    sendCallbackDisconnected(deviceType, serialNumber, ident);
                                    // resetting
                                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
                                    return;

                                }
                                if (bytes > 0)
                                {
                                    setEndTimeout();
                                    DebugWriteLine("SERIAL: Data Captured Len:" + bytes.ToString() + " - " + Common.getHexStringFromBytes(buffer, bytes + (int)bufPos), 0);
                                }
                            }

                            bufPos += bytes;

                            // The same 4-byte 0x5b 0x2f message handled on the IP path is
                            // dispatched here as soon as exactly 4 bytes have accumulated.
                            if (bufPos == 4 && buffer[2] == 0x5b && buffer[3] == 0x2f)
                            {
                                byte[] xBuff_ = new byte[] { buffer[0], buffer[1], buffer[2], buffer[3] };
                                parse.processReceivedData(getDeviceType(), xBuff_);
                                bufPos = 0;
                                Array.Clear(buffer, 0, buffer.Length);
                            }

                            if (bufPos != bl)
                            {
                                DebugWriteLine("New Buffer Position before verify:  " + bufPos.ToString() + " data: " + Common.getHexStringFromBytes(buffer, bufPos), 0);
                                bl = (int)bufPos;
                            }

                            // Verify
                            continueBufferLoop = !verifySerialData(ref buffer, ref bufPos);

                            // When a message is complete and verifyBufferSize is positive, it is
                            // delivered right away and the emptied buffer is checked again.
                            // Otherwise the loop exits and delivery happens after the loop.
                            if (!continueBufferLoop && verifyBufferSize > 0)
                            {
                                helper = null;
                                helper = new byte[bufPos];
                                DebugWriteLine("serial_Read:  Copying Response size = " + bufPos.ToString(), 0);
                                Array.Copy(buffer, helper, helper.Length);
                                DebugWriteLine("serial_Read, Data:  " + Common.getHexStringFromBytes(helper), 0);
                                bufPos = 0;
                                lastSerialData = null;
                                Array.Clear(buffer, 0, buffer.Length);
                                DataReceived(helper);
                                bufPos = 0;
                                continueBufferLoop = !verifySerialData(ref buffer, ref bufPos);
                            }

                            if (bufPos != bl)
                            {
                                DebugWriteLine("New Buffer Position after verify:  " + bufPos.ToString() + " data: " + Common.getHexStringFromBytes(buffer, bufPos), 0);
                                bl = (int)bufPos;
                            }

                            // The loop pauses 200 ms while the buffer is empty and 50 ms while a
                            // message is only partly received.
                            if (bufPos == 0)
                            {
                                Common.pause(200);
                            }
                            else if (continueBufferLoop)
                            {
                                Common.pause(50);
                            }

                        } //****************************************************************************************************** END OF LOOP

                        DebugWriteLine("after Read:  " + Common.getHexStringFromBytes(buffer, bufPos), 0);
                    }
                    catch
                    {
                        // Any exception ends the inner loop. Bytes already buffered are still
                        // delivered below if comDataLoopOn is set.
                        if (bufPos == 0)
                            Common.pause(200);
                    }
                    // verifyBufferSize is cleared on every pass, so the early delivery inside the
                    // loop needs it set again.
                    verifyBufferSize = 0;
                    if (this.comDataLoopOn && bufPos > 0)
                    {
                        helper = null;
                        helper = new byte[bufPos];
                        DebugWriteLine("serial_Read:  Copying Response size = " + bufPos.ToString(), 0);
                        Array.Copy(buffer, helper, helper.Length);
                        DebugWriteLine("serial_Read, Data:  " + Common.getHexStringFromBytes(helper), 0);
                        bufPos = 0;
                        lastSerialData = null;
                        Array.Clear(buffer, 0, buffer.Length);
                        // With redirectSerial, responses are queued on serialQueue under its lock
                        // instead of being passed to DataReceived.
                        if (redirectSerial)
                        {
                            lock (serialQueue)
                            {
                                serialQueue.Enqueue(helper);
                            }
                        }
                        else
                        {
                            DataReceived(helper);
                        }

                    }

                    DebugWriteLine("End Serial Loop 1:  " + "", 0);

                }
                DebugWriteLine("End Serial Loop 2:  " + "", 0);
                while (pauseSerialLoop) { Common.pause(1000); };
            }
            DebugWriteLine("End Serial Loop 31:  " + "", 0);
        }

        /// <summary>
        /// disposed makes repeated calls do nothing. handle is disposed only on this path, not when
        /// Dispose runs with disposing set to false.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                handle.Dispose();
            }

            disposed = true;
        }

       
        private static readonly object dataLock = new object();

        /// <summary>
        /// Bundles an instance, its data and the fromKB flag so that _DataReceived can be started
        /// later through the parameterless Run, always with false as the third argument.
        /// </summary>
        private sealed class DataReceivedTask
        {
            public MilaRexComm This;
            public byte[] data;
            public bool fromKB;

            internal void Run()
            {
                This._DataReceived(data, fromKB, false);
            }
        }

        public delegate void VirtualWrite(byte[] data);
        private void runEmvCallbackThread()
        {
            emvCallbackThread();
        }

        private static bool emvCallbackWaiting = false;
        
        private static DateTime TimeBegin = DateTime.Now;

        public static EMV_Callback _emvCallback = null;

        public static bool inMSRLoop = false;

     
        /// <summary>
        /// A one-shot timer: Elapsed sets timedout and stops the timer, and callers check timedout.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        public class CommTimer
        {
            public System.Timers.Timer
        tmrComm = new System.Timers.Timer();
            public bool timedout;
            public CommTimer()
            {
                timedout = false;
                tmrComm.AutoReset = false;
                tmrComm.Enabled = false;
                tmrComm.Interval = 1000;//In miliseconds.  This does not need to be set during object instantiation.
                tmrComm.Elapsed += new ElapsedEventHandler(OnTimedCommEvent);
            }

            public void OnTimedCommEvent(Object source, ElapsedEventArgs e)
            {
                this.timedout = true;
                this.tmrComm.Stop();
            }

            public void Start(double timeoutperiod)
            {
                tmrComm.Interval = timeoutperiod;//In miliseconds.  This does not need to be set during object instantiation.
                // Stopping and then starting restarts the countdown with the new interval.
                // timedout is cleared in between, so an expiry from an earlier period does not
                // carry over.
                tmrComm.Stop();
                this.timedout = false;
                tmrComm.Start();
            }
        }
    }

}
