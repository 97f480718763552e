using System;

namespace GardaTia
{
    /// <summary>
    ///  Represents the different types of MilaRex devices.
    /// This Enum must remain 'hard-coded' because this Enum represents IDT Hardware and will not autonomously expand with SDK updates.
    /// </summary>
    public enum IDT_DEVICE_Types
    {
        /// <summary>
        /// Only NONE is pinned; every later member takes the previous value plus one, so BTPAY is 0
        /// and the "16", "17", "19" and "22" notes hold only while no member is inserted, removed
        /// or reordered above them.
        /// </summary>
        IDT_DEVICE_NONE = -1,           // This device is not an IDT Device.
        IDT_DEVICE_BTPAY,               // IDT BTPay
        IDT_DEVICE_BTMAG,               // IDT BTMAG, Bluetooth(Stripe-only)
        IDT_DEVICE_UNIPAY,              // IDT UniPay III, USB
        IDT_DEVICE_UNIPAYI_V,
        IDT_DEVICE_UNIMAG,
        IDT_DEVICE_SPECTRUM_PRO,        // IDT SpectrumPro
        IDT_DEVICE_MINISMARTII,         // IDT MiniSmart
        IDT_DEVICE_AUGUSTA,             // IDT Augusta 80 - duel interface - USB or UART
        IDT_DEVICE_AUGUSTA_KB,          // IDT Augusta 80 keyboard configuration
        IDT_DEVICE_KIOSKIII,            // IDT KIosk w/ pinpad
        IDT_DEVICE_CM100,               // IDT CM100                - NOT AVAILABLE
        IDT_DEVICE_VENDI,
        IDT_DEVICE_L100,
        IDT_DEVICE_VENDIII,             // IDT VP3200_VendiIII      - NOT AVAILABLE
        IDT_DEVICE_VP3300,
        IDT_DEVICE_VP8800,
        IDT_DEVICE_SECUREMAG,           // 16
        IDT_DEVICE_BTPAY_MINI,          // 17
        IDT_DEVICE_K100,                // IDT K100 Kiosk Reader
        IDT_DEVICE_NEO2,                // 19
        IDT_DEVICE_TMS,                 // IDT TMS
        IDT_DEVICE_SECUREKEY,           // SecureKey Programming device
        IDT_DEVICE_SREDKEY2,            // SREdKey2 - AES support device       // 22
        IDT_DEVICE_PIP,                 // IDT PIP side pinpad device
        IDT_DEVICE_IMAG,                // IDT iMag
        IDT_DEVICE_UNIMAG_PRO,          // IDT UniMag Pro
        IDT_DEVICE_L80,                 // IDT L80 (RPi A+)
        // Devices the code names beyond the list above; added after it so that the numbers above keep their values.
        IDT_DEVICE_VP5300,
        IDT_DEVICE_DYNAPROMINI,
        IDT_DEVICE_TETRA,
        IDT_DEVICE_UNIPAY_II,
        IDT_DEVICE_SCREDIT_II,
        IDT_DEVICE_SCREDIT_II_AUDIO_JACK,
        IDT_DEVICE_VP3350,
        IDT_DEVICE_SCREDIT_II_HC,
        IDT_DEVICE_KIOSK_VISTA,
        IDT_DEVICE_SREDKEY_I_HC,
        IDT_DEVICE_SREDKEY_II_HC,
        IDT_DEVICE_SKYPE,
        IDT_DEVICE_SKYPE_SHUTTLE,
        IDT_DEVICE_QUICKCHIP_25096_QA,
        IDT_DEVICE_SHUTTLE_31313_UNIPROBE,
        IDT_DEVICE_TDYNAMO_USB_KB,
        IDT_DEVICE_DYNAPRO_USB_KB,
        IDT_DEVICE_QPOSMINI,
        IDT_DEVICE_A3700,
        IDT_DEVICE_SHUTTLE_CREDIT,
        IDT_DEVICE_MPOS,
        IDT_DEVICE_SPP,
        IDT_DEVICE_AUGUSTA_210,
        IDT_DEVICE_AUGUSTA_210_BLE,
        IDT_DEVICE_AUGUSTA_210_SSCRA,
        IDT_DEVICE_RAPTOR,
        IDT_DEVICE_TDYNAMO,
        IDT_DEVICE_EDYNAMO,
        IDT_DEVICE_ADYNAMO,
        IDT_DEVICE_ADAM_SM,
        IDT_DEVICE_AUDIO_MAC,
        IDT_DEVICE_KIOSK2000,
        IDT_DEVICE_KIOSK3000,
        IDT_DEVICE_KIOSK4000,
        IDT_DEVICE_KIOSK4000_6,
        IDT_DEVICE_KIOSK4000_12,
        IDT_DEVICE_DYNAMAX,
        IDT_DEVICE_KIOSK_ACCESS_REGATTA,
        IDT_DEVICE_KIOSK_ACCESS_SPECTRUM,
        IDT_DEVICE_KIOSK_ACCESS_MOB,
        IDT_DEVICE_UNIMAG2SE,
        IDT_DEVICE_UNIMAGIII,
        IDT_DEVICE_VIVO,
        IDT_DEVICE_PISCES,
        IDT_DEVICE_UIC,
        IDT_DEVICE_N3_WISC,
        IDT_DEVICE_KIOSK_IDVENDOR,
        IDT_DEVICE_KIOSK_IDVENDOR_AUG,
        IDT_DEVICE_KIOSK_IDVENDOR_SLIM,
        IDT_DEVICE_KIOSK_IDVENDOR_SLIM_AUG,
        IDT_DEVICE_SCRA_USB,
        IDT_DEVICE_IDVENDOR_VEND_2020,
        IDT_DEVICE_AUGUSTA_BOLT,
        /// <summary>
        /// COUNT equals the number of real device members because NONE sits at -1, so it
        /// can size arrays or bound loops over devices; it is not a device and must stay last.
        /// </summary>
        COUNT
    };
    /// <summary>
    /// isOutgoing marks direction, so one callback can log both sent and received bytes under the
    /// same ident.
    /// </summary>
    public delegate void LoggingCallback(byte[] data, bool isOutgoing, DateTime timestamp, string ident);
    /// <summary>
    /// Reports failures by the remote IP address together with the RETURN_CODE it produced.
    /// </summary>
    public delegate void FailureCallback(string ipAddress, RETURN_CODE errorCode);
    public delegate void FirmwareUpdateCallback(byte[] data, RETURN_CODE transactionResultCode, string ident);

