/*
 * Starts and cancels card transactions and sends small device commands for a reader: LEDs, buzzer,
 * standby, light sensor, self-check time, token polling, calibration and PIP mode. Each path is
 * chosen from model flags held on the instance. Most methods build a frame with
 * Common.grsiP2Command or a fixed hex string and send it through comm.processCommand. A method
 * leaves the one-byte placeholder array in place when the model is not handled, and the `Length <
 * 2` check then returns RETURN_CODE_UNSUPPORTED_COMMAND. Replies are mostly decoded by one rule:
 * when byte 8 is 51 or 52 the status byte moves from offset 11 to 12, and a nonzero status becomes
 * a RETURN_CODE through Common.getIDGError. Some models are handed to
 * ZALNORIA_Device.SharedController instead, with comm.bypassCheck set just before each hand-off.
 * State on comm ties start and reset together: emvEvent is set when a transaction starts and
 * cleared on reset, which also reads _cancelEMV and clears processingEMV.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GardaTia;

namespace GardaTia
{
    public partial class MilaRex_device
	{
		/// <summary>
		/// Starts a transaction by model. Models in the first branches are delegated or driven
		/// through a separate comm object. NEO2, combined-interface VP3300 and VP8800 build a TLV
		/// payload here, in which tags already in `tags` win over the values derived from amount,
		/// amtOther, exponent and type. The frame is then sent, and the reply is inspected.
		/// </summary>
		public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options, bool isFastEMV = false, int transMode = 0,
			CallBackIP callback = null)
		{
			// Every later step dereferences comm, so a missing link is reported as unsupported
			// rather than failing.
			if (comm == null)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			// Earlier handlers are dropped before the caller's callback is installed, so events
			// from this transaction reach only the new callback.
			comm.clearAllCallbacks();
			comm.transactionCallback = callback;
			if (SECUREMAG || SECUREKEY || SREDKEY2 || UNIMAG || UNIMAG_PRO || BTMAG || UNIPAY)
			{
				comm.bypassCheck = true;
				return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout, _ident);
			}
			if (UNIPAYI_V)
			{
				comm.bypassCheck = true;
				return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
			}
			bool flag = false;
			// Both amounts must lie within 0 to 9999999999.9 and timeout within 0 to 255; the NEO2
			// path sends timeout as a single byte.
			if (amount < 0.0 || amount > 9999999999.9)
			{
				return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
			}
			if (amtOther < 0.0 || amtOther > 9999999999.9)
			{
				return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
			}
			if (timeout < 0 || timeout > 255)
			{
				return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
			}
			bool flag2 = false;
			byte[] ibuf = new byte[1];
			byte[] commands = new byte[1];
			bool flag3 = false;
			comm.setFastEMV(isFastEMV);
			comm.setSetEMV(false, "");
			comm.clearAllCallbacks();
			if (comm != null)
			{
				comm.msrCallback = null;
				comm.msrDecodeErrorCallback = null;
				comm.msrTimeoutCallback = null;
			}
			// On a VP3300 without the combined interface, bit 1 of the ICC reader status selects
			// the EMV start; otherwise the contactless start is used. If the status query fails,
			// execution falls through to the shared send at the end with the placeholder command
			// and ends as unsupported.
			if (VP3300 && !comm.isCombinedInterface)
			{
				byte value = 0;
				comm.bypassCheck = true;
				if (ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref value, _ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					if ((value & 2) == 2)
					{
						comm.bypassCheck = true;
						return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
					}
					comm.bypassCheck = true;
					return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
				}
			}
			else
			{
				if (SPECTRUMPRO || VENDIII || AUGUSTA || UNIPAYI_V)
				{
					comm.bypassCheck = true;
					return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
				}
				if (MINISMARTII)
				{
					// A MINISMARTII using secure-mag routes the transaction through a second comm
					// object. USB is tried first and the audio jack second. When both are absent,
					// the result is unsupported.
					if (comm != null && comm.useSecureMag)
					{
						byte value2 = 0;
						comm.bypassCheck = true;
						RETURN_CODE rETURN_CODE = ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref value2, _ident);
						if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
						{
							if ((value2 & 2) == 2)
							{
								comm.bypassCheck = true;
								return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
							}
							MilaRexComm milaRexComm = Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
							if (milaRexComm == null)
                            {
                                milaRexComm = Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK, "");
							}
							if (milaRexComm == null)
							{
								return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
							}
							// This fixed command goes out on the second comm object with the swipe
							// flags raised beforehand. If the command fails, the flags are lowered
							// again, so that object is not left waiting for a card.
							commands = Common.getByteArray("531A0131");
							byte[] obuf = new byte[0];
							milaRexComm.cardSwiped = true;
							milaRexComm.emvEvent = true;
							// The timeout arrives in seconds and is stored in milliseconds, for
							// example 30 becomes 30000.
							milaRexComm.swipeTimeout = timeout * 1000;
							rETURN_CODE = milaRexComm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
							if (rETURN_CODE != 0)
							{
								milaRexComm.cardSwiped = false;
								milaRexComm.emvEvent = false;
								milaRexComm.pinpadEvent = false;
								milaRexComm.swipeTimeout = timeout * 1000;
								return rETURN_CODE;
							}
							if (milaRexComm != null)
							{
								milaRexComm.burstMode = true;
								milaRexComm.autoPoll = true;
							}
							// A fixed frame is pushed into this comm's EMV parser before the wait
							// starts, and the transaction parameters are stored in instance fields
							// before the background task is created.
							comm.parserEMVCallback(Common.getByteArray("02150049720110000300000200454e0300810b1c02000000b71103"));
							comm.cardSwiped = true;
							comm.emvEvent = true;
							_amount = amount;
							_amtOther = amtOther;
							_exponent = exponent;
							_type = type;
							_timeout = timeout;
							_tags = tags;
							_options = options;
							// waitForInsert runs on the default thread pool, so this method
							// returns success at once without waiting for a card.
							Task.Factory.StartNew(delegate
							{
								waitForInsert(isFastEMV);
							}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
							return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
						}
						return rETURN_CODE;
					}
					comm.bypassCheck = true;
					return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
				}
				if (KIOSKIII || VENDI)
				{
					comm.bypassCheck = true;
					return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, _ident);
				}
				if (NEO2 || (VP3300 && comm.isCombinedInterface))
				{
					comm._timeout = timeout;
					byte b = (byte)timeout;
					b.ToString("X2");
					if (tags == null)
					{
						tags = new byte[0];
					}
					// The caller's tags are parsed into a dictionary keyed by tag hex and filled
					// with defaults only where a key is missing; encodeTags later serialises the
					// merged set.
					Dictionary<string, string> tagDict = Common.processTLVUnencrypted(tags, eosTag: false);
					string value3;
					if (!tagDict.TryGetValue("5F36", out value3))
					{
						tagDict.Add("5F36", exponent.ToString("X2"));
					}
					else
					{
						// A supplied 5F36 replaces the exponent argument and is parsed as a
						// decimal integer string, so "02" gives 2. That value then sets how many
						// fraction digits the amounts below keep.
						exponent = Convert.ToInt32(tagDict["5F36"]);
					}
					tagDict.TryGetValue("FFEE04", out value3);
					if (!tagDict.TryGetValue("DFEF37", out value3))
					{
						tagDict.Add("DFEF37", "07");
					}
					if (!tagDict.TryGetValue("DFEF3C", out value3))
					{
						// The default DFEF3C value depends on comm._allowFallback, differing only
						// in its first byte.
						if (comm._allowFallback)
						{
							tagDict.Add("DFEF3C", "010060");
						}
						else
						{
							tagDict.Add("DFEF3C", "000060");
						}
					}
					// When DFEF37 is not 01, 03, 05 or 07 and DFEF3C starts with "01", the first
					// byte is forced to "00" and the next four hex chars are kept. For example,
					// "010060" becomes "000060".
					if (!(tagDict["DFEF37"].Equals("01") || tagDict["DFEF37"].Equals("03") || tagDict["DFEF37"].Equals("05") || tagDict["DFEF37"].Equals("07")) && tagDict["DFEF3C"].StartsWith("01"))
					{
						string value4 = "00" + tagDict["DFEF3C"].Substring(2, 4);
						tagDict.Remove("DFEF3C");
						tagDict.Add("DFEF3C", value4);
					}
					char[] separator = new char[1] { '.' };
					if (!tagDict.TryGetValue("9F02", out value3))
					{
						// The amount is formatted in the invariant culture so the decimal
						// separator is always '.'. The text is then split into integer digits and
						// fraction digits.
						string[] array = Common.Split(amount.ToString(System.Globalization.CultureInfo.InvariantCulture), separator[0]);
						char[] array2 = new char[0];
						if (array.Length == 2)
						{
							array2 = array[1].ToCharArray();
						}
						// The fraction is padded with zeros to exactly `exponent` digits, and any
						// extra fraction digits are dropped. With exponent 2, "12.5" yields "50"
						// and "12.345" yields "34".
						char[] array3 = new char[exponent];
						char[] array4 = array[0].ToCharArray();
						for (int k = 0; k < exponent; k++)
						{
							array3[k] = '0';
						}
						int num = array3.Length;
						if (array2.Length < num)
						{
							num = array2.Length;
						}
						for (int l = 0; l < num; l++)
						{
							array3[l] = array2[l];
						}
						char[] value5 = new char[12];
						for (int m = 0; m < value5.Length; m++)
						{
							value5[m] = '0';
						}
						int num2 = 0;
						// Integer digits are right-aligned just before the fraction in a 12-char
						// zero field. For amount 12.5 with exponent 2, '1' and '2' land at
						// positions 8 and 9 and "50" at 10 and 11, giving "000000001250".
						for (int n = 12 - array4.Length - array3.Length; num2 < array4.Length; n++)
						{
							value5[n] = array4[num2++];
						}
						num2 = 0;
						for (int num3 = 12 - array3.Length; num2 < array3.Length; num3++)
						{
							value5[num3] = array3[num2++];
						}
						// A zero amount adds no 9F02 tag on this path; the same rule applies to
						// 9F03 below.
						if (amount > 0.0)
						{
							tagDict.Add("9F02", new string(value5));
						}
					}
					if (!tagDict.TryGetValue("9F03", out value3))
					{
						// The other amount goes through the same digit layout as 9F02 above,
						// producing a 12-digit field.
						string[] array5 = Common.Split(amtOther.ToString(System.Globalization.CultureInfo.InvariantCulture), separator[0]);
						char[] array6 = new char[0];
						if (array5.Length == 2)
						{
							array6 = array5[1].ToCharArray();
						}
						char[] array7 = new char[exponent];
						char[] array8 = array5[0].ToCharArray();
						for (int num4 = 0; num4 < exponent; num4++)
						{
							array7[num4] = '0';
						}
						int num5 = array7.Length;
						if (array6.Length < num5)
						{
							num5 = array6.Length;
						}
						for (int num6 = 0; num6 < num5; num6++)
						{
							array7[num6] = array6[num6];
						}
						char[] value6 = new char[12];
						for (int num7 = 0; num7 < value6.Length; num7++)
						{
							value6[num7] = '0';
						}
						int num8 = 0;
						for (int num9 = 12 - array8.Length - array7.Length; num8 < array8.Length; num9++)
						{
							value6[num9] = array8[num8++];
						}
						num8 = 0;
						for (int num10 = 12 - array7.Length; num8 < array7.Length; num10++)
						{
							value6[num10] = array7[num8++];
						}
						if (amtOther > 0.0)
						{
							tagDict.Add("9F03", new string(value6));
						}
					}
					if (!tagDict.TryGetValue("9C", out value3))
					{
						tagDict.Add("9C", type.ToString("X2"));
					}
					// The payload is one timeout byte in hex followed by the encoded tag set.
					commands = Common.grsiP2Command(2, 64, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(tagDict))));
				}
				else if (VP8800)
				{
					// Without options, the default array is {7,0,0,0}. transMode 1 or 2 overwrites
					// options[0] with 12 or 20, which also changes an array passed in by the
					// caller. The options must be exactly 4 bytes.
					if (options == null)
					{
						options = new byte[4] { 7, 0, 0, 0 };
					}
					if (transMode == 1)
					{
						options[0] = 12;
					}
					if (transMode == 2)
					{
						options[0] = 20;
					}
					if (options.Length != 4)
					{
						return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
					}
					// When options[3] is 1, flag2 is set. That skips the burst/poll changes below
					// and stops emvEvent from being set on return. It also makes a failed send
					// return its code unchanged.
					if (options[3] == 1)
					{
						flag2 = true;
					}
					comm._timeout = timeout;
					bool allowFallback = comm._allowFallback;
					byte b2 = (byte)(timeout + 1);
					b2.ToString("X4");
					uint dataLength = Common.getDataLength(timeout + 1);
					if (tags == null)
					{
						tags = new byte[0];
					}
					Dictionary<string, string> tagDict2 = Common.processTLVUnencrypted(tags, eosTag: false);
					string value7;
					if (!tagDict2.TryGetValue("5F36", out value7))
					{
						tagDict2.Add("5F36", exponent.ToString("X2"));
					}
					else
					{
						exponent = Convert.ToInt32(tagDict2["5F36"]);
					}
					tagDict2.TryGetValue("FFEE04", out value7);
					tagDict2.TryGetValue("DFEF72", out value7);
					if (!tagDict2.TryGetValue("9F02", out value7))
					{
						// Here the amount is scaled and rounded instead of being split into
						// digits. For 12.5 with exponent 2, 1250 becomes "000000001250". Unlike
						// the NEO2 path, 9F02 is added even for a zero amount.
						long value8 = (long)Math.Round(amount * Math.Pow(10.0, exponent));
						tagDict2.Add("9F02", value8.ToString("D12"));
					}
					if (!tagDict2.TryGetValue("9F03", out value7) && amtOther > 0.0)
					{
						long value9 = (long)Math.Round(amtOther * Math.Pow(10.0, exponent));
						tagDict2.Add("9F03", value9.ToString("D12"));
					}
					if (!tagDict2.TryGetValue("9C", out value7))
					{
						tagDict2.Add("9C", type.ToString("X2"));
					}
					if (!flag2)
					{
						if (comm != null)
						{
							// Burst mode is switched off and poll mode is set to 1 before this
							// start command is sent.
							if (comm.burstMode)
							{
								device_setBurstMode(0);
							}
							if (comm.autoPoll)
							{
								comm.bypassCheck = true;
								ZALNORIA_Device.SharedController.device_setPollMode(1, _ident);
							}
						}
						flag = true;
						flag = true;
					}
					// Unlike the NEO2 frame, the timeout here is sent as two bytes (X4), followed
					// by the 4 option bytes and then the tags.
					commands = Common.grsiP2Command(2, 5, Common.getByteArray(timeout.ToString("X4") + Common.getHexStringFromBytes(options) + Common.getHexStringFromBytes(Common.encodeTags(tagDict2))));
				}
			}
			RETURN_CODE rETURN_CODE2 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			flag = true;
			// Models that matched no branch, or that left commands as the placeholder, end here as
			// unsupported.
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE2 = comm.processCommand(commands, ref ibuf, flag3, 500, flag);
			// A reply longer than 100 bytes is treated as transaction data and parsed on this
			// thread before success is returned.
			if (ibuf != null && ibuf.Length > 100)
			{
				if (comm != null)
				{
					comm.emvEvent = true;
					comm.parse.processReceivedData(comm.getDeviceType(), ibuf);
				}
				return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			}
			// flag is set true just above, so this branch is taken whenever the send succeeds with
			// a null or empty reply.
			if (rETURN_CODE2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS && flag && (ibuf == null || ibuf.Length == 0))
			{
				if (comm != null && !flag2)
				{
					comm.emvEvent = true;
				}
				return rETURN_CODE2;
			}
			// No data from the device counts as success for a start, since results may arrive
			// later through events.
			if (rETURN_CODE2 == RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE)
			{
				rETURN_CODE2 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			}
			int num11 = 0;
			if (ibuf != null && ibuf.Length > 8 && (ibuf[8] == 51 || ibuf[8] == 52))
			{
				num11 = 1;
			}
			// Status values 0 and 99 are both accepted; any other status byte is mapped to an
			// error.
			if (ibuf != null && ibuf.Length > 11 + num11 && ibuf[11 + num11] != 0 && ibuf[11 + num11] != 99)
			{
				return Common.getIDGError(ibuf[9], ibuf[11 + num11]);
			}
			if (flag2 && rETURN_CODE2 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				return rETURN_CODE2;
			}
			if (comm != null && !flag2)
			{
				comm.emvEvent = true;
			}
			return rETURN_CODE2;
		}

		/// <summary>
		/// Asks a PIP device for its mode and writes byte 14 of the reply into `mode`. The status
		/// byte is read at fixed offset 11, without the 51/52 shift.
		/// </summary>
		public RETURN_CODE device_getPIPMode(ref int mode)
		{
			byte[] commands = new byte[1];
			// The caller's mode is placed in obuf, but processCommand replaces obuf with the reply
			// through the ref.
			byte[] obuf = new byte[1] { (byte) mode };
			bool flag = false;
			if (PIP)
			{
				commands = Common.grsiP2Command(209, 49);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: false, 2000);
			if (obuf != null && obuf.Length > 11 && obuf[11] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11]);
			}
			if (obuf != null && obuf.Length > 14)
			{
				mode = obuf[14];
			}
			return rETURN_CODE;
		}

		/// <summary>
		/// Sends `delta` as the one-byte payload on a VP8800 only, allowing 20 seconds for the
		/// reply.
		/// </summary>
		public RETURN_CODE device_calibrateParameters(byte delta)
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1] { delta };
			bool flag = false;
			if (VP8800)
			{
				commands = Common.grsiP2Command(134, 1, obuf);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: false, 20000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		/// <summary>
		/// Sends a fixed, payload-free command to a NEO2 and returns the mapped status; the LED,
		/// buzzer and light-sensor methods below follow the same send-and-check pattern with other
		/// command bytes.
		/// </summary>
		public RETURN_CODE device_disBlueLED()
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			if (NEO2)
			{
				commands = Common.grsiP2Command(240, 246);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		/// <summary>
		/// Passes dataCmd through unchanged as the payload; its contents are not checked here.
		/// </summary>
		public RETURN_CODE device_enaBlueLED(byte[] dataCmd)
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			if (NEO2)
			{
				commands = Common.grsiP2Command(240, 247, dataCmd);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_onYellowLED()
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			if (NEO2)
			{
				commands = Common.grsiP2Command(240, 251);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_offYellowLED()
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			if (NEO2)
			{
				commands = Common.grsiP2Command(240, 250);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_buzzerOnOff()
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			if (NEO2)
			{
				commands = Common.grsiP2Command(240, 254);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_enterStandbyMode()
		{
			byte[] commands = new byte[1];
			// The two zero bytes form the command payload; after the send the same variable holds
			// the reply.
			byte[] obuf = new byte[2];
			if (NEO2)
			{
				commands = Common.grsiP2Command(240, 3, obuf);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			// After a successful standby command, the connection path is recorded as true in the
			// shared StandbyDictionary, with an empty path stored as "SERIAL". The old key is
			// removed first because Dictionary.Add throws on a duplicate.
			string pATH = comm.PATH;
			if (pATH != null && rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				if (pATH.Length == 0)
				{
					pATH = "SERIAL";
				}
				lock (ZALNORIA_Device.StandbyDictionary)
				{
					if (ZALNORIA_Device.StandbyDictionary == null)
					{
						ZALNORIA_Device.StandbyDictionary = new Dictionary<string, bool>();
					}
					if (ZALNORIA_Device.StandbyDictionary.ContainsKey(pATH))
					{
						ZALNORIA_Device.StandbyDictionary.Remove(pATH);
					}
					ZALNORIA_Device.StandbyDictionary.Add(pATH, value: true);
				}
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_getLightSensorVal(ref ushort lightVal)
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			if (NEO2)
			{
				commands = Common.grsiP2Command(131, 80);
			}
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			if (obuf != null && obuf.Length > 15)
			{
				// The reading is little-endian: byte 14 is the low byte and byte 15 the high byte.
				// For example, 0x34 and 0x12 give 0x1234 = 4660.
				lightVal = (ushort)(obuf[15] * 256 + obuf[14]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_setSelfCheckTime(byte hours, byte minutes)
		{
			// Refreshes the shared USB device count from Profile before the command is built.
			if (Profile.usbDevices != null)
			{
				ZALNORIA_Device.usbDeviceCount = Profile.usbDevices.Length;
			}
			// Bytes cannot be negative, so only the upper limits of 23 hours and 59 minutes can
			// reject input.
			if (hours < 0 || hours > 23)
			{
				return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
			}
			if (minutes < 0 || minutes > 59)
			{
				return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
			}
			bool isSecure = comm.isSecure;
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			// The time is sent in BCD, so 23:05 becomes the bytes 0x23 and 0x05.
			byte[] cdata = new byte[2]
			{
				Common.DecToBcd(hours),
				Common.DecToBcd(minutes)
			};
			commands = Common.grsiP2Command(37, 7, cdata);
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: false, 2000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_clearWhiteList()
		{
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			commands = Common.grsiP2Command(145, 17);
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				// This error mapping also passes the byte just before the status byte.
				return Common.getIDGError(obuf[9], obuf[11 + num], obuf[10 + num]);
			}
			return rETURN_CODE;
		}

		public RETURN_CODE device_getSelfCheckTime(ref byte hours, ref byte minutes)
		{
			bool isSecure = comm.isSecure;
			byte[] commands = new byte[1];
			byte[] obuf = new byte[1];
			commands = Common.grsiP2Command(37, 7);
			RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, 3000);
			// Any send failure is returned before the reply is read, and a null reply is reported
			// as no data.
			if (rETURN_CODE != 0)
			{
				return rETURN_CODE;
			}
			if (obuf == null)
			{
				return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
			}
			int num = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num && obuf[11 + num] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num]);
			}
			// Hours and minutes are decoded from BCD bytes 14 and 15, but only when the reply
			// exceeds 16 bytes; otherwise the ref values keep what the caller passed in.
			if (obuf != null && obuf.Length > 16)
			{
				hours = Common.BcdToDec(obuf[14]);
				minutes = Common.BcdToDec(obuf[15]);
			}
			return rETURN_CODE;
		}

		/// <summary>
		/// Polls for a token for `seconds` seconds on KIOSKIII, VENDIII, VENDI or NEO2, returning
		/// the card byte and the serial number from the reply.
		/// </summary>
		public RETURN_CODE device_pollForToken(byte seconds, ref byte card, ref byte[] serialNumber)
		{
			// Zero seconds is rejected; a nonzero value is sent as the first of two payload bytes.
			if (seconds == 0)
			{
				return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
			}
			byte[] obuf = new byte[1];
			byte[] commands = new byte[1];
			if (KIOSKIII || VENDIII || VENDI || NEO2)
			{
				commands = Common.grsiP2Command((byte)44, (byte)2, new byte[2]
					{
						seconds,
						0
					});
			}
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			Common.pause(200);
			// The wait allows five seconds beyond the poll window, so 10 seconds gives 15000 ms.
			int num = (seconds + 5) * 1000;
			RETURN_CODE rETURN_CODE = comm.processCommand(commands, ref obuf, wrapNGA: true, num);
			if (rETURN_CODE != 0)
			{
				return rETURN_CODE;
			}
			int num2 = 0;
			if (obuf != null && obuf.Length > 8)
			{
				if (obuf[8] == 51 || obuf[8] == 52)
				{
					num2 = 1;
				}
			}
			if (obuf != null && obuf.Length > 11 + num2 && obuf[11 + num2] != 0)
			{
				return Common.getIDGError(obuf[9], obuf[11 + num2]);
			}
			card = obuf[14];
			if (obuf.Length > 17)
			{
				// Byte 13 holds a length that includes the card byte at 14. For example, 5 yields
				// a 4-byte serial copied from offsets 15 to 18.
				serialNumber = new byte[obuf[13] - 1];
				Array.Copy(obuf, 15, serialNumber, 0, obuf[13] - 1);
			}
			return rETURN_CODE;
		}

		/// <summary>
		/// Sends a model-specific cancel command and returns success whatever the device answers,
		/// as long as a command exists for the model.
		/// </summary>
		public RETURN_CODE device_cancelTransactionInCallback()
		{
			byte[] ibuf = new byte[1];
			byte[] commands = new byte[1];
			if (MINISMARTII || AUGUSTA)
			{
				commands = Common.getByteArray("724606");
			}
			else if (SPECTRUMPRO)
			{
				commands = Common.getByteArray("7246060000");
			}
			else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || KIOSKIII || VENDIII || VENDI)
			{
				commands = Common.grsiP2Command(5, 1);
			}
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			Common.pause(200);
			comm.processCommand(commands, ref ibuf, wrapNGA: true, 3000);
			return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
		}

		public RETURN_CODE device_resetTransaction()
		{
			// Queued commands are dropped first so that nothing pending is sent after the cancel.
			comm.clearCommandQueue();
			if (SECUREMAG || SECUREKEY || SREDKEY2)
			{
				comm.bypassCheck = true;
				return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe(_ident);
			}
			if (VENDIII)
			{
				comm.bypassCheck = true;
				return ZALNORIA_Device.SharedController.ctls_cancelTransaction(_ident);
			}
			Profile.DebugWriteLine(_ident, "device_resetTransaction 1");
			// emvEvent is cleared before any model-specific cancel is sent.
			if (comm != null && comm.emvEvent)
			{
				comm.emvEvent = false;
			}
			Profile.DebugWriteLine(_ident, "device_resetTransaction 2");
			Profile.DebugWriteLine(_ident, "device_resetTransaction 3");
			if (UNIMAG || UNIMAG_PRO || UNIPAY)
			{
				comm.bypassCheck = true;
				return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe(_ident);
			}
			byte[] ibuf = new byte[1];
			byte[] commands = new byte[1];
			if (AUGUSTA || MINISMARTII)
			{
				commands = Common.getByteArray("724606");
			}
			else if (SPECTRUMPRO)
			{
				commands = Common.getByteArray("7246060000");
			}
			else if (CM100)
			{
				// CM100 gets a preliminary command, whose reply is discarded, before its own
				// cancel command is built.
				byte[] ibuf2 = null;
				comm.processCommand(Common.getByteArray("7E0201"), ref ibuf2, wrapNGA: true, 3000);
				commands = Common.getByteArray("781600");
			}
			else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || KIOSKIII || VENDIII || VENDI)
			{
				commands = Common.grsiP2Command(5, 1, new byte[1] { 1 });
			}
			if (commands.Length < 2)
			{
				return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
			}
			Profile.DebugWriteLine(_ident, "device_resetTransaction 4");
			Common.pause(200);
			RETURN_CODE rETURN_CODE = comm.processCommand(commands, ref ibuf, wrapNGA: true, 3000);
			Profile.DebugWriteLine(_ident, "device_resetTransaction 5");
			// As in the start method, no data in response to a cancel counts as success.
			if (rETURN_CODE == RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE)
			{
				rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			}
			Profile.DebugWriteLine(_ident, "device_resetTransaction 6");
			if (rETURN_CODE != 0)
			{
				return rETURN_CODE;
			}
			Profile.DebugWriteLine(_ident, "device_resetTransaction 7");
			if (AUGUSTA || MINISMARTII || SPECTRUMPRO || CM100)
			{
				// For these models, a reply whose first byte is not 6 is decoded as an error. With
				// a first byte of 21 and a length of 3, 6 or 7, bytes 1 and 2 form the code
				// big-endian: 21,0x01,0x02 gives 258.
				if (ibuf != null && ibuf.Length != 0 && ibuf[0] != 6)
				{
					if (ibuf.Length == 3 || ibuf.Length == 6 || ibuf.Length == 7)
					{
						if (ibuf[0] == 21)
						{
							return (RETURN_CODE)((ibuf[1] << 8) + ibuf[2]);
						}
					}
					// A two-byte reply starting with 21 maps to 47872 plus the second byte; for
					// example 0x05 gives 0xBB05. Any other non-6 reply calls cancelKIII and
					// returns invalid parameter.
					if (ibuf.Length == 2 && ibuf[0] == 21)
					{
						return (RETURN_CODE)(47872 + ibuf[1]);
					}
					Profile.DebugWriteLine(_ident, "device_resetTransaction 8");
					Common.pause(200);
					ZALNORIA_Device.cancelKIII();
					return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
				}
				ZALNORIA_Device.cancelKIII();
			}
			if (AUGUSTA)
			{
				// An AUGUSTA ICC LED left on is switched off and its recorded status reset to 0.
				if (comm._ledStatus > 0)
				{
					Common.pause(200);
					Profile.DebugWriteLine(_ident, "device_resetTransaction 9");
					device_controlLED_ICC(0, 0);
					comm._ledStatus = 0;
				}
			}
			else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || VENDIII || VENDI)
			{
				int num = 0;
				if (ibuf != null && ibuf.Length > 8)
				{
					if (ibuf[8] == 51 || ibuf[8] == 52)
					{
						num = 1;
					}
				}
				if (ibuf != null && ibuf.Length > 11 + num && ibuf[11 + num] != 0)
				{
					Common.pause(200);
					return Common.getIDGError(ibuf[9], ibuf[11 + num]);
				}
			}
			Profile.DebugWriteLine(_ident, "emv_cancelTransaction 10");
			// The TransactionCancelled callback is sent unless comm._cancelEMV is set. The flag is
			// cleared right after either way, so it covers one reset only.
			if (!comm._cancelEMV)
			{
				ZALNORIA_Device.sendCallback(DeviceState.TransactionCancelled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, _ident);
			}
			comm._cancelEMV = false;
			Profile.DebugWriteLine(_ident, "emv_cancelTransaction 11");
			if (comm != null)
			{
				comm.processingEMV = false;
			}
			Profile.DebugWriteLine(_ident, "emv_cancelTransaction 12");
			Common.pause(200);
			return rETURN_CODE;
		}
    }
}
