/*
 * Holds a version 1.0.0 device profile read from JSON and applies it to the reader named by an
 * identifier string. LoadProfile walks the sections in a fixed order: contact CAPKs, AIDs and
 * terminal data, then contactless CAPKs, configuration groups and AIDs, then MSR settings, CRLs,
 * encryption and device commands. Each non-empty section goes to a reused helper object, together
 * with the install mode from InstallRules. Between steps it polls for cancellation and returns
 * false as soon as one is seen. When IsVerify is set, the remove-all, MSR and encryption steps are
 * skipped and every install mode passes through VerifyMode, and the closing callback reports the
 * result from the comm's verifyWarning flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GardaTia.Configs;


namespace GardaTia.Format1_0_0
{
    /// <summary>
    /// Newtonsoft fills the JSON-mapped properties; version and install_rules are marked
    /// Required.Always, so deserialization throws without them. Any other section may be absent, in
    /// which case it stays null and LoadProfile skips it.
    /// </summary>
    public class DeviceConfig : IBaseFormat
    {
        /// <summary>
        /// This is the version of the config file.
        /// </summary>
        [JsonProperty("version", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("config_meta", NullValueHandling = NullValueHandling.Ignore)]
        public ConfigMeta ConfigMeta { get; set; }

        /// <summary>
        /// This object describes how the config should be installed on the device.
        /// </summary>
        [JsonProperty("install_rules", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public InstallRules InstallRules { get; set; }

        //config data

        /// <summary>
        /// This object has the contact configuration data.
        /// </summary>
        [JsonProperty("contact", NullValueHandling = NullValueHandling.Ignore)]
        public Contact Contact { get; set; }

        /// <summary>
        /// Applied only when Device.HasContactless is true; a null Contactless skips the whole
        /// contactless block without error.
        /// </summary>
        [JsonProperty("contactless", NullValueHandling = NullValueHandling.Ignore)]
        public Contactless Contactless { get; set; }

        /// <summary>
        /// List of CRLs in the file.
        /// </summary>
        [JsonProperty("crl", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Crl { get; set; }

        /// <summary>
        /// Run only when ExecuteDeviceCommands is set. Unlike MSR and encryption settings, these
        /// still run during a verify and receive IsVerify.
        /// </summary>
        [JsonProperty("device_commands", NullValueHandling = NullValueHandling.Ignore)]
        public List<DeviceCommand> DeviceCommands { get; set; }

        /// <summary>
        /// Written only when SetEncryption is true and this is not a verify; an absent section
        /// skips the step even if SetEncryption is true.
        /// </summary>
        [JsonProperty("encryption", NullValueHandling = NullValueHandling.Ignore)]
        public EncryptionVersion1 Encryption { get; set; }

        /// <summary>
        /// Installed only when Device.HasMSRSettings and SetMsrSettings are both true, this is not
        /// a verify, and the list is non-empty.
        /// </summary>
        [JsonProperty("msr_settings", NullValueHandling = NullValueHandling.Ignore)]
        public List<MsrSetting> MsrSettings { get; set; }


        //private SDK Objects reused in Methods
        private MsrSetting xMsrSetting = new MsrSetting();
        /// <summary>
        /// Shared by the HID switch at the start of LoadProfile and by the MSR and device-command
        /// installers, which receive it as an argument.
        /// </summary>
        private Mode xMode = new Mode();
        /// <summary>
        /// Serves both contact and contactless CAPKs: it is called with false in the contact block
        /// and with true in the contactless block.
        /// </summary>
        private Capk xCapk = new Capk();
        /// <summary>
        /// Like xCapk, it is called with false for contact AIDs and with true for contactless AIDs.
        /// </summary>
        private AID xAID = new AID();
        private CRL xCRL = new CRL();
        private Terminal xTerminal = new Terminal();
        private ConfigGroup xConfigGroup = new ConfigGroup();
        private EncryptionVersion1 xEncryptionVersion1 = new EncryptionVersion1();
        private DeviceCommand xDeviceCommand = new DeviceCommand();

        /// <summary>
        /// VERIFY operation: nothing is removed or written; each listed item is read back from the
        /// reader and compared, and a difference sets the comm's verifyWarning.
        /// </summary>
        [JsonIgnore]
        public bool IsVerify { get; set; }

        /// <summary>
        /// Returns false if no comm exists for ident, if the HID switch fails, or if a cancel is
        /// seen at any checkpoint. Otherwise it returns true, even when a compare found
        /// differences; those are reported only through the final callback. ident is passed by ref
        /// to the HID switch, the MSR installer and the device-command installer, so any change
        /// they make is seen by every later step.
        /// </summary>
        public bool LoadProfile(ref string ident)
        {
            // With no comm for ident, nothing is touched and not even the start callback is sent.
            var comm = Profile.getComm(ident);
            if (comm == null)
            {
                return false;
            }

            // Marks the comm as being in a config update with no pending cancel before any device
            // work. The normal path clears both flags again at the end.
            comm.cancelvivoUpdate = false;
            comm.vivoUpdate = true;
            Device.UpdateDevice(ident);

            // The STARTING callback goes out before the mode switch, so a failed switch is
            // followed by a separate failure callback.
            ZALNORIA_Device.sendViVOConfigCallback(ident, "ViVOconfig > Started loading profile to device...", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_STARTING);

            // The switch runs only for the KB device type when the rules ask for HID mode; other
            // device types go straight to the sections.
            if (InstallRules.RequiresHidMode && comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
            {
                // On failure the update flag is cleared and the method stops before any section is
                // written.
                if (xMode.KBToHID(ref ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    comm.vivoUpdate = false;
                    ZALNORIA_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "Failed switching mode...", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_FAILED_TO_CHANGE_MODE);
                    return false;
                }
            }

            // Contact sections are applied only if the device reports contact support; otherwise
            // Contact is ignored even when present.
            if (Device.HasContact)
            {
                if (Contact != null)
                {
                    //capk operations

                    if (InstallRules.RemoveAllCAPK && !IsVerify)
                    {
                        // Each device call is bracketed by cancel checks: one before it starts and
                        // one after it returns. A cancel raised during the call therefore stops
                        // the next step. A remove-all runs before the listed items of its category
                        // are applied.
                        if(Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        xCapk.RemoveAllCAPK(false, ident);
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    // A null or empty list skips this step and its cancel checks; the remove-all
                    // above has already run on its own flag.
                    if (Contact?.Capk != null && Contact.Capk.Count > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        // Outside a verify the configured mode passes through unchanged. Any other
                        // value, such as null or a different case like "add", matches no case and
                        // the CAPKs are left untouched.
                        string mode = VerifyMode(InstallRules.InstallModeCAPK);

                        switch (mode)
                        {
                            case "ADD":
                                xCapk.AddCAPKS(Contact.Capk, false, ident);
                                break;

                            case "OVERWRITE":
                                // IsVerify is forwarded only to the OVERWRITE calls, because
                                // VerifyMode turns every verified ADD or OVERWRITE into OVERWRITE.
                                xCapk.OverwriteCAPKS(Contact.Capk, false, ident, IsVerify);
                                break;

                            case "REMOVE":
                                xCapk.RemoveCAPKS(Contact.Capk, false, ident);
                                break;
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    //aid operations
                    if (InstallRules.RemoveAllAID && !IsVerify)
                    {
                        if(Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        xAID.RemoveAllAID(false, ident);
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    if (Contact?.AID != null && Contact.AID.Count > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        string mode = VerifyMode(InstallRules.InstallModeAID);

                        switch (mode)
                        {
                            case "ADD":
                                xAID.AddAIDS(Contact.AID, false, ident);
                                break;

                            case "OVERWRITE":
                                xAID.OverwriteAIDS(Contact.AID, false, ident, IsVerify);
                                break;

                            case "REMOVE":
                                xAID.RemoveAIDS(Contact.AID, false, ident);
                                break;
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    //terminal data operations
                    if (InstallRules.RemoveAllTerminalData && !IsVerify)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        xTerminal.RemoveAllTerminalData(ident);
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    // Terminal data is tested by the length of Data rather than a list count; a
                    // Terminal with null or empty Data skips the step.
                    if (Contact?.Terminal?.Data != null && Contact.Terminal.Data.Length > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        string mode = VerifyMode(InstallRules.InstallModeTerminalData);

                        switch (mode)
                        {
                            case "ADD":
                                xTerminal.AddTerminalData(Contact.Terminal, ident);
                                break;

                            case "OVERWRITE":
                                xTerminal.OverwriteTerminalData(Contact.Terminal, ident, IsVerify);
                                break;

                            case "REMOVE":
                                xTerminal.RemoveConfigTerminalData(Contact.Terminal, ident);
                                break;
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }
                }
            }

            // The contactless block mirrors the contact one, with true passed for CAPKs and AIDs
            // and configuration groups in place of terminal data.
            if (Device.HasContactless)
            {
                if (Contactless != null)
                {
                    //capk CTLS operations

                    if (InstallRules.RemoveAllCAPKCTLS && !IsVerify)
                    {
                        if(Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        xCapk.RemoveAllCAPK(true, ident);
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    if (Contactless?.Capk != null && Contactless.Capk.Count > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        string mode = VerifyMode(InstallRules.InstallModeCAPKCTLS);

                        switch (mode)
                        {
                            case "ADD":
                                xCapk.AddCAPKS(Contactless.Capk, true, ident);
                                break;

                            case "OVERWRITE":
                                xCapk.OverwriteCAPKS(Contactless.Capk, true, ident, IsVerify);
                                break;

                            case "REMOVE":
                                xCapk.RemoveCAPKS(Contactless.Capk, true, ident);
                                break;
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    //configuration group operations
                    if (InstallRules.RemoveAllConfigurationGroups && !IsVerify)
                    {
                        if(Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        // Clears all configuration groups before any listed groups are added or
                        // overwritten below.
                        xConfigGroup.RemoveAllConfigGroupsV1(ident);
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    if (Contactless?.ConfigurationGroups != null && Contactless.ConfigurationGroups.Count > 0)
                    {
                        if(Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        string mode = VerifyMode(InstallRules.InstallModeConfigurationGroups);

                        // This switch has no REMOVE case; a configuration-group REMOVE is carried
                        // out in the later block, after the contactless AIDs.
                        switch (mode)
                        {
                            case "ADD":
                                xConfigGroup.AddConfigGroupsV1(Contactless.ConfigurationGroups, ident);
                                break;

                            case "OVERWRITE":
                                xConfigGroup.OverwriteConfigGroups(Contactless.ConfigurationGroups, ident, IsVerify);
                                break;
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    //aid CTLS operations

                    if (Contactless?.AID != null && Contactless.AID.Count > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        string mode = VerifyMode(InstallRules.InstallModeAIDCTLS);

                        switch (mode)
                        {
                            case "ADD":
                                xAID.AddAIDS(Contactless.AID, true, ident);
                                break;

                            case "OVERWRITE":
                                xAID.OverwriteAIDS(Contactless.AID, true, ident, IsVerify);
                                break;

                            case "REMOVE":
                                xAID.RemoveAIDS(Contactless.AID, true, ident);
                                break;
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }

                    // Second pass over the same configuration groups, placed after the contactless
                    // AIDs, which handles only REMOVE.
                    if (Contactless?.ConfigurationGroups != null && Contactless.ConfigurationGroups.Count > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        // Checks the raw rule and IsVerify directly instead of going through
                        // VerifyMode. Example: rule "REMOVE" with IsVerify true removes nothing;
                        // with IsVerify false the listed groups are removed.
                        if (InstallRules.InstallModeConfigurationGroups == "REMOVE" && !IsVerify)
                        {
                            xConfigGroup.RemoveConfigGroups(Contactless.ConfigurationGroups, ident);
                        }
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }
                }
            }

            // MSR settings depend on the device capability flag as well as the install rule. The
            // CRL, encryption and device-command steps below have no capability check.
            if (Device.HasMSRSettings)
            {
                if (InstallRules.SetMsrSettings && !IsVerify)
                {
                    if (MsrSettings != null && MsrSettings.Count > 0)
                    {
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                        // ident goes by ref and xMode is shared, so the installer can use the same
                        // mode helper as the HID switch.
                        xMsrSetting.InstallMSRSettings(MsrSettings, ref ident, xMode);
                        if (Profile.checkVivoCancel(comm))
                        {
                            return false;
                        }
                    }
                }
            }

            if (InstallRules.RemoveAllCRL && !IsVerify)
            {
                if (Profile.checkVivoCancel(comm))
                {
                    return false;
                }
                xCRL.RemoveAllCRLs(ident);
                if (Profile.checkVivoCancel(comm))
                {
                    return false;
                }
            }

            if (Crl != null && Crl.Count > 0)
            {
                if (Profile.checkVivoCancel(comm))
                {
                    return false;
                }
                // CRLs are plain strings, but they follow the same ADD, OVERWRITE or REMOVE
                // dispatch as the other lists.
                string mode = VerifyMode(InstallRules.InstallModeCRL);

                switch (mode)
                {
                    case "ADD":
                        xCRL.AddCrls(Crl, ident);
                        break;

                    case "OVERWRITE":
                        xCRL.OverwriteCrls(Crl, ident, IsVerify);
                        break;

                    case "REMOVE":
                        xCRL.RemoveCrls(Crl, ident);
                        break;
                }
                if (Profile.checkVivoCancel(comm))
                {
                    return false;
                }
            }

            if (InstallRules.SetEncryption && !IsVerify)
            {
                if (Encryption != null)
                {
                    if (Profile.checkVivoCancel(comm))
                    {
                        return false;
                    }
                    xEncryptionVersion1.InstallEncryptionSettings(Encryption, ident);
                    if (Profile.checkVivoCancel(comm))
                    {
                        return false;
                    }
                }
            }

            // This is the only optional step that still runs during a verify; IsVerify is passed
            // through to the installer.
            if (InstallRules.ExecuteDeviceCommands)
            {
                if (DeviceCommands != null && DeviceCommands.Count > 0)
                {
                    if (Profile.checkVivoCancel(comm))
                    {
                        return false;
                    }
                    xDeviceCommand.InstallDeviceCommands(DeviceCommands, ref ident, xMode, IsVerify);

                    //break after we sent protocol ITP in the list
                    foreach (var deviceCommand in DeviceCommands)
                    {
                        string protocol = deviceCommand.protocol?.Replace(" ", "").ToUpper();
                        if (protocol == "ITP")
                        {
                            break;
                        }
                    }
                    if (Profile.checkVivoCancel(comm))
                    {
                        return false;
                    }
                }
            }
            comm.cancelvivoUpdate = false;
            comm.vivoUpdate = false;
            // The outcome names the read-back: a difference found by a write's or a verify's compare is a warning / a failed verify.
            bool differs = (Profile.getComm(ident) ?? comm).verifyWarning;
            // Example: a verify with a difference reports VERIFY_FAILED, and a write with no
            // difference reports WRITE_SUCCESS. In all four outcomes the method returns true.
            if (IsVerify)
            {
                ZALNORIA_Device.sendViVOConfigCallback(ident, "ViVOconfig > Finished verifying profile on device", differs ? RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_VERIFY_FAILED : RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_VERIFY_SUCCESS);
            }
            else
            {
                ZALNORIA_Device.sendViVOConfigCallback(ident, "ViVOconfig > Finished loading profile to device", differs ? RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING : RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS);
            }
            return true;
        }

        /// <summary>A VERIFY checks what ADD or OVERWRITE would have written; REMOVE has nothing to check.</summary>
        private string VerifyMode(string mode)
        {
            // Outside a verify the mode is returned exactly as given, so ADD, OVERWRITE and REMOVE
            // act as configured.
            if (!IsVerify)
            {
                return mode;
            }
            // Example: a verify with "ADD" yields "OVERWRITE", and with "REMOVE" or null yields
            // null, which matches no switch case, so that section is skipped.
            return mode == "ADD" || mode == "OVERWRITE" ? "OVERWRITE" : null;
        }

        public bool CaptureProfile(ref string ident, string memo = null)
        {
            return false;
        }
    }
}