    /// <summary>
    ///  Enumeration of firmware types.  Corresponds to 'imgType' field of firmware package plist dictionary.
    ///  Authoritatively defined by 'ftypes' file in AltiumProject/Neo3_Firmware folder.
    /// </summary>
    public enum FIRMWARE_TYPE
    {
        /// <summary>
        /// UNKNOWN is -1 so that it never collides with the 0x00 type, which is a valid firmware
        /// kind.
        /// </summary>
        FIRMWARE_TYPE_UNKNOWN = -1,
        FIRMWARE_TYPE_External_EMV_CTL2 = 0,                    //  0x00    External EMV CTL2
        FIRMWARE_TYPE_EMV_CLL2_PPSE = 1,                        //  0x01    EMV CLL2 PPSE
        FIRMWARE_TYPE_EMV_CLL2_VCPS = 2,                        //  0x02    Visa contactless FW
        FIRMWARE_TYPE_EMV_CLL2_MChip = 3,                       //  0x03    MChip contactless FW
        FIRMWARE_TYPE_EMV_CLL2_DPass = 4,                       //  0x04    DPass contactless FW
        FIRMWARE_TYPE_EMV_CLL2_Amex = 5,                        //  0x05    Amex contactless firmware
        /// <summary>
        /// Interac, CUP and JCB carry no hex note but follow the same sequence as 0x06, 0x07 and
        /// 0x08.
        /// </summary>
        FIRMWARE_TYPE_EMV_CLL2_Interac = 6,                     //          Interac contactless firmware
        FIRMWARE_TYPE_EMV_CLL2_CUP = 7,                         //          CUP contactless firmware
        FIRMWARE_TYPE_EMV_CLL2_JCB = 8,                         //          JCB contactless firmware
        FIRMWARE_TYPE_APVAS = 9,                                //  0x09    APVAS contactless FW
        FIRMWARE_TYPE_SmartTap = 10,                            //  0x0A    SmartTap
        FIRMWARE_TYPE_SCRP = 11,                                //  0x0B    Secure Channel Registration and Provisioning FW
        FIRMWARE_TYPE_ADF_SDK = 12,                             //  0x0C    ADF SDK
        FIRMWARE_TYPE_ADF_App = 13,                             //  0x0D    ADF Application
        /// <summary>
        /// The values jump from 13 to 0x10, so FIRMWARE_TYPE cannot be treated as a dense range;
        /// casting an unlisted number such as 14 yields an undefined member rather than UNKNOWN.
        /// </summary>
        FIRMWARE_TYPE_1050 = 0x10,                              //  0x10    Linux 1050 (Neo3 exFAT & ext3 support)
        FIRMWARE_TYPE_1050_DEVICE_TREE = 0x11,                  //  0x11    Linux 1050 Device Tree
        FIRMWARE_TYPE_DEVICE_TREE_PRJ = 0x31,                   //  0x31    '*.prj' file containing device tree info such as common and subsystem list.
        FIRMWARE_TYPE_PK_PACKAGE = 0xE0,                        //  0xE0    'pk' firmware package
        FIRMWARE_TYPE_ZIP_ARCHIVE = 0xE1,                       //  0xE1    '*.zip' file
        FIRMWARE_TYPE_NEO3_BOOTLOADER = 0xFC,                   //  0xFC    Neo3 or later
        FIRMWARE_TYPE_K81_BOOTLOADER_A = 0xFD,                  //  0xFD    K81 Bootloader A                                   
        FIRMWARE_TYPE_K81_BOOTLOADER_B = 0xFE,                  //  0xFE    K81 Bootloader B
        FIRMWARE_TYPE_K81 = 0xFF                                //  0xFF    K81 Application firmware version 1.32 and earlier
    }

