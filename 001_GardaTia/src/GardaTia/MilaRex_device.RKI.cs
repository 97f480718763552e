/*
 * Handles transaction cancellation, certificate export and remote key injection (RKI) for a reader
 * device, choosing per protocol between vendor commands sent with device_sendVivoCommandP2_ext
 * (IDG) and command strings built by RKIUtility.RKIUtil and sent through comm.processCommand or
 * device_sendDataCommand_ext (NGA and others). Replies are byte arrays: a first byte of 0x06 is
 * taken as acknowledgement, and 0x15 marks a refusal that carries an error code. Payloads are cut
 * out using two-byte length fields, little-endian in some layouts and big-endian in others.
 * RKI_SetKeysPKI and RKI_KeyVerification relay host key material and nonces, and return device
 * values as hex strings plus readable logs. device_startRKI_Symmetric reads the serial number,
 * hands it to a web API object, reports progress through IDT_Device.sendRKICallback, and sets
 * comm.rkiUpdate flags that it clears again before returning.
 */
using Newtonsoft.Json.Linq;
using RKIWeb;
using System;

namespace GardaTia
{
    public partial class MilaRex_device
    {
        /// <summary>
        /// Static, so one pending firmware update and one pending manifest script are shared by all
        /// MilaRex_device instances in the process.
        /// </summary>
        public static XamarinUpdate nextUpdate = null;
        public static XamarinManifestUpdate nextScript = null;
        /// <summary>
        /// Static lock object, shared by all instances rather than held one per device.
        /// </summary>
        private static Object rebootLock = new Object();

        /// <summary>
        /// Static transaction parameters shared across instances; until assigned they mean no file
        /// name, no file, zero amounts and zero type, exponent and timeout.
        /// </summary>
        private static string _fileName = "";
        private static byte[] _file = null;
        private static double _amount = 0;
        private static double _amtOther = 0;
        private static int _exponent = 0;
        private static int _type = 0;
        private static int _timeout = 0;
        private static byte[] _tags = null;
        private static byte[] _options = null;

        public partial class XamarinUpdate
        {
            /// <summary>
            /// Groups one firmware image with its type, its current update stage and the last
            /// return code, so a pending update can be passed around as one object.
            /// </summary>
            public FIRMWARE_TYPE type;
            public byte[] file;
            public FW_STAGE stage;
            public RETURN_CODE error;
        }

