/*
 * Reads and installs a device's DUKPT key format, key type and MSR/ICC encryption control, keyed
 * by a connection ident, and doubles as the JSON shape for those settings. GetEncryption builds a
 * snapshot by calling the four single-setting getters. Each getter queries the shared device
 * controller, reports success through a config callback and reports a failed call through
 * Error.PrintError. InstallEncryptionSettings applies three independent groups in a fixed order:
 * algorithm (key format), key variant (key type), then encryption control. Every controller call
 * is preceded by setting bypassCheck on the comm object Profile returns for the ident, and install
 * failures set verifyWarning on that object instead of stopping later steps.
 */
using Newtonsoft.Json;

namespace GardaTia.Configs
{
    public class EncryptionVersion1
    {
        /// <summary>
        /// Code passed with every config callback this class sends.
        /// </summary>
        private const RETURN_CODE ConfigCallbackCode = (RETURN_CODE)47;

        /// <summary>
        /// GetEncryptionAlgorithm fills this with "TDES", "AES" or "NONE";
        /// InstallEncryptionSettings acts only on an exact-case "TDES" or "AES", so any other value
        /// skips the algorithm step.
        /// </summary>
        [JsonProperty("algorithm", NullValueHandling = NullValueHandling.Ignore)]
        public string Algorithm { get; set; }

        /// <summary>
        /// Nullable so a config can omit it; null is dropped from JSON, and
        /// InstallEncryptionSettings sends it as false only when Msr is set.
        /// </summary>
        [JsonProperty("icc", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Icc { get; set; }

        /// <summary>
        /// Holds "DATA" or "PIN"; any other value, including null, makes InstallEncryptionSettings
        /// leave the key type alone.
        /// </summary>
        [JsonProperty("key_variant", NullValueHandling = NullValueHandling.Ignore)]
        public string KeyVariant { get; set; }

        /// <summary>
        /// Sent together with Icc in one device call, so the null handling described for Icc
        /// applies here too.
        /// </summary>
        [JsonProperty("msr", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Msr { get; set; }

        /// <summary>
        /// InstallEncryptionSettings never reads this, and GetEncryption sets it to true without
        /// querying the device.
        /// </summary>
        [JsonProperty("pin", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Pin { get; set; }

        /// <summary>
        /// Each initializer runs its own device query, in the order Algorithm, Icc, KeyVariant,
        /// Msr, so config_getEncryptionControl runs twice and two status callbacks are sent. A
        /// failed query yields null for the strings and false for the flags rather than an
        /// exception.
        /// </summary>
        public EncryptionVersion1 GetEncryption(string ident)
        {
            return new EncryptionVersion1
            {
                Algorithm = GetEncryptionAlgorithm(ident),
                Icc = GetEmvEncryption(ident),
                KeyVariant = GetKeyVariant(ident),
                Msr = GetMsrEncryption(ident),
                Pin = true
            };
        }


        /// <summary>
        /// Returns the MSR half of the encryption control pair; on failure it returns false, which
        /// a caller cannot tell apart from MSR being off.
        /// </summary>
        public bool GetMsrEncryption(string ident)
        {
            // Method that returns Msr

            bool msrStatus = false;
            bool iccStatus = false;

            // Set before every controller call in this class.
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE KEC = IDT_Device.SharedController.config_getEncryptionControl(ref msrStatus, ref iccStatus, ident);

            if (KEC == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // The callback reports both flags even though only the MSR flag is returned.
                IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Encryption Control Status: {(msrStatus ? "MSR: ON " : "MSR: OFF ")}{(iccStatus ? "ICC: ON " : "ICC: OFF ")}", ConfigCallbackCode);
                return msrStatus;
            }
            else
            {
                Error.PrintError(ident, "Get Encryption Control Status Failed", KEC);
                return false;
            }
        }

        /// <summary>
        /// Runs the same query as GetMsrEncryption but returns the ICC flag; a failed call again
        /// returns false.
        /// </summary>
        public bool GetEmvEncryption(string ident)
        {
            bool msrStatus = false;
            bool iccStatus = false;

            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE KEC = IDT_Device.SharedController.config_getEncryptionControl(ref msrStatus, ref iccStatus, ident);

            if (KEC == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Encryption Control Status: {(msrStatus ? "MSR: ON " : "MSR: OFF ")}{(iccStatus ? "ICC: ON " : "ICC: OFF ")}", ConfigCallbackCode);
                return iccStatus;
            }
            else
            {
                Error.PrintError(ident, "Get Encryption Control Status Failed", KEC);
                return false;
            }
        }

        /// <summary>
        /// Maps the ICC DUKPT key type byte so that 0x00 gives "DATA" and 0x01 gives "PIN", the
        /// same mapping InstallEncryptionSettings writes back. An unknown byte and a failed call
        /// both return null, but only the failed call goes through Error.PrintError.
        /// </summary>
        public string GetKeyVariant(string ident)
        {
            byte variant = 0;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE CverRet = IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref variant, ident);

            if (CverRet == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (variant == 0x00)
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Key Type For ICCDUKPT Key: Data", ConfigCallbackCode);
                    return "DATA";
                }
                else if (variant == 0x01)
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Key Type For ICCDUKPT Key: PIN", ConfigCallbackCode);
                    return "PIN";
                }
                else
                {
                    // An unknown byte such as 0x02 is reported with the failed prefix and yields
                    // null.
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_FAILED}Key Type For ICCDUKPT Key: Error", ConfigCallbackCode);
                    return null;
                }
            }

            Error.PrintError(ident, "Get Key Type For ICC DUKPT Key Failed", CverRet);
            return null;
        }

        /// <summary>
        /// Maps the ICC DUKPT key format byte so that 0x00 gives "TDES" and 0x01 gives "AES". Any
        /// other byte gives "NONE" with a success callback, so only a failed call returns null.
        /// </summary>
        public string GetEncryptionAlgorithm(string ident)
        {
            byte variant = 0;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE CverRet = IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref variant, ident);
            if (CverRet == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (variant == 0x00)
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Key Type For ICCDUKPT Key: TDES", ConfigCallbackCode);
                    return "TDES";
                }
                else if (variant == 0x01)
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Key Type For ICCDUKPT Key: AES", ConfigCallbackCode);
                    return "AES";
                }
                else
                {
                    // A byte such as 0x02 ends here as "NONE", and that is the only read state in
                    // which InstallEncryptionSettings will write a format.
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Key Type For ICCDUKPT Key: None", ConfigCallbackCode);
                    return "NONE";
                }
            }