    /// <summary>
    /// Enumerated KeyVariants
    /// </summary>
    public enum KEY_VARIANT_TYPE
    {
        /// <summary>
        /// UNKNOWN is 0, so a default or uninitialized KEY_VARIANT_TYPE reads as unknown rather
        /// than as DATA.
        /// </summary>
        KEY_VARIANT_TYPE_UNKNOWN = 0,
        KEY_VARIANT_TYPE_DATA,
        KEY_VARIANT_TYPE_PIN
    }

    /// <summary>
    ///  Enumerated KeyManagement classification types.
    /// </summary>
    public enum KEY_MANAGEMENT
    {
        /// <summary>
        /// UNKNOWN is 0 as the default; the remaining schemes number 1 to 8 in declaration order,
        /// so new entries belong at the end to keep stored or transmitted values stable.
        /// </summary>
        KEY_MANAGEMENT_UNKNOWN = 0,
        KEY_MANAGEMENT_TDES_DUKPT,
        KEY_MANAGEMENT_TDES_DUKPT_AES_112,
        KEY_MANAGEMENT_AES_DUKPT_DATA_KEY_ENCRYPT_DECRYPT,
        KEY_MANAGEMENT_AES_DUKPT_DATA_KEY_ENCRYPT,
        KEY_MANAGEMENT_AES_DUKPT_DATA_KEY_DECRYPT,
        KEY_MANAGEMENT_AES_DUKPT_MAC_KEY_ENCRYPT_DECRYPT,
        KEY_MANAGEMENT_AES_DUKPT_MAC_KEY_ENCRYPT,
        KEY_MANAGEMENT_AES_DUKPT_MAC_KEY_DECRYPT,
    }

    /// <summary>
    /// Event-driven mag-stripe reader sample app previously illustrated how to use menu-based transaction type selection.
    /// This enum is to programmatically select either Credit or Debit transactions (allowing eliminating the need for menu-based transaction selection).
    /// </summary>
    public enum MENU_SELECTION_Types
    {
        /// <summary>
        /// The values 0 and 1 are set explicitly so that credit and debit keep their numbers
        /// regardless of member order.
        /// </summary>
        MENU_SELECTION_CREDIT = 0,                  // IDT Credit
        MENU_SELECTION_DEBIT = 1                    // IDT Debit
    };
}