        #region start RKI flow
        /// <summary>
        /// device_cancelTransaction is called to cancel transaction
        /// </summary>
        public RETURN_CODE device_cancelTransaction()
        {
            // Any exception thrown inside the flow is swallowed, and the method then returns
            // rT_EMV_CANCEL_FAIL from after the catch.
            try
            {
                // Queued commands are dropped before any cancel command is sent, so the cancel is
                // not processed after them.
                this.comm.clearCommandQueue();

                // Magnetic-stripe families end here. bypassCheck is set and the swipe-cancel
                // result is returned directly, so none of the later LED, callback or status-reset
                // steps run for them.
                if (SECUREMAG || SECUREKEY || SREDKEY2)
                {
                    comm.bypassCheck = true;
                    return IDT_Device.SharedController.msr_cancelMSRSwipe(_ident);
                }
                else if (VENDIII)
                {
                    // VENDIII is handled here with a contactless cancel and returns at once,
                    // before reaching the later device checks.
                    comm.bypassCheck = true;
                    return IDT_Device.SharedController.ctls_cancelTransaction(_ident);
                }

                Profile.DebugWriteLine(_ident, "device_cancelTransaction 1", 0);
                // Clears comm.emvEvent so the channel stops reporting an EMV event once the cancel
                // has started.
                if (comm != null && comm.emvEvent)
                {
                    comm.emvEvent = false;
                }
                Profile.DebugWriteLine(_ident, "device_cancelTransaction 2", 0);

                Profile.DebugWriteLine(_ident, "device_cancelTransaction 3", 0);

                // These families also return straight from the swipe cancel with bypassCheck set,
                // skipping the clean-up below.
                if (UNIMAG || UNIMAG_PRO || UNIPAY)
                {
                    comm.bypassCheck = true;
                    return IDT_Device.SharedController.msr_cancelMSRSwipe(_ident);
                }

                // cmd starts as a one-byte placeholder. If no device branch below replaces it, the
                // length check returns rT_ILLEGAL_ARGUMENT and nothing is sent.
                Byte[] cmd = new byte[1];
                Byte[] rsp = new byte[1];
                RETURN_CODE rt;
                if (this.AUGUSTA || this.MINISMARTII)
                {
                    cmd = Common.getByteArray("724606");
                }
                else if (this.SPECTRUMPRO)
                {
                    // SPECTRUMPRO uses the same cancel bytes as AUGUSTA and MINISMARTII, followed
                    // by two extra zero bytes.
                    cmd = Common.getByteArray("7246060000");
                }
                else if (this.CM100)
                {
                    byte[] readIm = null;
                    // CM100 first sends a separate command with a 3 s timeout, and ignores both
                    // its result and its reply before building its own cancel command.
                    comm.processCommand(Common.getByteArray("7E0201"), ref readIm, true, 3000);
                    cmd = Common.getByteArray("781600");
                }
                else if (this.VP8800 || this.VP3300 || this.NEO2 || this.UNIPAYI_V || this.KIOSKIII || this.VENDIII || this.VENDI)
                {
                    // The IDG families build their cancel through Common.grsiP2Command rather than
                    // from a fixed hex string.
                    cmd = Common.grsiP2Command(5, 1);
                }

                if (cmd.Length < 2)
                    return errorCodeSDK.rT_ILLEGAL_ARGUMENT;

                Profile.DebugWriteLine(_ident, "device_cancelTransaction 4", 0);
                // Waits 200 ms before sending the cancel. The same pause is repeated at several
                // later steps between device interactions.
                Common.pause(200);
                rt = comm.processCommand(cmd, ref rsp, true, 3000);
                Profile.DebugWriteLine(_ident, "device_cancelTransaction 5", 0);
                // An invalid-command reply is turned into success. A device that rejects the
                // cancel command therefore still goes through the clean-up and callback below.
                if (rt == errorCodeSDK.rT_ERR_INVALID_COMMAND)  
                {
                    rt = errorCodeSDK.rT_SUCCESS;
                }
                Profile.DebugWriteLine(_ident, "device_cancelTransaction 6", 0);

                // Any other code that is not RETURN_CODE_DO_SUCCESS is returned here, so no cancel
                // callback is sent and the SDK status is not reset.
                if (RETURN_CODE.RETURN_CODE_DO_SUCCESS != rt)
                {
                    return rt;
                }

                Profile.DebugWriteLine(_ident, "device_cancelTransaction 7", 0);

                if (AUGUSTA || MINISMARTII || SPECTRUMPRO || CM100)
                {
                    // For these families a reply that starts with 0x06 is an acknowledgement. A
                    // non-empty reply that starts with anything else is treated as a refusal.
                    if (rsp != null && rsp.Length != 0 && rsp[0] != '\x06')
                    {
                        // A 0x15 reply of 3, 6 or 7 bytes carries a big-endian code in bytes 1 and
                        // 2. For example, 15 01 02 gives (0x01 << 8) + 0x02 = 0x0102.
                        if ((rsp.Length == 3 || rsp.Length == 6 || rsp.Length == 7) && rsp[0] == 0x15)
                        {
                            return (RETURN_CODE)(((int)rsp[1] << 8) + ((int)rsp[2]));
                        }
                        else if (rsp.Length == 2 && rsp[0] == 0x15)
                        {
                            // A two-byte 0x15 reply holds only one code byte, which is placed in
                            // the 0xBB00 range. For example, 15 0A gives 0xBB0A.
                            return (RETURN_CODE)(0xBB00 + rsp[1]);
                        }
                        Profile.DebugWriteLine(_ident, "emv_cancelTransaction 8", 0);

                        Common.pause(200);

                        // cancelKIII runs on this unrecognised-refusal path as well as on the
                        // acknowledged path just below.
                        IDT_Device.cancelKIII();
                        return errorCodeSDK.rT_EMV_CANCEL_FAIL;
                    }

                    IDT_Device.cancelKIII();
                }

                if (this.AUGUSTA)
                {
                    // The ICC LED is switched off only if comm._ledStatus records it as on, and
                    // the status is then set back to zero to match.
                    if (comm._ledStatus > 0)
                    {
                        Common.pause(200);
                        Profile.DebugWriteLine(_ident, "emv_cancelTransaction 9", 0);
                        device_controlLED_ICC(0, 0);
                        comm._ledStatus = 0;
                    }
                }
                else if (this.VP8800 || this.VP3300 || this.NEO2 || UNIPAYI_V || this.VENDIII || this.VENDI)
                {
                    //Parse response data, if the response command has failed, return the following exception code.
                    int cmdNameOffset = 0;
                    // In IDG replies, a byte 8 of 0x33 or 0x34 moves the status byte one place
                    // further on, from index 11 to index 12.
                    if (rsp != null && rsp.Length > 8)
                    {
                        if (rsp[8] == 0x33 || rsp[8] == 0x34)
                        {
                            cmdNameOffset = 1;
                        }
                    }

                    // A non-zero status byte is turned into an error through Common.getIDGError,
                    // using byte 9 and the status byte. For example, if rsp[8] is 0x33, the status
                    // is read from rsp[12].
                    if (rsp != null && rsp.Length > 11 + cmdNameOffset && rsp[11 + cmdNameOffset] != 0)
                    {
                        Common.pause(200);
                        return Common.getIDGError(rsp[9], rsp[11 + cmdNameOffset], 0x00);
                    }
                }
                
                Profile.DebugWriteLine(_ident, "emv_cancelTransaction 10", 0);
                // The TransactionCancelled callback is sent only when comm._cancelEMV is false.
                // The flag is then cleared, so the next cancel starts from false.
                if (!comm._cancelEMV)
                {
                    IDT_Device.sendCallback(DeviceState.TransactionCancelled, null, null, null, errorCodeSDK.rT_SUCCESS, _ident, false, (IDT_DEVICE_Types)(-1));
                }
                comm._cancelEMV = false;
                Profile.DebugWriteLine(_ident, "emv_cancelTransaction 11", 0);
                if (comm != null)
                {
                    // Resets the SDK status on comm after a cancel that reached this point.
                    comm.resetSDKStatus();
                }

                Profile.DebugWriteLine(_ident, "emv_cancelTransaction 12", 0);
                Common.pause(200);
                // rt here is the device's success code, or an invalid-command reply that was
                // mapped to rT_SUCCESS above.
                return rt;
            }
            catch { }

            return errorCodeSDK.rT_EMV_CANCEL_FAIL;
        }

