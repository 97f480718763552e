/*
 * Device keeps static, process-wide capability flags and identity strings for a connected device,
 * and answers naming and connection queries about it. UpdateDevice finds the comm for an ident and
 * fills six flags from a fixed table keyed on device type. If the device supports contactless, it
 * then asks the device for its contactless terminal data and lets that data decide LegacyTags.
 * UpdateDeviceInformation only stores the identity strings it is given. GetDeviceName asks the
 * device for its product type and falls back to a name built from the comm's stored type and
 * connection.
 */
namespace GardaTia
{
    /// <summary>
    /// This class holds the capabilities and identity of the connected device
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// These six flags are written only by UpdateDevice. Because they are static, they describe
        /// the device from the most recent call that found a comm, and they keep their earlier
        /// values when a call returns early.
        /// </summary>
        public static bool HasContact
        {
            get;
            private set;
        }
        public static bool HasMSR
        {
            get;
            private set;
        }
        public static bool HasContactless
        {
            get;
            private set;
        }
        public static bool HasMSRSettings
        {
            get;
            private set;
        }
        public static bool HasSmartCardSettings
        {
            get;
            private set;
        }
        /// <summary>
        /// LegacyTags is set first from the device-type table. For contactless devices,
        /// UpdateDevice may then overwrite it with the result of Common.isLegacyTags.
        /// </summary>
        public static bool LegacyTags
        {
            get;
            private set;
        }
        /// <summary>
        /// The four identity strings are set only by UpdateDeviceInformation and are null until it
        /// has been called.
        /// </summary>
        public static string ProductName
        {
            get;
            private set;
        }
        public static string ModelNumber
        {
            get;
            private set;
        }
        public static string SerialNumber
        {
            get;
            private set;
        }
        public static string FirmwareVersion
        {
            get;
            private set;
        }
        /// <summary>
        /// Updates internal flags to show device information
        /// 
        /// This includes the productName, modelNumber, serialNumber, and firmwareVersion of the connected device. 
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="modelNumber"></param>
        /// <param name="serialNumber"></param>
        /// <param name="firmwareVersion"></param>
        public static void UpdateDeviceInformation(string productName, string modelNumber, string serialNumber, string firmwareVersion)
        {
            // Values are stored exactly as given, with no checks, so null or empty arguments
            // replace what was there before.
            Device.ProductName = productName;
            Device.ModelNumber = modelNumber;
            Device.SerialNumber = serialNumber;
            Device.FirmwareVersion = firmwareVersion;
        }
        /// <summary>
        /// Returns the name of a connected device. 
        /// 
        /// If the device is not connected, this method will return an empty string.
        /// </summary>
        /// <param name="ident"></param>
        /// <returns></returns>
        public static string GetDeviceName(string ident = "")
        {
            // A null comm means the profile has no connection for this ident, so the method
            // returns an empty string without querying the device.
            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null)
            {
                return "";
            }
            // A three-byte buffer is passed by ref to receive the product type, which
            // Common.getProductName turns into a name only on success.
            byte[] data = new byte[3];
            RETURN_CODE result = IDT_Device.SharedController.device_getProductType(ref data, ident);
            if (result == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Common.getProductName(data);
            }
            else
            {
                // When the product-type query fails, the name comes from the comm's stored
                // deviceType and connection instead, so a connected device still gets a name.
                return Device.GetDeviceName(comm.deviceType, comm.connection);
            }
        }
        /// <summary>
        /// Returns the name of a device connected given a device type and connection interface. 
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        public static string GetDeviceName(IDT_DEVICE_Types deviceType, DEVICE_INTERFACE_Types connectionType)
        {
            // This overload does not query the device; it passes the two types and an empty string
            // to Profile.IDT_DEVICE_Names.
            return Profile.IDT_DEVICE_Names(deviceType, connectionType, "");
        }
        /// <summary>
        /// Updates the internal flags that describe the capabilities of a connected device
        /// 
        /// This includes contact, MSR and contactless support and the tag format in use.
        /// </summary>
        /// <param name="ident"></param>
        public static void UpdateDevice(string ident)
        {
            // Without a comm the method returns before the switch, so every flag keeps its
            // previous value.
            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null)
            {
                return;
            }
            // Each case assigns all six flags, so no value from an earlier device survives a
            // change of device type.
            switch (comm.getDeviceType())
            {
                // For example, a UniPay II reports contact and smart card settings only, with no
                // MSR or contactless.
                case IDT_DEVICE_Types.IDT_DEVICE_UNIPAY_II:
                    HasContact = true;
                    HasMSR = false;
                    HasContactless = false;
                    HasMSRSettings = false;
                    HasSmartCardSettings = true;
                    LegacyTags = true;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_UNIMAG:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = false;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_SCREDIT_II:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = false;
                    HasMSRSettings = true;
                    HasSmartCardSettings = true;
                    LegacyTags = true;
                    break;
                // The audio jack variant gets the same flags as the plain SCREDIT_II case.
                case IDT_DEVICE_Types.IDT_DEVICE_SCREDIT_II_AUDIO_JACK:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = false;
                    HasMSRSettings = true;
                    HasSmartCardSettings = true;
                    LegacyTags = true;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_VP3300:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = false;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_VP3350:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = true;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
                // NEO2, VP8800 and SREDKEY_II_HC are the only listed types whose table value for
                // LegacyTags is false. The contactless check below can still change that value.
                case IDT_DEVICE_Types.IDT_DEVICE_NEO2:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = true;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = false;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_VP8800:
                    HasContact = true;
                    HasMSR = true;
                    HasContactless = true;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = false;
                    break;
                // The HC variant drops contact support but adds contactless, unlike SCREDIT_II.
                case IDT_DEVICE_Types.IDT_DEVICE_SCREDIT_II_HC:
                    HasContact = false;
                    HasMSR = true;
                    HasContactless = true;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
            case IDT_DEVICE_Types.IDT_DEVICE_KIOSK_VISTA:
                HasContact = true;
                HasMSR = true;
                HasContactless = true;
                HasMSRSettings = false;
                HasSmartCardSettings = false;
                LegacyTags = true;
                break;
                case IDT_DEVICE_Types.IDT_DEVICE_SREDKEY_I_HC:
                    HasContact = false;
                    HasMSR = false;
                    HasContactless = true;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_SREDKEY_II_HC:
                    HasContact = false;
                    HasMSR = false;
                    HasContactless = true;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = false;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_SKYPE:
                    HasContact = false;
                    HasMSR = true;
                    HasContactless = false;
                    HasMSRSettings = true;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
                case IDT_DEVICE_Types.IDT_DEVICE_SKYPE_SHUTTLE:
                    HasContact = false;
                    HasMSR = true;
                    HasContactless = false;
                    HasMSRSettings = true;
                    HasSmartCardSettings = false;
                    LegacyTags = true;
                    break;
                // Any unlisted type, including no device, clears every flag, so it reports no
                // capabilities.
                default:
                    HasContact = false;
                    HasMSR = false;
                    HasContactless = false;
                    HasMSRSettings = false;
                    HasSmartCardSettings = false;
                    LegacyTags = false;
                    break;

            }
            // The conditions short-circuit, so terminal data is requested only when HasContactless
            // is true. LegacyTags is overridden only on success with non-null, non-empty data. For
            // example, a VP3350 starts with LegacyTags true from the table, and
            // Common.isLegacyTags then decides the final value from whatever the device returns.
            byte[] data = null;
            if ((HasContactless && (IDT_Device.SharedController.ctls_retrieveTerminalData(ref data, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)) && (data != null) && (data.Length > 0))
            {
                LegacyTags = Common.isLegacyTags(data);
            }


        }
        /// <summary>
        /// Returns a boolean value to indicate if there is no device connected.
        /// </summary>
        /// <returns></returns>
        public static bool NoDeviceConnected()
        {
            // The device type is queried with a null ident, and the method returns true only when
            // it is IDT_DEVICE_NONE.
            return (IDT_Device.getDeviceType(null) == IDT_DEVICE_Types.IDT_DEVICE_NONE);
        }
        /// <summary>
        /// Returns a boolean value to indicate if a device is in keyboard  mode.
        /// </summary>
        /// <param name="comm"></param>
        /// <returns></returns>
        public static bool IsKBMode(MilaRexComm comm)
        {
            // The flag is read directly from the comm, so a null comm throws a
            // NullReferenceException instead of returning false.
            return comm.isKB;
        }

    }
}
