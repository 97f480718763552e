/*
 * Takes one raw frame from the reader and runs it through an ordered chain of pattern checks. Each
 * check either reports the frame through IDT_Device callbacks and returns, or lets it fall through
 * to the next check. A frame that answers a pending command is paired with commandQueue: under
 * commandLock and queueLock it is pushed onto readQueue and one command is dequeued. Flags such as
 * pinpadEvent, emvEvent and __fallbackEMV choose between keypress, timeout, PIN and EMV restart
 * handling, and several branches call resetSDKStatus. A frame that survives every check goes to
 * sendDataReceiveCallback and then to a MilaRex_parse instance, unless it looks like an EMV
 * callback frame.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.Text;

namespace GardaTia
{
    public partial class MilaRexComm: IDisposable
    {
        /// <summary>
        /// Entry point for every incoming frame. fromKB sends the frame through the keyboard-style
        /// reply pairing, and fromRemote stores EMV responses in remoteCommandResponse instead of
        /// using the command queue. Earlier patterns win, so moving a block can change which
        /// callback a frame reaches. data may be replaced along the way with a trimmed, filtered or
        /// split copy, and the tail of a split frame is handled by a recursive call.
        /// </summary>
        public void _DataReceived(byte[] data, bool fromKB = false, bool fromRemote = false)
        {
            var logger = Profile.logManager.GetDeviceLogger(ident);
            logger.Info("_DataReceived");
            logger.Info("_DataReceived: {}", Common.getHexStringFromBytes(data));
            DebugWriteLine("DataReceived " + Common.getHexStringFromBytes(data));
            logger.Debug("Command Queue Count: {}", commandQueue.Count);
			DebugWriteLine ("Command Queue Count " + commandQueue.Count);
            logger.Debug("Read Queue Count: {}", readQueue.Count);
			DebugWriteLine ("Read Queue Count " + readQueue.Count);
            // Only logs: a frame with 'I' at index 3 that arrives while a command is pending is
            // flagged, and processing then continues normally.
            if (commandQueue.Count > 0)
			{
				if (data != null && data.Length > 5) {
					if (data [3] == 'I') {
						DebugWriteLine ("THERE WAS message before COMMAND QUEUEUE!!!!!!!!!");
                        logger.Warn("THERE WAS message before COMMAND QUEUEUE");
                    }
				}
			}

			// check60_00 runs on every frame before any branch can return, and its result is not
			// used here.
			check60_00 (data);

			// When isC7_63 matches, the frame is dropped entirely, so only the response that
			// follows it is processed.
			if (this.isC7_63 (data)) {
				DebugWriteLine ("C7-63 detected.  Awaiting next response for verification results");
                logger.Warn("C7-63 detected.  Awaiting next response for verification results");
                return;
			}



            bool foundJSON = false;

			// Frames longer than 10 bytes that start with '*' are decoded as ASCII and tested for
			// both the '*PAE|' and '|*!PAE!*' markers.
			if (data != null && data.Length > 10 && data [0] == '*')
			{
				String json1 = System.Text.Encoding.ASCII.GetString(data);

				if (json1 == null)
					json1 = "";

				if (json1.Contains("*PAE|") && json1.Contains("|*!PAE!*")) {
					foundJSON = true;
				}

				// A marked message goes straight to sendCallbackMessage only when no command is
				// waiting. With a pending command, foundJSON skips the printable-text branch
				// below, so the message can later be queued as a command reply.
				if (foundJSON && commandQueue.Count == 0) {
					IDT_Device.sendCallbackMessage(json1, ident);
					return;
				}
			}


            if (!foundJSON)
            {
                if (data != null && data.Length > 5)
                {
                    // Matches frames whose first two bytes are uppercase hex digits, or that start
                    // with '%', '*' or 'B'. Because && binds tighter than ||, the Length >= 3 test
                    // belongs only to the second alternative, and Length > 5 already implies it.
                    if (((data[0] >= '0' && data[0] <= '9') || (data[0] >= 'A' && data[0] <= 'F')) && ((data[1] >= '0' && data[1] <= '9') || (data[1] >= 'A' && data[1] <= 'F')) || (data[0] == '%' || data[0] == '*' || data[0] == 'B') && data.Length >= 3)
                    {
                        Byte[] tdata = new Byte[data.Length];
                        int itdata = 0;

						// Copies the leading run of printable ASCII (0x20 to 0x7E) and stops at
						// the first control or high byte. Example: the six bytes "AB12\r\n" become
						// the four bytes "AB12".
						while (itdata < data.Length && data[itdata] > 0x1f && data[itdata] < 0x7f) {
							// The index on the left is evaluated first, so the byte is written to
							// the same position it was read from before itdata advances.
							tdata [itdata] = data [itdata++];
						}

						// data now refers to the trimmed copy, and both callbacks receive only the
						// printable prefix.
						data = new byte[itdata];
						Array.Copy(tdata,data,data.Length);
                        IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                        IDT_Device.sendCallback(DeviceState.QuickChipKBData, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        logger.Info("_DataReceived: exit 1");
                        return;
                    }
                }
            }

			// Matches a 'V' frame with 'L' and 0x00 at offsets 10 and 11, unless exactly one
			// command is pending. Bytes 12 and 13 give a big-endian length for the payload at
			// offset 14, clamped to what was received. Example: a 20-byte frame with 00 10 there
			// asks for 16 bytes, but only 6 remain, so 6 are copied.
			if (data != null && data.Length > 15 && data[00] == 'V' && data[10] == 'L' && data[11] == 0x00 && commandQueue.Count != 1) {
				int kSerialNumLen = data[12] * 256 + data[13];
				if (kSerialNumLen > data.Length - 14)
					kSerialNumLen = data.Length - 14;
				Byte[] kSerialNumber = new Byte[kSerialNumLen];
				Array.Copy (data, 14, kSerialNumber, 0, kSerialNumLen);
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                // The payload's ASCII text goes to deviceLogCallback only when one is registered;
                // the raw-data callback above fires either way.
                if (IDT_Device.deviceLogCallback != null)
                {
                    IDT_Device.deviceLogCallback(System.Text.Encoding.ASCII.GetString(kSerialNumber), ident);
                }

                logger.Info("_DataReceived: exit 2");
                return;
			}

            // A frame starting with the bytes 02 03 4B 0E is reported as CancelKeyPressed,
            // whatever follows those four bytes.
            if (data != null && data.Length > 3 && data[0] == 0x02 && data[1] == 0x03 && data[2] == 0x4B && data[3] == 0x0E)
            {
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                IDT_Device.sendCallback(DeviceState.CancelKeyPressed, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                logger.Info("_DataReceived: exit 3");
                return;
            }

			DebugWriteLine ("Pass 1 ");

			// Frames longer than 10 bytes that end in 0x0D from the two listed device types are
			// treated as raw card data.
			if (data != null && data.Length > 10) {
				if (data [data.Length - 1] == 0x0d) {

					if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO || deviceType == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY) {
						int iMSData = 0;
						// Finds the start offset. It is 12 when an 'I' frame has 0x0D at index 12,
						// and then grows by 2 if the byte after the offset is 0x00, or by 1 if the
						// byte at the offset is 0x00. Example: data[0] = 'A' and data[1] = 0x00
						// give offset 2.
						if ((data [0] == 'I') && data.Length > 13 && (data [12] == 0x0d))
							iMSData = 12;
						if (data [iMSData + 1] == 0x00)
							iMSData += 2;
						else if (data [iMSData + 0] == 0x00)
							iMSData += 1;
						// Everything from the offset to the end, including the final 0x0D, becomes
						// msr_rawData in a TransactionData callback.
						Byte[] MSData = new Byte[(data.Length - iMSData)];
						Array.Copy (data, iMSData, MSData, 0, MSData.Length);
						IDTTransactionData tdata = new IDTTransactionData ();
						tdata.msr_rawData = new Byte[MSData.Length];
						tdata.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;

						Array.Copy(MSData,tdata.msr_rawData,MSData.Length);
						IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
						IDT_Device.sendCallback(DeviceState.TransactionData, null, tdata, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        logger.Info("_DataReceived: exit 4");
                        return;
					}
				}
			}

			DebugWriteLine ("Pass 2 ");

			// A frame starting with 02 01 6B 4C is reported as FunctionKey with a fixed one-byte
			// payload of 0x20.
			if (data != null && data.Length > 3 && data[0] == 0x02 && data[1] == 0x01 && data[2] == 0x6B && data[3] == 0x4C) {
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                IDT_Device.sendCallback(DeviceState.FunctionKey, new Byte[1] { 0x20 }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                logger.Info("_DataReceived: exit 5");
                return;
            }

            // && binds tighter than ||, so fromKB alone enters this block without the null and
            // length tests that guard the protocol alternative.
            if (fromKB || getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB && data != null && data.Length > 0)
            {
				// A frame of 0x15 with 0x02 at index 2 is split. The single byte 0x15 becomes the
				// command reply, and the rest from index 1 is fed through _DataReceived
				// afterwards. Example: 15 41 02 ... gives the reply {15} and the tail 41 02 ....
				bool extraData = data.Length > 4 && data[0] == 0x15 && data[2] == 0x02;
				Byte[] extraDataArray = null;

				if (extraData) {
					extraDataArray = new byte[data.Length - 1];
					Array.Copy (data,1,extraDataArray,0,extraDataArray.Length);
					data = new byte[]{0x15};
				}

				// commandLock is taken before queueLock, the same order as the later reply block.
				// Holding both while enqueuing and dequeuing keeps readQueue and commandQueue in
				// step.
				lock (commandLock) {
                    if (commandQueue.Count > 0)
                    {
						// An EMV transaction frame (emvEvent set, bytes 10 and 11 equal to 02 00)
						// still consumes the pending command. It is not queued as a reply, and
						// processing continues so the parsers below see it.
						bool actualEmvData = emvEvent && data != null && data.Length > 20 && data [10] == 0x02 && data [11] == 0x00;

						lock (queueLock) {
							if (!actualEmvData) {
								logger.Info("adding data to readqueue");
								readQueue.Enqueue(data);
							} else {
								logger.Info("emvdata, skip");
							}

							logger.Info("Dequeue element from commandQueue");
							commandQueue.Dequeue ();

						}

						if (!actualEmvData) {
							logger.Info ("_DataReceived: not emvData, exit");
							return;
						}
                    } else {
                        // With no pending command, the frame is not queued here and continues to
                        // the checks below.
                        logger.Info("receiving data but there is no command in queue, skip");
                    }
                }

				// The reply byte has been consumed, so the split tail is processed as its own
				// frame. fromRemote is not passed on and defaults to false.
				if (extraData) {
					logger.Info ("_DataReceived: extraData, call _DataReceived");
					_DataReceived (extraDataArray, fromKB);
					return;
				}
            }

            if (data != null && data.Length > 0)
            {
                logger.Info("_DataReceived calls to isNotification");
                // isNotification gets the first look at any non-empty frame that reaches this
                // point, and processing ends when it returns true.
                if (isNotification(data))
                {
                    logger.Info("_DataReceived isNotification == true, exit");
                    return;
                }
            }

            // On USB, verifySerialData may rewrite data through ref. A frame it rejects is dropped
            // without any callback.
            if (_connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB
                && !verifySerialData(ref data))
            {
                DebugWriteLine("Could not verify serial data");
                return;
            }

            // is63 can also replace data through ref, and a true result ends processing.
            if (is63(ref data))
            {
                logger.Info("_DataReceived: is63");
                DebugWriteLine("is63 executing");
                return;
            }

			// An 11-byte frame starting with 'E' is reduced to its bytes 3, 5 and 6 and reported
			// as UniPayICC.
			if (data.Length == 11 && data [0] == 'E') {
				Byte[] tdata = new Byte[]{ data [3], data [5], data [6] };
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                IDT_Device.sendCallback(DeviceState.UniPayICC, tdata, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                logger.Info("_DataReceived: data[0] == 0x45, exit");
                return;
            }

			// On a KIOSKIII during PIN entry, a single byte above 0x20 is a keypress. It goes to
			// myCallback and to the per-path IP callback when each is present.
			if (data.Length == 1 &&  data[0] > 0x20 && deviceType == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && pinpadEvent) {
				Byte[] value = { data [0] };

                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                CallBackIP cb = IDT_Device.getIPCallback(PATH, false);


				DebugWriteLine ("listenOnThread: KEY WAS PRESSED");
				if (IDT_Device.myCallback != null) {
					IDT_Device.myCallback(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
				}

				if (cb != null) {
					cb (deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
				}

                logger.Info("_DataReceived: pinpad event?, exit");
                return;
			}

			// Null or empty frames stop here, before filterCC and the fixed-offset checks.
			if (data == null || data.Length == 0) {
                logger.Info("_DataReceived: empty data, exit");
                return;
            }

            var length = data.Length;

			// filterCC can change both data and length by reference, so the checks below test
			// length rather than the size on entry.
			filterCC (ref data, ref length);

			// Covers two 'Vi' layouts: 't' at index 4 with the status at 11, or 'p' at index 4
			// with the status at 12. Status 0x08 is reported as PINTimeout, MenuTimeout or
			// CommandTimeout, with pinpadEvent checked first, and the SDK state is then reset.
			if ((length > 12 && data [0] == 'V' && data [1] == 'i' && data [4] == 't' && data [11] == 0x08) ||
				(length > 12 && data [0] == 'V' && data [1] == 'i' && data [4] == 'p' && data [12] == 0x08)  ) {
				logger.Info ("_DataReceived: device reports timeout? reset SDK status");
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                DebugWriteLine ("Timeout Reached");
				if (pinpadEvent) {
                    IDT_Device.sendCallback(DeviceState.PINTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                } else if (creditdebitEvent) {
                    IDT_Device.sendCallback(DeviceState.MenuTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                } else {
                    IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                }
                resetSDKStatus ();
                return;
			}

			// The same two layouts with status 0xA3 reset the SDK state. With __fallbackEMV set,
			// the transaction is restarted after 200 ms using the saved __amount, __tags and other
			// fields, and only a failed restart reports InvalidInterface.
			if ((length > 12 && data [0] == 'V' && data [1] == 'i' && data [4] == 't' && data [11] == 0xA3) ||
				(length > 12 && data [0] == 'V' && data [1] == 'i' && data [4] == 'p' && data [12] == 0xA3) ) {
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                DebugWriteLine ("Wrong Interface");
				logger.Info ("_DataReceived: device reports wrong interface? reset SDK status");
				resetSDKStatus ();

				if (__fallbackEMV) {
                    Common.pause (200);

					if(IDT_Device.SharedController.emv_startTransaction (__amount, __amtOther, __exponent, __type, __timeout,__tags, false, isFastEMV, ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						IDT_Device.sendCallback(DeviceState.InvalidInterface, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, PATH);
					} else {
						// setEMV is set only when the restart call succeeds.
						setEMV = true;
					}
				} else {
                    IDT_Device.sendCallback(DeviceState.InvalidInterface, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                }
				return;
			}

			// With __fallbackEMV set, a 'Vi' frame with 02 00 at 10 and 11, 0x11 at 20 and bit
			// 0x20 set in byte 34 triggers the same restart. Unlike the branch above, there is no
			// pause, and a successful restart also sets messageOverride to 0x0D.
			if ((length > 34 && ((data [34] & 0x20) == 0x20) && __fallbackEMV && data [0] == 'V' && data [1] == 'i' && data [10] == 0x02 && data [11] == 0x00 && data [20] == 0x11) ) {
				logger.Info("_DataReceived: emv start transaction?");
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                resetSDKStatus ();
                if (IDT_Device.SharedController.emv_startTransaction(__amount, __amtOther, __exponent, __type, __timeout, __tags, false, isFastEMV, ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						IDT_Device.sendCallback(DeviceState.InvalidInterface, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, PATH);
					} else {
						messageOverride = 0x0D;
						setEMV = true;
					}
				return;
			}


            logger.Info("_DataReceived: calling processNotification");
			// processNotification runs only after the timeout and interface checks. If it handles
			// the frame, only the raw-data callback follows.
			if (processNotification (data)) {
				IDT_Device.sendDataReceiveCallback (deviceType, data, ident);
                DebugWriteLine ("processNotification exit");
                logger.Info("_DataReceived: processed notification, exit");
                return;
			}

			// Bytes 83 2D at offsets 10 and 11 report SwipeCanceled and reset the SDK state.
			if (length > 11 && data [10] == 0x83 && data [11] == 0x2D) {
                logger.Info("_DataReceived: swipe canceled, exit");
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                IDT_Device.sendCallback(DeviceState.SwipeCanceled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                resetSDKStatus();
                return;
            }

			// Matches a 13-byte frame with '\'' at index 6 and 05 01 at 8 and 9. Bytes 4 and 5
			// form a big-endian EMV result code that is passed with TransactionFailed. Example: 01
			// 02 gives 0x0102.
			if (length == 13 && data[6] == '\'' && data[8] == 0x05 && data[9] == 0x01) { //TRANSACTION FAILED
                logger.Info("_DataReceived: transaction failed?, exit");
                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                IDTTransactionData transactionData = new IDTTransactionData();

				transactionData.emv_resultCode = (EMV_RESULT_CODE)(data[4]*0x100+data[5]);

                IDT_Device.sendCallback(DeviceState.TransactionFailed, null, transactionData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                resetSDKStatus();
                return;
			}


            // Entered for frames longer than 6 bytes, or for single bytes from a KIOSKIII, because
            // && binds tighter than ||.
            if (length > 6 || length == 1 && deviceType == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
            {
                // Handles two keypress layouts. A 17-byte 'V' frame with 'a' and 04 at 10 and 11
                // carries the key in byte 14. A 10-byte frame with "WFPG" at 4 to 7 has no key
                // byte and reports 0x2A instead.
                if ((data.Length == 17 && data[0] == 'V' && data[10] == 'a' && data[11] == 0x04) || (data.Length == 10 && data[4] == 'W' && data[5] == 'F' && data[6] == 'P' && data[7] == 'G'))
                {
                    // get the keyvalue

                    logger.Info("_DataReceived: key pressed?, exit");

                    Byte[] value = { 0x2a };

                    if (data.Length == 17)
                    {
                        value[0] = data[14];
                    }

                    DebugWriteLine("listenOnThread: KEY WAS PRESSED");
                    if (IDT_Device.myCallback != null)
                    {
						IDT_Device.myCallback(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    }

                    CallBackIP cb = IDT_Device.getIPCallback(PATH, false);

                    if (cb != null)
                    {
						cb(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    }
                    IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                    return;
                }

                // Frames whose first two bytes are non-zero are offered to parserEMVCallback when
                // they have 'Ir' at 3 and 4, '%' or '\'' at 3 with 0xB0 at 5, or 'W' at 4 and 'P'
                // at 6. If the parser declines, the checks continue.
                if (length > 7 && data[0] != 0x00 && data[1] != 0x00)
                {
					if (( data[3] == 'I' && data[4] == 'r' ) || ( (data[3] == '%' || data[3] == '\'')  && data[5] == 0xB0) || ( data[4] == 'W' && data[6] == 'P' ) )
                    {
						if (length > 0 && parserEMVCallback (data)) {
                            logger.Info("_DataReceived: emv callback data, exit");
                            DebugWriteLine ("processed emb callback!!!!!!!!");
							return;
						}
					}
				}

                // During PIN entry, the remaining frames are tried in turn as keypress, cancel or
                // failure messages. Frames that match none of these fall through to the IDG
                // handling.
                if (pinpadEvent)
                {
                    logger.Info("_DataReceived: pinpad event");
                    var cb = IDT_Device.getIPCallback(PATH, false);
					// 'W' at index 4 and 'P' at index 6 is reported as a keypress without a key
					// value.
					if (data.Length > 6 && data [4] == 'W' && data [6] == 'P' && length > 0) {
						IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                        DebugWriteLine("listenOnThread: PINPAD KEYPRESS 1");
						if (IDT_Device.myCallback != null) {
							IDT_Device.myCallback(deviceType, DeviceState.PINpadKeypress, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
						}

						if (cb != null) {
							cb(deviceType, DeviceState.PINpadKeypress, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
						}
						return;
					}

					// Byte 1 equal to 0x01 carries the key in byte 3. Key 'E' also resets the SDK
					// state unless a card was swiped or a PIN block is pending.
					if (data.Length > 3 && data [1] == 0x01) {
						Byte[] value = { data [3] };

						DebugWriteLine ("listenOnThread: KEY WAS PRESSED");
						if (IDT_Device.myCallback != null) {
							IDT_Device.myCallback(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
						}

						if (cb != null) {
							cb(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
						}

                        if (data[3] == 'E' && !cardSwiped && !pinblockEvent) {
							IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                            resetSDKStatus();
						} else {
							IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                        }

                        return;
					}

					// A lone byte above 0x20 is reported as the key itself.
					if (data.Length == 1 && data [0] > 0x20) {
						IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

						Byte[] value = { data [0] };

						DebugWriteLine ("listenOnThread: KEY WAS PRESSED");
						if (IDT_Device.myCallback != null) {
							IDT_Device.myCallback(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
						}

						if (cb != null) {
							cb(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
						}
						return;
					}

                    // Byte 1 equal to 0x02 and byte 3 equal to 0x06 carry the key in byte 4, with
                    // the same 'E' reset rule as above.
                    if (data.Length > 4 && data[1] == 0x02 && data[3] == 0x06)
                    {

                        IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                        Byte[] value = { data[4] };

                        DebugWriteLine("listenOnThread: KEY WAS PRESSED");
                        if (IDT_Device.myCallback != null)
                        {
							IDT_Device.myCallback(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        }

                        if (cb != null)
                        {
							cb(deviceType, DeviceState.PINpadKeypress, value, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        }

                        if (data[4] == 'E' && !cardSwiped && !pinblockEvent)
                        {
                            resetSDKStatus();
                        }
                        return;

                    }

                    // Byte 1 equal to 0x03 and byte 4 equal to 0x19 report PIN cancellation. This
                    // goes through d_pinCancelPromptCallback when pinCancelPromptCallback is set,
                    // otherwise through myCallback and the IP callback.
                    if (data.Length > 4 && data[1] == 0x03 && data[4] == 0x19)
                    {
						IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                        DebugWriteLine("listenOnThread: Cancel was executed");
						
						if (pinCancelPromptCallback != null) {
							d_pinCancelPromptCallback (ident);
						} else {
							
							if (IDT_Device.myCallback != null) {
								IDT_Device.myCallback (deviceType, DeviceState.PINCancelled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
							}

							if (cb != null) {
								cb (deviceType, DeviceState.PINCancelled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
							}
						}
						resetSDKStatus ();
						return;
					}

					// Matches 'b' and 0A at 10 and 11. When byte 13 is 1, byte 14 is a status and
					// rc becomes status + 0x800 (0x05 gives 0x805). The handler tests read byte 14
					// in order, and the first registered handler wins: statuses 0 to 2 go to
					// cancel-prompt and 0x08 to timeout. Otherwise the failure handler gets rc,
					// replaced for 0x03 and 0x10, and with none registered PINFail is sent.
					if (data.Length > 14 && data [10] == 'b' && data [11] == 0x0A) {
						IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                        DebugWriteLine ("listenOnThread: Cancel was executed");

						Byte[] value2 = null;

						RETURN_CODE rc = RETURN_CODE.RETURN_CODE_FAILED;
						if (data [13] == 1) {
							value2 = new byte[] { data [14] };
							rc = (RETURN_CODE)(data [14] + 0x800);
						}

						if ((data [14] == 0x01 || data [14] == 0x02 || data [14] == 0x00) && pinCancelPromptCallback != null) {
							d_pinCancelPromptCallback (ident);
						} else if (data [14] == 0x08 && pinTimeoutCallback != null) {
							d_pinTimeoutCallback (ident);
						} else if (pinFailureCallback != null) {
							if (data [14] == 0x03) {
								rc = RETURN_CODE.RETURN_CODE_INVALID_PIN_RESPONSE;
							}

							if (data [14] == 0x10) {
								rc = RETURN_CODE.RETURN_CODE_HARDWARE_PROBLEM;
							}

							d_pinFailureCallback (ident, rc);
						} else {

							if (IDT_Device.myCallback != null) {
								IDT_Device.myCallback (deviceType, DeviceState.PINFail, value2, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
							}

							if (cb != null) {
								cb (deviceType, DeviceState.PINFail, value2, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
							}
						}
						resetSDKStatus ();
						return;

					}

					logger.Info("_DataReceived: pinpad event fallthrow");
				}

                // For IDG-protocol frames with neither passthrough mode on, 61 FF at 10 and 11
                // marks button and key events, followed by checks for EMV responses.
                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && !l100PassthroughEnabled("") && !l80PassthroughEnabled(""))
                {
                    if (length > 17 && data != null && data[10] == 0x61 && data[11] == 0xFF)
                    {

                        logger.Info("_DataReceived: IDG cmd 1");
                        IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                        // Byte 16 equal to 0x04 starts three NUL-terminated ASCII fields at index
                        // 18: the key name, a middle field and the HID string. Each scan stops at
                        // the NUL that ends a non-empty field and leaves iData on it, so the
                        // increment that follows steps past it. Example: 'K' '1' 00 at 18 gives
                        // the key name "K1" and the next scan starts at 21.
                        if (data.Length > 16 && data [16] == 0x04) {

                            Byte[] HIDExtraData = null;
                            String sKeyName  = "";
                            String sHIDString = "";
                            int iData = 18;

                            int iDatam1 = iData;
							for (int i = iData; i < data.Length; i++) {
								if (data [i] == '\0') {
                                    HIDExtraData = new byte[i - iDatam1];
                                    if (HIDExtraData.Length != 0)
                                    {
                                        Array.Copy(data, iDatam1, HIDExtraData, 0, HIDExtraData.Length);
                                        sKeyName = System.Text.Encoding.ASCII.GetString(HIDExtraData);
                                        break;
                                    }
								}
								iData++;
							}

							iData++;
							iDatam1 = iData;

							for (int i = iData; i < data.Length; i++) {
								if (data [i] == '\0') {
                                    HIDExtraData = new byte[i - iDatam1];
                                    if (HIDExtraData.Length != 0)
                                    {
                                        Array.Copy(data, iDatam1, HIDExtraData, 0, HIDExtraData.Length);
                                        System.Text.Encoding.ASCII.GetString(HIDExtraData);
                                        break;
                                    }
								}
								iData++;
							}

							iData++;
							iDatam1 = iData;

							for (int i = iData; i < data.Length; i++) {
								if (data [i] == '\0') {
                                    HIDExtraData = new byte[i - iDatam1];
                                    if (HIDExtraData.Length != 0)
                                    {
                                        Array.Copy(data, iDatam1, HIDExtraData, 0, HIDExtraData.Length);
                                        sHIDString = System.Text.Encoding.ASCII.GetString(HIDExtraData);
                                        break;
                                    }
								}
								iData++;
							}

                            // A key name found in tenKeyDict goes to its callback with the 16-bit
                            // id from bytes 14 and 15. Otherwise TenKeyEvent carries the buffer of
                            // the last field read.
                            if (tenKeyDict != null)
                            {
                                if (tenKeyDict.ContainsKey(sKeyName))
                                {
                                    tenKeyCallback callback = tenKeyDict[sKeyName];
                                    IDT_Device.sendTenKeyCallback((UInt16)(data[14] * 0x100 + data[15]), sKeyName, sHIDString, PATH, callback);
                                    return;
                                }
                                else
                                {
                                    IDT_Device.sendCallback(DeviceState.TenKeyEvent, HIDExtraData , null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                    return;
                                }
                            }

							IDT_Device.sendCallback(DeviceState.TenKeyEvent, HIDExtraData, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
							return;
						}

                        // Byte 16 equal to 0x07 is a long press, reported with the id from bytes
                        // 14 and 15 and byte 18 as its value.
                        if (data[16] == 0x07 && data.Length > 18)
                        {
                            IDT_Device.sendlongPressCallback((UInt16)(data[14] * 0x100 + data[15]), data[18], ident);
                            return;
                        }

                        // The key name and HID string are read the same way as above. The lookup
                        // key is their concatenation, and a third-from-last byte of 0x01 marks a
                        // release.
                        if (buttonDict != null) {
							Byte[] HIDExtraData = null;
							String sKeyName = "";
							String sHIDString = "";
							int iData = 18;

							int iDatam1 = iData;
							for (int i = iData; i < data.Length; i++) {
								if (data [i] == '\0') {
                                    HIDExtraData = new byte[i - iDatam1];
                                    if (HIDExtraData.Length != 0)
                                    {
                                        Array.Copy(data, iDatam1, HIDExtraData, 0, HIDExtraData.Length);
                                        sKeyName = System.Text.Encoding.ASCII.GetString(HIDExtraData);
                                        break;
                                    }
								}
								iData++;
							}

							iData++;
							iDatam1 = iData;

							for (int i = iData; i < data.Length; i++) {
								if (data [i] == '\0') {
                                    HIDExtraData = new byte[i - iDatam1];
                                    if (HIDExtraData.Length != 0)
                                    {
                                        Array.Copy(data, iDatam1, HIDExtraData, 0, HIDExtraData.Length);
                                        sHIDString = System.Text.Encoding.ASCII.GetString(HIDExtraData);
                                        break;
                                    }
								}
								iData++;
							}

							iData++;

							Boolean isRelease = (data [data.Length - 3] == 0x01);

							iDatam1 = iData;

							if (buttonDict.ContainsKey(sKeyName + sHIDString)) {
								buttonCallback callback = buttonDict [sKeyName + sHIDString];

								IDT_Device.sendButtonCallback ((UInt16)(data [14] * 0x100 + data [15]), (UInt16)(data [16] * 0x100 + data [17]), sKeyName, sHIDString, isRelease, PATH, callback);
								return;
							} else {
								
								// An unregistered button gets a ButtonEvent payload: bytes 14 to
								// 17, a length byte and the key name, then a length byte and the
								// HID string. Example: name "OK" and HID "A" give 4+1+2+1+1 = 9
								// bytes.
								Byte[] b = new Byte[6 + sKeyName.Length + sHIDString.Length];
								Byte[] keyNameArray = System.Text.Encoding.ASCII.GetBytes (sKeyName);
								Byte[] hidStringArray = System.Text.Encoding.ASCII.GetBytes (sHIDString);

								int iB = 0;
								Array.Copy (data, 14, b, iB, 4);
								iB += 4;
								b [iB++] = (Byte)sKeyName.Length;
								Array.Copy (keyNameArray, 0, b, iB, sKeyName.Length);
								iB += sKeyName.Length;
								b [iB++] = (Byte)sHIDString.Length;
								Array.Copy (hidStringArray, 0, b, iB, sHIDString.Length);

								IDT_Device.sendCallback(DeviceState.ButtonEvent, b, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, PATH);

								return;
							}
						}
						// Without buttonDict, only the four bytes 14 to 17 are sent.
						IDT_Device.sendCallback(DeviceState.ButtonEvent, new Byte[]{ data[14], data[15], data[16], data[17] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        return;
					}

					// Command byte 0x61 or 0xF2 at index 10 goes to parserEMVCallback. When
					// injectedCommandByte is 0x61, the frame is left for the reply path below
					// instead.
					if (data != null && length > 10) {
						if (data [10] == 0x61 || data [10] == 0xF2) {
							if (injectedCommandByte != 0x61) {
                                logger.Info("_DataReceived: IDG parse emv 1");
                                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                                parserEMVCallback (data);

								DebugWriteLine ("Parse 8 done");
								length = 0;
								return;
							}
						}
					}


					// In the same way, 63 0A or 63 0B at 10 and 11 is parsed unless
					// injectedCommandByte is 0x63.
					if (data != null && length > 11 && data [10] == 0x63) {
						if (data [11] == 0x0A || data [11] == 0x0B) {
							if (injectedCommandByte != 0x63) {
                                logger.Info("_DataReceived: IDG parse emv 2");
                                IDT_Device.sendDataReceiveCallback(deviceType, data, ident);

                                parserEMVCallback (data);

								DebugWriteLine ("Parse 9 done");
								length = 0;
								return;
							}
						}
					}
				}
			}

			if (data != null) {

				bool isEMVCallback = false;

                // Remote frames never touch commandQueue. An EMV frame is copied into
                // remoteCommandResponse and commandResponseReceived is raised; other remote frames
                // go on to the parser.
                if (fromRemote)
                {

                    if (emvEvent && data != null && data.Length > 20 && data[10] == 0x02 && data[11] == 0x00)
                    {
                        remoteCommandResponse = new byte[data.Length];
                        Array.Copy(data, remoteCommandResponse, data.Length);
                        commandResponseReceived = true;
                        logger.Info("_DataReceived: command response received");
                        return;
                    }
                }
                else
                {
					lock (commandLock) {
						bool isDDResponse = false;
						// A lone 0xDD byte is discarded before the queues are touched, so it never
						// counts as a command reply.
						if (data != null && data.Length == 1 && data [0] == 0xDD) {
							isDDResponse = true;
						}

						if (isDDResponse) {
							return;
						}

						// Uses the same pairing as the keyboard branch: the frame becomes the
						// reply to the oldest pending command. EMV transaction frames are the
						// exception; they consume the command but continue to the parser.
						if (commandQueue.Count > 0) {
							logger.Info("_DataReceived: command response, elements in commands in queue: {}",commandQueue.Count);
							bool actualEmvData = emvEvent && data != null && data.Length > 20 && data [10] == 0x02 && data [11] == 0x00;

							DebugWriteLine ("Before queueLock3");
							lock (queueLock) {
								DebugWriteLine ("After queueLock3");

								if (!actualEmvData) {
									logger.Info ("_DataReceived: no emv data, enqueue data to readQueue");
									readQueue.Enqueue (data);
								} else {
									logger.Info ("_DataReceived: emv data, do not add to readQueue");
								}

								if (!isDDResponse) {
									logger.Info ("_DataReceived: dequeue cmd elem");
									commandQueue.Dequeue ();
								} else {
									logger.Info ("_DataReceived: isDD resp, no dequeue of cmd elem");
								}
							}

							if (!actualEmvData) {
								logger.Warn ("_DataReceived: !emvData, return");
								return;
							}
						} else {
							logger.Info("_DataReceived: command response but no commands in queue");
						}
					}
				}

                logger.Info("_DataReceived: data received (after parsers)");

                DebugWriteLine("DataReeiveCallback before");

                if (data != null && data.Length > 0)
                {
                    IDT_Device.sendDataReceiveCallback(deviceType, data, ident);
                    DebugWriteLine("DataReeiveCallback before");

                }

                // Decides whether the frame is an EMV callback. A 'V' frame needs 'a' at index 10
                // and 01 or 02 at 11, shifted to 12 when byte 8 is '3' or '4'. Other frames match
                // 'Ir' at 3 and 4, or 0xB0 at 5. Example: byte 8 equal to '3' gives n = 1, so a
                // frame shorter than 13 bytes does not match.
                if (data.Length > 4)
				{
					if (data [0] == 'V') {
						int n = 0;
						if (data != null && data.Length > 8) 
						{ 
							if( data [8] == '3' || data [8] == '4') {n = 1;}
						}

						if (data.Length < 12 + n) {
							isEMVCallback = false;
						} else if (data [10] == 'a' && ((data [11 + n] == 0x01) || data [11 + n] == 0x02)) {
							isEMVCallback = true;
						}
					} else {
						if (data [3] == 'I' && data [4] == 'r') {
							isEMVCallback = true;
						} else if (data.Length > 5 && data [5] == 0xB0) {
							isEMVCallback = true;
						}
					}
				}
                if (!isEMVCallback)
                {
                    if (data != null)
                    {
                        DebugWriteLine("Pre Value: " + Common.getHexStringFromBytes(data));
                        // The parser receives a copy, so clearing data afterwards leaves temp
                        // intact.
                        Byte[] temp = new Byte[data.Length];

                        // The parser is created lazily on first use and then reused. Its comm is
                        // reassigned to this instance before each call.
                        if (parse == null)
                        {
                            parse = new MilaRex_parse(this);
                        }
                        parse.comm = this;
                        Array.Copy(data, temp, temp.Length);

                        DebugWriteLine("Process Received Data SEND: 10");
                        DebugWriteLine("Temp Value: " + Common.getHexStringFromBytes(temp));
                        DebugWriteLine("Pre Value 2: " + Common.getHexStringFromBytes(data));

                        parse.processReceivedData(deviceType, temp);

                        // When clearArrays is set, the bytes are zeroed after parsing. If data was
                        // never replaced on the way here, the caller's buffer is zeroed too.
                        if (data != null && IDT_Device.clearArrays)
                        {
                            System.Array.Clear(data, 0, data.Length);
                        }
                    }
                } else {
					logger.Info ("_DataReceived: isEMVCallback (after parsers), exit, do nothing");
					return;
				}
			} else {
				logger.Info("_DataReceived: data == null, exit");
			}
		}

	}
}
