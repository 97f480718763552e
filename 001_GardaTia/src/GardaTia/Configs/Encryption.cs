/*
 * Reads and writes a card reader's encryption settings through the shared IDT_Device controller,
 * and also serves as the JSON shape for those settings through Newtonsoft attributes.
 * GetEncryption builds a snapshot by calling the per-setting getters in turn. Each getter maps a
 * device return code and raw value to a string or nullable bool and reports through
 * sendViVOConfigCallback. InstallEncryptionSettings goes the other way: for each non-null setting
 * it writes the value, then reads it back and compares. Every device call first sets bypassCheck
 * on the MilaRexComm for ident, and failed writes or checks set verifyWarning.
 */
using GardaTia.Format2_0_0;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Text;

namespace GardaTia.Configs
{
    /// <summary>
    /// Null properties are left out when serialized, and InstallEncryptionSettings treats a null
    /// property as a setting to leave alone.
    /// </summary>
    public class Encryption
    {
        
        [JsonProperty("data_encryption_type", NullValueHandling = NullValueHandling.Ignore)]
        public string DataEncryptionType { get; set; }
        [JsonProperty("data_encryption_variant", NullValueHandling = NullValueHandling.Ignore)]
        public string DataEncryptionVariant { get; set; }
        [JsonProperty("msr_encryption_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MsrEncryptionEnabled { get; set; }
        [JsonProperty("icc_encryption_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IccEncryptionEnabled { get; set; }
        [JsonProperty("terminal_security_level", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalSecurityLevel { get; set; }
        [JsonProperty("rki_timeout", NullValueHandling = NullValueHandling.Ignore)]
        public string RkiTimeout { get; set; }
        [JsonProperty("msr_secure_parameters", NullValueHandling = NullValueHandling.Ignore)]
        public string MsrSecureParameters { get; set; }
        [JsonProperty("keys", NullValueHandling = NullValueHandling.Ignore)]
        public List<Keys> Keys { get; set; }
        [JsonProperty("certificates", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Certificates { get; set; }
        /// <summary>
        /// Holds the ID as the hex of its ASCII bytes. The JSON key contains a space, so profiles
        /// must spell it exactly as in the attribute.
        /// </summary>
        [JsonProperty("TransArmor TID", NullValueHandling = NullValueHandling.Ignore)]
        public string Tid { get; set; }
        [JsonProperty("crl", NullValueHandling = NullValueHandling.Ignore)]
        public CRL Crl { get; set; }

        /// <summary>
        /// Fills only the variant, type, MSR flag, ICC flag and Crl, so the other properties stay
        /// null and are omitted when serialized. The cancel check runs before the first query and
        /// after each of the four getters. A cancel discards everything read so far by returning
        /// null rather than a partial object. No check follows GetCRL, so a cancel during it still
        /// yields a result.
        /// </summary>
        public Encryption GetEncryption(string ident)
        {
            // Fetched once and reused for every cancel check below.
            MilaRexComm comm = Profile.getComm(ident);
    
            Encryption returnObject = new Encryption();
            
            if (Profile.checkVivoCancel(comm) == true)
            {
                return null;
            }

            returnObject.DataEncryptionVariant = GetEncryptionVariant(ident);
            if (Profile.checkVivoCancel(comm) == true) { return null; }
            returnObject.DataEncryptionType = GetEncryptionAlgorithm(ident);
            if (Profile.checkVivoCancel(comm) == true) { return null; }
            returnObject.MsrEncryptionEnabled = GetMsrEncryption(ident);
            if (Profile.checkVivoCancel(comm) == true) { return null; }
                returnObject.IccEncryptionEnabled = GetEmvEncryption(ident);
            if (Profile.checkVivoCancel(comm) == true) { return null; }
           
            CRL crlOb = new CRL();
            // CRL reading is delegated to a fresh CRL instance for the same ident.
            returnObject.Crl = crlOb.GetCRL(ident);
            
            return returnObject;
        }

        /// <summary>
        /// Maps the device's key-type byte: 0 gives "Data", 1 gives "PIN", and any other value
        /// gives "NONE". NOT_AUTHENTICATED returns null without logging, and any other failure
        /// returns null after Error.PrintError, so null alone does not say which happened.
        /// </summary>
        public string GetEncryptionVariant(string ident)
        {
            byte variant = 0;
            // The flag is set right before each controller request, here and in every method
            // below.
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rc = IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref variant, ident);
            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return null; }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (variant == 0)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Key Type For ICCDUKPT Key: Data");
                    return "Data";
                } else if (variant == 1)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Key Type For ICCDUKPT Key: PIN");
                    return "PIN";
                } else
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Key Type For ICCDUKPT Key: None");
                    return "NONE";
                }
            } else
            {
                Error.PrintError(ident, "Get Key Type For ICC DUKPT Key Failed", rc);
            }
            return null;
        }

        /// <summary>
        /// On SREDKEY2 devices the byte comes from the swipe-encryption query, and on all other
        /// types from the ICC key-format query. Both feed the same mapping: 0x00 or 0x31 gives
        /// "TDES", 0x01 or 0x32 gives "AES", and anything else gives "NONE". For example, a read of
        /// 0x32 returns "AES".
        /// </summary>
        public string GetEncryptionAlgorithm(string ident)
        {
            byte algo = 0;
            RETURN_CODE rc;
            MilaRexComm comm = Profile.getComm(ident);
            // A missing comm yields an empty string, while device failures below yield null.
            if (comm == null) { return ""; }
            if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2)
            {
                Profile.getComm(ident).bypassCheck = true;
                rc = IDT_Device.SharedController.msr_getSwipeEncryption(ref algo, ident);
            }
            else
            {
                Profile.getComm(ident).bypassCheck = true;
                rc = IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref algo, ident);
            }

            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return null; }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if(algo == 0x00 || algo == 0x31)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Key Formate For ICCDUKPT Key: TDES");
                    return "TDES";
                } else if (algo == 0x01 || algo == 0x32)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Key Formate For ICCDUKPT Key: AES");
                    return "AES";
                } else
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Key Formate For ICCDUKPT Key: None");
                    return "NONE";
                }
            } else
            {
                Error.PrintError(ident, "Get Key Formate For ICC DUKPT Key Failed", rc);
            }
            return null;
        }

        /// <summary>
        /// Reads both encryption-control flags in one query but returns only the MSR one.
        /// GetEmvEncryption sends the same query and returns the ICC flag, so GetEncryption queries
        /// the device twice. Null means either not authenticated or a failed query.
        /// </summary>
        public bool? GetMsrEncryption(string ident)
        {
            bool mE = false, iE = false;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rc = IDT_Device.SharedController.config_getEncryptionControl(ref mE, ref iE, ident);
            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return null; }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // The log line reports both flags even though only the MSR flag is returned.
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Encryption Control Status: " + (mE == true ? "MSR: ON " : "MSR: OFF ") + (iE == true ? "ICC: ON " : "ICC: OFF "));
                return mE;
            } else
            {
                Error.PrintError(ident, "Get Encryption Control Status Failed", rc);
            }
            return null;
        }

        /// <summary>
        /// Same query and log line as GetMsrEncryption, but returns the ICC flag (iE).
        /// </summary>
        public bool? GetEmvEncryption(string ident)
        {
            bool mE = false, iE = false;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rc = IDT_Device.SharedController.config_getEncryptionControl(ref mE, ref iE, ident);
            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return null; }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Encryption Control Status: " + (mE == true ? "MSR: ON " : "MSR: OFF ") + (iE == true ? "ICC: ON " : "ICC: OFF "));
                return iE;
            }
            else
            {
                Error.PrintError(ident, "Get Encryption Control Status Failed", rc);
            }
            return null;
        }

        /// <summary>
        /// The device returns the ID as text, which is re-encoded as the hex of its ASCII bytes.
        /// That is the form the Tid property holds and InstallEncryptionSettings decodes. For
        /// example, the ID "A1" becomes "4131".
        /// </summary>
        public string GetTransArmorID(string ident)
        {
            string tid = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rc = IDT_Device.SharedController.device_getTransArmorID(ref tid, ident);
            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return null; }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tid = Common.getHexStringFromBytes(Encoding.ASCII.GetBytes(tid));
                IDT_Device.sendViVOConfigCallback(ident,  Constants.DEVICE_LOG_PREFIX_SUCCESS + "TransArmor TID: " + tid);
                return tid;
            }
            else
            {
                Error.PrintError(ident, "Get TransArmor TID Failed", rc);
            }
            return null;
        }

        /// <summary>
        /// Queries with the first of four flags set and the other three cleared. On success it
        /// returns the reply bytes as a hex string; otherwise it returns null.
        /// </summary>
        public string GetMsrSecurePar(string ident)
        {
            byte[] r = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rc = IDT_Device.SharedController.device_getMsrSecurePar(true, false, false, false, ref r, ident);
            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return null; }
            string secPar = "";
            secPar = Common.getHexStringFromBytes(r); 
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get MSR Secure Parameters: " + secPar);
                return secPar;
            }
            else
            {
                Error.PrintError(ident, "MSR Secure Parameters", rc);
            }
            return null;
        }

        /// <summary>
        /// Handles four settings in fixed order: key variant, key format, encryption control, then
        /// TID. Each runs only when its property is non-null; the first two also need one of two
        /// accepted strings, and any other string skips that setting silently. With isVerify true
        /// nothing is written and each setting is only read back and compared. A NOT_AUTHENTICATED
        /// reply to a write returns at once and skips all later settings, but read-back failures
        /// only set verifyWarning and continue.
        /// </summary>
        public void InstallEncryptionSettings(Encryption encryption, string ident, bool isVerify = false)
        {
            RETURN_CODE rc;
            MilaRexComm tComm = Profile.getComm(ident);
            byte variant, variantRet;
            // set encryption variant
            if (encryption.DataEncryptionVariant != null)
            {
                // Matching is case-sensitive. "PIN" converts to 1 and "Data" to 0, the same bytes
                // GetEncryptionVariant decodes.
                if (encryption.DataEncryptionVariant == "Data" || encryption.DataEncryptionVariant == "PIN")
                {
                    //convert
                    variant = (byte)((encryption.DataEncryptionVariant == "PIN") == true ? 1 : 0);
                    if (!isVerify)
                    {
                        Profile.getComm(ident).bypassCheck = true;
                        rc = IDT_Device.SharedController.icc_setKeyTypeForICCDUKPT(variant, ident);
                        if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return; }
                        // A KSN-exhausted reply is logged with the success prefix rather than as a
                        // warning, and the read-back below still runs.
                        if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set Key Encryption Type Successful: " + encryption.DataEncryptionType);
                        }
                        else if (rc == RETURN_CODE.RETURN_CODE_P2_ACCOUNT_DUKPT_KEY_KSN_EXHAUSTED)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Data Encryption Key Cerificate Exist");
                        }
                        else
                        {
                            tComm.verifyWarning = true;
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + Error.GetErrorString("Set Key Encryption Type to " + encryption.DataEncryptionType + " Failed", rc));
                        }
                    }
                    // Read-back runs whether the write was skipped, succeeded or failed. It
                    // compares the raw device byte with the intended one, and a mismatch message
                    // shows the device byte as two-digit hex. A NOT_AUTHENTICATED reply here takes
                    // the read-failure branch rather than returning.
                    variantRet = 0;
                    Profile.getComm(ident).bypassCheck = true;
                    rc = IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref variantRet, ident);
                    if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (variantRet == variant)
                        {
                            IDT_Device.sendViVOConfigCallback(ident,
                            "ViVOconfig > Verfied Key Variant " + encryption.DataEncryptionVariant);
                        }
                        else
                        {
                            tComm.verifyWarning = true;
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                    "Verification Failed: Key Variant " + encryption.DataEncryptionVariant +
                                    ". Device Value = " + variantRet.ToString("X2"));
                        }

                    }
                    else
                    {
                        tComm.verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                "Verification Failed: Device Read Failure Key Variant " + encryption.DataEncryptionVariant);
                    }
                }
            }
            // set Encryption Algo
            if (encryption.DataEncryptionType != null)
            {
                // Only "TDES" (0) and "AES" (1) are accepted. Read-back always uses the ICC
                // key-format query whatever the device type, and passes only on exact equality
                // with 0 or 1. GetEncryptionAlgorithm, by contrast, also maps 0x31 and 0x32.
                if (encryption.DataEncryptionType == "TDES" || encryption.DataEncryptionType == "AES")
                {
                    //covnert
                    byte algo = (byte)((encryption.DataEncryptionType == "AES") == true ? 1 : 0);
                    if (!isVerify)
                    {
                        Profile.getComm(ident).bypassCheck = true;
                        rc = IDT_Device.SharedController.icc_setKeyFormatForICCDUKPT(algo, ident);
                        if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return; }
                        // As with the variant step, a KSN-exhausted reply is logged with the
                        // success prefix and verification continues.
                        if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set Data Encryption Format Successful: " + encryption.DataEncryptionType);
                        }
                        else if (rc == RETURN_CODE.RETURN_CODE_P2_ACCOUNT_DUKPT_KEY_KSN_EXHAUSTED)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Data Encryption Key Cerificate Exist");
                        }
                        else
                        {
                            Profile.getComm(ident).verifyWarning = true;
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + Error.GetErrorString("Set Algorithm Failed for " + encryption.DataEncryptionType, rc));
                        }
                    }

                    // The mismatch message prints the device byte in two-digit hex, for example
                    // "01" when AES is on the device but TDES was wanted.
                    byte algoRet = 0;
                    Profile.getComm(ident).bypassCheck = true;
                    rc = IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref algoRet, ident);
                    if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (algoRet == algo)
                        {
                            IDT_Device.sendViVOConfigCallback(ident,
                            "ViVOconfig > Verfied Encryption Type " + encryption.DataEncryptionType);
                        }
                        else
                        {
                            tComm.verifyWarning = true;
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                    "Verification Failed: Encryption Type " + encryption.DataEncryptionType + ". Device Value" + algoRet.ToString("X2"));
                        }

                    }
                    else
                    {
                        tComm.verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                "Verification Failed: Could Not Read Device Encryption Type " + encryption.DataEncryptionType);
                    }

                }
            }
            // Set Encryption Control
            if (encryption.MsrEncryptionEnabled != null || encryption.IccEncryptionEnabled != null)
            {

                // A missing flag counts as false. So a profile with only MsrEncryptionEnabled =
                // true writes MSR on and ICC off, and verification then expects ICC off as well.
                var mE = encryption.MsrEncryptionEnabled ?? false;
                var iE = encryption.IccEncryptionEnabled ?? false;
                if (!isVerify)
                {
                    Profile.getComm(ident).bypassCheck = true;
                    rc = IDT_Device.SharedController.config_setEncryptionControl(mE, iE, ident);
                    if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return; }
                    // A PKI_TM4_TAMPER reply is logged as the control already being set up, not as
                    // a warning.
                    if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set Encryption Control Successful: MSR - " + (mE == true ? "ON" : "OFF") + ", ICC - " + (iE == true ? "ON" : "OFF"));
                    }
                    else if (rc == RETURN_CODE.RETURN_CODE_PKI_TM4_TAMPER)
                    {
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Encryption Control is set up already");
                    }
                    else
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + Error.GetErrorString("Set Encryption Control failed for MSR - " + (mE == true ? "ON" : "OFF") + ", ICC - " + (iE == true ? "ON" : "OFF"), rc));
                    }
                }
                // Both flags must match. A mismatch in either one sets verifyWarning and logs the
                // wanted values beside the device values.
                bool mE_Ret = false;
                bool iE_Ret = false;
                Profile.getComm(ident).bypassCheck = true;
                rc = IDT_Device.SharedController.config_getEncryptionControl(ref mE_Ret, ref iE_Ret, ident);
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (mE == mE_Ret && iE == iE_Ret)
                    {
                        IDT_Device.sendViVOConfigCallback(ident,
                        "ViVOconfig > Verfied Encryption Status ");
                    }
                    else
                    {
                        tComm.verifyWarning = true;

                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                "Verification Failed: Encryption Status MSR = " + (mE == true ? "true" : "false") + ". ICC = " + (iE == true ? "true": "false") + ". Device Values MSR = " + (mE_Ret == true?"true":"false") + ". ICC = "+ (iE_Ret == true ? "true" : "false"));
                    }

                }
                else
                {
                    tComm.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                            "Verification Failed: Could Not Read Encryption Status ");
                }
            }
            // Set TranArmor TID
            if (encryption.Tid != null)
            {
                // Tid holds hex, which is decoded to bytes and then to an ASCII string for the
                // device; for example, "4131" becomes "A1".
                string tid = Encoding.ASCII.GetString(Common.getByteArray(encryption.Tid));
                if (!isVerify)
                {
                    Profile.getComm(ident).bypassCheck = true;
                    rc = IDT_Device.SharedController.device_setTransArmorID(tid, ident);
                    if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return; }
                    if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set TransArmor TID Successful: " + encryption.Tid);
                    }
                    else
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + Error.GetErrorString("Set TransArmor TID failed: " + encryption.Tid, rc));
                    }
                }

                // The TID is read back even in verify mode and even after a failed write.
                string tid_Ret = null;
                Profile.getComm(ident).bypassCheck = true;
                rc = IDT_Device.SharedController.device_getTransArmorID(ref tid_Ret, ident);
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // The device text is hex-encoded again and both sides are upper-cased. A
                    // stored "4a" therefore matches a device ID of "J", whose hex is "4A".
                    if (Common.getHexStringFromBytes(Encoding.ASCII.GetBytes(tid_Ret)).ToUpper().Equals(encryption.Tid.ToUpper()) == true)
                    {
                        IDT_Device.sendViVOConfigCallback(ident,
                        "ViVOconfig > Verfied TID " + tid_Ret);
                    }
                    else
                    {
                        tComm.verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                "Verification Failed: TID " + encryption.Tid + ". Device value = " + tid_Ret);
                    }

                }
                else
                {
                    tComm.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                            "Verification Failed: Unable to read TID ");
                }
            }
        }

        /// <summary>
        /// Writes both control flags in one call, with no read-back and no verify mode. Unlike the
        /// control step of InstallEncryptionSettings, a tamper reply counts as a failure and sets
        /// verifyWarning. NOT_AUTHENTICATED returns silently.
        /// </summary>
        public void InstallEncryptionEnabled(Boolean MsrEncryptionEnable, Boolean IccEncryptionEnable, string ident)
        {
            RETURN_CODE rc;
            
            Profile.getComm(ident).bypassCheck = true;
            rc = IDT_Device.SharedController.config_setEncryptionControl(MsrEncryptionEnable, IccEncryptionEnable, ident);
            if (rc == RETURN_CODE.RETURN_CODE_NOT_AUTHENTICATED) { return; }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "MSR Set Encryption Successful: MSR - " + (MsrEncryptionEnable == true ? "ON" : "OFF") + ", ICC - " + (IccEncryptionEnable == true ? "ON" : "OFF"));
            }
            else
            {
                Profile.getComm(ident).verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + Error.GetErrorString("MSR Set Encryption failed for MSR - " + (MsrEncryptionEnable == true ? "ON" : "OFF") + ", ICC - " + (IccEncryptionEnable == true ? "ON" : "OFF"), rc));
            }
        }

    }
}
