/*
 * Collects the outcome of one card transaction in public mutable fields that other code fills and
 * reads directly. The constructor marks the EMV result as unknown and, when raw bytes are given,
 * keeps them as a Base64 string. setTransactionAttributes decodes one or two attribute bytes into
 * the contact or contactless flag, the capture encryption type, the MAC flag and the card type. It
 * then lets bits 0x80 and 0x40 of the first byte reset the encryption types to none, and fields
 * the decoding does not reach keep their earlier values.
 */
using System;

namespace GardaTia
{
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
        public int msr_errorCode;
        public int emv_rfStateCode;
        public int iccPresent;
        public byte[] msr_sessionID;
        public byte[] msr_hashTrack1;
        public byte[] msr_hashTrack2;
        public byte[] msr_hashTrack3;
        public KEY_VARIANT_TYPE msr_keyVariantType;
        public byte[] msr_extendedField;
        /// <summary>
        /// setTransactionAttributes sets 1 for contactless (bit 0x01 set, bit 0x08 clear) and 2 for
        /// every other attribute byte.
        /// </summary>
        public int isCTLS;
        public CTLS_APPLICATION ctlsApplication;
        public byte[] emv_clearingRecord;
        public byte[] emv_encryptedTags;
        public byte[] emv_unencryptedTags;
        public EMV_RESULT_CODE emv_resultCode;
        public byte[] emv_maskedTags;
        public byte[] emv_encipheredOnlinePIN;
        public bool emv_hasAdvise;
        public bool emv_hasReversal;
        public string pin_pinblock;
        public string pin_KSN;
        public string pin_KeyEntry;
        public byte SW1;
        public byte SW2;
        public byte[] mac;
        public byte[] macKSN;
        public bool hasMACVerificationData;
        public TRANS_ERROR_CODE emv_transaction_Error_Code;
        public RF_STATE emv_RF_State;
        public EXTENDED_STATUS_CODES emv_ESC;
        public CEMV_APP_ERROR_FN emv_appErrorFn;
        public CEMV_APP_ERROR_STATE emv_appErrorState;
        public byte[] captured_PAN;
        public byte[] captured_KSN;
        public string captured_firstPANDigits;
        public string captured_lastPANDigits;
        public byte[] captured_Expiry;
        public byte[] captured_CSC;
        public bool captured_SHA256;
        public byte[] captured_MACValue;
        public byte[] captured_MACKSN;
        public byte[] captured_InitialVector;
        public string fastEMV;
        public string message;
        public string msr_KBOutput;

        /// <summary>
        /// With a null argument Base64 stays null, and an empty array yields an empty string; every
        /// field besides emv_resultCode and Base64 keeps its default value.
        /// </summary>
        public IDTTransactionData(byte[] rawData = null)
        {
            emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN;
            if (rawData != null)
            {
                Base64 = System.Convert.ToBase64String(rawData, 0, rawData.Length);
            }
        }

        /// <summary>
        /// Fills data in place from the attribute bits, so data must be non-null or the first
        /// assignment throws; attribute2 is only read when bit 0x04 of attribute is set. Example:
        /// attribute 0x82 with attribute2 0x00 gives isCTLS 2, AES, a contact card with iccPresent
        /// 1, and captureEncryptTypeEMV NONE because bit 0x40 is clear.
        /// </summary>
        public static void setTransactionAttributes(byte attribute, ref IDTTransactionData data, byte attribute2 = 0x00)
        {
            // Example: 0x01 gives 1, while 0x09 and 0x00 both give 2.
            if ((attribute & (byte)0x01) == 0x01 && (attribute & (byte)0x08) != 0x08)
            {
                data.isCTLS = 1;
            }
            else
            {
                data.isCTLS = 2;
            }

            // Determine Encrypt Type
            if ((attribute & (byte)0x02) == 0x00 && (attribute & (byte)0x04) == 0x00)
            {
                data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
            }
            else if ((attribute & (byte)0x02) == 0x02 && (attribute & (byte)0x04) == 0x00)
            {
                data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
            }
            else if ((attribute & (byte)0x04) == 0x04)
            {
                // Once bit 0x04 is set, bit 0x02 is ignored and the low nibble of attribute2 picks
                // the type; values 0x07 to 0x0F match no case and leave captureEncryptType as it
                // was. Example: attribute2 0x83 has low nibble 3, so VOLTAGE.
                switch (attribute2 & (byte)0x0F)
                {
                    case 0x00:
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                            break;
                        }
                    case ((byte)0x01):
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                            break;
                        }
                    case ((byte)0x02):
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TRANS_ARMOR_PKI;
                            break;
                        }
                    case ((byte)0x03):
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_VOLTAGE;
                            break;
                        }
                    case ((byte)0x04):
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_VISA_FPE;
                            break;
                        }
                    case (byte)(0x05):
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_VERIFONE_FPE;
                            break;
                        }
                    case (byte)(0x06):
                        {
                            data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TRANS_ARMOR_TDES;
                            break;
                        }
                }

                // True when bit 0x80 of attribute2 is clear, so 0x83 gives false; outside this
                // branch the flag is never assigned.
                data.hasMACVerificationData = (attribute2 & (byte)(0x80)) == 0;
            }

            // Determine Card Type
            if ((attribute & (byte)0x01) == 0x00 && (attribute & (byte)0x08) != 0x08 && (attribute & (byte)0x10) != 0x10)
            {
                // Only the contact case sets iccPresent, and nothing here resets it, so a reused
                // object keeps an earlier 1.
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CONTACT;
                data.iccPresent = 1;
            }
            else if ((attribute & (byte)0x01) == 0x01 && (attribute & (byte)0x08) != 0x08 && (attribute & (byte)0x10) != 0x10)
            {
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CTLS_EMV;
            }
            else if ((attribute & (byte)0x01) == 0x01 && (attribute & (byte)0x08) != 0x08 && (attribute & (byte)0x10) == 0x10)
            {
                // Bit 0x10 separates MSD from EMV among contactless reads.
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CTLS_MSD;
            }
            else if ((attribute & (byte)0x08) == 0x08 && (attribute & (byte)0x10) != 0x10)
            {
                // A byte with 0x08 set and 0x10 clear is reported as MSR whatever bit 0x01 says;
                // bytes with 0x10 set and either 0x01 clear or 0x08 set match no branch and leave
                // captureCardType unchanged.
                data.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_MSR;
            }

            // Difference between all types
            if ((attribute & (byte)0x80) == 0x00)
            {
                // Runs after the encryption decoding, so a clear bit 0x80 overrides whatever type
                // was chosen above, including one taken from attribute2.
                data.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
            }
            if ((attribute & (byte)0x40) == 0x00)
            {
                // captureEncryptTypeEMV is only ever set to NONE here; with bit 0x40 set it keeps
                // its previous value.
                data.captureEncryptTypeEMV = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
            }

        }
    }
}
