/*
 * Sends commands to a connected device over USB, serial-type, IP or AP6800 links, then collects
 * and interprets the reply. _processCommand is the central path, and the syncRootProcess lock
 * serialises it. It picks a framing for the command, registers an expected reply in commandQueue,
 * calls Write and then Read, checks the reply with the IsEligible methods and turns error bytes
 * into a RETURN_CODE. The calcNext* flags, markForReboot, lastCommand, lastResponse,
 * lastErrorString and lastExtendedErrorCode are instance state that this path sets and clears.
 * ReadLoop drains readQueue and signals AutoEvent. When rebootPending is set and the result shows
 * success, timeout or disconnect, control passes to waitForIP or waitForSerial, which wait for the
 * device to come back.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Newtonsoft.Json;
using NLog;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        /// <summary>
        /// Runs one full command exchange and returns a RETURN_CODE, leaving the reply in response.
        /// The flags shape the exchange: possibleResponse turns a timeout into success, noResponse
        /// returns right after the write, secondResponse reads a further reply, responseOnly skips
        /// the write and only reads, and bypassLogging suppresses the data callbacks. rebootPending
        /// hands off to the reboot wait when the result is success, timeout or disconnect;
        /// secondAttempt is only logged here.
        /// </summary>
        public RETURN_CODE _processCommand(byte[] command, ref byte[] response, bool wrapNGA, int timeout = 3000,
            bool possibleResponse = false, bool noResponse = false, bool secondResponse = false,
            bool responseOnly = false, bool bypassLogging = false,
            bool secondAttempt = false, bool rebootPending = false)
        {
            Logger lg = Profile.logManager.GetDeviceLogger(
                string.IsNullOrEmpty(ident) ? ident : PATH);
            lg.Info("_processCommand init");
            lg.Info("_processCommand: command: {}", Common.getHexStringFromBytes(command));
            lg.Info("_processCommand: wrapNGA: {}, timeout: {}, possibleResponse: {}, noResponse: {}, secondResponse: {}", wrapNGA, timeout, possibleResponse, noResponse, secondResponse);
            lg.Info("_processCommand: responseOnly: {}, bypassLogging: {}, secondAttempt: {}, rebootPending: {}", responseOnly, bypassLogging, secondAttempt, rebootPending);
            // myVCCommand stays 0 unless the command is longer than 15 bytes and starts with 0x56
            // 0x69. In that case byte 10 is kept so that byte 10 of the reply can be compared
            // against it after the read.
            byte myVCCommand = 0;
            if ((command != null) && (command.Length > 15) && (command[0] == 0x56) && (command[1] == 0x69))
            {
                myVCCommand = command[10];
                lg.Debug("_processCommand: matched vcCommand case: {}", myVCCommand);
            }
            // transactionCallback survives only for command bytes 0x02 and 0x60; every other
            // value, including 0 for non-headered commands, clears it before sending.
            switch (myVCCommand)
            {
                case 0x02:
                case 0x60:
                    break;
                default:
                    transactionCallback = null;
                    break;
            }

            // Reset on each call; waitForSerial sets it again before its firmware probe after a
            // reopen.
            bypassCheck = false;
            // Any command starting with 0x56 sets the IDG flag and turns the NGA and ITP flags
            // off, so the framing choice below falls through to the wrapNGA or plain-copy branches
            // for it.
            if ((command != null) && (command.Length > 0) && (command[0] == 0x56))
            {
                calcNextITP = false;
                calcNextNGA = false;
                calcNextIDG = true;
                lg.Info("_processCommand: set calcNextIDG");
            }
            // Devices listed in StandbyDictionary, under this PATH or under the SERIAL key, are
            // woken before anything is sent; the lock keeps the dictionary stable across both
            // lookups.
            lock (IDT_Device.StandbyDictionary)
            {
                if (IDT_Device.StandbyDictionary.ContainsKey(PATH))
                {
                    lg.Info("_processCommand: wakeup device: {}", PATH);
                    IDT_Device.device_wakeDevice(IDT_Device.SharedController.getMacFromDict(PATH), "");
                }
                if (IDT_Device.StandbyDictionary.ContainsKey("SERIAL"))
                {
                    lg.Info("_processCommand: wakeup device SERIAL");
                    IDT_Device.device_wakeDevice("", "");
                }
            }
            // Cleared per call so a value from an earlier reply never survives; only the two
            // extended-error branches near the end set it again.
            lastExtendedErrorCode = 0;
            //synchronize whole command process
            lock (syncRootProcess)
            {
                // These floors only raise the timeout: COM 100 gets at least 6 s, KB protocol at
                // least 3 s and serial at least 5 s. For example, a serial call with the default
                // 3000 becomes 5000.
                if ((COM == 100) && (timeout < 6000))
                {
                    lg.Info("_processCommand: set com timeout to 6s");
                    timeout = 6000;
                }

                if ((getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB) && (timeout < 3000))
                {
                    lg.Info("_processCommand: set KB timeout to 3s");
                    timeout = 3000;
                }

                if ((getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL) && (timeout < 5000))
                {
                    lg.Info("_processCommand: set serial timeout to 5s");
                    timeout = 5000;
                }

                RETURN_CODE rv = RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

                // possibleResponse overrides the floors above with 1 s, because a timeout in that
                // mode is later reported as success. Tracing a serial call: 3000 becomes 5000,
                // then 1000, then mintimeout if that is larger.
                if (possibleResponse)
                {
                    lg.Info("_processCommand: possible response set, timeout set to 1s");
                    timeout = 1000;
                }

                // lastTimeout records the value before the mintimeout floor is applied, so it can
                // differ from the timeout actually passed to Read.
                lastTimeout = timeout;

                if (!rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    lg.Warn("_processCommand: rebootPending == false, reset hidDevice");
                }

                int iRetryCount = 0;
                if (mintimeout > timeout)
                {
                    lg.Debug("_processCommand: mintimeout is larger then timeout, set timout to mintimeout: {}", mintimeout);
                    timeout = mintimeout;
                }

                // rv starts as ERR_DISCONNECT, so the body runs at least once when retryCount is
                // not negative. It repeats only while a pass ends with ERR_DISCONNECT, for at most
                // retryCount + 1 passes; several failures return from inside the body instead.
                while ((rv == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT) && (iRetryCount <= retryCount))
                {
                    iRetryCount++;
                    // finalCmd holds the framed bytes actually written; it stays null on
                    // responseOnly passes.
                    byte[] finalCmd = null;

                    if (!responseOnly)
                    {
                        lg.Info("_processCommand: responseOnly == false");
                        if (command == null)
                        {
                            lg.Warn("command is null, return RETURN_CODE_INVALID_INPUT_PARAMETERS");
                            return RETURN_CODE.RETURN_CODE_INVALID_INPUT_PARAMETERS;
                        }

                        // A pending NGA or ITP calculation wins when wrapNGA is set. Otherwise
                        // wrapNGA picks ITP framing for KB protocol and NGA framing for the
                        // others. Without wrapNGA the command is copied unchanged into a new
                        // array.
                        if (calcNextNGA && wrapNGA)
                        {
                            lg.Info("_processCommand: calcNGA && wrapNGA");
                            finalCmd = Common.makeCommand(command);
                        }
                        else if (calcNextITP && wrapNGA)
                        {
                            lg.Info("_processCommand: calcITP && wrapNGA");
                            finalCmd = Common.makeCommandITP(command);
                        }
                        else if (wrapNGA)
                        {
                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                            {
                                lg.Info("_processCommand: wrapNGA && KB");
                                finalCmd = Common.makeCommandITP(command);
                            }
                            else
                            {
                                lg.Info("_processCommand: wrapNGA");
                                finalCmd = Common.makeCommand(command);
                            }
                        }
                        else
                        {
                            lg.Info("_processCommand: general command");
                            finalCmd = new byte[command.Length];
                            Array.Copy(command, finalCmd, command.Length);
                        }

                        // A separate copy is kept so that lastProcessCommand does not share the
                        // array that is written.
                        lastProcessCommand = new byte[finalCmd.Length];
                        finalCmd.CopyTo(lastProcessCommand, 0);

                        // Each command that expects a reply enqueues one entry under commandLock;
                        // timeouts below dequeue one entry and write failures clear the queue.
                        // When this is the only outstanding entry, readQueue is emptied, which
                        // drops any bytes that arrived before the command was sent.
                        if (!noResponse)
                        {
                            lock (commandLock)
                            {
                                lg.Info("_processCommand: add elem to commandQueue, expect response");
                                commandQueue.Enqueue(true);
                                if (commandQueue.Count == 1)
                                {
                                    lg.Warn("_processCommand: CheckIt!! commandQueue has 1 element, clear readQueue, readQueue size: {}", readQueue.Count);
                                    readQueue.Clear();
                                }
                            }
                        }

                        // Reports the exact bytes about to be written to listeners; this is
                        // skipped when bypassLogging is set or ident is null.
                        if ((!bypassLogging) && (finalCmd != null) && (finalCmd.Length > 0) && (ident != null))
                        {
                            lg.Info("_processCommand: calling sendDataSentCallback");
                            IDT_Device.sendDataSentCallback(deviceType, finalCmd, ident);
                        }

                        // For a reboot command on USB, startRB is called before the write and is
                        // paired with endRB calls on the exit paths below.
                        if (rebootPending && (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                        {
                            startRB();
                        }

                        // On a secure IP link the device is added to SslTcpServer.StandbyDict and
                        // its tlsCount entry is dropped before the write. waitForIP later polls
                        // StandbyDict until this ident disappears.
                        if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP) && isSecure && isSecure)
                        {
                            lock (SslTcpServer.StandbyDict)
                            {
                                if (!SslTcpServer.StandbyDict.Contains(ident))
                                {
                                    SslTcpServer.StandbyDict.Add(ident);
                                }
                            }

                            lock (SslTcpServer.tlsCount)
                            {
                                if (SslTcpServer.tlsCount.ContainsKey(ident))
                                {
                                    SslTcpServer.tlsCount.Remove(ident);
                                }
                            }
                        }

                        lg.Info("_processCommand: Write finalCmd: {}", Common.getHexStringFromBytes(finalCmd));
                        // Write sends finalCmd over the current connection; failures come back as
                        // FAILED or P2_CRC_ERROR rather than as exceptions.
                        rv = Write(finalCmd);
                        lg.Info("_processCommand: Write rv: {}", rv);

                        // One reconnect attempt for plain, non-secure IP. It runs only when the
                        // write failed, possibleResponse is off and the address still answers
                        // simplePing. The queue is cleared along with the closed connection, and
                        // the same bytes are written once more if deviceOpen succeeds.
                        if (!possibleResponse && (rv != RETURN_CODE.RETURN_CODE_DO_SUCCESS) && (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP) && IDT_Device.simplePing(PATH) && !isSecure)
                        {
                            lg.Info("failed to process cmd on IP device, retry");
                            deviceClose();
                            lg.Info("_processCommand after close");
                            commandQueue.Clear();
                            if (deviceOpen(false))
                            {
                                lg.Info("_processCommand: reopen device success, writing command again after reopen");
                                rv = Write(finalCmd);
                            }
                            else
                            {
                                lg.Info("_processCommand could not reopen device after command");
                            }
                        }

                        // A failed write ends the call at once without retrying: it resets the
                        // queue, markForReboot and the framing flags, then returns the write's
                        // code.
                        if (rv != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            lg.Error("_processCommand failed: {}, reset commandQueue and leave, reboot is not expecting", rv);
                            commandQueue.Clear();
                            markForReboot = RebootDisconnectExpectingState.RebootAndDisconnectAreNotExpecting;
                            calcNextNGA = false;
                            calcNextITP = false;
                            if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                            {
                                endRB();
                            }
                            return rv;
                        }
                        lg.Debug("after !responseOnly case");
                    }

                    // noResponse commands succeed as soon as the write succeeds; no read is
                    // attempted and no queue entry was added for them.
                    if (noResponse)
                    {
                        lg.Info("_processCommand: noResponse, return success");
                        if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                        {
                            endRB();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    lg.Info("_processCommand: before read");
                    // Read fills response and returns its code using the adjusted timeout; on
                    // responseOnly passes this is the only I/O.
                    rv = Read(ref response, timeout);
                    lg.Info("_processCommand: after read: {}, resp: {}", rv, Common.getHexStringFromBytes(response));

                    // A second read with a timeout of 10 replaces both response and rv when the
                    // reply's byte 10 does not match the command's byte 10, or when the reply
                    // lacks the 0x56 0x69 header. This lets a reply belonging to another command
                    // be skipped.
                    if ((myVCCommand > 0x00))
                    {
                        byte responseVCCmd = 0x00;
                        if ((response != null) && (response.Length > 15) && (response[0] == 0x56) && (response[1] == 0x69))
                        {
                            responseVCCmd = response[10];
                        }
                        if (myVCCommand != responseVCCmd)
                        {
                            lg.Info("_processCommand: second read!");
                            rv = Read(ref response, 10);
                            lg.Info("_processCommand: after second read, rv: {}, val: {}", rv, Common.getHexStringFromBytes(response));
                        }
                    }

                    // A single-byte 0xdd reply triggers recovery. If an SslTcpServer registered on
                    // this port has aliveCheck set, the call fails with P2_CRC_ERROR. Otherwise
                    // the device is closed and reopened, the command is rewritten if reopening
                    // worked, and a fresh read replaces the reply.
                    if ((response != null) && (response.Length == 1) && (response[0] == 0xdd))
                    {
                        SslTcpServer mySslTcpServer = null;
                        if (SslTcpServer.sslDictionary.TryGetValue(port, out mySslTcpServer))
                        {
                            if (mySslTcpServer.aliveCheck)
                            {
                                lg.Warn("_processCommand: aliveCheck set, return failed");
                                if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                                {
                                    endRB();
                                }
                                return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                            }
                        }

                        lg.Warn("_processCommand: response 0xdd, reopen device");
                        deviceClose();
                        if (deviceOpen(false))
                        {
                            lg.Warn("_processCommand: device reopenned after dd, write again");
                            rv = Write(finalCmd);
                        }
                        lg.Warn("_processCommand: try read");
                        rv = Read(ref response, timeout);
                        lg.Warn("read: {}, response: {}", rv, Common.getHexStringFromBytes(response));
                    }
                    if (finalCmd != null)
                    {
                        lg.Info("finalCmd data: {}", Common.getHexStringFromBytes(finalCmd));
                    }
                    if (response != null)
                    {
                        lg.Info("_processCommand: response: {}", Common.getHexStringFromBytes(response));
                    }

                    // Reports the received bytes to listeners under the same conditions as the
                    // sent-data callback.
                    if ((!bypassLogging) && (response != null) && (response.Length > 0) && (ident != null))
                    {
                        lg.Info("_processCommand: sendDataReceiveCallback 2");
                        IDT_Device.sendDataReceiveCallback(deviceType, response, ident);
                    }

                    // secondResponse performs a further read with the same timeout. Its result
                    // overwrites both rv and response, so the first reply reaches only the
                    // callback above.
                    if (secondResponse)
                    {
                        lg.Info("_processCommand: Second response");
                        rv = Read(ref response, timeout);
                        lg.Info("_processCommand: Second response: {}, data: {}", rv, Common.getHexStringFromBytes(response));
                        if ((!bypassLogging) && (response != null) && (response.Length > 0) && (ident != null))
                        {
                            lg.Debug("_processCommand: sendDataReceiveCallback 3");
                            IDT_Device.sendDataReceiveCallback(deviceType, response, ident);
                        }
                    }

                    // _lastResponse keeps a copy of the raw reply of each pass, taken before the
                    // eligibility checks below may rewrite response.
                    if (response != null)
                    {
                        lg.Debug("_processCommand: fill _lastResponse");
                        _lastResponse = new byte[response.Length];
                        Array.Copy(response, _lastResponse, response.Length);
                    }

                    // On timeout or disconnect, one outstanding queue entry is dropped so that
                    // commandQueue stays in step with the replies still expected. With
                    // possibleResponse the missing reply is treated as success and all framing
                    // flags are reset.
                    if (rv == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT || rv == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                    {
                        lg.Warn("_processCommand: command timeout");
                        lock (commandLock)
                        {
                            if (commandQueue.Count > 0)
                            {
                                lg.Debug("dequeue command with timeout");
                                commandQueue.Dequeue();
                            }
                        }
                        if (possibleResponse)
                        {
                            calcNextNGA = false;
                            calcNextITP = false;
                            calcNextIDG = false;
                            markForReboot = RebootDisconnectExpectingState.RebootAndDisconnectAreNotExpecting;
                            lg.Warn("_processCommand: possibleResponse set but timeout, fake as SUCCESS");
                            if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                            {
                                endRB();
                            }
                            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                    }
                    // isAck is taken from the raw first byte before the eligibility checks,
                    // because those checks may replace response through ref.
                    bool isAck = false;
                    if ((response != null) && (response.Length > 0))
                    {
                        isAck = (response[0] == 0x06);
                        // input is a copy of the raw reply. The checks run in the order
                        // IsEligible, IsEligibleITP, IsEligibleIDG and stop at the first that
                        // accepts. Each reads input and may write a reshaped reply into response.
                        byte[] input = new byte[response.Length];
                        response.CopyTo(input, 0);
                        bool inputEligible = false;
                        if (!inputEligible)
                        {
                            inputEligible = IsEligible(input, ref response);
                        }
                        if (!inputEligible)
                        {
                            inputEligible = IsEligibleITP(input, ref response);
                        }
                        if (!inputEligible)
                        {
                            inputEligible = IsEligibleIDG(input, ref response);
                        }

                        // A reply that no check accepts ends the call with P2_CRC_ERROR after the
                        // flags are reset; it is not retried.
                        if (!inputEligible)
                        {
                            lg.Error("_processCommand: is not eligible, error");
                            resetFlags();
                            calcNextNGA = false;
                            calcNextITP = false;
                            markForReboot = RebootDisconnectExpectingState.RebootAndDisconnectAreNotExpecting;
                            if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                            {
                                endRB();
                            }

                            return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                        }
                    }

                    if ((response != null) && (response.Length > 0))
                    {
                        lg.Info("_processCommand: response != null && response.Length > 0  #2");

                        // For replies longer than 13 bytes that start with 0x56, a nonzero status
                        // byte is turned into an error by Common.getIDGError, using byte 9, the
                        // status byte and the byte before it. The status sits at index 11, or at
                        // 12 when byte 8 is 0x33 or 0x34. For example, a reply with byte 8 = 0x33
                        // has its status read from byte 12.
                        if ((response.Length > 13) && (response[0] == 0x56))
                        {
                            int dataOffset = 0;

                            if (response.Length > 8)
                            {
                                if ((response[8] == 0x33) || (response[8] == 0x34))
                                {
                                    dataOffset = 1;
                                }
                            }

                            if (response[11 + dataOffset] != 0x00)
                            {
                                rv = Common.getIDGError(response[9], response[11 + dataOffset], response[10 + dataOffset]);
                                lg.Info("_processCommand: IDG error resp: {}", rv);
                            }
                        }

                        // Replies starting with 0x15 clear all framing flags and map to a code by
                        // their length. With 3 or 6 bytes the code is (byte1 << 8) + byte2, so
                        // 0x15 0x01 0x02 gives 0x0102. With 2 bytes it is 0xBB00 + byte1, so 0x15
                        // 0x05 gives 0xBB05. Any other length gives P2_CRC_ERROR.
                        if ((response[0] == 0x15) && (!isAck))
                        {
                            lg.Info("_processCommand: response[0] == 0x15 && !isAck");
                            calcNextIDG = false;
                            calcNextNGA = false;
                            calcNextITP = false;
                            if ((response.Length == 3) || (response.Length == 6))
                            {
                                rv = (RETURN_CODE)((response[1] << 8) + response[2]);
                                lg.Info("_processCommand: resp 0x15 1: {}", rv);
                            }
                            else if (response.Length == 2)
                            {
                                rv = (RETURN_CODE)(0xBB00 + response[1]);
                                lg.Info("_processCommand: resp 0x15 2: {}", rv);
                            }
                            else
                            {
                                rv = RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                                lg.Info("_processCommand: resp 0x15 F: {}", rv);
                            }
                        }
                    }
                }

                // The framing flags are cleared once the loop ends so that they never carry over
                // into the next command.
                calcNextIDG = false;
                calcNextNGA = false;
                calcNextITP = false;

                // The reboot wait is used only for a reboot command whose result is success,
                // timeout or disconnect; any other result falls through to normal reply handling.
                bool waitForReboot = (rebootPending && ((rv == RETURN_CODE.RETURN_CODE_DO_SUCCESS) || (rv == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT) || (rv == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)));
                lg.Info("_processCommand: waitForReboot {}", waitForReboot);

                if (!waitForReboot)
                {
                    // On Xamarin Android or COM 100, a pending notifyRebootFinish flag is consumed
                    // here: rebootExecuting is notified and success is returned, skipping the rest
                    // of the reply parsing.
                    if ((Profile.XamarinAndroid || (COM == 100)) && Profile.notifyRebootFinish)
                    {
                        Profile.notifyRebootFinish = false;
                        IDT_Device.rebootExecuting();
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        endRB();
                    }

                    // markForReboot is cleared on every return path that follows in this branch.
                    markForReboot = RebootDisconnectExpectingState.RebootAndDisconnectAreNotExpecting;
                    lg.Info("_processCommand: waitForReboot == false case");
                    //found a response of 7 (with CRC)
                    if ((response != null) && (response.Length == 7) && (response[0] == 0x15) && (response[1] == 0x06) && (response[2] == 0x02))
                    {
                        // A 7-byte reply 0x15 0x06 0x02 takes its code from bytes 3 and 4 as a
                        // big-endian value; for example, 0x01 0x0A gives 266.
                        rv = (RETURN_CODE)((response[3] * 256) + response[4]);
                        lg.Info("_processCommand: ret 1: {}", rv);
                        return rv;
                    }

                    // A 9-byte reply with 0x02 0x03 at the start and 0x15 at index 3 carries its
                    // code in bytes 4 and 5 the same way; for example, 0x00 0x05 gives 5.
                    if ((response != null) && (response.Length == 9) && (response[0] == 0x02) && (response[1] == 0x03) && (response[3] == 0x15))
                    {
                        rv = (RETURN_CODE)((response[4] * 256) + response[5]);
                        lg.Info("_processCommand: ret 2: {}", rv);
                        if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                        {
                            endRB();
                        }
                        return rv;
                    }

                    // A possibleResponse timeout that reaches this point is also reported as
                    // success.
                    if ((rv == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT) && possibleResponse)
                    {
                        lg.Info("_processCommand: ret 3 possible resp timeout as success");
                        if (rebootPending && (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                        {
                            endRB();
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    // When a headered reply longer than 17 bytes has status byte 11 equal to 0x04,
                    // the original unframed command is sent again through processCommand after 100
                    // ms. Its result and reply replace rv and response, and the steps below then
                    // work on that new reply.
                    if ((response != null) && (response.Length > 17) && (response[11] == 0x04) && (response[0] == 0x56) && (response[1] == 0x69) && (PATH != null) && (PATH.Length > 0))
                    {
                        Common.pause(100);
                        lg.Info("_processCommand: CRC error retry command");
                        rv = processCommand(command, ref response, wrapNGA, timeout, possibleResponse, noResponse, secondResponse, responseOnly, false, false);
                        lg.Info("_processCommand: after CRC retry: {}", rv);
                    }

                    // When status byte 11 is 0x0a or 0x0b and byte 13 is nonzero, bytes 12–13 give
                    // the big-endian length of a text message starting at byte 14. The text is
                    // kept only if it fits in the reply and every byte is printable ASCII
                    // (32–126). For example, a 20-byte reply with 0x00 0x05 fits, since 5 <= 20 -
                    // 14.
                    if ((response != null) && (response.Length > 17) && ((response[11] == 0x0a) || (response[11] == 0x0b)) && (response[0] == 0x56) && (response[1] == 0x69) && (response[13] > 0x00))
                    {
                        int errorStringLength = response[12] * 256 + response[13];
                        bool validString = (errorStringLength <= response.Length - 14);
                        if (validString)
                        {
                            byte[] errorData = new byte[errorStringLength];
                            Array.Copy(response, 14, errorData, 0, errorStringLength);
                            for (int i = 0; i < errorStringLength; i++)
                            {
                                if ((errorData[i] < 32) || (errorData[i] > 126))
                                {
                                    validString = false;
                                }
                            }
                        }

                        if (validString)
                        {
                            lastErrorString = Common.byteToString(response, 14, errorStringLength);
                        }
                        else
                        {
                            lastErrorString = "";
                        }
                    }
                    else
                    {
                        lastErrorString = "";
                    }

                    lg.Warn("_processCommand: lastErrorString: {}", lastErrorString);

                    // First form of the extended error: status 0x0a at index 11, length 0x04 at
                    // index 13 and byte 8 equal to 0x32. Bytes 14–17 form a big-endian 32-bit
                    // value, so 00 00 01 02 gives 258.
                    if ((response != null) && (response.Length > 17) && (response[11] == 0x0a) && (response[13] == 0x04) && (response[8] == 0x32))
                    {
                        lastExtendedErrorCode = response[14] * 0x1000000 + response[15] * 0x10000 + response[16] * 0x100 + response[17];
                        lg.Warn("_processCommand: lastExtendedErrorCode update 1: {}", lastExtendedErrorCode);
                    }

                    // Second form: the same layout shifted by one byte for byte-8 values 0x33 and
                    // 0x34, matching the dataOffset rule above. The status is at 12, the length at
                    // 14 and the value in bytes 15–18.
                    if ((response != null) && (response.Length > 18) && (response[12] == 0x0a) && (response[14] == 0x04))
                    {
                        if ((response[8] == 0x33) || (response[8] == 0x34))
                        {
                            lastExtendedErrorCode = response[15] * 0x1000000 + response[16] * 0x10000 + response[17] * 0x100 + response[18];
                            lg.Warn("_processCommand: lastExtendedErrorCode update 2: {}", lastExtendedErrorCode);
                        }
                    }

                    // lastCommand keeps the caller's unframed command and lastResponse keeps the
                    // final reply after any eligibility reshaping. Both are fresh copies, or null
                    // when their source is null.
                    if (command != null)
                    {
                        lastCommand = new byte[command.Length];
                        Array.Copy(command, lastCommand, lastCommand.Length);
                    }
                    else
                    {
                        lastCommand = null;
                    }

                    if (response != null)
                    {
                        lastResponse = new byte[response.Length];
                        Array.Copy(response, lastResponse, lastResponse.Length);
                    }
                    else
                    {
                        lastResponse = null;
                    }

                    lg.Warn("_processCommand: response with RT: {}, response: {}", rv, Common.getHexStringFromBytes(response));
                    return rv;
                }

                // Reaching this point means waitForReboot was true; syncRootProcess is released
                // before the long waits below.
                lg.Info("_processCommand: wait for reboot case");
            }

            // When either passthrough mode is active, RebootStarting is reported, and the call
            // sleeps 15 s and returns success without probing the device.
            if (l100PassthroughEnabled(string.Empty) || l80PassthroughEnabled(string.Empty))
            {
                IDT_Device.sendCallback(DeviceState.RebootStarting, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, false);

                lg.Info("_processCommand: l100PassthroughEnabled l80PassthroughEnabled sleep 15000");
                Common.pause(15000);

                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // On MAUI Android the reboot is not waited for. If rebootExecuting returns true the
            // call succeeds. Otherwise the connection is dropped from connectionDict, a disconnect
            // is reported and ERR_DISCONNECT is returned.
            if (Profile.MauiAndroid)
            {
                if (IDT_Device.rebootExecuting())
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

                lock (Profile.connectionDict)
                {
                    Profile.connectionDict.Remove(this);
                }

                IDT_Device.sendCallbackDisconnected(getDeviceType(), serialNumber, ident, false);
                // The global device type is reset only when this connection's ident is the current
                // default path.
                if (IDT_Device._path.Equals(ident))
                {
                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);
                }
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else
            {
                // Other platforms announce RebootStarting and then wait for the device to return:
                // IP connections through waitForIP, all others through waitForSerial.
                IDT_Device.sendCallback(DeviceState.RebootStarting, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, false);

                if (getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
                {
                    lg.Info("wait for reboot IP device and return");
                    return waitForIP();
                }

                lg.Info("wait for reboot serial device and return");
                return waitForSerial();
            }
        }

        /// <summary>
        /// Waits for a rebooting IP device. Plain IP sleeps 7 s and then reuses the
        /// reopen-and-probe loop of waitForSerial. Secure IP closes its TLS stream and client, then
        /// polls every second for up to 120 s until this ident has left SslTcpServer.StandbyDict,
        /// where _processCommand added it before writing the reboot command.
        /// </summary>
        RETURN_CODE waitForIP()
        {
            if (!isSecure)
            {
                Common.pause(7000);
                return waitForSerial();
            }

            if (ipstreamS != null)
            {
                ipstreamS.Close();
            }
            ipstreamS = null;

            if (ipclient != null)
            {
                ipclient.Close();
                IDT_Device.removeIPClient(ipaddr);
            }
            ipclient = null;

            DateTime end = DateTime.Now;
            DateTime endTime = end.AddSeconds(120);
            bool device_disconnected = false;

            // device_disconnected becomes true once ident is no longer in StandbyDict; the 1 s
            // pause is skipped on the pass that sees this.
            while ((device_disconnected == false) && (DateTime.Now < endTime))
            {
                lock (SslTcpServer.StandbyDict)
                {
                    device_disconnected = !SslTcpServer.StandbyDict.Contains(ident);
                }
                if (!device_disconnected)
                {
                    Common.pause(1000);
                }
            }

            // If the entry is still present after 120 s, the device is treated as gone: the entry
            // is removed, the connection is dropped from connectionDict, a disconnect callback is
            // sent and ERR_DISCONNECT is returned.
            if (!device_disconnected)
            {
                lock (SslTcpServer.StandbyDict)
                {
                    if (SslTcpServer.StandbyDict.Contains(ident))
                    {
                        SslTcpServer.StandbyDict.Remove(ident);
                    }
                }

                lock (Profile.connectionDict)
                {
                    Profile.connectionDict.Remove(this);
                }

                IDT_Device.sendCallbackDisconnected(getDeviceType(), serialNumber, ident, false);
                if (IDT_Device._path.Equals(ident))
                {
                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_NONE, 0, 0, "", -1);
                }

                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }

            // addRebootDelay adds a fixed 15 s wait before success is reported.
            if (addRebootDelay)
            {
                Common.pause(15000);
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Waits for a device to come back after a reboot by reopening and probing it. After an
        /// optional 20 s pause and a fixed 10 s pause, it repeatedly closes, reopens and asks for
        /// the firmware version for up to 30 s, pausing 3 s between attempts. The firmware codes
        /// SUCCESS, FIRMWARE_DOWNLOAD_FAILED and NOT_AUTHENTICATED all count as the device
        /// answering; if none arrives, it returns ERR_DISCONNECT.
        /// </summary>
        RETURN_CODE waitForSerial()
        {
            if (addRebootDelay)
            {
                Common.pause(20000);
            }

            Common.pause(10000);
            string fwVer = null;
            DateTime end = DateTime.Now;
            DateTime endTime = end.AddMilliseconds(30000);

            while (DateTime.Now < endTime)
            {
                try
                {
                    deviceClose();
                    if (deviceOpen(true))
                    {
                        // bypassCheck is set before the firmware probe and stays set;
                        // _processCommand clears it again at its start.
                        bypassCheck = true;
                        RETURN_CODE rtk = IDT_Device.SharedController.device_getFirmwareVersion(ref fwVer, ident);
                        switch (rtk)
                        {
                            case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                            case RETURN_CODE.RETURN_CODE_FIRMWARE_DOWNLOAD_FAILED:
                            case RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED:
                                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            default:
                                break;
                        }
                    }
                }
                catch { }
                // Exceptions from close, open or the probe are swallowed by the catch above, so
                // the loop keeps trying until the deadline, with 3 s between attempts.
                Common.pause(3000);
            }

            return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
        }

        /// <summary>
        /// Sends raw data, with a direct HID read path for USB. Virtual devices and non-USB
        /// connections go through processCommand with wrapNGA true and the given timeout. On USB, a
        /// call made while pauseHID is clear sets pauseHID and goes through processCommand. While
        /// pauseHID is already set, the data is written and up to two HID reports are read here.
        /// </summary>
        public RETURN_CODE directWrite(byte[] data, ref byte[] response, bool wrapNGA, int timeout,
            bool secondResponse = false, bool resumeQueue = false, bool waitForReboot = false)
        {
            Profile.logManager.GetDeviceLogger(string.IsNullOrEmpty(ident) ? ident : PATH).Info("directWrite, calling processCommand");
            if (virtualDevice)
            {
                return processCommand(data, ref response, true, timeout);
            }
            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                if (usbDevice == null)
                    return RETURN_CODE.RETURN_CODE_FAILED;
                if (!usbDevice.pauseHID)
                {
                    usbDevice.pauseHID = true;
                    return processCommand(data, ref response, true, timeout, false, false, false, false, false, false, false, 0, true);
                }

                // The HID stream's read timeout is taken from timeout for the direct reads below;
                // response is pre-sized to the 16 bytes copied out later.
                usbDevice.hidStream.ReadTimeout = timeout;
                response = new byte[16];
                RETURN_CODE rv = Write(data);
                if (rv != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rv;
                }

                byte[] val = new byte[64];
                try
                {
                    // The first report is read as the acknowledgement. With secondResponse, a
                    // second report replaces it and pauseHID is cleared. resumeQueue also clears
                    // pauseHID, including when a read throws, which returns ERR_DISCONNECT.
                    val = usbDevice.hidStream.Read();//get ack
                    if (secondResponse)
                    {
                        val = usbDevice.hidStream.Read();//get response
                        usbDevice.pauseHID = false;
                    }

                    if (resumeQueue)
                    {
                        usbDevice.pauseHID = false;
                    }
                }
                catch
                {
                    if (resumeQueue)
                    {
                        usbDevice.pauseHID = false;
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }

                // response receives 16 bytes from the report, starting after its first byte, so
                // val[12] is response[11]. A nonzero value there returns 0xd00 plus that byte; for
                // example, 0x05 gives 0xD05.
                Array.Copy(val, 1, response, 0, 16);
                if (val[12] != 0x00)
                {
                    return (RETURN_CODE)(val[12] + 0xd00);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            return processCommand(data, ref response, true, timeout);
        }

        /// <summary>
        /// Writes raw bytes to the device over the current connection without framing them or
        /// waiting for a reply. Transport write errors map to P2_CRC_ERROR, and missing or closed
        /// transports map to FAILED. An unrecognised connection type returns COMMAND_UNAVAILABLE.
        /// </summary>
        public RETURN_CODE Write(byte[] aucmpData, bool fromRemote = false)
        {
            Logger lg = Profile.logManager.GetDeviceLogger(
                string.IsNullOrEmpty(ident) ? ident : PATH);
            lg.Info("Write aucmpData: {}", Common.getHexStringFromBytes(aucmpData));
            // The stream callback sees every buffer before the transport is chosen, even if the
            // write later fails.
            IDT_Device.sendStreamCallback(this, aucmpData, false);
            // injectedCommandByte is set on every write: to byte 10 for buffers longer than 15
            // bytes, and to 0 otherwise.
            injectedCommandByte = 0;
            if ((aucmpData != null) && (aucmpData.Length > 15))
            {
                injectedCommandByte = aucmpData[10];
            }

            if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                if (usbDevice == null)
                {
                    lg.Info("usbDevice == null, return disconnect");
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                lg.Info("calling usbDevice WriteUSB");
                bool rva = usbDevice.WriteUSB(aucmpData);
                lg.Info("usbDevice rv = {}", rva);
                if (!rva)
                {
                    return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if ((connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL) || (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_BT) || (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK))
            {
                lg.Info("serial-ble-audiojack Write");
                // Serial, Bluetooth and audio-jack writes take the first route that applies.
                // Android writes go through myWriteAndroidUSB, and COM 100 goes through
                // mydataToDeviceCallback. Next comes a virtual write callback if one is set, and
                // otherwise the serial port stream, which is flushed after the write.
                if (Profile.XamarinAndroid || Profile.MauiAndroid)
                {
                    if (!IDT_Device.myWriteAndroidUSB(aucmpData, PATH))
                    {
                        return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                    }
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                if (COM == 100)
                {
                    if (IDT_Device.mydataToDeviceCallback != null)
                    {
                        IDT_Device.mydataToDeviceCallback(aucmpData);
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                // Without a virtual device, a port object must exist and be open; a virtual device
                // skips both checks.
                if ((myPort == null) && !virtualDevice)
                {
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                if (!virtualDevice)
                {
                    if (!serial_IsOpened())
                    {
                        return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }

                if (_VirtualWriteCallback != null)
                {
                    _VirtualWriteCallback.Invoke(aucmpData);
                }
                else
                {
                    try
                    {
                        myPortstream.Write(aucmpData, 0, aucmpData.Length);
                        myPortstream.Flush();
                    }
                    catch (System.Exception ex)
                    {
                        lg.Error("write error, exception: {}", ex.Message);
                        return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                    }
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
            {
                lg.Info("write ip");
                // Secure links need the TLS stream and the client, plain links need the network
                // stream and the client, and both also need _ipIsOpened.
                if (isSecure)
                {
                    if (ipstreamS == null || ipclient == null)
                    {
                        return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }
                else if (ipstream == null || ipclient == null)
                {
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                if (!_ipIsOpened)
                {
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                try
                {
                    // A 1 s send timeout bounds each write; any exception from the write maps to
                    // P2_CRC_ERROR.
                    ipclient.SendTimeout = 1000;
                    if (isSecure)
                    {
                        if (ipstreamS != null)
                        {
                            ipstreamS.Write(aucmpData, 0, aucmpData.Length);
                        }
                    }
                    else
                    {
                        ipstream.Write(aucmpData, 0, aucmpData.Length);
                    }

                }
                catch (ArgumentNullException)
                {
                    return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                }
                catch (SocketException)
                {
                    return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                }
                catch (Exception)
                {
                    return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AP6800)
            {
                // AP6800 writes are delegated to myAP6800WriteCmdCb; a false result or an
                // exception gives P2_CRC_ERROR.
                try
                {
                    bool rva = myAP6800WriteCmdCb(aucmpData);
                    if (rva)
                    {
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                }
                catch
                {
                    return RETURN_CODE.RETURN_CODE_P2_CRC_ERROR;
                }
            }

            lg.Info("unavailable");
            return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
        }

        /// <summary>
        /// Collects one reply within timeout milliseconds and then signals AutoEvent so that a
        /// waiter can pick up readData. Each pass dequeues at most one buffer from readQueue under
        /// queueLock, or else sleeps 50 ms. The loop ends once readData is set or the deadline
        /// passes. Because the deadline is checked before the dequeue, one last dequeue is tried
        /// after it expires.
        /// </summary>
        void ReadLoop()
        {
            Logger lg = Profile.logManager.GetDeviceLogger(
                string.IsNullOrEmpty(ident) ? ident : PATH);
            lg.Info("ReadLoop");
            DateTime end = DateTime.Now;
            // The deadline is fixed at entry from the timeout field; for example, a timeout of
            // 3000 gives about 3 s of polling in 50 ms steps.
            DateTime endTime = end.AddMilliseconds(timeout);
            timeoutReached = false;

            // readData is expected to be null on entry; a leftover value is logged, skips the loop
            // entirely and is handed on as the result.
            if (readData != null)
            {
                lg.Error("ReadLoop readData != null before while");
            }

            while (!timeoutReached && (readData == null))
            {
                timeoutReached = (DateTime.Now > endTime);

                lock (queueLock)
                {
                    try
                    {
                        if (readQueue.Count > 0)
                        {
                            readData = readQueue.Dequeue();
                            lg.Info("readLoop dequeued: {}", Common.getHexStringFromBytes(readData));
                        }
                        else
                        {
                            lg.Info("ReadLoop: data is not available in readQueue yet");
                        }
                    }
                    catch (Exception ex)
                    {
                        lg.Error("readloop exception: {}", ex.Message);
                        readData = null;
                    }
                }

                // For KB protocol, each dequeued chunk is appended to buffer at bufferPos and
                // readData is cleared, so the loop keeps gathering, pausing 30 ms after each
                // chunk. On the first pass with no new chunk, the gathered bytes become readData;
                // for example, chunks of 8 and 4 bytes yield one 12-byte reply.
                if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB) && (readData != null))
                {
                    Array.Copy(readData, 0, buffer, bufferPos, readData.Length);
                    Common.pause(30);
                    bufferPos += readData.Length;
                    readData = null;
                }
                else if ((readData == null) && (bufferPos > 0))
                {
                    readData = new byte[bufferPos];
                    Array.Copy(buffer, readData, bufferPos);
                }
                else if ((readData == null) && !timeoutReached)
                {
                    Common.pause(50);
                }
            }

            if (readData == null)
            {
                lg.Error("ReadLoop. could not readData");
            }
            else
            {
                lg.Info("ReadLoop readData: {}", Common.getHexStringFromBytes(readData));
            }
            lg.Info("after ReadLoop, notify user");
            AutoEvent.Set();
        }

        /// <summary>
        /// Returns endTimeout under endTimeoutLock, so the read is ordered with any writer that
        /// takes the same lock.
        /// </summary>
        public DateTime getEndTimeout()
        {
            lock (endTimeoutLock)
            {
                return endTimeout;
            }
        }
    }
}
