/*
 * Sends two one-shot device commands, a reset and a clock set, through the shared IDT_Device
 * controller after setting bypassCheck. Success is reported through the config callback and
 * failure through Error.PrintError.
 */
using System;

namespace GardaTia.Configs
{
    public class Reset
    {
        public void ResetDevice(string ident)
        {
            RETURN_CODE rc;
            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null) { return; }
            // Only TETRA devices are reset. For any other type, or a null comm, nothing is sent or
            // logged.
            if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TETRA)
            {
                byte[] recivedData = Array.Empty<byte>();
                Profile.getComm(ident).bypassCheck = true;
                // Raw command bytes 4 and 9 with no payload; the reply is not inspected.
                rc = IDT_Device.SharedController.device_sendVivoCommandP2((byte)4, (byte)9, null, ref recivedData, ident);
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Reset Device Successful");
                }
                else
                {
                    Error.PrintError(ident, "Reset Device Failed", rc);
                }
            }
        }

        public void SetDateTime(string ident)
        {
            Profile.getComm(ident).bypassCheck = true;
            // The call takes no time value from this code.
            RETURN_CODE rc = IDT_Device.SharedController.device_setDateTime(ident);
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set Date Time Successful");
            }
            else
            {
                Error.PrintError(ident, "Set Date Time Failed", rc);
            }
        }
    }
}
