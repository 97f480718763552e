/*
 * Queries a reader for its identity and hardware details and packages them into a
 * JSON-serializable record. Each Get method follows one pattern. It sets bypassCheck on the
 * communication profile for the given identifier and issues one command through the shared
 * controller. An unsupported command yields null, and any other failure is reported through
 * Error.PrintError and also yields null. Success posts a message through the config callback and
 * returns the value. GetHardware combines four of these getters with the device's contactless flag
 * to build a fresh record.
 */
using System;
using System.Collections.Generic;

namespace GardaTia.Configs
{
    // Hardware define the hardware class and contain all corresponding functions and properties to get hardware information.
    public class Hardware
    {
        /// <summary>
        /// Every property is nullable and ignored when null, so any value a reader could not report
        /// is left out of the serialized JSON rather than written as null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("product_type", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProductType { get; set; }

        [Newtonsoft.Json.JsonProperty("processor_type", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProcessorType { get; set; }

        [Newtonsoft.Json.JsonProperty("hardware_ver", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string HardwareVer { get; set; }

        [Newtonsoft.Json.JsonProperty("serial_num", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SerialNum { get; set; }

        [Newtonsoft.Json.JsonProperty("firmware_ver", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FirmwareVer { get; set; }

        [Newtonsoft.Json.JsonProperty("sams_cnt", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SamsCnt { get; set; }

        [Newtonsoft.Json.JsonProperty("mcu_uid", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string McuUID { get; set; }

        [Newtonsoft.Json.JsonProperty("contactless_available", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? CtlsAvailabe { get; set; }

        [Newtonsoft.Json.JsonProperty("connected_terminals", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<string> ConTerminals { get; set; }

        // GetHardware returns hardware information of the device via the given identifier
        public Hardware GetHardware(string ident)
        {
            // Builds a new instance rather than filling this one. Serial number, firmware version,
            // SAM count and connected terminals are not set here, so they stay null and drop out
            // of the JSON.
            var h = new Hardware
            {
                ProductType = GetProductType(ident),
                ProcessorType = GetProcessorType(ident),
                HardwareVer = GetHardwareInfor(ident),
                McuUID = GetUIDofMCU(ident),
                CtlsAvailabe = Device.HasContactless,
            };

            return h;
        }

        // GetProductType gets the product type
        public string GetProductType(string ident)
        {
            // The controller fills this three-byte buffer by reference; on success the bytes
            // become a hex string used for both the log message and the return value.
            byte[] productType = new byte[3];
            // Set on the comm profile for this identifier before the command is sent, as every
            // getter in this class does.
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.device_getProductType(ref productType, ident);
            // An unsupported command returns null quietly, without the error report that other
            // failure codes get.
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                return null;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get Product Type: " + Common.getHexStringFromBytes(productType), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return Common.getHexStringFromBytes(productType);
            }
            else
            {
                // Any return code other than unsupported or success is reported under the "Product
                // Type" label and yields null.
                Error.PrintError(ident, "Product Type", rt);
                return null;
            }
        }

        // GetProcessorType gets processor type
        public string GetProcessorType(string ident)
        {
            // The buffer holds two bytes, but only the first one decides the name returned below.
            byte[] processorType = new byte[2];
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.device_getProcessorType(ref processorType, ident);
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                return null;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                string processorTypeStr = "";
                // A first byte of 0x45 maps to "ARM7 / LPC21xx" and every other value maps to the
                // Cortex-M4/K81 name. A successful call therefore always returns one of these two
                // strings.
                if (processorType[0] == 0x45)
                {
                    processorTypeStr = "ARM7 / LPC21xx";
                }
                else
                {
                    processorTypeStr = "ARM Cortex-M4/ K81 Family";
                }
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get Processor Type: " + processorTypeStr, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return processorTypeStr;
            }
            else
            {
                Error.PrintError(ident, "Processor Type", rt);
                return null;
            }
        }

        // GetHardwareInfor gets hardware information.
        public string GetHardwareInfor(string ident)
        {
            // Starts empty and is replaced through the ref argument; the text is logged and
            // returned as the device reports it, with no parsing.
            string hardwareInfor = "";
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.device_getHardwareInfor(ref hardwareInfor, ident);
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                return null;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get Hardware Information: " + hardwareInfor, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return hardwareInfor;
            }
            else
            {
                Error.PrintError(ident, "Hardware Information", rt);
                return null;
            }
        }

        // GetSerialNumber gets serial number.
        public string GetSerialNumber(string ident)
        {
            string serialNum = "";
            Profile.getComm(ident).bypassCheck = true;
            // This getter goes through the config_ command rather than a device_ one, but the
            // return-code handling is the same as in the other getters.
            RETURN_CODE rt = IDT_Device.SharedController.config_getSerialNumber(ref serialNum, ident);
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                return null;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get Serial Number: " + serialNum, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return serialNum;
            }
            else
            {
                Error.PrintError(ident, "Serial Number", rt);
                return null;
            }
        }

        // GetFirmwareVersion gets firmware version
        public string GetFirmwareVersion(string ident)
        {
            string firmwareVersion = "";
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.device_getFirmwareVersion(ref firmwareVersion, ident);
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                return null;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get Firmware Version: " + firmwareVersion, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return firmwareVersion;
            }
            else
            {
                Error.PrintError(ident, "Get Firmware Version", rt);
                return null;
            }
        }

        // GetUIDofMCU gets UID of MCU
        public string GetUIDofMCU(string ident)
        {
            string _uidOfMCU = "";
            Profile.getComm(ident).bypassCheck = true;
            // The UID comes back already as a string, so unlike the product type no hex conversion
            // is needed before logging and returning it.
            RETURN_CODE rt = IDT_Device.SharedController.device_getUIDofMCU(ref _uidOfMCU, ident);
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                return null;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get UID: " + _uidOfMCU, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return _uidOfMCU;
            }
            else
            {
                Error.PrintError(ident, "Get UID", rt);
                return null;
            }
        }
    }
}
