/*
 * Defines plain data holders for EMV callback requests, crypto operations and transaction results,
 * plus a shared JSON helper and some constants. The only decoding logic is
 * setTransactionAttributes. It reads one or two attribute bytes from a card read and fills the
 * contactless flag, the encryption types, the card type and the MAC flag on a transaction object.
 * The JSON class wraps serialization in one fixed set of settings. Constants builds log prefixes
 * and reads the calling assembly's file version.
 */
using System;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GardaTia.Configs;

namespace GardaTia
{
    /// <summary>
    /// Holds public fields only, so a new instance starts with zero, false or null everywhere until
    /// the code that raises a callback fills it in.
    /// </summary>
    public class EMV_Callback
    {
        public int msr_swipeTimeout;
        public int msr_displayMessage;
        public EMV_PIN_MODE pin_pinMode;
        public int pin_entryStartTimeout;
        public int pin_entryInterval;
        public byte[] pin_KSN;
        public byte[] pin_truncatedPAN;
        public EMV_CALLBACK_TYPE callbackType;
        public EMV_LCD_DISPLAY_MODE lcd_displayMode;
        public int lcd_entryTimeout;
        public int lcd_entryTimeoutMinor;
        public byte[] language;
        public byte[] lcd_messages;
        public ushort lcd_backlightTimeout;
        public bool maskEntry;
        public byte[] KVC;
    }

    public class IDTCryptoData
    {
        public byte[] BDK;
        public byte[] KSN;
        public byte[] IPEK;
        public byte[] DEK;
        public byte[] DataVariant;
        public byte[] PINVariant;
        public byte[] MACVariant;
        public bool isTDES;
        public int keyVariant;
        public bool isDecryption;
        public byte[] dataToProcess;

        public byte[] dataResults;
        public byte[] pinBlock;
        public byte[] clearPinBlock;
        public string PAN;
        public string PIN;
        public int PINBlockType;
        public string errorString;
        public bool MAC_Command;
        public byte[] finalPAN;
    }

    public class IDTTransactionData
    {
        public KEY_MANAGEMENT msr_keyManagement;
        public byte[] msr_salt;
        public string Base64;
        public EVENT_TRANSACTION_DATA_Types Event;
        public EVENT_NOTIFICATION_Types Notification;
        public byte[] msr_rawData;
        public byte[] msr_encTrack1;
        public byte[] msr_encTrack2;
        public byte[] msr_encTrack3;
        public byte[] captured_PAN;
        public byte[] captured_KSN;
        public string captured_firstPANDigits;
        public string captured_lastPANDigits;
        public byte[] captured_Expiry;
        public byte[] captured_CSC;
        public bool captured_SHA256;
        public string msr_track1;
        public string msr_track2;
        public string msr_track3;
        public string device_RSN;
        public byte[] msr_KSN;
        public int msr_track1Length;
        public int msr_track2Length;
        public int msr_track3Length;
        public CAPTURE_ENCODE_TYPE msr_cardType;
        public byte msr_captureEncodeStatus;
        public CAPTURE_ENCRYPT_TYPE captureEncryptType;
        public CAPTURE_ENCRYPT_TYPE captureEncryptTypeEMV;
        public CAPTURE_CARD_TYPE captureCardType;
        /// <summary>
        /// This is the only field here with an initializer. A new instance reports UNKNOWN rather
        /// than the enum's zero value.
        /// </summary>
        public EMV_RESULT_CODE emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN;
        public int msr_errorCode;
        public int emv_rfStateCode;
        public int iccPresent;
        public byte[] msr_sessionID;
        public byte[] msr_hashTrack1;
        public byte[] msr_hashTrack2;
        public byte[] msr_hashTrack3;

        public KEY_VARIANT_TYPE msr_keyVariantType;
        public byte[] msr_extendedField;
        public int isCTLS;   //1 == yes 2 == no
        public CTLS_APPLICATION ctlsApplication;
        public byte[] emv_clearingRecord;
        public byte[] emv_encryptedTags;
        public byte[] emv_unencryptedTags;
        public byte[] emv_maskedTags;
        public byte[] emv_encipheredOnlinePIN;
        public bool emv_hasAdvise;
        public bool emv_hasReversal;
        public byte[] captured_MACValue;
        public byte[] captured_MACKSN;
        public string pin_pinblock;
        public string pin_KSN;
        public string pin_KeyEntry;
        public byte SW1;
        public byte SW2;
        public byte[] mac;
        public byte[] macKSN;
        public bool hasMACVerificationData;
        public byte[] captured_InitialVector;
        public TRANS_ERROR_CODE emv_transaction_Error_Code;
        public RF_STATE emv_RF_State;
        public EXTENDED_STATUS_CODES emv_ESC;
        public CEMV_APP_ERROR_FN emv_appErrorFn;
        public CEMV_APP_ERROR_STATE emv_appErrorState;
        public string fastEMV;
        public string message;
        public string msr_KBOutput;

