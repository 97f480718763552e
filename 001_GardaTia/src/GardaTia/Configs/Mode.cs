/*
 * Switches a reader's USB interface between keyboard and HID modes through the shared controller.
 * Both methods announce the attempt, set bypassCheck on the identifier's comm profile, and issue
 * the same switch command with opposite flags. The identifier is passed by reference, so any value
 * the controller writes back reaches the caller and the later messages. An unsupported command is
 * reported as not applicable and turned into success.
 */
using System.Linq;

namespace GardaTia.Configs
{
    // Mode define the device modes and consists methods to switch the modes.
    public class Mode
    {
        // KBToHID switchs from keyboard mode to HID mode
        public RETURN_CODE KBToHID(ref string ident)
        {
            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Attempting to switch modes, if applicable  (please wait)...", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            Profile.getComm(ident).bypassCheck = true;
            // Passing false selects the keyboard-to-HID direction; HIDToKB passes true to the same
            // command.
            RETURN_CODE rt = IDT_Device.SharedController.msr_switchUSBInterfaceMode(false, ref ident);

            // A reader without this command is treated as needing no switch, so the caller sees
            // success instead of an unsupported code.
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Mode switch not applicable", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Mode Switch Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
            // Any other failure code is returned unchanged, with no message or error report.
            return rt;
        }

        // HIDToKB switchs from HID mode to keyboard mode
        public RETURN_CODE HIDToKB(ref string ident)
        {
            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Attempting to switch modes, if applicable (please wait)...", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            Profile.getComm(ident).bypassCheck = true;
            // ident may hold a different value after this call because it is passed by reference.
            // The messages below use whatever value the call leaves.
            RETURN_CODE rt = IDT_Device.SharedController.msr_switchUSBInterfaceMode(true, ref ident);

            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Mode switch not applicable", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Mode Switch Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
            return rt;
        }
    }
}
