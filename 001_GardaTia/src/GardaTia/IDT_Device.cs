/*
 * Runs a firmware package described by an FWManifest on one device, or on the first connected
 * device in all-USB mode, by following a chain of named scripts. It first prepares the device (ADF
 * mode, keyboard-to-serial switch), reads its firmware, bootloader, RT1050, device tree and module
 * versions, and picks a start or recovery script. When a Xamarin Android run resumes, it restores
 * that state from MilaRex_device.nextScript instead. Each pass finds its script, applies PID and
 * version bypass rules, runs the download or utility action, and picks the next script from the
 * script's outcomes. Progress goes to the caller's callback or to sendFirmwareUpdateCallback, and
 * the end state goes to sendCallback.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace GardaTia
{
    public sealed partial class IDT_Device
    {
        /// <summary>
        /// Walks the manifest's script chain for the connection named by ident and returns one code
        /// for the whole package. A normal end of the chain gives RETURN_CODE_DO_SUCCESS or
        /// RETURN_CODE_FAILED, decided by failedFlag. A bypass rule that ends the chain returns
        /// RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, or RETURN_CODE_FAILED on
        /// the greater-equal path when failedFlag is set. Early aborts return their specific error.
        /// On Xamarin Android each download returns RETURN_CODE_DO_SUCCESS with the run parked in
        /// MilaRex_device.nextScript. bypassCheck true switches off all three version bypass rules,
        /// and allUSB requires a non-null callback.
        /// </summary>
        private RETURN_CODE updateFirmwareFromFWManifest(FWManifest manifest, string manifestFilePath, string ident, bool allUSB, FirmwareUpdateCallback callback, bool bypassCheck = false)
        {
            // numScripts and currentScript are passed to device_updateFirmwareType as a total and
            // a running index. numScripts becomes the manifest's script count, while currentScript
            // goes up once per loop pass, so a chain that revisits a script counts it again.
            // Example: three scripts where a failure outcome loops back to the first give an index
            // of 4 against a total of 3.
            int numScripts = 1;
            int currentScript = 0;
            
            // comm is looked up here and again at many later points, because ident can change when
            // the USB interface mode is switched or when the connection is replaced after a reboot
            // or rediscovery. Most device queries below are preceded by the same pattern: a null
            // check, getComm for the current ident, and setting bypassCheck on the connection.
            MilaRexComm comm = Profile.getComm(ident);
            // switchToNewSerialMode becomes true only when this call turned ADF mode on. It is
            // passed to restoreADF on the exit paths, so that helper is told whether the mode was
            // changed here.
            bool switchToNewSerialMode = false;
            // foundBootloader is set by the pre-scan when the manifest holds an ADF SDK or ADF App
            // script, and it gates the ADF preparation block. rebooted limits the extra reboot
            // before ADF firmware downloads to one per call.
            bool foundBootloader = false;
            bool rebooted = false;
            // These module version arrays are captured before any flashing and are read only by
            // the greater-equal and less-equal rules for ADF scripts.
            // startBootloaderModuleVersions serves ADF App scripts and startModuleVersions serves
            // ADF SDK scripts. They stay null when no ADF script exists or a reply is too short,
            // and those rules then compare against 0.0.0.0.
            Version[] startModuleVersions = null;
            Version[] startBootloaderModuleVersions = null;
            int pollmodeScripts = 0;
            // deviceType is read once from the starting connection and is passed to every
            // sendFirmwareUpdateCallback call, even after comm has been replaced by an interface
            // switch or a rediscovery.
            IDT_DEVICE_Types deviceType;

            // first perform pre-check in the case that there are firmware updates
            if (manifest != null && manifest.scripts != null)
            {
                // The pre-scan checks script types only, not names or chain order. One ADF SDK or
                // ADF App script anywhere in the manifest, even one the chain would skip, triggers
                // the ADF stop, mode check and version capture below. The same pass counts device
                // tree scripts into pollmodeScripts.
                foreach (FWScript script in manifest.scripts)
                {
                    if (script.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_SDK || script.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App)
                    {
                        foundBootloader = true;
                    }

                    if (script.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE)
                    {
                        pollmodeScripts++;
                    }
                }
            }

            // ADF preparation stops all ADF apps first. If the mode query succeeds and ADF is off,
            // ADF is switched on and switchToNewSerialMode records that; a failed switch aborts.
            // If ADF is already on, the device is rebooted instead. If the mode query itself
            // fails, neither happens and the version capture below still runs.
            if (foundBootloader)
            {
                bool adfMode = false;
                SharedController.adf_ApplicationControl(ADF_APP_CONTROL.ADF_APP_CONTROL_STOP_ALL, ident);
                if (adf_getADFMode(ref adfMode, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (!adfMode)
                    {
                        if (adf_setADFMode(true, ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            // This return comes before FirmwareUpdateStarted is sent and before
                            // any connection or Profile flag is touched, so the caller receives
                            // only the return code and no completion event for this failure.
                            return RETURN_CODE.RETURN_CODE_INVALID_FILE;
                        }
                        switchToNewSerialMode = true;
                    }
                    else
                    {
                        // The reboot is followed by up to five pings, with a 500 ms pause after
                        // each failed one. A device that never answers therefore costs about 2.5 s
                        // before RETURN_CODE_FAILED is returned.
                        SharedController.device_rebootDevice(ident);
                        bool ping = true;
                        int i = 0;
                        // ping starts true and becomes false on the first successful answer, which
                        // stops the loop. Example: failures on tries one and two and a reply on
                        // try three leave i at 3 and ping false, and preparation continues with
                        // the version capture.
                        for (; ping && i < 5; i++)
                        {
                            if (SharedController.device_pingDevice(ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                ping = false;
                            }
                            else
                            {
                                Common.pause(500);
                            }
                        }

                        if (ping) return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }

                // retrieve current module versions
                byte[] response = null;
                // Two variants of the same command are sent. A reply longer than 64 bytes is
                // parsed by Common.getModuleVersions: the {3, 1} reply fills
                // startBootloaderModuleVersions and the {3, 0} reply fills startModuleVersions.
                // The same response variable is passed by ref to both calls. A short reply or a
                // failed call leaves the matching array null.
                if (SharedController.device_sendVivoCommandP2(199, 199, new byte[] { 3, 1 }, ref response, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (response != null && response.Length > 64)
                    {
                        startBootloaderModuleVersions = Common.getModuleVersions(response);
                    }
                }

                if (SharedController.device_sendVivoCommandP2(199, 199, new byte[] { 3, 0 }, ref response, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (response != null && response.Length > 64)
                    {
                        startModuleVersions = Common.getModuleVersions(response);
                    }
                }

                // Reset so that the first ADF download reached in the loop reboots the device once
                // more just before flashing.
                rebooted = false;
            }

            // The connection is fetched again if the first lookup found nothing, and is marked for
            // an archive update with bypassCheck on. errorTriggered is cleared so that an error
            // left over from an earlier run cannot turn this run's final event into
            // FirmwareUpdateCompletedWithErrors. With no connection, deviceType stays
            // IDT_DEVICE_NONE.
            if (comm == null)
            {
                comm = Profile.getComm(ident);
            }
            deviceType = IDT_DEVICE_Types.IDT_DEVICE_NONE;
            if (comm != null)
            {
                comm.archiveUpdate = true;
                comm.bypassCheck = true;
                comm.errorTriggered = false;
                deviceType = comm.deviceType;
            }

            // The version strings start null and are filled by the device queries below, or
            // restored on resume. They are turned into empty strings before any Contains call or
            // version comparison. forcenexdtload marks a forced recovery script and vetoes every
            // bypass rule on the pass it runs in. failedFlag holds the package's overall failure
            // state.
            bool forceBootload = false;
            string pFWVer = null;
            string blVer = null;
            string ver1050 = null;
            string devtreever = null;
            string modVer = null;
            string currentScript_CSV = null;
            bool forcenexdtload = false;
            bool failedFlag = false;
            // keepFW_Update stays true for the whole run. The exit paths set it back to false,
            // together with clearing the connection's archive state and deleting its temp files.
            Profile.keepFW_Update = true;
            // ADFState records the ADF mode seen by an ADF_GET_STATE script: 0 means not captured,
            // 1 means disabled and 2 means enabled. An ADF_RESTORE_STATE script reads it. The
            // value is saved and restored across Xamarin Android resumes.
            int ADFState = 0;
            bool isK81 = false;
            FWScript scriptElement = null;
            // isFWScript selects the download path over the utility-script switch; it is cleared
            // when a script's type is not SCRIPT_TYPE_FIRMWARE_DOWNLOAD. isKB and dtError are
            // carried through Xamarin Android resumes in the same way.
            bool isFWScript = true;
            bool isKB = comm != null && comm.isKB;
            bool dtError = false;

            // check for keyboard and switch to USB Serial
            if (isKB && comm != null)
            {
                if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO_USB_KB || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_DYNAPRO_USB_KB)
                {
                    if (comm == null)
                    {
                        comm = Profile.getComm(ident);
                    }
                    if (comm != null)
                    {
                        comm.bypassCheck = true;
                    }

                    msr_switchUSBInterfaceMode(false, ref ident);
                    comm = Profile.getComm(ident);
                }
            }

            // check for the main script
            var log = Profile.logManager.GetModuleLogger("Firmware_" + ident);
            // A null nextScript means a fresh run: start events, parameter checks, version queries
            // and the choice of the first script follow. Otherwise this call resumes a Xamarin
            // Android run and restores every tracked value from nextScript, sending no start
            // events.
            if (MilaRex_device.nextScript == null)
            {
                Profile.isFirmwarePackage = true;
                // FirmwareUpdateStarted is sent before the parameters are checked. The
                // invalid-callback and empty-dictionary paths below therefore answer it with
                // FirmwareUpdateCompletedFailure.
                sendCallback(DeviceState.FirmwareUpdateStarted, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                log.Info("performing firmware update");
                log.Debug("updateFirmwareFromFWManifest allUSB: {}, bypassCheck: {}, manifest: {}", allUSB, bypassCheck, manifestFilePath);

                // In all-USB mode callback is invoked directly from here on, so a null callback is
                // rejected with RETURN_CODE_ERR_INVALID_PARAMETER before anything reaches the
                // device.
                if (allUSB && callback == null)
                {
                    log.Error("callback is empty in allUSB mode");
                    Profile.isFirmwarePackage = false;
                    sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                    restoreADF(switchToNewSerialMode, comm);
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                // The callback is registered for this ident before the first progress message is
                // sent.
                setFWUpdateCallback(callback, ident);

                // In all-USB mode the update is driven against entry 0 of the shared connection
                // dictionary, read under its lock. With no entries the run ends with
                // RETURN_CODE_ERR_DISCONNECT after the failure event and restoreADF.
                if (allUSB)
                {
                    bool isEmpty = false;
                    lock (Profile.connectionDict)
                    {
                        if (Profile.connectionDict.Count > 0)
                        {
                            comm = Profile.connectionDict[0];
                            log.Debug("allUSB selected comm: {}", comm.ident);
                        }
                        else
                        {
                            isEmpty = true;
                        }
                    }

                    if (isEmpty)
                    {
                        log.Warn("allUSB: no connected device to flash");
                        Profile.isFirmwarePackage = false;
                        sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_ERR_DISCONNECT, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                        restoreADF(switchToNewSerialMode, comm);
                        return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                    }
                }

                // RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED is sent first, then the
                // manifest's startMessage if it is non-empty. Messages are encoded with
                // Encoding.ASCII, which replaces any character outside ASCII with a question mark,
                // and the same applies to every message sent below.
                if (allUSB)
                {
                    callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED, "");
                    if (manifest.startMessage != null && manifest.startMessage.Length > 0)
                    {
                        callback(Encoding.ASCII.GetBytes(manifest.startMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, "");
                    }
                }
                else
                {
                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED, ident);
                    if (manifest.startMessage != null && manifest.startMessage.Length > 0)
                    {
                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.startMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                    }
                }

                // Version collection starts here. comm is refreshed and bypassCheck set before the
                // query, as before each device query that follows.
                log.Debug("getting firmware version");
                if (comm == null)
                {
                    comm = Profile.getComm(ident);
                }

                if (comm != null)
                {
                    comm.bypassCheck = true;
                }

                // The firmware version read decides the path. RETURN_CODE_UNSUPPORTED_COMMAND is
                // taken to mean the device answers from its bootloader. RETURN_CODE_FAILED gets
                // one retry after 500 ms, and the run goes on whatever the retry returns. Any
                // other result is checked for a bootloader tag first, then for a failed or empty
                // read, which aborts the run.
                RETURN_CODE getFWRet = device_getFirmwareVersion(ref pFWVer, ident);

                if (getFWRet == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)  // in boot mode
                {
                    log.Debug("operation is not allowed, in bootloader");
                    forceBootload = true;
                }
                else if (getFWRet == RETURN_CODE.RETURN_CODE_FAILED)
                {
                    Common.pause(500);
                    // The retry's result is kept in getFWRet but not checked again, so an empty
                    // pFWVer after it leads into the normal version gathering with empty values.
                    getFWRet = device_getFirmwareVersion(ref pFWVer, ident);
                }
                else
                {
                    // The test is case-insensitive, so a version such as BOOTLOADER FW 2, or any
                    // version containing bl anywhere, switches to the forced bootloader path.
                    if (pFWVer != null && pFWVer.Length > 0 && (pFWVer.ToUpper().Contains("BOOT") || pFWVer.ToUpper().Contains("BL")))
                    {
                        log.Debug("fw has BOOT tag, in bootloader, fw: {}", pFWVer);
                        forceBootload = true;
                    }
                    else if (getFWRet != RETURN_CODE.RETURN_CODE_DO_SUCCESS || pFWVer == null || pFWVer.Length == 0)
                    {
                        // This is the abort path. Per-device failure codes and the manifest's
                        // failure message are sent first, then the connection's archive state and
                        // temp files are cleared, the Profile flags reset, the final sendCallback
                        // issued and ADF restored. The other abort paths below keep the same
                        // order.
                        log.Warn("could not get firmware version");
                        log.Debug("fw rv = {}, fwver: {}", getFWRet, (pFWVer != null ? pFWVer : "<empty>"));
                        sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_ERR_OTHER, ident);
                        sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                        if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                        {
                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                        }
                        if (comm == null)
                        {
                            comm = Profile.getComm(ident);
                        }
                        if (comm != null)
                        {
                            comm.archiveUpdate = false;
                            comm.deleteTempFiles();
                        }
                        Profile.keepFW_Update = false;
                        Profile.isFirmwarePackage = false;
                        sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_ERR_OTHER, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                        restoreADF(switchToNewSerialMode, comm);
                        return RETURN_CODE.RETURN_CODE_ERR_OTHER;
                    }
                }

                // A recovery script is picked from the bootloader banner. BOOTLOADER FW 1 selects
                // bootloaderAScript and BOOTLOADER FW 2 selects bootloaderBScript. Anything else,
                // including a null version after RETURN_CODE_UNSUPPORTED_COMMAND, selects
                // k81Script and sets isK81. Every branch sets forcenexdtload, so no version rule
                // can skip the chosen script.
                if (forceBootload)
                {
                    if (pFWVer != null && pFWVer.ToUpper().Contains("BOOTLOADER FW 1"))    // bootloader A
                    {
                        log.Warn("forced switch to bootloader A script");
                        forcenexdtload = true;
                        currentScript_CSV = manifest.bootloaderAScript;
                    }
                    else if (pFWVer != null && pFWVer.ToUpper().Contains("BOOTLOADER FW 2"))   // bootloader B
                    {
                        log.Warn("forced switch to bootloader B script");
                        forcenexdtload = true;
                        currentScript_CSV = manifest.bootloaderBScript;
                    }
                    else        // K81
                    {
                        log.Warn("forced switch to firmware script");
                        forcenexdtload = true;
                        currentScript_CSV = manifest.k81Script;
                        isK81 = true;
                    }
                }
                else
                {
                    // Outside the bootloader the remaining versions are gathered. A failed query
                    // is only logged, and the value stays null until it is normalised to empty in
                    // the loop.
                    log.Debug("getting bootloader version");
                    if (comm == null)
                    {
                        comm = Profile.getComm(ident);
                    }
                    if (comm != null)
                    {
                        comm.bypassCheck = true;
                    }
                    // A failed bootloader read is logged at error level but does not stop the run;
                    // blVer then stays null and becomes empty below.
                    RETURN_CODE retGetBL = device_getBootloaderVersion(ref blVer, ident);
                    if (retGetBL != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        log.Error("could not get bootloader version, rt: {}", retGetBL);
                    }
                    log.Debug("bootloader version: {}", blVer);

                    log.Debug("getting RT1050 fw ver");
                    if (comm == null)
                    {
                        comm = Profile.getComm(ident);
                    }
                    if (comm != null)
                    {
                        comm.bypassCheck = true;
                    }
                    RETURN_CODE retGetRT1050 = device_getRT1050FirmwareVersion(ref ver1050, ident);
                    if (retGetRT1050 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        log.Debug("could not get rt1050 fw, rt: {}", retGetRT1050);
                    }
                    else
                    {
                        log.Debug("rt1050 fw: {}", ver1050);
                    }

                    // The device tree version is queried only on Gen3 connections; on others
                    // devtreever stays null and the device tree rules compare against an empty
                    // string.
                    if (comm.isGen3())
                    {
                        if (comm == null)
                        {
                            comm = Profile.getComm(ident);
                        }
                        if (comm != null)
                        {
                            comm.bypassCheck = true;
                        }

                        retGetRT1050 = device_getDeviceTreeVersion(ref devtreever, true, ident);
                        if (retGetRT1050 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            log.Debug("could not get device tree fw, rt: {}", retGetRT1050);
                        }
                        else
                        {
                            log.Debug("device tree: {}", devtreever);
                        }
                    }

                    log.Debug("getting ModuleVer");
                    if (comm == null)
                    {
                        comm = Profile.getComm(ident);
                    }
                    if (comm != null)
                    {
                        comm.bypassCheck = true;
                    }
                    RETURN_CODE retGetModuleVer = device_getModuleVer(ref modVer, ident);
                    if (retGetModuleVer != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        log.Debug("could not get device module ver, rt: {}", retGetModuleVer);
                    }
                    // A bootloader version of 0.00 is treated like no version. The empty value
                    // makes the greater-equal and less-equal rules skip their bootloader
                    // comparisons, because those require a non-empty blVer.
                    if (blVer == null)
                    {
                        blVer = "";
                    }
                    if (blVer.Equals("0.00"))
                    {
                        blVer = "";
                    }
                }

                // startscript is used only when no recovery script was chosen above, so a device
                // found in its bootloader starts from its recovery script rather than the
                // manifest's normal first script.
                if (manifest.startscript != null && manifest.startscript.Length > 0 && currentScript_CSV == null)
                {
                    currentScript_CSV = manifest.startscript;
                }

                // A manifest with no scripts, or with no starting name at this point, ends the run
                // with RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND. In all-USB mode both codes go to
                // the caller's callback; otherwise they go through sendFirmwareUpdateCallback.
                if (manifest.scripts == null || manifest.scripts.Count == 0 || currentScript_CSV == null)
                {
                    log.Error("bad fw metadata package, no manifest scripts");

                    if (allUSB)
                    {
                        callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, "");
                        callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, "");
                    }
                    else
                    {
                        sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident);
                        sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                    }
                    if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                    {
                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                    }
                    if (comm == null)
                    {
                        comm = Profile.getComm(ident);
                    }
                    if (comm != null)
                    {
                        comm.archiveUpdate = false;
                        comm.deleteTempFiles();
                    }
                    Profile.keepFW_Update = false;
                    Profile.isFirmwarePackage = false;
                    sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                    restoreADF(switchToNewSerialMode, comm);
                    return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND;
                }

                // The manifest's script count becomes the total passed with each download.
                numScripts = manifest.scripts.Count;
            }
            else
            {
                // Resume path: the script element, versions, flags, ADFState and dtError saved
                // before the previous return are restored. The connection's errorTriggered is set
                // back to the saved value, so errors from earlier scripts still count in the final
                // event.
                currentScript_CSV = MilaRex_device.nextScript.currentScript;
                modVer = MilaRex_device.nextScript.modver;
                blVer = MilaRex_device.nextScript.blver;
                pFWVer = MilaRex_device.nextScript.fwver;
                ver1050 = MilaRex_device.nextScript.ver1050;
                devtreever = MilaRex_device.nextScript.verdt;
                forcenexdtload = MilaRex_device.nextScript.forcenexdtload;
                forceBootload = MilaRex_device.nextScript.isBootloader;
                failedFlag = MilaRex_device.nextScript.failedFlag;
                ADFState = MilaRex_device.nextScript.ADFState;
                isK81 = MilaRex_device.nextScript.isK81;
                scriptElement = MilaRex_device.nextScript.script;
                isFWScript = MilaRex_device.nextScript.isFWScript;
                isKB = MilaRex_device.nextScript.isKB;
                if (comm == null)
                {
                    comm = Profile.getComm(ident);
                }
                if (comm != null)
                {
                    comm.errorTriggered = MilaRex_device.nextScript.errorTriggered;
                }

                dtError = MilaRex_device.nextScript.dtError;
            }

            // The loop runs while a non-empty next script name is pending or a Xamarin Android
            // resume is waiting; && binds tighter than ||. A script outcome with an empty or
            // missing runScript therefore ends the chain.
            while (currentScript_CSV != null && currentScript_CSV.Length > 0 || MilaRex_device.nextScript != null)
            {
                // currentScript counts loop passes, including resumed ones.
                currentScript++;
                // Script lookup and the PID and version rules run only on fresh passes. A resumed
                // pass already has its script element and goes straight to the execution block.
                if (MilaRex_device.nextScript == null)
                {
                    log.Debug("processing script: {}", currentScript_CSV);
                    // see if we need to call discover.
                    if (Profile.connectionDict.Count == 0)
                    {
                        log.Info("calling discoverDevice");
                        Profile.discoverDevice();
                        log.Info("after discoverDevice");
                    }
                    // see if we still need to call discover
                    if (Profile.connectionDict.Count == 0)
                    {
                        log.Error("could not find a device in connectionDict, return RETURN_CODE_ERR_DISCONNECT");

                        if (allUSB)
                        {
                            callback(null, RETURN_CODE.RETURN_CODE_REBOOT_FAILED_UNABLE_TO_DISCOVER_DEVICE, "Could not discover device");
                            callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, "");
                            if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                            {
                                callback(Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                            }
                        }
                        else
                        {
                            sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_ERR_DISCONNECT, ident);
                            sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                        }
                        if (comm == null)
                        {
                            comm = Profile.getComm(ident);
                        }
                        if (comm != null)
                        {
                            comm.archiveUpdate = false;
                            comm.deleteTempFiles();
                        }
                        Profile.keepFW_Update = false;
                        Profile.isFirmwarePackage = false;
                        sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_ERR_DISCONNECT, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                        restoreADF(switchToNewSerialMode, comm);
                        return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                    }

                    // Nulls become empty strings so the Contains calls and version comparisons
                    // below always have a string to work on. A 0.00 bootloader version is blanked
                    // again, since verification read-backs can reintroduce it.
                    if (modVer == null)
                    {
                        modVer = "";
                    }
                    if (blVer == null)
                    {
                        blVer = "";
                    }
                    if (blVer.Equals("0.00"))
                    {
                        blVer = "";
                    }
                    // pFWVer is also blanked while forceBootload is set, so a bootloader banner
                    // cannot satisfy a type 255 rule. Example: BOOTLOADER FW 1 would otherwise
                    // match a rule of FW 1.
                    if (pFWVer == null || forceBootload == true)
                    {
                        pFWVer = "";
                    }
                    if (ver1050 == null)
                    {
                        ver1050 = "";
                    }
                    if (devtreever == null)
                    {
                        devtreever = "";
                    }

                    // find script element to run
                    foreach (FWScript script in manifest.scripts)
                    {
                        if (currentScript_CSV.Equals(script.scriptName))
                        {
                            scriptElement = script;
                            break;
                        }
                    }

                    // A null scriptElement ends the run with
                    // RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, following the usual abort
                    // sequence.
                    if (scriptElement == null)
                    {
                        log.Error("Could not find a script in manifest scripts, return RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND");
                        if (allUSB)
                        {
                            callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, "");
                            callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, "");
                            if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                            {
                                callback(Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                            }
                        }
                        else
                        {
                            sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident);
                            sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                            if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                            {
                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                            }
                        }
                        if (comm == null)
                        {
                            comm = Profile.getComm(ident);
                        }
                        if (comm != null)
                        {
                            comm.archiveUpdate = false;
                            comm.deleteTempFiles();
                        }
                        Profile.keepFW_Update = false;
                        Profile.isFirmwarePackage = false;
                        sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                        restoreADF(switchToNewSerialMode, comm);
                        return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND;
                    }

                    // The script's own startMessage is sent before any rule decides whether the
                    // script actually runs, so a bypassed script still announces itself.
                    if (scriptElement.startMessage != null && scriptElement.startMessage.Length > 0)
                    {
                        if (allUSB)
                        {
                            callback(Encoding.ASCII.GetBytes(scriptElement.startMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                        }
                        else
                        {
                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(scriptElement.startMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                        }
                    }

                    // From here, currentScript_CSV holds the next script chosen by a rule. Each
                    // rule block below runs only while it is still null, so at most one of the
                    // PID, equal, greater-equal and less-equal rules redirects a pass. A non-null
                    // value after them also skips the execution block, whose condition requires
                    // null.
                    currentScript_CSV = null;

                    // Only SCRIPT_TYPE_FIRMWARE_DOWNLOAD scripts go through the PID rule, the
                    // version rules and the file loading; other types go to the utility switch.
                    if (scriptElement.scriptType != SCRIPT_TYPE.SCRIPT_TYPE_FIRMWARE_DOWNLOAD)
                    {
                        isFWScript = false;
                    }

                    if (isFWScript)
                    {
                        if (comm == null)
                        {
                            comm = Profile.getComm(ident);
                        }
                        // The PID rule applies only when the connection reports a pid above zero
                        // and the script lists requiredPID values. A device pid in the list lets
                        // the script continue to the version rules. Otherwise the script's
                        // REQUIRED_PID_FAILED outcome is taken, then its FAILED outcome, and if
                        // neither supplies a name the run ends with
                        // RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR.
                        if (comm != null && comm.pid > 0)
                        {
                            if (scriptElement.requiredPID != null && scriptElement.requiredPID.Count > 0)
                            {
                                bool foundPid = false;
                                bool foundScriptWithErr = false;
                                // The list is scanned in full without stopping, and a single
                                // matching entry is enough; duplicates in requiredPID do no harm.
                                foreach (int requiredPid in scriptElement.requiredPID)
                                {
                                    if (requiredPid == comm.pid)
                                    {
                                        foundPid = true;
                                    }
                                }

                                if (!foundPid)
                                {
                                    log.Debug("script pid matched a device pid: {}", comm.pid);

                                    // The outcome loops do not stop at the first match. Every
                                    // matching outcome's message is sent and the last one's
                                    // runScript wins. Example: two REQUIRED_PID_FAILED outcomes
                                    // pointing to A and B send both messages and continue with B.
                                    foreach (FWOutcome outcome in scriptElement.resultScripts)
                                    {
                                        if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_REQUIRED_PID_FAILED)
                                        {
                                            log.Debug("RequestedPid failed, changing script to: {}", outcome.runScript);
                                            currentScript_CSV = outcome.runScript;
                                            foundScriptWithErr = true;

                                            if (allUSB)
                                            {
                                                if (outcome.message != null && outcome.message.Length > 0)
                                                {
                                                    callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                                }
                                            }
                                            else if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                        }
                                    }

                                    // This fallback runs when no REQUIRED_PID_FAILED outcome
                                    // exists: the script's FAILED outcome chooses the next script,
                                    // again with the last match winning.
                                    if (!foundScriptWithErr)
                                    {
                                        log.Debug("check for script with script error result");
                                        foreach (FWOutcome outcome in scriptElement.resultScripts)
                                        {
                                            log.Debug("script with error result found, chaging script to: {}", outcome.runScript);
                                            if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_FAILED)
                                            {
                                                if (allUSB)
                                                {
                                                    if (outcome.message != null && outcome.message.Length > 0)
                                                    {
                                                        callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                                    }
                                                }
                                                else if (outcome.message != null && outcome.message.Length > 0)
                                                {
                                                    sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                                }
                                                currentScript_CSV = outcome.runScript;
                                            }
                                        }
                                    }

                                    // Neither kind of outcome named a script. comm is used without
                                    // a null check here because the enclosing PID test already
                                    // required a connection with a pid.
                                    if (currentScript_CSV == null || currentScript_CSV.Length == 0)
                                    {
                                        log.Error("could not find current script, report pid mismatch");
                                        if (allUSB)
                                        {
                                            callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR, ident);
                                            callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                                            if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                        }
                                        else
                                        {
                                            sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR, ident);
                                            sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                                            if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                                            {
                                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                        }
                                        comm.archiveUpdate = false;
                                        comm.deleteTempFiles();
                                        Profile.keepFW_Update = false;
                                        Profile.isFirmwarePackage = false;
                                        sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                        restoreADF(switchToNewSerialMode, comm);
                                        return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR;
                                    }
                                }
                                else
                                {
                                    log.Debug("device pid is not matching pids in script, dev pid: {}", comm.pid);
                                }
                            }
                            else
                            {
                                log.Debug("no pid set in script, skip");
                            }
                        }
                        else
                        {
                            log.Warn("comm pid is not available? skip??");
                        }

                        // stringIsTrue is shared by the three version rules and reset before each
                        // one.
                        bool stringIsTrue = false;

                        // === VERSION EQUAL ===
                        if (bypassCheck == false && currentScript_CSV == null && scriptElement.bypassIfVersionContains != null && scriptElement.bypassIfVersionContains.Length > 0)
                        {
                            log.Debug("script has version checks set");
                            if ((int)scriptElement.firmwareType < 16)
                            {
                                if (modVer.Contains(scriptElement.bypassIfVersionContains))
                                {
                                    stringIsTrue = true;
                                }
                            }
                            if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050)
                            {
                                if (ver1050.Contains(scriptElement.bypassIfVersionContains))
                                {
                                    stringIsTrue = true;
                                }
                            }
                            if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE)
                            {
                                // A matching device tree version also clears dtError at this
                                // point, so an earlier device tree failure no longer counts
                                // against the final result.
                                if (devtreever.Contains(scriptElement.bypassIfVersionContains))
                                {
                                    // don't execute
                                    dtError = false;
                                    stringIsTrue = true;
                                }
                            }
                            if ((int)scriptElement.firmwareType == 253 || (int)scriptElement.firmwareType == 254 || (int)scriptElement.firmwareType == 252)
                            {
                                if (blVer.Contains(scriptElement.bypassIfVersionContains))
                                {
                                    stringIsTrue = true;
                                }
                            }
                            if ((int)scriptElement.firmwareType == 255)
                            {
                                if (pFWVer.Contains(scriptElement.bypassIfVersionContains))
                                {
                                    stringIsTrue = true;
                                }
                            }
                            // Two vetoes follow. A type 255 match does not count while in
                            // bootloader mode, and no match counts on a forced recovery pass, so
                            // that script is not skipped.
                            if (stringIsTrue == true && (int)scriptElement.firmwareType == 255 && forceBootload == true)
                            {
                                stringIsTrue = false;
                            }
                            if (forcenexdtload)
                            {
                                stringIsTrue = false;
                            }

                            // A match redirects to the VERSION_STRING_MATCH outcome, or failing
                            // that to the SUCCESS outcome. The loops send every matching message
                            // and keep the last runScript, as in the PID rule.
                            if (stringIsTrue)
                            {
                                bool foundScriptWithErr = false;
                                foreach (FWOutcome outcome in scriptElement.resultScripts)
                                {
                                    if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_VERSION_STRING_MATCH)
                                    {
                                        currentScript_CSV = outcome.runScript;
                                        foundScriptWithErr = true;
                                        if (allUSB)
                                        {
                                            if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                        }
                                        else if (outcome.message != null && outcome.message.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                }

                                if (!foundScriptWithErr)
                                {
                                    foreach (FWOutcome outcome in scriptElement.resultScripts)
                                    {
                                        if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_SUCCESS)
                                        {
                                            if (allUSB)
                                            {
                                                if (outcome.message != null && outcome.message.Length > 0)
                                                {
                                                    callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                                }
                                            }
                                            else if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                            currentScript_CSV = outcome.runScript;
                                        }
                                    }
                                }

                                // An empty target ends the whole package here as a success:
                                // completion callbacks, cleanup, then
                                // FirmwareUpdateCompletedWithErrors if the connection recorded an
                                // error or dtError is set, otherwise
                                // FirmwareUpdateCompletedSuccess. Unlike the greater-equal path,
                                // this exit writes no VivoDescription configuration and does not
                                // consult failedFlag.
                                if (currentScript_CSV == null || currentScript_CSV.Length == 0)
                                {
                                    if (allUSB)
                                    {
                                        callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                                        if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                                        {
                                            callback(Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                    else
                                    {
                                        sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                                        if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                    if (comm == null)
                                    {
                                        comm = Profile.getComm(ident);
                                    }
                                    if (comm != null)
                                    {
                                        comm.archiveUpdate = false;
                                        comm.deleteTempFiles();
                                    }
                                    Profile.keepFW_Update = false;
                                    Profile.isFirmwarePackage = false;
                                    if (comm.errorTriggered || dtError)
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedWithErrors, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_ERRORS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                    }
                                    else
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedSuccess, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                    }
                                    restoreADF(switchToNewSerialMode, comm);
                                    return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS;
                                }
                            }

                        }
                        else
                        {
                            log.Debug("script has no version equal checks, ok, skip");
                        }

                        // === VERSION GREATER OR EQUAL ===
                        stringIsTrue = false;
                        // The greater-equal rule starts here. For ADF SDK and ADF App scripts, a
                        // threshold of the form version#token, where the token has exactly 16
                        // characters, is split. The device's module bytes for that ADF type are
                        // read and turned into hex, and a module whose hex contains the token,
                        // compared case-insensitively, sets verReady. verReady counts as a bypass
                        // without any version comparison.
                        if (bypassCheck == false && currentScript_CSV == null && scriptElement.bypassIfVersionGreaterEqualThan != null && scriptElement.bypassIfVersionGreaterEqualThan.Length > 0)
                        {
                            log.Debug("script has GE checks set");
                            bool verReady = false;
                            if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_SDK || scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App)
                            {
                                string verForeground = "";

                                string verEvaluate = scriptElement.bypassIfVersionGreaterEqualThan;
                                if (scriptElement.bypassIfVersionGreaterEqualThan.Contains("#"))
                                {
                                    char[] splitVer = new char[] { '#' };

                                    string[] splitToken = scriptElement.bypassIfVersionGreaterEqualThan.Split(splitVer);
                                    // Example: 2.1.0# followed by 16 characters gives verEvaluate
                                    // 2.1.0 and verForeground the 16 characters. With any other
                                    // split shape, verEvaluate keeps the whole threshold.
                                    if (splitToken.Length == 2)
                                    {
                                        if (splitToken[1].Length == 16)
                                        {
                                            verEvaluate = splitToken[0];
                                            verForeground = splitToken[1];
                                        }
                                    }

                                    // The module bytes request uses the ADF type that matches the
                                    // script type, App or SDK.
                                    ADF_TYPE requestType = ADF_TYPE.ADF_TYPE_SDK;
                                    if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App)
                                    {
                                        requestType = ADF_TYPE.ADF_TYPE_APP;
                                    }
                                    List<byte[]> moduleBytes = null;
                                    comm.bypassCheck = true;
                                    if (SharedController.adf_getModuleBytes(requestType, ref moduleBytes, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                    {
                                        if (moduleBytes != null)
                                        {
                                            if (moduleBytes.Count > 0)
                                            {
                                                foreach (byte[] bytes in moduleBytes)
                                                {
                                                    if (Common.getHexStringFromBytes(bytes).ToUpper().Contains(verForeground.ToUpper()))
                                                    {
                                                        verReady = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Without a token match, the captured start versions are compared
                                // instead. A threshold of the form index:version picks that entry
                                // of the array; otherwise entry 0 is used. Example: 1:3.0.5 with
                                // captured versions 2.0 and 3.1.0 compares 3.1.0 with 3.0.5.
                                if (!verReady)
                                {
                                    Version[] moduleVer = (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App ? startBootloaderModuleVersions : startModuleVersions);
                                    string nextVer = "0.0.0.0";

                                    if (moduleVer != null && moduleVer.Length > 0)
                                    {
                                        if (scriptElement.bypassIfVersionGreaterEqualThan.ToList().Contains(':'))
                                        {
                                            try
                                            {
                                                char[] splitVer = new char[] { ':' };
                                                string[] splitToken = scriptElement.bypassIfVersionGreaterEqualThan.Split(splitVer);
                                                verEvaluate = splitToken[1];
                                                nextVer = moduleVer[Convert.ToInt32(splitToken[0])].ToString();
                                            }
                                            catch { }
                                        }
                                        else
                                        {
                                            nextVer = (moduleVer != null ? moduleVer[0].ToString() : "0.0.0.0");
                                        }
                                    }
                                    // The rule passes when Common.version1Equal2 or
                                    // Common.version1Later2 accepts nextVer against the threshold.
                                    if (Common.version1Equal2(nextVer, verEvaluate) || Common.version1Later2(nextVer, verEvaluate))
                                    {
                                        stringIsTrue = true;
                                    }
                                }
                            }

                            // The remaining type-specific comparisons mirror the equal rule but
                            // use the version helpers. FIRMWARE_TYPE_1050 is compared with the
                            // RT1050 version, types 252 to 254 with the bootloader version only
                            // when one is known, and 255 with the main firmware version. The same
                            // two vetoes follow.
                            if (!verReady)
                            {
                                if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050)
                                {
                                    if (Common.version1Equal2(ver1050, scriptElement.bypassIfVersionGreaterEqualThan) || Common.version1Later2(ver1050, scriptElement.bypassIfVersionGreaterEqualThan))
                                    {
                                        stringIsTrue = true;
                                    }
                                }

                                if (blVer.Length > 0)
                                {
                                    if ((int)scriptElement.firmwareType == 253 || (int)scriptElement.firmwareType == 254 || (int)scriptElement.firmwareType == 252)
                                    {
                                        if (Common.version1Equal2(blVer, scriptElement.bypassIfVersionGreaterEqualThan) || Common.version1Later2(blVer, scriptElement.bypassIfVersionGreaterEqualThan))
                                        {
                                            stringIsTrue = true;
                                        }
                                    }
                                }

                                if ((int)scriptElement.firmwareType == 255)
                                {
                                    if (Common.version1Equal2(pFWVer, scriptElement.bypassIfVersionGreaterEqualThan) || Common.version1Later2(pFWVer, scriptElement.bypassIfVersionGreaterEqualThan))
                                    {
                                        stringIsTrue = true;
                                    }
                                }

                                if (stringIsTrue == true && (int)scriptElement.firmwareType == 255 && forceBootload == true)
                                {
                                    stringIsTrue = false;
                                }

                                if (forcenexdtload)
                                {
                                    stringIsTrue = false;
                                }
                            }

                            // A passing comparison or a token match redirects to the
                            // VERSION_GREATER_EQUAL_THAN outcome, or failing that to SUCCESS, with
                            // the same message and last-match behaviour as the other rules.
                            if (stringIsTrue || verReady)
                            {
                                bool foundScriptWithErr = false;
                                foreach (FWOutcome outcome in scriptElement.resultScripts)
                                {
                                    if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_VERSION_GREATER_EQUAL_THAN)
                                    {
                                        currentScript_CSV = outcome.runScript;
                                        foundScriptWithErr = true;
                                        if (allUSB)
                                        {
                                            if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                        }
                                        else if (outcome.message != null && outcome.message.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                }

                                if (!foundScriptWithErr)
                                {
                                    foreach (FWOutcome outcome in scriptElement.resultScripts)
                                    {
                                        if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_SUCCESS)
                                        {
                                            if (allUSB)
                                            {
                                                if (outcome.message != null && outcome.message.Length > 0)
                                                {
                                                    callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                                }
                                            }
                                            else if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                            currentScript_CSV = outcome.runScript;
                                        }
                                    }
                                }

                                // An empty target ends the package here. Before reporting, the
                                // manifest's VivoDescription configuration file is written when
                                // one is named.
                                if (currentScript_CSV == null || currentScript_CSV.Length == 0)
                                {
                                    if (manifest.VivoDescription != null && manifest.VivoDescription.filename != null && manifest.VivoDescription.filename.Length > 0)
                                    {
                                        if (comm == null)
                                        {
                                            comm = Profile.getComm(ident);
                                        }
                                        if (comm != null)
                                        {
                                            comm.bypassCheck = true;
                                        }
                                        string file = manifest.VivoDescription.filename;
                                        // The hash is checked only when checkHash is set.
                                        // DO_SUCCESS, SUCCESS_WAIT_FOR_REBOOT and
                                        // VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING are accepted, and
                                        // any other result sets failedFlag.
                                        var checkhash = manifest.VivoDescription.checkHash ? VC_OPERATION_TYPE.VC_OPERATION_TYPE_WRITE : VC_OPERATION_TYPE.VC_OPERATION_TYPE_WRITE_IGNORE_HASH;
                                        switch (device_sendConfiguration(file, checkhash, manifest.VivoDescription.checkFWVer, ident, true))
                                        {
                                            case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                                            case RETURN_CODE.RETURN_CODE_SUCCESS_WAIT_FOR_REBOOT:
                                            case RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING:
                                                break;
                                            default:
                                                failedFlag = true;
                                                break;
                                        }
                                    }
                                    // failedFlag, whether set by the configuration write or by an
                                    // earlier script, chooses between the failure and success
                                    // completion codes. A non-empty completedSuccessMessage is
                                    // sent in either case.
                                    if (allUSB)
                                    {
                                        callback(null, failedFlag ? RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE : RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                                        if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                                        {
                                            callback(Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                    else
                                    {
                                        sendFirmwareUpdateCallback(deviceType, null, failedFlag ? RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE : RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                                        if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                    if (comm == null)
                                    {
                                        comm = Profile.getComm(ident);
                                    }
                                    if (comm != null)
                                    {
                                        comm.archiveUpdate = false;
                                        comm.deleteTempFiles();
                                    }
                                    Profile.keepFW_Update = false;
                                    Profile.isFirmwarePackage = false;

                                    // Here ADF is restored before the final event. A set
                                    // failedFlag returns RETURN_CODE_FAILED; otherwise the choice
                                    // between errors and success matches the equal path.
                                    restoreADF(switchToNewSerialMode, comm);

                                    if (failedFlag)
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_FAILED, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                        return RETURN_CODE.RETURN_CODE_FAILED;
                                    }
                                    // && binds tighter than ||, so dtError alone is enough to
                                    // report completion with errors, with or without a connection.
                                    if (comm != null && comm.errorTriggered || dtError)
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedWithErrors, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_ERRORS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                    }
                                    else
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedSuccess, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                    }
                                    return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS;
                                }
                            }
                        }

                        // === VERSION LESS THAN ===
                        stringIsTrue = false;
                        // The less-equal rule has the same structure as greater-equal but no
                        // version#token form. ADF types compare the chosen start module version
                        // and other types their tracked version, using Common.version1Equal2 or
                        // Common.version1Earlier2. Example: 0:1.5 with captured entry 0 of 1.4
                        // compares 1.4 with 1.5.
                        if (bypassCheck == false && currentScript_CSV == null && scriptElement.bypassIfVersionLessEqualThan != null && scriptElement.bypassIfVersionLessEqualThan.Length > 0)
                        {
                            log.Debug("script has LE checks set");

                            if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_SDK || scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App)
                            {
                                string verEvaluate = scriptElement.bypassIfVersionLessEqualThan;
                                Version[] moduleVer = (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App ? startBootloaderModuleVersions : startModuleVersions);
                                string nextVer = "0.0.0.0";

                                if (moduleVer != null && moduleVer.Length > 0)
                                {
                                    if (scriptElement.bypassIfVersionLessEqualThan.ToList().Contains(':'))
                                    {
                                        try
                                        {
                                            char[] splitVer = new char[] { ':' };
                                            string[] splitToken = scriptElement.bypassIfVersionLessEqualThan.Split(splitVer);
                                            verEvaluate = splitToken[1];
                                            // As in the greater-equal rule, a bad index or parse
                                            // error is swallowed and leaves nextVer at 0.0.0.0.
                                            nextVer = moduleVer[Convert.ToInt32(splitToken[0])].ToString();
                                        }
                                        catch { }
                                    }
                                    else
                                    {
                                        nextVer = moduleVer[0].ToString();
                                    }
                                }

                                if (Common.version1Equal2(nextVer, verEvaluate) || Common.version1Earlier2(nextVer, verEvaluate))
                                {
                                    stringIsTrue = true;
                                }
                            }

                            if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050)
                            {
                                if (Common.version1Equal2(ver1050, scriptElement.bypassIfVersionLessEqualThan) || Common.version1Earlier2(ver1050, scriptElement.bypassIfVersionLessEqualThan))
                                {
                                    stringIsTrue = true;
                                }
                            }

                            // Bootloader comparisons are skipped while no bootloader version is
                            // known, so a missing or 0.00 version never bypasses a bootloader
                            // script.
                            if (blVer.Length > 0)
                            {
                                if ((int)scriptElement.firmwareType == 253 || (int)scriptElement.firmwareType == 254 || (int)scriptElement.firmwareType == 252)
                                {
                                    if (Common.version1Equal2(blVer, scriptElement.bypassIfVersionLessEqualThan) || Common.version1Earlier2(blVer, scriptElement.bypassIfVersionLessEqualThan))
                                    {
                                        stringIsTrue = true;
                                    }
                                }
                            }

                            if ((int)scriptElement.firmwareType == 255)
                            {
                                if (Common.version1Equal2(pFWVer, scriptElement.bypassIfVersionLessEqualThan) || Common.version1Earlier2(pFWVer, scriptElement.bypassIfVersionLessEqualThan))
                                {
                                    stringIsTrue = true;
                                }
                            }

                            if (stringIsTrue == true && (int)scriptElement.firmwareType == 255 && forceBootload == true)
                            {
                                stringIsTrue = false;
                            }

                            if (forcenexdtload)
                            {
                                stringIsTrue = false;
                            }

                            // A pass redirects to the VERSION_LESS_EQUAL_THAN outcome, or failing
                            // that to SUCCESS.
                            if (stringIsTrue)
                            {
                                bool foundScriptWithErr = false;
                                foreach (FWOutcome outcome in scriptElement.resultScripts)
                                {
                                    if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_VERSION_LESS_EQUAL_THAN)
                                    {
                                        currentScript_CSV = outcome.runScript;
                                        foundScriptWithErr = true;
                                        if (allUSB)
                                        {
                                            if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                        }
                                        else if (outcome.message != null && outcome.message.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                }

                                if (!foundScriptWithErr)
                                {
                                    foreach (FWOutcome outcome in scriptElement.resultScripts)
                                    {
                                        if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_SUCCESS)
                                        {
                                            if (allUSB)
                                            {
                                                if (outcome.message != null && outcome.message.Length > 0)
                                                {
                                                    callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                                }
                                            }
                                            else if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            }
                                            currentScript_CSV = outcome.runScript;
                                        }
                                    }
                                }

                                // An empty target ends the package as on the equal path, with no
                                // configuration write.
                                if (currentScript_CSV == null || currentScript_CSV.Length == 0)
                                {
                                    if (allUSB)
                                    {
                                        callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                                        if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                                        {
                                            callback(Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                    else
                                    {
                                        sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                                        if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                    }
                                    if (comm == null)
                                    {
                                        comm = Profile.getComm(ident);
                                    }
                                    if (comm != null)
                                    {
                                        comm.archiveUpdate = false;
                                        comm.deleteTempFiles();
                                    }
                                    Profile.keepFW_Update = false;
                                    Profile.isFirmwarePackage = false;
                                    if (comm != null && comm.errorTriggered || dtError)
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedWithErrors, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_ERRORS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                    }
                                    else
                                    {
                                        sendCallback(DeviceState.FirmwareUpdateCompletedSuccess, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                                    }
                                    restoreADF(switchToNewSerialMode, comm);
                                    return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS;
                                }
                            }
                        }
                    }
                }

                // Execution runs when no rule chose another script, or on a resumed pass. rt
                // starts as success, so a utility type with no case in the switch below counts as
                // a successful script.
                if (currentScript_CSV == null || MilaRex_device.nextScript != null)
                {
                    log.Debug("currentScript empty in executor");
                    RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    byte[] data = null;
                    if (isFWScript && MilaRex_device.nextScript == null)
                    {
                        // The recovery override lasts for one pass. It has already vetoed this
                        // pass's rules and is cleared before the download, so later scripts are
                        // checked normally unless a recovery branch sets it again.
                        forcenexdtload = false;

                        // An empty fileName becomes RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND without
                        // touching the file system.
                        if (scriptElement.fileName == null || scriptElement.fileName.Length == 0)
                        {
                            rt = RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
                        }

                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            // The file is looked up as given first, then relative to the
                            // manifest's folder. Example: fileName fw.bin with manifest path
                            // pkg/manifest.xml tries fw.bin and then pkg/fw.bin.
                            if (File.Exists(scriptElement.fileName))
                            {
                                data = File.ReadAllBytes(scriptElement.fileName);
                            }
                            else
                            {
                                var rootPath = Path.GetDirectoryName(manifestFilePath);
                                var filePath = rootPath + Path.DirectorySeparatorChar + scriptElement.fileName;
                                if (File.Exists(filePath))
                                {
                                    data = File.ReadAllBytes(filePath);
                                }
                            }
                            // On Xamarin Android a third lookup asks the connection to resolve the
                            // partial name within its fwupdate area.
                            if (data == null && Profile.XamarinAndroid)
                            {
                                if (comm == null)
                                {
                                    comm = Profile.getComm(ident);
                                }
                                if (comm != null)
                                {
                                    var resFile = comm.getFilePathFromPartialName(scriptElement.fileName, "fwupdate");
                                    if (resFile != null && resFile.Length > 0)
                                    {
                                        data = File.ReadAllBytes(resFile);
                                    }
                                }
                            }
                        }

                        // A missing file and a zero-length file are treated alike and end the run
                        // with RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND.
                        if (data != null && data.Length != 0)
                        {
                            log.Debug("fw file size: {}", data.Length);
                        }
                        else
                        {
                            if (allUSB)
                            {
                                callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND, "");
                                callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, "");
                                if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                                {
                                    callback(Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, "");
                                }
                            }
                            else
                            {
                                sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND, ident);
                                sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                                if (manifest.completedFailMessage != null && manifest.completedFailMessage.Length > 0)
                                {
                                    sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedFailMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                }
                            }
                            if (comm == null)
                            {
                                comm = Profile.getComm(ident);
                            }
                            if (comm != null)
                            {
                                comm.archiveUpdate = false;
                                comm.deleteTempFiles();
                            }
                            Profile.keepFW_Update = false;
                            Profile.isFirmwarePackage = false;
                            sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                            restoreADF(switchToNewSerialMode, comm);
                            return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
                        }
                    }

                    string s = "";

                    if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (comm == null)
                        {
                            comm = Profile.getComm(ident);
                        }
                        if (comm != null)
                        {
                            comm.bypassCheck = true;
                        }
                        // lastUpdateTime is moved 5 seconds ahead after each executed script, so
                        // this wait keeps consecutive script actions at least 5 seconds apart,
                        // checking every 200 ms.
                        while (lastUpdateTime > DateTime.Now)
                        {
                            Common.pause(200);
                        }

                        // In all-USB mode, download scripts go to
                        // FirmwareUpdate.updateFirmwareNEOII_All_USB with the caller's callback.
                        // Utility scripts, and any script on Xamarin Android, end the run with
                        // RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND and a message saying they
                        // cannot run on multi-USB updates.
                        if (allUSB)
                        {
                            if (Profile.XamarinAndroid)
                            {
                                log.Warn("could not find fw file");
                                sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident);
                                sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                                s = "Cannot execute non firmware update script types on multi USB updates";
                                sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                if (comm == null)
                                {
                                    comm = Profile.getComm(ident);
                                }
                                if (comm != null)
                                {
                                    comm.archiveUpdate = false;
                                    comm.deleteTempFiles();
                                }
                                Profile.keepFW_Update = false;
                                restoreADF(switchToNewSerialMode, comm);
                                return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND;
                            }
                            else
                            {
                                if (isFWScript)
                                {
                                    log.Info("allUSB applying fw");
                                    rt = FirmwareUpdate.updateFirmwareNEOII_All_USB(scriptElement.firmwareType, data, callback, true, scriptElement.versionVerificationString);
                                    log.Debug("fw appling rt: {}", rt);
                                }
                                else
                                {
                                    log.Warn("could not find fw file");
                                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident);
                                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                                    s = "Cannot execute non firmware update script types on multi USB updates";
                                    sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                    if (comm == null)
                                    {
                                        comm = Profile.getComm(ident);
                                    }
                                    if (comm != null)
                                    {
                                        comm.archiveUpdate = false;
                                        comm.deleteTempFiles();
                                    }
                                    Profile.keepFW_Update = false;
                                    restoreADF(switchToNewSerialMode, comm);
                                    return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND;
                                }
                            }
                        }
                        else
                        {
                            if (isFWScript)
                            {
                                // On a resumed pass the download already happened before the
                                // previous return, and rt comes from nextScript.error. Clearing
                                // nextScript makes the loop condition depend only on the outcome
                                // chosen below.
                                if (MilaRex_device.nextScript != null)
                                {
                                    // call back from xamarin with the result
                                    rt = MilaRex_device.nextScript.error;
                                    MilaRex_device.nextScript = null;
                                }
                                else
                                {
                                    log.Debug("calling device_updateFirmwareType fw, type: {}", scriptElement.firmwareType);

                                    // Before the first ADF App or ADF SDK download of this call,
                                    // the device is rebooted once.
                                    if (rebooted == false)
                                    {
                                        if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App || scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_SDK)
                                        {
                                            rebooted = true;
                                            device_rebootDevice(ident);
                                        }
                                    }

                                    // dtError covers only the latest download. A failed device
                                    // tree download becomes rt success with dtError set, so the
                                    // connection is not marked errorTriggered. success is forced
                                    // false further down, though, so the script's FAILED outcome
                                    // is followed as for any other failure.
                                    dtError = false;
                                    if (comm == null)
                                    {
                                        comm = Profile.getComm(ident);
                                    }
                                    if (comm != null)
                                    {
                                        comm.bypassCheck = true;
                                    }

                                    // The download receives the type, the file bytes, the running
                                    // index and total, and the file name.
                                    rt = device_updateFirmwareType(scriptElement.firmwareType, data, ident, 0, true, numScripts, currentScript, scriptElement.fileName);

                                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                    {
                                        // a failed device tree update is recorded, the remaining scripts still run
                                        if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE)
                                        {
                                            dtError = true;
                                            rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                        }
                                    }

                                    // On Xamarin Android the run stops after each download. The
                                    // whole state goes into a new MilaRex_device.nextScript with
                                    // error set to success, ADF is restored and
                                    // RETURN_CODE_DO_SUCCESS is returned. A later call with
                                    // nextScript set resumes at the execution block and takes rt
                                    // from nextScript.error. currentScript_CSV is null at this
                                    // point, since execution happens only without a redirect.
                                    if (Profile.XamarinAndroid)
                                    {
                                        MilaRex_device.nextScript = new MilaRex_device.XamarinManifestUpdate();
                                        MilaRex_device.nextScript.manifest = manifest;
                                        MilaRex_device.nextScript.manifestFilePath = manifestFilePath;
                                        MilaRex_device.nextScript.ident = ident;
                                        MilaRex_device.nextScript.callback = callback;
                                        MilaRex_device.nextScript.bypassCheck = bypassCheck;
                                        MilaRex_device.nextScript.currentScript = currentScript_CSV;
                                        MilaRex_device.nextScript.modver = modVer;
                                        MilaRex_device.nextScript.blver = blVer;
                                        MilaRex_device.nextScript.fwver = pFWVer;
                                        MilaRex_device.nextScript.ver1050 = ver1050;
                                        MilaRex_device.nextScript.forcenexdtload = forcenexdtload;
                                        MilaRex_device.nextScript.verdt = devtreever;
                                        MilaRex_device.nextScript.isBootloader = forceBootload;
                                        MilaRex_device.nextScript.failedFlag = failedFlag;
                                        MilaRex_device.nextScript.ADFState = ADFState;
                                        MilaRex_device.nextScript.isK81 = isK81;
                                        MilaRex_device.nextScript.script = scriptElement;
                                        MilaRex_device.nextScript.isFWScript = isFWScript;
                                        if (comm == null)
                                        {
                                            comm = Profile.getComm(ident);
                                        }
                                        if (comm != null)
                                        {
                                            MilaRex_device.nextScript.errorTriggered = comm.errorTriggered;
                                        }

                                        MilaRex_device.nextScript.dtError = dtError;
                                        MilaRex_device.nextScript.error = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

                                        MilaRex_device.nextScript.isKB = isKB;

                                        restoreADF(switchToNewSerialMode, comm);
                                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                    }

                                    // Keyboard devices that were switched away from keyboard mode
                                    // at the start are switched back after each download, and
                                    // ident may change again.
                                    if (isKB && comm != null)
                                    {
                                        if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO_USB_KB || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_DYNAPRO_USB_KB)
                                        {
                                            if (comm == null)
                                            {
                                                comm = Profile.getComm(ident);
                                            }
                                            if (comm != null)
                                            {
                                                comm.bypassCheck = true;
                                            }

                                            msr_switchUSBInterfaceMode(true, ref ident);
                                            comm = Profile.getComm(ident);
                                        }
                                    }
                                }

                                // For a K81 script, a PID or PCI mismatch becomes
                                // RETURN_CODE_FAILED_BOOTLOADER_B_REQUIRED, which the recovery
                                // branch below maps to bootloaderBScript.
                                if (rt == RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR || rt == RETURN_CODE.RETURN_CODE_FW_PCI_MISMATCH)
                                {
                                    if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_K81)
                                    {
                                        log.Warn("Bootloader B required!");
                                        rt = RETURN_CODE.RETURN_CODE_FAILED_BOOTLOADER_B_REQUIRED;
                                    }
                                }

                                log.Debug("device_updateFirmwareType rt: {}", rt);
                                // ident is taken from the connection that getComm currently
                                // returns for it.
                                MilaRexComm comm2 = Profile.getComm(ident);
                                if (comm2 != null)
                                {
                                    ident = comm2.ident;
                                }
                            }
                            else
                            {
                                // Utility scripts are not run on Xamarin Android; the run ends
                                // with RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND without clearing
                                // isFirmwarePackage.
                                if (Profile.XamarinAndroid)
                                {
                                    log.Warn("could not find fw file");
                                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND, ident);
                                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                                    s = "Cannot execute non firmware update script types on multi USB updates";
                                    sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                    if (comm == null)
                                    {
                                        comm = Profile.getComm(ident);
                                    }
                                    if (comm != null)
                                    {
                                        comm.archiveUpdate = false;
                                        comm.deleteTempFiles();
                                    }
                                    Profile.keepFW_Update = false;
                                    restoreADF(switchToNewSerialMode, comm);
                                    return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND;
                                }

                                // Each utility script sends a starting message, makes one
                                // controller call whose code becomes rt, and sends a completion
                                // message only on success. rt then drives the outcome choice just
                                // like a download result.
                                switch (scriptElement.scriptType)
                                {
                                    case SCRIPT_TYPE.SCRIPT_TYPE_PAUSE_5_SECONDS:
                                        log.Info("script: pausing for 5 seconds");
                                        s = "Pausing 5 Seconds...";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // A fixed five-second wait that reports success.
                                        Common.pause(5000);
                                        s = "Pause Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_REBOOT_DEVICE:
                                        log.Info("script: reboot device");
                                        s = "Executing Reboot Script....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // A failed reboot leaves its code in rt and skips the
                                        // completion message, so the script's FAILED outcome is
                                        // followed.
                                        rt = SharedController.device_rebootDevice(ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "Reboot Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_SET_POLL_MODE_1:
                                        log.Info("script: set poll mode 1");
                                        s = "Setting Poll Mode To 1";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // The poll mode scripts differ only in the value 1 to 4
                                        // passed to device_setPollMode.
                                        rt = SharedController.device_setPollMode(1, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "Set Poll Mode 1 Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_SET_POLL_MODE_2:
                                        log.Info("script: set poll mode 2");
                                        s = "Setting Poll Mode To 2";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.device_setPollMode(2, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "Set Poll Mode 2 Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_SET_POLL_MODE_3:
                                        log.Info("script: set poll mode 3");
                                        s = "Setting Poll Mode To 3";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.device_setPollMode(3, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "Set Poll Mode 3 Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_SET_POLL_MODE_4:
                                        s = "Setting Poll Mode To 4";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.device_setPollMode(4, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "Set Poll Mode 4 Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_ERASE_APP_FLASH:
                                        log.Info("script: erase app flash");
                                        s = "Erasing App Flash...";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // The erase result is checked after a debug log; a failure
                                        // skips the completion message.
                                        rt = SharedController.adf_eraseFlash(ADF_TYPE.ADF_TYPE_APP, ident);
                                        log.Debug("script: erase app flash");
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "Erase App Flash Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_GET_STATE:
                                        s = "Getting ADF State...";
                                        log.Info("script: Getting ADF State");
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        bool adfOn = false;
                                        rt = SharedController.adf_getADFMode(ref adfOn, ident);
                                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            log.Debug("ADF state: {}", adfOn);
                                            s = "ADF State ENABLED";
                                            // ADFState 2 records enabled and 1 records disabled,
                                            // for a later ADF_RESTORE_STATE script. A failed query
                                            // leaves ADFState unchanged and rt carries the error.
                                            ADFState = 2;
                                            if (adfOn == false)
                                            {
                                                ADFState = 1;
                                                s = "ADF State DISABLED";
                                            }
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                        else
                                        {
                                            log.Warn("script: could not get ADF State, rt: {}", rt);
                                        }
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_RESTORE_STATE:
                                        // Without a captured state (0), nothing is sent to the
                                        // device and rt becomes RETURN_CODE_ERR_INVALID_PARAMETER,
                                        // which leads to the FAILED outcome.
                                        if (ADFState == 0)
                                        {
                                            log.Warn("previous ADF state is not available");
                                            s = "Restore ADF State Failed. No state previously captured.";
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                            rt = RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                                            break;
                                        }
                                        bool adfOn2 = true;
                                        if (ADFState == 1)
                                        {
                                            adfOn2 = false;
                                        }
                                        s = "Restoring ADF State...";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // State 1 restores ADF off and state 2 restores it on.
                                        rt = SharedController.adf_setADFMode(adfOn2, ident);
                                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            log.Debug("ADF restored");
                                            s = "Restore ADF Complete";
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                        else
                                        {
                                            log.Warn("could not set old ADF mode: {}", rt);
                                        }
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_ERASE_SDK_FLASH:
                                        log.Debug("Erasing SDK Flash");
                                        s = "Erasing SDK Flash...";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.adf_eraseFlash(ADF_TYPE.ADF_TYPE_SDK, ident);
                                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            log.Info("Erase SDK flash complete");
                                            s = "Erase SDK Flash Complete";
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                        else
                                        {
                                            log.Warn("Could not erase SDK flash");
                                        }
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_SET_HID_MODE:
                                        s = "Executing HID Mode Script....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // The USB interface switch passes ident by ref, so later
                                        // calls in this run use the identifier returned by the
                                        // switch.
                                        rt = SharedController.msr_switchUSBInterfaceMode(false, ref ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "HID Mode Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_SET_KB_MODE:
                                        s = "Executing KB Mode Script....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.msr_switchUSBInterfaceMode(true, ref ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "KB Mode Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_ENABLE:
                                        s = "Executing ADF Enable....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // The explicit enable and disable scripts set the mode
                                        // directly and do not update ADFState.
                                        rt = SharedController.adf_setADFMode(true, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "ADF Enable Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_DISABLE:
                                        s = "Executing ADF Disable....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.adf_setADFMode(false, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        s = "ADF Disable Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_STOP_APP:
                                        s = "Executing ADF Stop App....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.adf_ApplicationControl(ADF_APP_CONTROL.ADF_APP_CONTROL_STOP_ALL, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        // After an ADF app control command succeeds, the device is
                                        // rebooted. The reboot result is not part of rt.
                                        device_rebootDevice(ident);
                                        s = "ADF Stop App Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_START_APP_ALL:
                                        s = "Executing ADF Start All App....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.adf_ApplicationControl(ADF_APP_CONTROL.ADF_APP_CONTROL_START_ALL, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        device_rebootDevice(ident);
                                        s = "ADF Start All App Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_START_APP_FIRST:
                                        s = "Executing ADF Start First App....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        rt = SharedController.adf_ApplicationControl(ADF_APP_CONTROL.ADF_APP_CONTROL_START_FIRST, ident);
                                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            break;
                                        }
                                        device_rebootDevice(ident);
                                        s = "ADF Start First  Complete";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        break;
                                    case SCRIPT_TYPE.SCRIPT_TYPE_ADF_START_APP_ADDITIONAL:
                                        s = "Executing ADF Start Additional App....";
                                        sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        // Unlike the other ADF app cases, this one tests for
                                        // success rather than failure, with the same effect:
                                        // reboot and message only on success.
                                        rt = SharedController.adf_ApplicationControl(ADF_APP_CONTROL.ADF_APP_CONTROL_START_ADDITIONAL, ident);
                                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                        {
                                            device_rebootDevice(ident);
                                            s = "ADF Start Additional App Complete";
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(s), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                        break;
                                }
                            }
                        }

                        // After any executed script, the next one may start no sooner than 5
                        // seconds later. comm is looked up again by ident; if it is gone,
                        // failedFlag is set and break leaves the while loop for the final
                        // reporting.
                        lastUpdateTime = DateTime.Now.AddSeconds(5);
                        comm = Profile.getComm(ident);
                        if (comm == null)
                        {
                            failedFlag = true;
                            break;
                        }
                    }

                    // If comm is still null, entry 0 of the connection dictionary is adopted along
                    // with its ident, and a null entry ends the chain as failed. The break leaves
                    // both the lock and the while loop. The same fallback is repeated after each
                    // later wait or discovery.
                    lock (Profile.connectionDict)
                    {
                        if (comm == null)
                        {
                            if (Profile.connectionDict.Count > 0)
                            {
                                comm = Profile.connectionDict[0];
                                if (comm == null)
                                {
                                    failedFlag = true;
                                    break;
                                }
                                ident = comm.ident;
                            }
                        }
                    }

                    // For K81 scripts, an unsupported command is also read as needing bootloader
                    // B.
                    if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_K81)
                    {
                        if (rt == RETURN_CODE.RETURN_CODE_FAILED_BOOTLOADER_B_REQUIRED || rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
                        {
                            log.Warn("Bootloader B required!");
                            rt = RETURN_CODE.RETURN_CODE_FAILED_BOOTLOADER_B_REQUIRED;
                        }
                    }

                    // Any non-success rt marks the connection with errorTriggered, which can turn
                    // an otherwise successful package into completion with errors. dtError forces
                    // success to false without setting errorTriggered.
                    bool success = rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    if (!success && comm != null)
                    {
                        comm.errorTriggered = true;
                    }
                    if (success && dtError)
                    {
                        success = false;
                    }

                    bool verificationFailed = false;
                    // A successful type 255 download gets an extra 3 s pause before any read-back.
                    if (success && (int)scriptElement.firmwareType == 255)
                    {
                        log.Debug("extra 3 seconds sleep after fw update");
                        Common.pause(3000);
                    }

                    lock (Profile.connectionDict)
                    {
                        if (comm == null)
                        {
                            if (Profile.connectionDict.Count > 0)
                            {
                                log.Warn("update comm after fw operations");
                                comm = Profile.connectionDict[0];
                                if (comm == null)
                                {
                                    failedFlag = true;
                                    break;
                                }
                                ident = comm.ident;
                            }
                        }
                    }
                    // If no connection has been found yet, discovery runs once and entry 0 is
                    // adopted afterwards.
                    if (comm == null)
                    {
                        log.Info("updateFirmwareFromFWManifest comm == null call to discoverDevice");
                        Profile.discoverDevice();
                    }
                    lock (Profile.connectionDict)
                    {
                        if (comm == null)
                        {
                            if (Profile.connectionDict.Count > 0)
                            {
                                log.Info("restoring comm after discoveryDevice()");
                                comm = Profile.connectionDict[0];
                                if (comm == null)
                                {
                                    failedFlag = true;
                                    break;
                                }
                                ident = comm.ident;
                            }
                        }
                    }

                    // The comparison uses enum order, so every type at or above FIRMWARE_TYPE_1050
                    // qualifies. On the two pids checked here, a success then waits a further 8 s.
                    if (success && scriptElement.firmwareType >= FIRMWARE_TYPE.FIRMWARE_TYPE_1050 && comm != null)
                    {
                        if (comm.pid == 17936 || comm.pid == 17488)
                        {
                            log.Info("Extra 8s sleep for VP5300/VP5300M");
                            Common.pause(8000);
                        }
                    }
                    lock (Profile.connectionDict)
                    {
                        if (comm == null)
                        {
                            if (Profile.connectionDict.Count > 0)
                            {
                                comm = Profile.connectionDict[0];
                                if (comm == null)
                                {
                                    failedFlag = true;
                                    break;
                                }
                                ident = comm.ident;
                            }
                        }
                    }

                    // On the pid checked here, a success on any type at or above FIRMWARE_TYPE_K81
                    // in enum order waits 20 s.
                    if (success && scriptElement.firmwareType >= FIRMWARE_TYPE.FIRMWARE_TYPE_K81 && comm.pid == 17169)
                    {
                        log.Info("Extra 20s sleep for VP3600");
                        Common.pause(20000);
                    }

                    // verify firmware version here
                    if (success && scriptElement.versionVerificationString != null && scriptElement.versionVerificationString.Length > 0)
                    {
                        if ((int)scriptElement.firmwareType == 255)
                        {
                            log.Debug("verification, calling getFirmwareVersion");
                            if (comm == null)
                            {
                                comm = Profile.getComm(ident);
                            }
                            if (comm != null)
                            {
                                comm.bypassCheck = true;
                            }
                            var t = device_getFirmwareVersion(ref pFWVer, ident);
                            log.Debug("verification, getFirmwareVersion rt: {}", t);
                            // The values read here replace the tracked versions, so the rules for
                            // later scripts compare against the newly flashed firmware.
                            verificationFailed = pFWVer == null || !pFWVer.Contains(scriptElement.versionVerificationString);
                        }

                        if ((int)scriptElement.firmwareType == 253 || (int)scriptElement.firmwareType == 254 || (int)scriptElement.firmwareType == 252)
                        {
                            log.Debug("verification, calling getBootloaderVersion");
                            if (comm == null)
                            {
                                comm = Profile.getComm(ident);
                            }
                            if (comm != null)
                            {
                                comm.bypassCheck = true;
                            }
                            var t = device_getBootloaderVersion(ref blVer, ident);
                            log.Debug("verification, getBootloaderVersion: {}", t);
                            verificationFailed = blVer == null || !blVer.Contains(scriptElement.versionVerificationString);
                        }

                        if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050)
                        {
                            log.Debug("verification, calling RT1050fwVer");
                            if (comm == null)
                            {
                                comm = Profile.getComm(ident);
                            }
                            if (comm != null)
                            {
                                comm.bypassCheck = true;
                            }
                            var t = device_getRT1050FirmwareVersion(ref ver1050, ident);
                            log.Debug("verification, RT1050fwVer: {}", t);
                            verificationFailed = ver1050 == null || !ver1050.Contains(scriptElement.versionVerificationString);
                        }

                        if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE)
                        {
                            log.Debug("verification, calling device tree");
                            if (comm == null)
                            {
                                comm = Profile.getComm(ident);
                            }
                            if (comm != null)
                            {
                                comm.bypassCheck = true;
                            }
                            var t = device_getDeviceTreeVersion(ref devtreever, true, ident);
                            log.Debug("verification, devuce tree: {}", t);
                            verificationFailed = devtreever == null || !devtreever.Contains(scriptElement.versionVerificationString);
                        }

                        // Types 10 and below are verified against the module version.
                        if ((int)scriptElement.firmwareType <= 10)
                        {
                            log.Debug("verification, calling ModuleVersion");
                            if (comm == null)
                            {
                                comm = Profile.getComm(ident);
                            }
                            if (comm != null)
                            {
                                comm.bypassCheck = true;
                            }
                            var t = device_getModuleVer(ref modVer, ident);
                            log.Debug("verification, ModuleVersion: {}", t);
                            verificationFailed = modVer == null || !modVer.Contains(scriptElement.versionVerificationString);
                        }
                    }

                    // After a failure the firmware version is read once more. A reply containing
                    // Boot or -BL- sets forceK81; the test is case-sensitive here, unlike the
                    // start-up check, and the log reports it as still being in the bootloader.
                    bool forceK81 = false;
                    if (!success && comm != null)
                    {
                        log.Debug("Failed, try read firmware version");
                        string fwVerTemp = null;
                        comm.bypassCheck = true;
                        var t = device_getFirmwareVersion(ref fwVerTemp, ident);
                        log.Debug("fwversion rt: {}, version: {}", t, (fwVerTemp != null ? fwVerTemp : "<empty>"));
                        if (fwVerTemp == null)
                        {
                            fwVerTemp = "";
                        }
                        if (fwVerTemp.Contains("Boot") || fwVerTemp.Contains("-BL-"))
                        {
                            forceK81 = true;
                        }
                        log.Debug("still in booloader? {}", forceK81);
                    }

                    // | binds tighter than &&, so this reads: not successful, a connection exists,
                    // and either pid 17520 or forceK81. A K81 script then switches to
                    // bootloaderBScript and a type 254 script to k81Script, both forced. For any
                    // other type no script is chosen and the loop ends with failedFlag unchanged.
                    if (!success && comm != null && comm.pid == 17520 | forceK81)
                    {
                        if (scriptElement.firmwareType == FIRMWARE_TYPE.FIRMWARE_TYPE_K81)
                        {
                            // Check if failed fw update is caused because we are in bootloader B
                            log.Debug("4470 switch to bootloader B script");
                            forcenexdtload = true;
                            currentScript_CSV = manifest.bootloaderBScript;
                        }

                        if ((int)scriptElement.firmwareType == 254)
                        {
                            log.Debug("4470 switch to fw script");
                            forcenexdtload = true;
                            currentScript_CSV = manifest.k81Script;
                        }
                    }
                    else
                    {
                        // Otherwise, recovery codes from the download pick a forced script:
                        // BOOTLOADER_B_REQUIRED goes to bootloaderBScript, BOOTLOADER_A_REQUIRED
                        // to bootloaderAScript, and K81_REQUIRED to k81Script. These names come
                        // straight from the manifest, so a missing one ends the chain.
                        if (rt == RETURN_CODE.RETURN_CODE_FAILED_BOOTLOADER_B_REQUIRED)
                        {
                            log.Debug("forced switch to bootloader B script");
                            forcenexdtload = true;
                            currentScript_CSV = manifest.bootloaderBScript;
                        }
                        else if (rt == RETURN_CODE.RETURN_CODE_FAILED_BOOTLOADER_A_REQUIRED)
                        {
                            log.Debug("forced switch to bootloader A script");
                            forcenexdtload = true;
                            currentScript_CSV = manifest.bootloaderAScript;
                        }
                        else if (rt == RETURN_CODE.RETURN_CODE_FAILED_K81_REQUIRED)
                        {
                            log.Debug("forced switch to K81 script");
                            forcenexdtload = true;
                            currentScript_CSV = manifest.k81Script;
                        }
                        else if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS && !isK81 && comm?.pid == 17520)
                        {
                            log.Debug("4470 forced switch to K81 script");
                            forcenexdtload = true;
                            currentScript_CSV = manifest.k81Script;
                        }
                        else
                        {
                            log.Debug("common checking, success: {}, isBootloader: {}", success, forceBootload);
                            // Leaving the bootloader: after a successful script while
                            // forceBootload was set, all versions are read again and forceBootload
                            // is cleared. The rules for the next scripts then see real versions
                            // rather than the empty strings used in bootloader mode.
                            if (success && forceBootload)
                            {
                                forceBootload = false;

                                log.Debug("checking fw version");
                                if (comm == null)
                                {
                                    comm = Profile.getComm(ident);
                                }
                                if (comm != null)
                                {
                                    comm.bypassCheck = true;
                                }

                                var t = device_getFirmwareVersion(ref pFWVer, ident);
                                log.Debug("fw ver rt: {}, ver: {}", t, (pFWVer != null ? pFWVer : "<empty>"));

                                log.Debug("checking bootloader version");
                                if (comm == null)
                                {
                                    comm = Profile.getComm(ident);
                                }
                                if (comm != null)
                                {
                                    comm.bypassCheck = true;
                                }
                                var v = device_getBootloaderVersion(ref blVer, ident);
                                log.Debug("bootloader version rt: {}, ver: {}", v, (blVer != null ? blVer : "<empty>"));

                                log.Debug("checking rt1050 ver");
                                if (comm == null)
                                {
                                    comm = Profile.getComm(ident);
                                }
                                if (comm != null)
                                {
                                    comm.bypassCheck = true;
                                }
                                var x = device_getRT1050FirmwareVersion(ref ver1050, ident);
                                log.Debug("rt1050 rt: {}, ver: {}", x, "<empty>");


                                log.Debug("checking module version");
                                if (comm == null)
                                {
                                    comm = Profile.getComm(ident);
                                }
                                if (comm != null)
                                {
                                    comm.bypassCheck = true;
                                }
                                var y = device_getModuleVer(ref modVer, ident);
                                log.Debug("module version rt: {}, ver: {}", y, (modVer != null ? modVer : "<empty>"));
                                // A 0.00 bootloader reply is blanked again, as in the start-up
                                // query.
                                if (blVer == null)
                                {
                                    blVer = "";
                                }
                                if (blVer.Equals("0.00"))
                                {
                                    blVer = "";
                                }
                            }

                            // update success call now that we know we're no longer in a bootloader.
                            foreach (FWOutcome outcome in scriptElement.resultScripts)
                            {
                                if (verificationFailed)
                                {
                                    if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_VERSION_VERIFICATION_FAILED)
                                    {
                                        currentScript_CSV = outcome.runScript;
                                        if (allUSB)
                                        {
                                            if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, "");
                                            }
                                        }
                                        else if (outcome.message != null && outcome.message.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }

                                        failedFlag = true;
                                    }
                                }
                                else
                                {
                                    if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_SUCCESS && success)
                                    {
                                        currentScript_CSV = outcome.runScript;
                                        if (allUSB)
                                        {
                                            if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, "");
                                            }
                                        }
                                        else if (outcome.message != null && outcome.message.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                        failedFlag = false;
                                    }

                                    if (outcome.result == SCRIPT_RESULT.SCRIPT_RESULT_FAILED && !success)
                                    {
                                        currentScript_CSV = outcome.runScript;
                                        if (allUSB)
                                        {
                                            if (outcome.message != null && outcome.message.Length > 0)
                                            {
                                                callback(Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, "");
                                            }
                                        }
                                        else if (outcome.message != null && outcome.message.Length > 0)
                                        {
                                            sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(outcome.message), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                                        }
                                        failedFlag = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // An empty name from an outcome is normalised to null; the loop condition ends the
                // chain either way.
                if (currentScript_CSV != null && currentScript_CSV.Length == 0)
                {
                    log.Info("done, reset currentScript");
                    currentScript_CSV = null;
                }

                // Each pass ends by looking the connection up again by ident. If it is gone, the
                // chain stops as failed and goes to the final reporting.
                comm = Profile.getComm(ident);
                if (comm == null)
                {
                    failedFlag = true;
                    break;
                }

                // In all-USB mode, entry 0 of the dictionary is taken for the next pass, even if
                // another connection was found by ident.
                lock (Profile.connectionDict)
                {
                    if (allUSB)
                    {
                        if (Profile.connectionDict.Count > 0)
                        {
                            comm = Profile.connectionDict[0];
                        }
                    }
                }
            }

            log.Debug("leaving script routine, failed flag: {}", failedFlag);

            // done with updates. Reset state
            if (comm == null)
            {
                // After the chain ends, the connection's SDK status is reset before the completion
                // is reported.
                comm = Profile.getComm(ident);
            }
            if (comm != null)
            {
                comm.resetSDKStatus();
            }

            // All-USB completion restores ADF, sends the manifest's success message whatever the
            // outcome, then sends failure or success according to failedFlag. No configuration
            // file is written in this mode.
            if (allUSB)
            {
                restoreADF(switchToNewSerialMode, comm);
                if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                {
                    callback(Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, "");
                }

                if (failedFlag)
                {
                    callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, "");
                }
                else
                {
                    callback(null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, "");
                }
            }
            else
            {
                // Single-device completion writes the VivoDescription configuration first,
                // accepting the same result codes as the greater-equal exit. A failed write turns
                // the package into a failure; then ADF is restored and the completion codes are
                // sent.
                if (manifest.VivoDescription != null && manifest.VivoDescription.filename != null && manifest.VivoDescription.filename.Length > 0)
                {
                    if (comm == null)
                    {
                        comm = Profile.getComm(ident);
                    }
                    if (comm != null)
                    {
                        comm.bypassCheck = true;
                    }
                    string file = manifest.VivoDescription.filename;
                    var checkhash = manifest.VivoDescription.checkHash ? VC_OPERATION_TYPE.VC_OPERATION_TYPE_WRITE : VC_OPERATION_TYPE.VC_OPERATION_TYPE_WRITE_IGNORE_HASH;
                    switch (device_sendConfiguration(file, checkhash, manifest.VivoDescription.checkFWVer, ident, true))
                    {
                        case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                        case RETURN_CODE.RETURN_CODE_SUCCESS_WAIT_FOR_REBOOT:
                        case RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING:
                            break;
                        default:
                            failedFlag = true;
                            break;
                    }
                }
                restoreADF(switchToNewSerialMode, comm);
                if (manifest.completedSuccessMessage != null && manifest.completedSuccessMessage.Length > 0)
                {
                    sendFirmwareUpdateCallback(deviceType, Encoding.ASCII.GetBytes(manifest.completedSuccessMessage), RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE, ident);
                }

                if (failedFlag)
                {
                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE, ident);
                }
                else
                {
                    sendFirmwareUpdateCallback(deviceType, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS, ident);
                }
            }

            // failedFlag decides the return value. A successful result is reported as
            // FirmwareUpdateCompletedWithErrors when the connection recorded an error or dtError
            // is set (&& binds tighter than ||), and as FirmwareUpdateCompletedSuccess otherwise.
            RETURN_CODE result = (failedFlag == false) ? RETURN_CODE.RETURN_CODE_DO_SUCCESS : RETURN_CODE.RETURN_CODE_FAILED;
            log.Debug("fw archive flashing result: {}", result);
            if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                Profile.isFirmwarePackage = false;
                sendCallback(DeviceState.FirmwareUpdateCompletedFailure, null, null, null, result, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
            }
            else
            {
                Profile.isFirmwarePackage = false;
                if (comm != null && comm.errorTriggered || dtError)
                {
                    sendCallback(DeviceState.FirmwareUpdateCompletedWithErrors, null, null, null, RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_ERRORS, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                }
                else
                {
                    sendCallback(DeviceState.FirmwareUpdateCompletedSuccess, null, null, null, result, ident, false, IDT_DEVICE_Types.IDT_DEVICE_NONE);
                }
            }
            // Final cleanup mirrors the abort paths: the archive state and temp files on the
            // connection, then keepFW_Update.
            if (comm != null)
            {
                comm.archiveUpdate = false;
                comm.deleteTempFiles();
            }
            Profile.keepFW_Update = false;

            // The return value reflects only failedFlag; a completion with errors still returns
            // RETURN_CODE_DO_SUCCESS.
            return result;
        }
    }
}