        //Sets transaction attributes based on how the card was read
        public static void setTransactionAttributes(byte attribute, ref IDTTransactionData data, byte attribute2 = 0)
        {
            //CTLS Check
            if ((attribute & 0x01) == 0x01 &&
                (attribute & 0x08) == 0)
            {
                // isCTLS is 1 only when bit 0x01 is set and bit 0x08 is clear. Every other byte,
                // including 0, gives 2.
                data.isCTLS = 1;
            }
            else
            {
                data.isCTLS = 2;
            }

            //Encryption Check
            if ((attribute & 0x02) == 0 && (attribute & 0x04) == 0)
            {
                // If bits 0x02 and 0x04 are both clear, the type is TDES. If only 0x02 is set, it
                // is AES. If 0x04 is set, attribute2 decides.
                data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
            }
            else if ((attribute & 0x02) == 0x02 &&
                     (attribute & 0x04) == 0)
            {
                data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
            }
            else if ((attribute & 0x04) == 0x04)
            {
                //Figure out the encrypted type and MAC verification data
                switch (attribute2 & 0xF)
                {
                    // Only the low four bits of attribute2 are used. Values 0 to 6 map to a type,
                    // and values 7 to 15 match no case, so captureEncryptType keeps whatever it
                    // held before.
                    case 0:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                            break;
                        }
                    case 1:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                            break;
                        }
                    case 2:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TRANS_ARMOR_PKI;
                            break;
                        }
                    case 3:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_VOLTAGE;
                            break;
                        }
                    case 4:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_VISA_FPE;
                            break;
                        }
                    case 5:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_VERIFONE_FPE;
                            break;
                        }
                    case 6:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TRANS_ARMOR_TDES;
                            break;
                        }
                }

                // The MAC flag is set only on the 0x04 path and is true when bit 0x80 of
                // attribute2 is clear. With the default attribute2 of 0, this gives TDES and true.
                data.hasMACVerificationData = (attribute2 & 0x80) ==
                                              0;
            }

                
            //Card Type Check
            if ((attribute & 0x01) == 0 && (attribute & 0x08) == 0 &&
                (attribute & 0x10) == 0)
            {
                // Contact is chosen when bits 0x01, 0x08 and 0x10 are all clear, and it is the
                // only branch that sets iccPresent. Combinations that match no branch, such as
                // 0x10 alone or 0x08 with 0x10, leave captureCardType unchanged.
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CONTACT;
                data.iccPresent = 1;
            }
            else if ((attribute & 0x01) == 0x01 &&
                     (attribute & 0x08) == 0 && (attribute & 0x10) == 0)
            {
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CTLS_EMV;
            }
            else if ((attribute & 0x01) == 0x01 &&
                     (attribute & 0x08) == 0 && (attribute & 0x10) == 0x10)
            {
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CTLS_MSD;
            }
            else if ((attribute & 0x08) == 0x08 &&
                     (attribute & 0x10) == 0)
            {
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_MSR;
            }

            //No Encryption Check
            if ((attribute & 0x80) == 0)
            {
                // This check runs after the encryption check, so a clear bit 0x80 overrides it.
                // For example, 0x81 gives isCTLS 1, CTLS_EMV and TDES, while 0x01 gives the same
                // but with encryption NONE.
                data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
            }

            if ((attribute & 0x40) == 0)
            {
                // The EMV encryption type is only ever cleared here. When bit 0x40 is set, the
                // field keeps its earlier value.
                data.captureEncryptTypeEMV = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
            }
        }
    }   //End IDTTransactionData

    public static class JSON
    {
        /// <summary>
        /// One shared, read-only settings object is used for both directions. Metadata properties
        /// are not read. Date-like strings stay strings when parsing into untyped tokens. DateTime
        /// values without an offset are treated as UTC. Output is indented.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal}},
            Formatting = Newtonsoft.Json.Formatting.Indented
        };

        /// <summary>
        /// As an extension method, this lets any value be written as someValue.Stringify() with the
        /// shared settings.
        /// </summary>
        public static string Stringify<T>(this T self) => JsonConvert.SerializeObject(self, Settings);
        /// <summary>
        /// Parse reads JSON back with the same settings as Stringify, so a DateTime without an
        /// offset is also read as UTC here.
        /// </summary>
        public static T Parse<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    public static class Constants
    {
        public const string APP_LOG_PREFIX = "ViVOconfig > ";
        public const string API_URL = "https://api.service.example/";
        public const string MONITOR_URL = "https://monitor.service.example/";

        /// <summary>
        /// Each prefix below is built on every read by appending a label to DEVICE_LOG_PREFIX, so
        /// changing that one getter changes all three.
        /// </summary>
        public static string DEVICE_LOG_PREFIX { get { return  ""; } }
        public static string DEVICE_LOG_PREFIX_SUCCESS { get { return DEVICE_LOG_PREFIX + "SUCCESS: "; } }
        public static string DEVICE_LOG_PREFIX_FAILED { get { return DEVICE_LOG_PREFIX + "FAILED: "; } }
        public static string DEVICE_LOG_PREFIX_WARNING { get { return DEVICE_LOG_PREFIX + "WARNING: "; } }
        public static string ASSEMBLY_VERSION
        {
            get
            {
                // GetCallingAssembly gives the assembly whose code read this property, not
                // necessarily this one. The version file is read again on every access.
                var assembly = System.Reflection.Assembly.GetCallingAssembly();
                var fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                return fileVersion.FileVersion;
            }
        }
    }
}