        /// <summary>
        /// Exports the device certificate into certCSK. For protocols other than IDG, it builds a
        /// command with RKIUtil, using 76/32 for SPECTRUM_PRO and 75/35 otherwise, and reads a
        /// length-prefixed certificate from an acknowledged reply. For IDG protocols it returns the
        /// 92/00 vendor-command reply directly as certCSK.
        /// </summary>
        public RETURN_CODE GetDeviceCert(ref Byte[] certCSK)
        {
            Byte[] res = new Byte[1];
            Byte[] serialNo = null;

            int timeout = 30000;
            RETURN_CODE rt;

            // Both IDG variants take the vendor-command path in the else branch. Every other
            // protocol uses the command-string path.
            if (comm.getDeviceProtocol() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && comm.getDeviceProtocol() != DEVICE_PROTOCOL_Types.PROTOCOL_SPEC3_IDG)
            {
                rt = errorCodeSDK.rT_CMD_IS_NOT_AVAILABLE;

                Byte[] rspRaw = new Byte[1];
                Byte[] res1 = new Byte[1];
                Byte[] cmd = new Byte[1];
                RKIUtility.RKIUtil tt = new RKIUtility.RKIUtil();
                string tempstring = "";
                string[] cmdParametersText = { };

                //default uses 75 35 to call export cert
                string IntializationCmd = "0x75";
                string expCertCmdCode = "0x35";
                //SPECTRUMPRO use 76 32 to call export cert
                if (IDT_Device.getDeviceType(null) == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    IntializationCmd = "0x76";
                    expCertCmdCode = "0x32";
                }

                //L100 use 75 35 to call export cert
                else if (L100 || L80)
                {
                    // L100 and L80 keep the default command pair 75/35.
                    IntializationCmd = "0x75";
                    expCertCmdCode = "0x35";
                }

                tt.createCommandString(cmdParametersText, IntializationCmd, expCertCmdCode, ref tempstring);
                cmd = Common.getByteArray(tempstring);

                // This path uses a fixed 10 s timeout. The 30 s timeout variable is used only by
                // the IDG branch.
                rt = comm.processCommand(cmd, ref res1, true, 10000);
                if (rt != errorCodeSDK.rT_SUCCESS)
                {
                    return rt;
                }

                // The reply must start with 0x06 and be at least two bytes long. Otherwise a 0x15
                // reply of 3, 6 or 7 bytes gives its bytes 1–2 as the code, and any other shape
                // gives RETURN_CODE_ERR_CMD_RESPONSE.
                if (res1[0] != '\x06' || res1.Length < 2)
                {
                    rt = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    if ((res1.Length == 3 || res1.Length == 6 || res1.Length == 7)
                            && res1[0] == 0x15)
                    {
                        rt = (RETURN_CODE)(((int)res1[1] << 8) + ((int)res1[2]));
                    }
                    return rt;
                }
                // The certificate length is little-endian in bytes 4–5, and the data starts at
                // byte 6. For example, bytes 20 03 give 0x20 + 3 * 256 = 800 bytes, copied from
                // offset 6.
                certCSK = new byte[(int)res1[4] + ((int)res1[5]) * 256];
                Array.Copy(res1, 6, certCSK, 0, certCSK.Length);
            }
            else
            {
                // Sends vendor command 92/00 with a null data argument and a 30 s timeout. The
                // reply array becomes certCSK as it stands.
                rt = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], serialNo, ref certCSK, timeout, false);

            }
            return rt;
        }

        /// <summary>
        /// Exports the signing certificate into certCSK and, where the reply holds one, the second
        /// certificate into certCEK. NGA devices use a built command string. Every other protocol
        /// uses vendor command 92/00, with a retry and size-based parsing of the reply.
        /// </summary>
        public RETURN_CODE GetDeviceCert2(ref Byte[] certCSK, ref Byte[] certCEK, int timeout = 30000)
        {
            Byte[] serialNo = null;

            RETURN_CODE rt = errorCodeSDK.rT_DEVICE_SELECTION_ERROR;

            Byte[] res = new Byte[1];

            // type 1 selects the NGA command path. For other protocols the caller's timeout is
            // kept only for UNIMAG and SECUREMAG devices and is otherwise forced to 10 s.
            DEVICE_PROTOCOL_Types protocol = comm.getDeviceProtocol();
            IDT_DEVICE_Types deviceType = comm.getDeviceType();
            int type = 0;
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                type = 1;
            else if (deviceType != IDT_DEVICE_Types.IDT_DEVICE_UNIMAG && deviceType != IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG)
                timeout = 10000;

            switch (type)
            {
                case 0:
                    // The first attempt sends a null data argument. If it fails, it is retried
                    // once with a one-byte zero array as data.
                    rt = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], serialNo, ref res, timeout, false);
                    if (rt != errorCodeSDK.rT_SUCCESS)
                    {
                        byte[] tmpSerial = new byte[1];
                        rt= device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], tmpSerial, ref res, timeout, false);
                    }
                    if (rt == errorCodeSDK.rT_SUCCESS)
                    {
                        // By default certCSK is a full copy of the reply. The two checks below
                        // replace it when the reply has a recognised layout.
                        string output = Common.getHexStringFromBytes(res).ToUpper();
                        int length = res.Length;

                        certCSK = new byte[(int)length];

                        Array.Copy(res, 0, certCSK, 0, res.Length);

                        // If the hex dump contains this fixed marker sequence, the reply is read
                        // as framed: a little-endian length in bytes 4–5, with the certificate
                        // from byte 6.
                        if (output.Contains("066746F4D6020000"))
                        {
                            certCSK = new byte[(int)res[4] + ((int)res[5]) * 256];

                            Array.Copy(res, 6, certCSK, 0, certCSK.Length);
                        }
                        else if (length > 1020)
                        {
                            // Replies over 1020 bytes without the marker hold two blocks with
                            // big-endian lengths. For example, a reply starting 03 20 gives 0x03 *
                            // 256 + 0x20 = 800 bytes of CSK at bytes 2–801, then a CEK length at
                            // bytes 802–803 and CEK data from byte 804.
                            String res_str = Common.getHexStringFromBytes(res);
                            int reslength = res.Length;
                            certCSK = new byte[(int)res[1] + ((int)res[0]) * 256];
                            int csklength = certCSK.Length;
                            Array.Copy(res, 2, certCSK, 0, certCSK.Length);

                            String certCSK_str = Common.getHexStringFromBytes(certCSK);


                            int offset = csklength + 2;

                            // The CEK is parsed only when bytes remain past the CSK block.
                            // Otherwise certCEK keeps the caller's value.
                            if (reslength > offset)
                            {
                                string len1 = res[offset].ToString();
                                string len2 = res[(offset + 1)].ToString();

                                certCEK = new byte[(int)res[offset + 1] +
                                     ((int)res[offset]) * 256];
                                Array.Copy(res, offset + 2, certCEK, 0, certCEK.Length);
                                String certCEK_str = Common.getHexStringFromBytes(certCEK);
                            }
                        }
                    }
                    break;
                // NGA path. rt starts as rT_CMD_IS_NOT_AVAILABLE and is overwritten by the command
                // result.
                case 1:
                    rt = errorCodeSDK.rT_CMD_IS_NOT_AVAILABLE;
                    Byte[] rspRaw = new Byte[1];
                    Byte[] res1 = new Byte[1];
                    Byte[] cmd = new Byte[1];
                    RKIUtility.RKIUtil tt = new RKIUtility.RKIUtil();
                    string tempstring = "";
                    string[] cmdParametersText = { };

                    //L100 use 75 35 to call export cert
                    string IntializationCmd = "0x75";
                    string expCertCmdCode = "0x35";
                    // SPECTRUMPRO uses 76/32, and L100/L80 keep 75/35. Both switch to a 10 s
                    // timeout, while other NGA devices use 75/35 with the caller's timeout.
                    if (SPECTRUMPRO)
                    {
                        IntializationCmd = "0x76";
                        expCertCmdCode = "0x32";
                        timeout = 10000;
                    }

                    if (L100 || L80)
                    {
                        IntializationCmd = "0x75";
                        expCertCmdCode = "0x35";
                        timeout = 10000;
                    }

                    tt.createCommandString(cmdParametersText, IntializationCmd, expCertCmdCode, ref tempstring);
                    cmd = Common.getByteArray(tempstring);

                    rt = comm.processCommand(cmd, ref res1, true, timeout, false);
                    if (rt != errorCodeSDK.rT_SUCCESS)
                    {
                        return rt;
                    }
                    string outputStr = Common.getHexStringFromBytes(res1);
                    int outputlen = outputStr.Length;
                    // Uses the same acknowledgement check as GetDeviceCert: anything other than an
                    // 0x06-led reply of two or more bytes returns an error code.
                    if (res1[0] != '\x06' || res1.Length < 2)
                    {
                        rt = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                        if ((res1.Length == 3 || res1.Length == 6 || res1.Length == 7)
                                && res1[0] == 0x15)
                        {
                            rt = (RETURN_CODE)(((int)res1[1] << 8)
                                    + ((int)res1[2]));
                        }
                        return rt;
                    }
                    if (SPECTRUMPRO)
                    {
                        // The CEK length is little-endian in bytes 6–7 and its data starts at 8;
                        // the CSK length follows right after it. For example, 00 01 gives CEK
                        // length 256 at bytes 8–263, the CSK length at bytes 264–265, and CSK data
                        // from byte 266.
                        certCEK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        certCSK = new byte[(int)res1[8 + certCEK.Length] + ((int)res1[9 + certCEK.Length]) * 256];
                        Array.Copy(res1, 8,
                                certCEK, 0, certCEK.Length);
                        Array.Copy(res1, 10 + certCEK.Length,
                                certCSK, 0, certCSK.Length);
                    }
                    else if (L100 || L80)
                    {
                        // L100 and L80 replies hold only the CSK, with its length in bytes 6–7 and
                        // data from byte 8. certCEK is left unchanged.
                        certCSK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        Array.Copy(res1, 8,
                                certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        // Other NGA devices use the same two-block layout as SPECTRUMPRO.
                        certCEK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        certCSK = new byte[(int)res1[8 + certCEK.Length] + ((int)res1[9 + certCEK.Length]) * 256];
                        Array.Copy(res1, 8,
                                certCEK, 0, certCEK.Length);
                        Array.Copy(res1, 10 + certCEK.Length,
                                certCSK, 0, certCSK.Length);
                    }
                    break;
                case 2:
                    break;
            }

            return rt;
        }

        /// <summary>
        /// Exports certificates like GetDeviceCert2, but with a fixed 30 s timeout, no retry and a
        /// 1000-byte threshold for the two-block layout. IDG devices other than UNIMAG map to type
        /// 2, which sends nothing and returns rT_DEVICE_SELECTION_ERROR. The NGA path uses 75/32,
        /// or 76/32 for SPECTRUM_PRO.
        /// </summary>
        public RETURN_CODE GetDeviceCert2_bak(ref Byte[] certCSK, ref Byte[] certCEK)
        {
            Byte[] serialNo = null;

            int timeout = 30000;
            RETURN_CODE rt = errorCodeSDK.rT_DEVICE_SELECTION_ERROR;

            Byte[] res = new Byte[1];

            DEVICE_PROTOCOL_Types protocol = comm.getDeviceProtocol();
            IDT_DEVICE_Types deviceType = comm.getDeviceType();
            int type = 0;
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                type = 1;
            else if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG
                && deviceType != IDT_DEVICE_Types.IDT_DEVICE_UNIMAG)
                type = 2;

            switch (type)
            {
                case 0:
                    // The reply is parsed whatever rt holds, and rt is returned unchanged.
                    rt = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], serialNo, ref res, timeout, false);

                    string output = Common.getHexStringFromBytes(res).ToUpper();
                    int length = res.Length;

                    certCSK = new byte[(int)length];

                    Array.Copy(res, 0, certCSK, 0, res.Length);

                    if (output.Contains("066746F4D6020000"))
                    {
                        certCSK = new byte[(int)res[4] + ((int)res[5]) * 256];

                        Array.Copy(res, 6, certCSK, 0, certCSK.Length);
                    }
                    else if (length > 1000)
                    {
                        // Same big-endian two-block split as GetDeviceCert2, applied to replies
                        // over 1000 bytes that lack the marker.
                        String res_str = Common.getHexStringFromBytes(res);
                        int reslength = res.Length;
                        certCSK = new byte[(int)res[1] + ((int)res[0]) * 256];
                        int csklength = certCSK.Length;
                        Array.Copy(res, 2, certCSK, 0, certCSK.Length);

                        String certCSK_str = Common.getHexStringFromBytes(certCSK);


                        int offset = csklength + 2;

                        if (reslength > offset)
                        {
                            string len1 = res[offset].ToString();
                            string len2 = res[(offset + 1)].ToString();

                            certCEK = new byte[(int)res[offset + 1] +
                                 ((int)res[offset]) * 256];
                            Array.Copy(res, offset + 2, certCEK, 0, certCEK.Length);
                            String certCEK_str = Common.getHexStringFromBytes(certCEK);

                        }
                    }
                    break;
                case 1:
                    rt = errorCodeSDK.rT_CMD_IS_NOT_AVAILABLE;
                    Byte[] rspRaw = new Byte[1];
                    Byte[] res1 = new Byte[1];
                    Byte[] cmd = new Byte[1];
                    RKIUtility.RKIUtil tt = new RKIUtility.RKIUtil();
                    string tempstring = "";
                    string[] cmdParametersText = { };
                    //SPECTRUMPRO use 76 32 to call export cert
                    if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                    {
                        // SPECTRUM_PRO sends 76/32 with a 10 s timeout. Other NGA devices send
                        // 75/32 with the 30 s default.
                        tt.createCommandString(cmdParametersText,
                                "0x76", "0x32", ref tempstring);
                        timeout = 10000;
                    }
                    else
                    {
                        tt.createCommandString(cmdParametersText,
                                "0x75", "0x32", ref tempstring);
                    }
                    cmd = Common.getByteArray(tempstring);

                    rt = comm.processCommand(cmd, ref res1, true, timeout, false);
                    if (rt != errorCodeSDK.rT_SUCCESS)
                    {
                        return rt;
                    }
                    if (res1[0] != '\x06' || res1.Length < 2)
                    {
                        rt = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                        if ((res1.Length == 3 || res1.Length == 6 || res1.Length == 7)
                                && res1[0] == 0x15)
                        {
                            rt = (RETURN_CODE)(((int)res1[1] << 8)
                                    + ((int)res1[2]));
                        }
                        return rt;
                    }
                    // Both branches parse the same layout: the CEK length at bytes 6–7 and data
                    // from 8, then the CSK length and data straight after.
                    if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                    {
                        certCEK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        certCSK = new byte[(int)res1[8 + certCEK.Length] + ((int)res1[9 + certCEK.Length]) * 256];
                        Array.Copy(res1, 8,
                                certCEK, 0, certCEK.Length);
                        Array.Copy(res1, 10 + certCEK.Length,
                                certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        certCEK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        certCSK = new byte[(int)res1[8 + certCEK.Length] + ((int)res1[9 + certCEK.Length]) * 256];
                        Array.Copy(res1, 8,
                                certCEK, 0, certCEK.Length);
                        Array.Copy(res1, 10 + certCEK.Length,
                                certCSK, 0, certCSK.Length);
                    }
                    break;
                case 2:
                    break;
            }

            return rt;
        }

        /// <summary>
        /// Sends the host's set-key material to the device and reports the outcome in responselog.
        /// On IDG, RKIUtil.cmdStringSetKeyIDG builds a hex payload that is sent as vendor command
        /// 92/03 with a 3 s timeout. Elsewhere, cmdStringSetKey builds a full command, RunCommand
        /// sends it and parseSetKeys checks the reply. The built command is returned through
        /// commandstring.
        /// </summary>
        public RETURN_CODE RKI_SetKeysPKI(string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string commandstring, ref string responselog)
        {
            Byte[] responseRaw = new Byte[1];
            Byte[] responserkmsSC = new Byte[1];
            int rtoval = 3000;

            RKIUtility.RKIUtil rkiUtil = new RKIUtility.RKIUtil();
            // Stays rT_RKI_SET_KEY_ERROR when the IDG builder fails, when the NGA command string
            // is empty, or when RunCommand or parseSetKeys fail.
            RETURN_CODE result = errorCodeSDK.rT_RKI_SET_KEY_ERROR;

            DEVICE_PROTOCOL_Types protocol = comm.getDeviceProtocol();
            responselog = "";

            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                // If the IDG builder returns false, nothing is sent. responselog keeps whatever
                // the builder wrote, and the set-key error is returned.
                if (rkiUtil.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring, ref responselog))
                {
                    responserkmsSC = Common.getByteArray(commandstring);
                    result = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("03")[0], responserkmsSC, ref responseRaw, rtoval, false);
                    if (result == errorCodeSDK.rT_SUCCESS)
                    {
                        responselog = "Set Key command was successful. \r\n";
                    }
                    else
                    {
                        responselog = "IDG - Set Keys failed.   \r\n";
                        // The code is cast to ushort and written as unpadded hex. For example,
                        // 0x0102 is shown as "Error: 0x102: " followed by its error string.
                        responselog += "Error: 0x" + String.Format("{0:X}", (ushort)result) + ": " + errorCode.getErrorString(result) + "\r\n";
                    }
                }
            }
            else
            {
                // On NGA, a builder failure returns its own flow error rather than the general
                // set-key error.
                if (!rkiUtil.cmdStringSetKey(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring))
                {
                    responselog = "Command error Set Keys";
                    return errorCodeSDK.rT_RKI_CREATE_SETKEY_FLOW_ERROR;
                }

                if (!String.IsNullOrEmpty(commandstring))
                {
                    // A failed send or an empty reply leaves responselog with RunCommand's text
                    // and the set-key error.
                    if (RunCommand(commandstring, ref responseRaw, "Set Keys", ref responselog))
                    {
                        if (rkiUtil.parseSetKeys(responseRaw))
                        {
                            responselog = "Set Key command was successful. \r\n";
                            return errorCodeSDK.rT_SUCCESS;
                        }
                        else
                        {
                            responselog = "NGA - Set Key command failed. \r\n";
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the device to verify keys against the host nonce rmksNonce. It returns the device's
        /// ASN.1 data, signature and device nonce as hex strings in pedkKV, pedkKA and pedknonce,
        /// with a status text in responselog and details in outputlog. These out values are written
        /// only when parsing succeeds.
        /// </summary>
        public RETURN_CODE RKI_KeyVerification(string rmksNonce, ref string pedkKV, ref string pedkKA, ref string pedknonce, ref string responselog, ref string outputlog)
        {
            Byte[] responseRaw = new Byte[1];
            Byte[] responserkmsSC = new Byte[1];
            int rtoval = 30000;
            string ResponseKeyVerifiction;
            Byte[] pedmASNB = null;
            Byte[] pedNonceB = null;
            Byte[] pedkKAB = null;
            string commandstring = "";
            responselog = "";
            RKIUtility.RKIUtil rkiUtil = new RKIUtility.RKIUtil();
            RETURN_CODE result = errorCodeSDK.rT_RKI_SET_KEY_ERROR;

            DEVICE_PROTOCOL_Types protocol = comm.getDeviceProtocol();
            responselog = "";

            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                if (!rkiUtil.cmdStringKeyVerificationIDG(rmksNonce, ref commandstring, ref responselog))
                {
                    return errorCodeSDK.rT_RKI_CREATE_KEYVERIFY_FLOW_ERROR;
                }

                responserkmsSC = Common.getByteArray(commandstring);
                // IDG path: vendor command 92/04 carrying the built payload, with a 30 s timeout.
                result = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("04")[0], responserkmsSC, ref responseRaw, rtoval, false);
                // The reply dump goes into responselog before rt is checked. Later outcome
                // messages overwrite it.
                ResponseKeyVerifiction = Common.getHexStringFromBytes(responseRaw).ToUpper();
                responselog = "Key Verification Device returned:   \r\n";
                responselog += ResponseKeyVerifiction + "\r\n";
                if (result == errorCodeSDK.rT_SUCCESS)
                {

                    // A successful command with an empty reply is still reported as a verification
                    // error.
                    if (responseRaw.Length == 0)
                    {
                        responselog = "Keys verification failed. No data returned. \r\n";
                        return errorCodeSDK.rT_RKI_KEY_VERIFICATION_ERROR;
                    }
                    try
                    {
                        int offset = 0;
                        // The reply holds three blocks, each with a big-endian two-byte length:
                        // ASN.1 data, device nonce and signature. For example, with ASN length 16
                        // and nonce length 8, the nonce length sits at bytes 18–19 with data at
                        // 20–27, and the signature length at bytes 28–29 with data from 30.
                        pedmASNB = new byte[responseRaw[1] + responseRaw[0] * 256];
                        int ASNlen = pedmASNB.Length;
                        offset = ASNlen;
                        pedNonceB = new byte[responseRaw[2 + offset + 1] + responseRaw[2 + offset] * 256];
                        int PEDNONCElen = pedNonceB.Length;
                        offset = ASNlen + PEDNONCElen;
                        pedkKAB = new byte[responseRaw[5 + offset] + responseRaw[4 + offset] * 256];
                        // An empty ASN.1 block fails, but only after all three lengths have been
                        // read.
                        if (pedmASNB.Length == 0)
                        {
                            responselog += "Keys verification failed. Missing ASN.1. \r\n";
                            return errorCodeSDK.rT_RKI_KEY_VERIFICATION_ERROR;
                        }

                        Array.Copy(responseRaw, 2, pedmASNB, 0, pedmASNB.Length);
                        Array.Copy(responseRaw, 4 + pedmASNB.Length, pedNonceB, 0, pedNonceB.Length);
                        Array.Copy(responseRaw, 6 + pedmASNB.Length + pedNonceB.Length, pedkKAB, 0, pedkKAB.Length);

                        pedkKV = Common.getHexStringFromBytes(pedmASNB);
                        outputlog = "PEDV ASN:" + pedkKV.ToUpper() + "\r\n";

                        pedkKA = Common.getHexStringFromBytes(pedkKAB);
                        outputlog += "PEDV SIGN:" + pedkKA.ToUpper() + "\r\n";

                        pedknonce = Common.getHexStringFromBytes(pedNonceB);
                        outputlog += "PEDV NONCE-DEVICE:" + pedknonce.ToUpper() + "\r\n";
                        responselog = "Keys verified successfully. \r\n";
                    }
                    catch (Exception)
                    {
                        responselog = "IDG - Device keys verification failed.   \r\n";
                        responselog += "Error: System.IndexOutOfRangeException: Index was outside the bounds of the array.";
                        return errorCodeSDK.rT_RKI_KEY_VERIFICATION_ERROR;
                    }
                }
                else
                {
                    // A failed command returns its own code from device_sendVivoCommandP2_ext,
                    // without an error string.
                    responselog = "IDG - Device keys verification failed.   \r\n";
                }
            }
            else
            {
                // On NGA, a builder failure returns the verification error, not the create-flow
                // error used on IDG.
                if (!rkiUtil.cmdStringKeyVerification(rmksNonce, ref commandstring))
                {
                    responselog = "NGA - Device keys verification failed. \r\n";
                    return errorCodeSDK.rT_RKI_KEY_VERIFICATION_ERROR;
                }

                if (!String.IsNullOrEmpty(commandstring))
                {
                    outputlog = "KEY VERIFICATION COMMAND:" + commandstring.ToUpper() + "\r\n";
                    outputlog += "Preparing PEDV SIGN Keys..\r\n";
                    // If RunCommand fails, result stays rT_RKI_SET_KEY_ERROR and responselog holds
                    // RunCommand's text.
                    if (RunCommand(commandstring, ref responseRaw, "Key Verification", ref responselog))
                    {
                        // result is set to success as soon as a reply arrives, and is downgraded
                        // below if parseKeyVerification rejects it.
                        result = errorCodeSDK.rT_SUCCESS;
                        ResponseKeyVerifiction = Common.getHexStringFromBytes(responseRaw);
                        outputlog += ResponseKeyVerifiction + "\r\n";
                        if (rkiUtil.parseKeyVerification(responseRaw, ref pedmASNB, ref pedNonceB, ref pedkKAB))
                        {
                            pedkKV = Common.getHexStringFromBytes(pedmASNB);
                            outputlog += "PEDV ASN:" + pedkKV.ToUpper() + "\r\n";
                            pedkKA = Common.getHexStringFromBytes(pedkKAB);
                            outputlog += "PEDV SIGN:" + pedkKA.ToUpper() + "\r\n";
                            pedknonce = Common.getHexStringFromBytes(pedNonceB);
                            outputlog += "PEDK NONCE:" + pedknonce.ToUpper() + "\r\n";
                            responselog = "Device verified keys successfully. r\n";
                        }
                        else
                        {
                            result = errorCodeSDK.rT_RKI_KEY_VERIFICATION_ERROR;
                            ResponseKeyVerifiction = Common.getHexStringFromBytes(responseRaw);
                            responselog = "NGA - Device keys verification failed:\r\n";
                            responselog += ResponseKeyVerifiction + "\r\n";
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a fixed, pre-encoded hex command through device_sendDataCommand_ext with a 15 s
        /// timeout and returns its code. The reply is discarded, and strResponse is not written.
        /// </summary>
        public RETURN_CODE StartSecureTask(ref string strResponse)
        {
            Byte[] response = null;
            string c = "5669564F7465636832001200000100B8CA";
            return device_sendDataCommand_ext(c, false, ref response, 15000);
        }

        /// <summary>
        /// Only IDG and SPEC3 IDG send anything: vendor command 90/07 with the single payload byte
        /// 0x01 and a 3 s timeout. Other protocols get rT_CMD_IS_NOT_AVAILABLE. strResponse is not
        /// written.
        /// </summary>
        public RETURN_CODE EndSecureTask(ref string strResponse)
        {
            Byte[] response = new Byte[1];
            Byte[] payload = new Byte[]{0x01};
            RETURN_CODE result;

            DEVICE_PROTOCOL_Types protocol = comm.getDeviceProtocol();
            result = errorCodeSDK.rT_CMD_IS_NOT_AVAILABLE;
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || protocol == DEVICE_PROTOCOL_Types.PROTOCOL_SPEC3_IDG)
            {
                result = device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("07")[0], payload, ref response, 3000);
            }

            return result;
        }

        /// <summary>
        /// Sends a hex command with a 15 s timeout. It returns true only when the send succeeds and
        /// the reply is non-empty. On a failed send responselog is left untouched. Otherwise
        /// responselog is overwritten with the command name, plus the hex dump or a no-data note.
        /// </summary>
        private bool RunCommand(string hexString, ref Byte[] response, string commandName, ref string responselog)
        {
            if (device_sendDataCommand_ext(hexString, false, ref response, 15000) == errorCodeSDK.rT_SUCCESS)
            {
                responselog = commandName + ":\r\n";
                if (response.Length == 0)
                {
                    responselog += "No data returned.\r\n";
                }
                else
                {
                    responselog += commandName + " response:\r\n";
                    responselog += Common.getHexStringFromBytes(response) + "\r\n";
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exports the certificate into certCSK. Here NGA, rather than "not IDG", selects the
        /// command-string path, which uses 75/32, or 76/32 on SPECTRUM_PRO, with RKIUtil bound to
        /// comm. Other protocols send 92/00 with the caller's timeout.
        /// </summary>
        public RETURN_CODE GetDeviceCert(ref Byte[] certCSK,string ident,int timeout = 30000)
        {
            Byte[] serialNo = null;

            RETURN_CODE rt;

            if (comm.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                rt = errorCodeSDK.rT_CMD_IS_NOT_AVAILABLE;

                Byte[] rspRaw = new Byte[1];
                Byte[] res1 = new Byte[1];
                Byte[] cmd = new Byte[1];
                RKIUtility.RKIUtil tt = new RKIUtility.RKIUtil();
                tt.comm = comm;
                string tempstring = "";
                string[] cmdParametersText = { };
                string IntializationCmd = "0x75";

                if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    IntializationCmd = "0x76";
                }

                tt.createCommandString(cmdParametersText, IntializationCmd, "0x32", ref tempstring);
                cmd = Common.getByteArray(tempstring);

                // On the NGA path the caller's timeout is replaced with a fixed 10 s.
                timeout = 10000;
                rt = comm.processCommand(cmd, ref rspRaw, true, timeout, false, false, false, false, false, false, false, 0, false);
                if (rt != errorCodeSDK.rT_SUCCESS)
                {
                    return rt;
                }
                if (rspRaw[0] != '\x06' || rspRaw.Length < 2)
                {
                    rt = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    if ((rspRaw.Length == 3 || rspRaw.Length == 6 || rspRaw.Length == 7)
                            && rspRaw[0] == 0x15)
                    {
                        rt = (RETURN_CODE)(((int)rspRaw[1] << 8)
                                + ((int)rspRaw[2]));
                    }
                    return rt;
                }

                // The certificate length is little-endian in bytes 4–5, with data from byte 6, as
                // in the other GetDeviceCert.
                certCSK = new byte[(int)rspRaw[4] + ((int)rspRaw[5]) * 256];
                Array.Copy(rspRaw, 6, certCSK, 0, certCSK.Length);
                
            }
            else
            {
                rt = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], serialNo, ref certCSK, timeout);
                
            }

            return rt;
        }

        /// <summary>
        /// Like GetDeviceCert2, but every non-NGA protocol takes the 92/00 path with the caller's
        /// timeout, one attempt and a 1000-byte threshold. NGA uses 75/32, or 76/32 with a 10 s
        /// timeout on SPECTRUM_PRO, through an RKIUtil bound to comm.
        /// </summary>
        public RETURN_CODE GetDeviceCert2(ref Byte[] certCSK, ref Byte[] certCEK, string ident, int timeout = 30000)
        {
            Byte[] serialNo = null;

            RETURN_CODE rt = errorCodeSDK.rT_DEVICE_SELECTION_ERROR;

            Byte[] res = new Byte[1];

            DEVICE_PROTOCOL_Types protocol = comm.getDeviceProtocol();
            IDT_DEVICE_Types deviceType = comm.getDeviceType();
            int type = 0;
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                type = 1;

            switch (type)
            {
                case 0:
                    // The reply is parsed without checking rt. A failed command still leaves
                    // certCSK set to a copy of res.
                    rt = device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], serialNo, ref res, timeout, false);

                    string output = Common.getHexStringFromBytes(res).ToUpper();
                    int length = res.Length;

                    certCSK = new byte[(int)length];

                    Array.Copy(res, 0, certCSK, 0, res.Length);

                    if (output.Contains("066746F4D6020000"))
                    {
                        certCSK = new byte[(int)res[4] + ((int)res[5]) * 256];

                        Array.Copy(res, 6, certCSK, 0, certCSK.Length);
                    }
                    else if (length > 1000)
                    {
                        String res_str = Common.getHexStringFromBytes(res);
                        int reslength = res.Length;
                        certCSK = new byte[(int)res[1] + ((int)res[0]) * 256];
                        int csklength = certCSK.Length;
                        Array.Copy(res, 2, certCSK, 0, certCSK.Length);

                        String certCSK_str = Common.getHexStringFromBytes(certCSK);


                        int offset = csklength + 2;

                        if (reslength > offset)
                        {
                            string len1 = res[offset].ToString();
                            string len2 = res[(offset + 1)].ToString();

                            certCEK = new byte[(int)res[offset + 1] +
                                 ((int)res[offset]) * 256];
                            Array.Copy(res, offset + 2, certCEK, 0, certCEK.Length);
                            String certCEK_str = Common.getHexStringFromBytes(certCEK);

                        }
                    }
                    break;
                case 1:
                    rt = errorCodeSDK.rT_CMD_IS_NOT_AVAILABLE;
                    Byte[] rspRaw = new Byte[1];
                    Byte[] res1 = new Byte[1];
                    Byte[] cmd = new Byte[1];
                    RKIUtility.RKIUtil tt = new RKIUtility.RKIUtil();
                    tt.comm = comm;
                    string tempstring = "";
                    string[] cmdParametersText = { };
                    // Only SPECTRUM_PRO changes the command code and timeout here. Both branches
                    // parse the same reply layout below.
                    if ( deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                    {
                        tt.createCommandString(cmdParametersText,
                                "0x76", "0x32", ref tempstring);
                        timeout = 10000;
                    }
                    else
                    {
                        tt.createCommandString(cmdParametersText,
                                "0x75", "0x32", ref tempstring);
                    }
                    cmd = Common.getByteArray(tempstring);

                    rt = comm.processCommand(cmd, ref res1, true, timeout, false, false, false, false, false, false, false, 0, false);
                    if (rt != errorCodeSDK.rT_SUCCESS)
                    {
                        return rt;
                    }
                    if (res1[0] != '\x06' || res1.Length < 2)
                    {
                        rt = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                        if ((res1.Length == 3 || res1.Length == 6 || res1.Length == 7)
                                && res1[0] == 0x15)
                        {
                            rt = (RETURN_CODE)(((int)res1[1] << 8)
                                    + ((int)res1[2]));
                        }
                        return rt;
                    }
                    if ( deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                    {
                        certCEK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        certCSK = new byte[(int)res1[8 + certCEK.Length] + ((int)res1[9 + certCEK.Length]) * 256];
                        Array.Copy(res1, 8,
                                certCEK, 0, certCEK.Length);
                        Array.Copy(res1, 10 + certCEK.Length,
                                certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        certCEK = new byte[(int)res1[6] + ((int)res1[7]) * 256];
                        certCSK = new byte[(int)res1[8 + certCEK.Length] + ((int)res1[9 + certCEK.Length]) * 256];
                        Array.Copy(res1, 8,
                                certCEK, 0, certCEK.Length);
                        Array.Copy(res1, 10 + certCEK.Length,
                                certCSK, 0, certCSK.Length);
                    }
                    break;
                case 2:
                    break;
            }

            return rt;
        }
        #endregion

        #region [TDES] RKI Process
        /// <summary>
        /// Runs a symmetric key injection through the Gen4 web API. type 0 or 1 goes to
        /// ProcessRKI_Legacy, with isNormal set for 0. Types 2–5 go to ProcessRKIRevB, with
        /// isNormal set for 2 and 4. Any other type calls neither, so ok stays false and the
        /// process fails. The outcome is reported both by return code and by RKI callback.
        /// </summary>
        public RETURN_CODE device_startRKI_Symmetric(int type, string keyName, out string processResponseMessage)
        {
            processResponseMessage = null;

            try
            {
                /**********PRELOAD INFORMATION***********/
                string serialNumber = "";
                // The running callback is sent before any device work, and comm.rkiUpdate marks
                // the key-injection session for the whole process.
                IDT_Device.sendRKICallback(comm.deviceType, null, errorCodeSDK.rT_RKI_PROCESS_RUNNING, _ident);
                if (comm != null) comm.rkiUpdate = true;
                // A failed or empty serial-number read is retried once with bypassCheck set. If
                // both attempts fail, the flag is cleared and the pre-info error is reported.
                if ((device_getSerialNumber(ref serialNumber) != errorCodeSDK.rT_SUCCESS) || serialNumber == null || serialNumber.Length == 0)
                {
                    comm.bypassCheck = true;
                    if ((device_getSerialNumber(ref serialNumber) != errorCodeSDK.rT_SUCCESS) || serialNumber == null || serialNumber.Length == 0)
                    {
                        if (comm != null) comm.rkiUpdate = false;
                        IDT_Device.sendRKICallback(comm.deviceType, null, errorCodeSDK.rT_RKI_PRE_INFO_ERROR, _ident);
                        return errorCodeSDK.rT_RKI_PRE_INFO_ERROR;
                    }
                }

                IDT_Device.aLog("Serial Number Captured: " + serialNumber);
                // Only the first 10 characters are passed on. For example, "123456789012" becomes
                // "1234567890".
                if (serialNumber.Length > 10)
                    serialNumber = serialNumber.Substring(0, 10);
                bool ok = false;

                // The SecureMag-specific flag is set only for SECUREMAG devices, and it is cleared
                // on each later exit.
                if (this.SECUREMAG && comm != null)
                    comm.rkiUpdateSM = true;
                global::RKIWeb.IWebAPI webapi = new GardaTia.RKIWeb.WebAPIGen4(_ident);

                if (type == 0 ||
                    type == 1)
                {
                    bool isNormal = type == 0;
                    IDT_Device.aLog("Entering RKIWeb.API.ProcessRKI_Legacy with type  " + type);
                    ok = webapi.ProcessRKI_Legacy(isNormal, serialNumber, ref processResponseMessage, _ident, keyName);                    
                }
                else if (type == 2 ||
                    type == 3 ||
                    type == 4 ||
                    type == 5)
                {
                    string caParams = "";
                    // With an empty keyName, types 4 and 5 use fixed CA parameter strings.
                    // Otherwise caParams stays empty and keyName is passed through.
                    if ((keyName == null || keyName.Length==0) && type == 4)
                    {
                        caParams = "FFFF987654";
                    }
                    if ((keyName == null || keyName.Length == 0) && type == 5)
                    {
                        caParams = "9010500326";
                    }

                    bool isNormal = type == 2 ||
                                    type == 4;

                    // The second argument is always false here. processResponseMessage receives
                    // whatever the web API writes.
                    ok = webapi.ProcessRKIRevB(isNormal, false, serialNumber, caParams, ref processResponseMessage,_ident, keyName);
                }

                if (!ok)
                {
                    // On failure, a non-empty response message is sent to the callback as ASCII
                    // bytes, and an empty one is sent as null.
                    IDT_Device.sendRKICallback(comm.deviceType, String.IsNullOrEmpty(processResponseMessage) ? null : System.Text.Encoding.ASCII.GetBytes(processResponseMessage), errorCodeSDK.rT_RKI_PROCESS_FAIL, _ident);
                    if (comm != null) comm.rkiUpdate = false;
                    if (comm != null) comm.rkiUpdateSM = false;
                    return errorCodeSDK.rT_RKI_PROCESS_FAIL;
                }

                if (comm != null) comm.rkiUpdate = false;
                if (comm != null) comm.rkiUpdateSM = false;

                IDT_Device.sendRKICallback(comm.deviceType, null, errorCodeSDK.rT_RKI_PROCESS_SUCCESS, _ident);

            }
            catch
            {
                // Exceptions from any step, including the web API calls, clear both flags and
                // report rT_RKI_PROCESS_EXCEPTION instead of propagating.
                if (comm != null) comm.rkiUpdate = false;
                if (comm != null) comm.rkiUpdateSM = false;
                IDT_Device.sendRKICallback(comm.deviceType, null, errorCodeSDK.rT_RKI_PROCESS_EXCEPTION, _ident);
                if (comm != null) comm.rkiUpdate = false;
                return errorCodeSDK.rT_RKI_PROCESS_EXCEPTION;
            }

            // Reached only after the success callback. The flags are cleared once more and success
            // is returned.
            if (comm != null) comm.rkiUpdate = false;
            if (comm != null) comm.rkiUpdateSM = false;
            if (comm != null) comm.rkiUpdate = false;
            return errorCodeSDK.rT_SUCCESS;
        }
        #endregion

    }
}
