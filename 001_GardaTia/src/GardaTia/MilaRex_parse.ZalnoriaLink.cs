/*
 * Post-processes transaction records reported by the device layer, and wires several short
 * callbacks to device or thread routines. checkTTK changes the ZALNORIATransactionData passed by
 * reference. It first honours a pending terminate flag on the shared comm object. For EMV-data
 * events it parses the unencrypted and encrypted TLV blobs into dictionaries, builds a new tag
 * dictionary from them with defaults and fixed values, and stores that as the record's unencrypted
 * tags. Along the way it sets the class field attributeByte from tag DFEE26 and may query the
 * firmware version through ZALNORIA_Device.SharedController. The methods gs through gz each make a
 * single call: to listen for card removal, to threadAuthenticate or to threadComplete.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime;
using System.Text;
using System.ServiceModel;

#region ZALNORIA_link
namespace GardaTia {
    public partial class MilaRex_parse {

        /// <summary>
        /// Works on cData in place and returns nothing; a null record is ignored.
        /// </summary>
        private void checkTTK(ref ZALNORIATransactionData cData) {
            if (cData == null) {
                return;
            }
            // A pending terminate request consumes the flag, resetting it to false so the next
            // record is handled normally. It also drops all three tag arrays without parsing them.
            if (comm.emvTerminate) {
                comm.emvTerminate = false;
                cData.emv_unencryptedTags = null;
                cData.emv_encryptedTags = null;
                cData.emv_maskedTags = null;
                return;
            }
            // Masked tags are dropped for every event that gets past the terminate check.
            // Card-data events are otherwise returned untouched, and events that are neither card
            // data nor EMV data get only this step.
            cData.emv_maskedTags = null;
            if (cData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA) {
                return;
            } else if (cData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA) {
                // success_n turns true only when 9F39 is present and does not start with "0". On
                // the non-offline path it then decides whether DF4B is copied.
                bool success_n = false;

                // The dictionaries start empty, so when a blob is null the lookups below simply
                // miss rather than failing.
                Dictionary<string, string> unencryptedDict = new Dictionary<string, string>();
                Dictionary<string, string> encryptedDict = new Dictionary<string, string>();
                Dictionary<string, string> customDict = new Dictionary<string, string>();
                string tValue;
                if (cData.emv_unencryptedTags != null) {
                    // The code works on a copy, so the XOR below leaves cData's array as received;
                    // the copy is zeroed straight after parsing.
                    byte[] unencNoXor = new byte[cData.emv_unencryptedTags.Length];
                    Array.Copy(cData.emv_unencryptedTags, unencNoXor, unencNoXor.Length);
                    if (ZALNORIA_Device.allowEncrypt) {
                        for (int i = 0; i < unencNoXor.Length; i++) {
                            // When allowEncrypt is set, every byte is XORed with 85 before TLV
                            // parsing. XOR with the same value is its own inverse, so this
                            // reverses an identical XOR applied earlier.
                            unencNoXor[i] = (byte)(unencNoXor[i] ^ 85);
                        }
                    }

                    // The result is keyed by tag strings such as "DF4A" or "9F02", which is how
                    // every lookup below finds its value.
                    unencryptedDict = Common.processTLVUnencrypted(unencNoXor, true);
                    Array.Clear(unencNoXor, 0, unencNoXor.Length);
                }
                if (cData.emv_encryptedTags != null) {
                    byte[] encNoXor = new byte[cData.emv_encryptedTags.Length];
                    Array.Copy(cData.emv_encryptedTags, encNoXor, encNoXor.Length);
                    if (ZALNORIA_Device.allowEncrypt) {
                        for (int i = 0; i < encNoXor.Length; i++) {
                            encNoXor[i] = (byte)(encNoXor[i] ^ 85);
                        }
                    }
                    // The encrypted blob goes through the same parser after the same XOR step.
                    // Afterwards both the copy and cData's own array are zeroed and the reference
                    // is nulled, so the encrypted bytes do not outlive this call.
                    encryptedDict = Common.processTLVUnencrypted(encNoXor, true);
                    Array.Clear(encNoXor, 0, encNoXor.Length);
                    Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                    cData.emv_encryptedTags = null;
                }

                tValue = "";
                Profile.DebugWriteLine(comm.ident, "DFEE26 3", 0);
                // DFEE26 supplies the attribute byte as its first byte and an optional torn-check
                // byte as its second. If the tag is absent or empty, the attributeByte field keeps
                // its earlier value and tornCheck stays 0.
                unencryptedDict.TryGetValue("DFEE26", out tValue);
                byte tornCheck = 0;
                if (tValue != null && tValue.Length > 0) {
                    byte[] dfee26 = Common.getByteArray(tValue);
                    attributeByte = dfee26[0];

                    if (dfee26.Length > 1) {
                        tornCheck = dfee26[1];
                    }
                }
                // This runs whether or not DFEE26 was found, so attributes are applied from
                // whatever attributeByte currently holds.
                ZALNORIATransactionData.setTransactionAttributes(attributeByte, ref cData, tornCheck);
                // The approved-offline branch copies at most DF4A, DF4C, DF4B and DF34; all other
                // tags are left out of the rebuilt payload.
                if (cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE) {
                    //approve
                    cData.iccPresent = 2;
                    //DF4A
                    if (unencryptedDict.TryGetValue("DF4A", out tValue)) {
                        // DF4A and DF4C are added only when non-empty, while DF4B is added even
                        // when its value is empty.
                        if (tValue != null && tValue.Length > 0) {
                            customDict.Add("DF4A", tValue);
                        }
                    }
                    //DF4C
                    if (unencryptedDict.TryGetValue("DF4C", out tValue)) {
                        if (tValue != null && tValue.Length > 0) {
                            customDict.Add("DF4C", tValue);
                        }
                    }
                    //DF4B
                    if (unencryptedDict.TryGetValue("DF4B", out tValue)) {
                        customDict.Add("DF4B", tValue);
                    }
                    //DF34
                    if (unencryptedDict.TryGetValue("DF34", out tValue)) {
                        // A DF34 value shorter than 5 characters is replaced by the firmware
                        // version read from the device, converted with stringToHexString. If that
                        // read yields nothing, DF34 is omitted.
                        if (tValue.Length < 5) {
                            string fwVersion = "";
                            // comm.bypassCheck is set on the shared comm object just before each
                            // firmware query.
                            comm.bypassCheck = true;
                            ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref fwVersion, comm.ident);
                            if (fwVersion != null && fwVersion.Length > 0) {
                                customDict.Add("DF34", Common.stringToHexString(fwVersion));
                            }
                        } else {
                            customDict.Add("DF34", tValue);
                        }
                    } else {
                        // A missing DF34 takes the same device-query route as a short one.
                        string fwVersion = "";
                        comm.bypassCheck = true;
                        ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref fwVersion, comm.ident);
                        if (fwVersion != null && fwVersion.Length > 0) {
                            customDict.Add("DF34", Common.stringToHexString(fwVersion));
                        }
                    }
                } else {
                    // 57 Track2
                    if (encryptedDict.TryGetValue("57", out tValue)) {
                        // Track 2 is the only tag taken from the encrypted dictionary. On this
                        // path most tags are added with an empty string when missing, so the tag
                        // still appears in the output.
                        customDict.Add("57", tValue);
                    } else {
                        customDict.Add("57", "");
                    }
                    // DF4A
                    if (unencryptedDict.TryGetValue("DF4A", out tValue)) {
                        customDict.Add("DF4A", tValue);
                    } else {
                        customDict.Add("DF4A", "");
                    }
                    // DF4C
                    if (unencryptedDict.TryGetValue("DF4C", out tValue)) {
                        // A DF4C containing "cccc" is rewritten one character at a time: each 'c'
                        // becomes "2a" and every other character becomes "3" followed by that
                        // character. For example, "41cccc12" becomes "34312a2a2a2a3132". Values
                        // without "cccc" pass through unchanged.
                        if (tValue.Contains("cccc")) {
                            StringBuilder sb = new StringBuilder();
                            foreach (char c in tValue) {
                                if (c == 'c') {
                                    sb.Append("2a");
                                }

                                else {
                                    sb.Append("3");
                                    sb.Append(c);
                                }
                            }
                            customDict.Add("DF4C", sb.ToString());
                        } else {
                            customDict.Add("DF4C", tValue);
                        }
                    } else {
                        customDict.Add("DF4C", "");
                    }
                    // 84 DF name AID
                    if (unencryptedDict.TryGetValue("84", out tValue)) {
                        customDict.Add("84", tValue);
                    } else {
                        customDict.Add("84", "");
                    }
                    // 9F39
                    if (unencryptedDict.TryGetValue("9F39", out tValue)) {
                        // 9F39 is normalised. A value starting with "0" becomes "0510"; anything
                        // else becomes "9010" and sets success_n. When 9F39 is missing, "9010" is
                        // added only for a FAILED result; otherwise the tag is left out entirely.
                        if (tValue.StartsWith("0")) {
                            customDict.Add("9F39", "0510");
                        } else {
                            customDict.Add("9F39", "9010");
                            success_n = true;
                        }

                    } else {
                        if (cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED) {
                            customDict.Add("9F39", "9010");
                        }
                    }
                    // 5F34
                    if (unencryptedDict.TryGetValue("5F34", out tValue)) {
                        customDict.Add("5F34", tValue);
                    } else {
                        customDict.Add("5F34", "");
                    }
                    // 9F27
                    if (unencryptedDict.TryGetValue("9F27", out tValue)) {
                        customDict.Add("9F27", tValue);
                    } else {
                        customDict.Add("9F27", "");
                    }
                    // 9F02 Amount 
                    if (unencryptedDict.TryGetValue("9F02", out tValue)) {
                        customDict.Add("9F02", tValue);
                    } else {
                        customDict.Add("9F02", "");
                    }
                    //9F03 (Cashback)
                    if (unencryptedDict.TryGetValue("9F03", out tValue)) {
                        customDict.Add("9F03", tValue);
                    } else {
                        customDict.Add("9F03", "");
                    }
                    // 9F34 (CVM result tag)
                    if (unencryptedDict.TryGetValue("9F34", out tValue)) {
                        customDict.Add("9F34", tValue);
                    } else {
                        customDict.Add("9F34", "");
                    }
                    //9F35 (Terminal Type)
                    if (unencryptedDict.TryGetValue("9F35", out tValue)) {
                        customDict.Add("9F35", tValue);
                    } else {
                        customDict.Add("9F35", "");
                    }
                    //9F1E
                    if (unencryptedDict.TryGetValue("9F1E", out tValue)) {
                        // 9F53, added next, always gets the constant "52" rather than a card
                        // value.
                        customDict.Add("9F1E", tValue);
                    } else {
                        customDict.Add("9F1E", "");
                    }
                    // 9F53
                    customDict.Add("9F53", "52");
                    //9F09 (Application version)
                    if (unencryptedDict.TryGetValue("9F09", out tValue)) {
                        customDict.Add("9F09", tValue);
                    } else {
                        customDict.Add("9F09", "");
                    }
                    //9F41
                    if (unencryptedDict.TryGetValue("9F41", out tValue)) {
                        // DF4D, added next, is always the fixed "0500005000" and is not read from
                        // the parsed tags.
                        customDict.Add("9F41", tValue);
                    } else {
                        customDict.Add("9F41", "");
                    }
                    //DF4D
                    customDict.Add("DF4D", "0500005000");
                    // 9F26 App cryptogram
                    if (unencryptedDict.TryGetValue("9F26", out tValue)) {
                        customDict.Add("9F26", tValue);
                    } else {
                        customDict.Add("9F26", "");
                    }
                    // 9F10 Issuer application data
                    if (unencryptedDict.TryGetValue("9F10", out tValue)) {
                        customDict.Add("9F10", tValue);
                    } else {
                        customDict.Add("9F10", "");
                    }
                    // 82 AIP
                    if (unencryptedDict.TryGetValue("82", out tValue)) {
                        customDict.Add("82", tValue);
                    } else {
                        customDict.Add("82", "");
                    }
                    //9F36
                    if (unencryptedDict.TryGetValue("9F36", out tValue)) {
                        customDict.Add("9F36", tValue);
                    } else {
                        customDict.Add("9F36", "");
                    }
                    //9F37
                    if (unencryptedDict.TryGetValue("9F37", out tValue)) {
                        customDict.Add("9F37", tValue);
                    } else {
                        customDict.Add("9F37", "");
                    }
                    // 95 TVR
                    if (unencryptedDict.TryGetValue("95", out tValue)) {
                        customDict.Add("95", tValue);
                    } else {
                        customDict.Add("95", "");
                    }
                    // 9A Trans date
                    if (unencryptedDict.TryGetValue("9A", out tValue)) {
                        customDict.Add("9A", tValue);
                    } else {
                        customDict.Add("9A", "");
                    }
                    // 9C Trans type
                    if (unencryptedDict.TryGetValue("9C", out tValue)) {
                        customDict.Add("9C", tValue);
                    } else {
                        customDict.Add("9C", "");
                    }
                    // 9F33
                    if (unencryptedDict.TryGetValue("9F33", out tValue)) {
                        // 9F15, added next, is always the fixed "0000".
                        customDict.Add("9F33", tValue);
                    } else {
                        customDict.Add("9F33", "");
                    }
                    //9F15
                    customDict.Add("9F15", "0000");
                    // DF21 terminal timeout/maxcount
                    if (unencryptedDict.TryGetValue("DF21", out tValue)) {
                        customDict.Add("DF21", tValue);
                    } else {
                        customDict.Add("DF21", "");
                    }
                    //DF4F
                    if (cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED) {
                        customDict.Add("DF4F", "03");
                    } else if (unencryptedDict.TryGetValue("DF4F", out tValue)) {
                        if (tValue.Length == 0) {
                            tValue = "00"; // default
                        }
                        customDict.Add("DF4F", tValue);
                    } else {
                        tValue = "00";
                        customDict.Add("DF4F", tValue);
                    }
                    // 9F07
                    if (unencryptedDict.TryGetValue("9F07", out tValue)) {
                        customDict.Add("9F07", tValue);
                    } else {
                        customDict.Add("9F07", "");
                    }
                    // 5F25
                    if (unencryptedDict.TryGetValue("5F25", out tValue)) {
                        customDict.Add("5F25", tValue);
                    } else {
                        customDict.Add("5F25", "");
                    }
                    // 5F24
                    if (unencryptedDict.TryGetValue("5F24", out tValue)) {
                        customDict.Add("5F24", tValue);
                    } else {
                        customDict.Add("5F24", "");
                    }
                    // 5F28
                    if (unencryptedDict.TryGetValue("5F28", out tValue)) {
                        customDict.Add("5F28", tValue);
                    } else {
                        customDict.Add("5F28", "");
                    }
                    // DF4B is copied, or added as empty, only when success_n was set or the result
                    // code is FAILED or APPROVED_OFFLINE. Otherwise it is left out of the payload.
                    if (success_n || cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED || cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE) {
                        // DF4B
                        if (unencryptedDict.TryGetValue("DF4B", out tValue)) {
                            customDict.Add("DF4B", tValue);
                        } else {
                            customDict.Add("DF4B", "");
                        }
                    }
                    // DF34
                    if (unencryptedDict.TryGetValue("DF34", out tValue)) {
                        // DF34 is handled as on the approved-offline branch, including the extra
                        // device query when the value is short or missing.
                        if (tValue.Length < 5) {
                            string fwVersion = "";
                            comm.bypassCheck = true;
                            ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref fwVersion, comm.ident);
                            if (fwVersion != null && fwVersion.Length > 0) {
                                customDict.Add("DF34", Common.stringToHexString(fwVersion));
                            }
                        } else {
                            customDict.Add("DF34", tValue);
                        }
                    } else {
                        string fwVersion = "";
                        comm.bypassCheck = true;
                        ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref fwVersion, comm.ident);
                        if (fwVersion != null && fwVersion.Length > 0) {
                            customDict.Add("DF34", Common.stringToHexString(fwVersion));
                        }
                    }
                }
                // These settings run after both branches for every EMV-data record. isCTLS becomes
                // 2, iccPresent becomes 1 (replacing the 2 set on the offline path), and the
                // capture type becomes TDES.
                cData.isCTLS = 2;
                cData.iccPresent = 1;
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;

                // The encrypted reference is nulled again here, which also covers records that
                // arrived without an encrypted blob.
                cData.emv_encryptedTags = null;

                if (cData.emv_unencryptedTags != null) {
                    // The received unencrypted bytes are zeroed before the reference is replaced
                    // by the rebuilt payload.
                    Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                }
                // customDict is encoded back into bytes with encodeTagsNoSort and replaces
                // whatever the device sent as unencrypted tags.
                cData.emv_unencryptedTags = Common.encodeTagsNoSort(customDict);

                // The dictionaries are cleared once encoding is done, so the parsed tag strings
                // are no longer held through them.
                customDict.Clear();
                unencryptedDict.Clear();
                encryptedDict.Clear();
            }

        }

        /// <summary>
        /// Asks the shared device controller to listen for card removal on this connection's ident;
        /// gt and gz make the identical call.
        /// </summary>
        private void gs() {
            // signal to listen for card removal
            ZALNORIA_Device.SharedController.device_listenForCardRemoval(comm.ident);
        }

        /// <summary>
        /// Same card-removal request as gs.
        /// </summary>
        private void gt() {
            // signal to listen for card removal
            ZALNORIA_Device.SharedController.device_listenForCardRemoval(comm.ident);
        }

        /// <summary>
        /// Delegates to threadAuthenticate; gv and gx do the same.
        /// </summary>
        private void gu() {
            threadAuthenticate();
        }

        /// <summary>
        /// Same delegation to threadAuthenticate as gu.
        /// </summary>
        private void gv() {
            threadAuthenticate();
        }

        /// <summary>
        /// Delegates to threadComplete, as gy does.
        /// </summary>
        private void gw() {
            threadComplete();
        }

        /// <summary>
        /// Same delegation to threadAuthenticate as gu.
        /// </summary>
        private void gx() {
            threadAuthenticate();
        }

        /// <summary>
        /// Same delegation to threadComplete as gw.
        /// </summary>
        private void gy() {
            threadComplete();
        }

        /// <summary>
        /// Same card-removal request as gs.
        /// </summary>
        private void gz() {
            // signal to listen for card removal
            ZALNORIA_Device.SharedController.device_listenForCardRemoval(comm.ident);
        }
    }
}
#endregion ZALNORIA_link