            Error.PrintError(ident, "Get Key Type For ICC DUKPT Key Failed", CverRet);
            return null;
        }

        /// <summary>
        /// Keeps going after any failure, and each failure sets verifyWarning and sends a warning
        /// callback instead of calling Error.PrintError. Nothing is returned, so callers learn the
        /// outcome only through callbacks and that flag.
        /// </summary>
        public void InstallEncryptionSettings(EncryptionVersion1 encryption, string ident)
        {
            RETURN_CODE retCode;
            // Assigned separately in the algorithm and variant branches before each use.
            byte dataToSend;
            // Check if the encryption algorithm is specified as "TDES" or "AES"
            if (encryption.Algorithm == "TDES" || encryption.Algorithm == "AES")
            {
                // Determine the current key format
                byte keyFormat = 0;
                // Reads the current format first because a new format is written only when the
                // device reports neither 0x00 nor 0x01.
                Profile.getComm(ident).bypassCheck = true;
                retCode = IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref keyFormat, ident);
                if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Retries the read once; if it fails again, the warning below is sent, no
                    // write is attempted, and the variant and control steps still run.
                    Profile.getComm(ident).bypassCheck = true;
                    retCode = IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref keyFormat, ident);
                }

                // Handle cases where the key format indicates a specific algorithm setting
                if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Profile.getComm(ident).verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}{Error.GetErrorString($"Get Algorithm Failed for {encryption.Algorithm}", retCode)}", ConfigCallbackCode);
                }
                else if (keyFormat == 0x00 || keyFormat == 0x01)
                {
                    // Algorithm is already set to TDES, no change needed
                    if (keyFormat == 0x00 && encryption.Algorithm == "TDES")
                    {
                        // These four checks cover every pairing of format 0x00 or 0x01 with "TDES"
                        // or "AES", so exactly one fires and none writes. For example, format 0x01
                        // with "TDES" only warns that it cannot change to TDES.
                        IDT_Device.sendViVOConfigCallback(ident,
                            $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Algorithm Previously Set to TDES. No Change Required.", ConfigCallbackCode);
                    }

                    // Algorithm is already set to AES, but TDES was requested
                    if (keyFormat == 0x01 && encryption.Algorithm == "TDES")
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident,
                            $"{Constants.DEVICE_LOG_PREFIX_WARNING}Algorithm Previously Set to AES. Cannot change to TDES.", ConfigCallbackCode);
                    }

                    // Algorithm is already set to AES, no change needed
                    if (keyFormat == 0x01 && encryption.Algorithm == "AES")
                    {
                        IDT_Device.sendViVOConfigCallback(ident,
                            $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Algorithm Previously Set to AES. No Change Required.", ConfigCallbackCode);
                    }

                    // Algorithm is already set to TDES, but AES was requested
                    if (keyFormat == 0x00 && encryption.Algorithm == "AES")
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident,
                            $"{Constants.DEVICE_LOG_PREFIX_WARNING}Algorithm Previously Set to TDES. Cannot change to AES.", ConfigCallbackCode);
                    }
                }
                else
                {
                    // Change the encryption algorithm to the specified value
                    dataToSend = (byte)(encryption.Algorithm == "AES" ? 0x01 : 0x00);
                    // Reached only when the read format is neither 0x00 nor 0x01; "AES" writes
                    // 0x01 and "TDES" writes 0x00.
                    Profile.getComm(ident).bypassCheck = true;
                    retCode = IDT_Device.SharedController.icc_setKeyFormatForICCDUKPT(dataToSend, ident);

                    // Log success or failure
                    if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Set Algorithm Successful: {encryption.Algorithm}", ConfigCallbackCode);
                    }
                    else
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        {
                            IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}{Error.GetErrorString($"Set Algorithm Failed for {encryption.Algorithm}", retCode)}", ConfigCallbackCode);
                        };
                    }
                }
            }

            // Handle the KeyVariant settings
            if (encryption.KeyVariant == "DATA" || encryption.KeyVariant == "PIN")
            {
                // Convert the KeyVariant to a byte value
                dataToSend = (byte)(encryption.KeyVariant == "PIN" ? 0x01 : 0x00);
                // The key type is written without reading it first, using the same 0x00 DATA and
                // 0x01 PIN mapping as GetKeyVariant.
                Profile.getComm(ident).bypassCheck = true;
                retCode = IDT_Device.SharedController.icc_setKeyTypeForICCDUKPT(dataToSend, ident);

                // Log success or failure
                if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}Set Key Variant Successful: {encryption.KeyVariant}", ConfigCallbackCode);
                }
                else
                {
                    Profile.getComm(ident).verifyWarning = true;
                    {
                        IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}{Error.GetErrorString($"Set Key Variant Failed for {encryption.KeyVariant}", retCode)}", ConfigCallbackCode);
                    };
                }
            }

            // Check if MSR or ICC encryption settings are defined
            if (encryption.Msr != null || encryption.Icc != null)
            {
                // Both flags go out in one call, so a missing one becomes false. For example, Msr
                // true with Icc null sends MSR ON and ICC OFF.
                var msrEncryption = encryption.Msr ?? false;
                var iccEncryption = encryption.Icc ?? false;
                Profile.getComm(ident).bypassCheck = true;
                // Send the encryption settings to the device
                retCode = IDT_Device.SharedController.config_setEncryptionControl(msrEncryption, iccEncryption, ident);

                // Log success or failure for encryption settings
                if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_SUCCESS}MSR Set Encryption Successful: MSR - {(msrEncryption ? "ON" : "OFF")}, ICC - {(iccEncryption ? "ON" : "OFF")}", ConfigCallbackCode);
                }
                else
                {
                    Profile.getComm(ident).verifyWarning = true;
                    {
                        IDT_Device.sendViVOConfigCallback(ident, $"{Constants.DEVICE_LOG_PREFIX_WARNING}{Error.GetErrorString($"MSR Set Encryption failed for MSR - {(msrEncryption ? "ON" : "OFF")}, ICC - {(iccEncryption ? "ON" : "OFF")}", retCode)}", ConfigCallbackCode);
                    };
                }
            }
        }
    }
}
