/*
 * Forwards firmware-version queries to the shared device controller and maps a device type to its
 * shared controller object.
 */
using System;
using System.Management;

namespace GardaTia
{
    class IDT_Eclipse
    {
        public RETURN_CODE e_device_getFirmwareVersion(ref string response)
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        public static Object e_SharedController(IDT_DEVICE_Types type)
        {
            switch(type)
            {
                case IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA:
                    return IDT_Augusta.SharedController;
            }
            // Any type other than Augusta falls through to null, so callers must check the result
            // before using it.
            return null;
        }
    }
}
