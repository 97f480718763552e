using System.Linq;

namespace GardaTia
{
    /// <summary>
    /// EMV LCD display mode types
    /// </summary>
    public enum EMV_LCD_DISPLAY_MODE
    {
        /// <summary>
        /// Prompt is canceled
        /// </summary>
        EMV_LCD_DISPLAY_MODE_CANCEL = 0x00,
        /// <summary>
        /// Prompt is menu
        /// </summary>
        EMV_LCD_DISPLAY_MODE_MENU = 0x01,
        /// <summary>
        /// Prompt is input
        /// </summary>
        EMV_LCD_DISPLAY_MODE_PROMPT = 0x02,
        /// <summary>
        /// Prompt is message display
        /// </summary>
        EMV_LCD_DISPLAY_MODE_MESSAGE = 0x03,
        /// <summary>
        /// Prompt is language select
        /// </summary>
        EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT = 0x08,
        /// <summary>
        /// CTS_D only
        /// </summary>
        EMV_LCD_DISPLAY_MODE_CLEAR_SCREEN = 0x10,
        /// <summary>
        /// CTS_D only
        /// </summary>
        EMV_LCD_DISPLAY_MODE_AR_MESSAGE2 = 0xF2,
        /// <summary>
        /// CTS_D only
        /// </summary>
        EMV_LCD_DISPLAY_MODE_AR_MESSAGE3 = 0xF3,
        /// <summary>
        /// CTS_D only
        /// </summary>
        EMV_LCD_DISPLAY_MODE_AR_MESSAGE4 = 0xF4
    }

    /// <summary>
    /// EMV PIN entry modes
    /// </summary>
    public enum EMV_PIN_MODE
    {
        /// <summary>
        /// Cancels prompt
        /// </summary>
        EMV_PIN_MODE_CANCEL = 0x00,
        /// <summary>
        /// Online DUKPT
        /// </summary>
        EMV_PIN_MODE_ONLINE_DUKPT = 0x01,
        /// <summary>
        /// Online Master Key/Session Key PIN
        /// </summary>
        EMV_PIN_MODE_ONLINE_MKSK = 0x02,
        /// <summary>
        /// Offline
        /// </summary>
        EMV_PIN_MODE_OFFLINE = 0x03,
        /// <summary>
        /// Do not ask for PIN (bypass) - New
        /// </summary>
        EMV_PIN_MODE_BYPASS = 0x04,
        /// <summary>
        /// Cloud PIN offline PIN
        /// </summary>
        EMV_PIN_MODE_POG = 0x10,
        /// <summary>
        /// Mastercard Cloud Offline Pin
        /// </summary>
        EMV_PIN_MODE_MCPOG = 0x11,
    }

    public enum EMV_CALLBACK_TYPE
    {
        EMV_CALLBACK_TYPE_LCD = 0x01,
        EMV_CALLBACK_TYPE_PINPAD = 0x02,
        EMV_CALLBACK_MSR = 0x03,
        EMV_CALLBACK_TYPE_PINPAD_ETC = 0x04,
        EMV_CALLBACK_TYPE_GET_KSN = 0x05,
    }

    public enum EVENT_TRANSACTION_DATA_Types
    {
        EVENT_TRANSACTION_DATA_UNKNOWN,
        EVENT_TRANSACTION_DATA_CARD_DATA,
        EVENT_TRANSACTION_DATA_EMV_DATA,
        EVENT_TRANSACTION_DATA_MSR_CANCEL_KEY,
        EVENT_TRANSACTION_DATA_MSR_BACKSPACE_KEY,
        EVENT_TRANSACTION_DATA_MSR_ENTER_KEY,
        EVENT_TRANSACTION_DATA_MSR_DATA_ERROR,
        EVENT_TRANSACTION_PIN_DATA
    };

    public delegate void DeviceLogCallback(string log, string ip = "");

    public enum DISPLAY_MESSAGE_ID
    {
        /* Normal */
        MSG_NEW_NULL,
        MSG_NEW_AMOUNT,
        MSG_NEW_AMOUNT_OK,
        MSG_NEW_APPROVED,
        MSG_NEW_CALL_YOUR_BANK,
        MSG_NEW_CANCEL_OR_ENTER,
        MSG_NEW_CARD_ERROR,
        MSG_NEW_DECLINED,
        MSG_NEW_ENTER_AMOUNT,
        MSG_NEW_ENTER_PIN,
        MSG_NEW_INCORRECT_PIN,
        MSG_NEW_INSERT_SWIPE_CARD,
        MSG_NEW_CARD,
        MSG_NEW_INSERT_CARD,
        MSG_NEW_USE_CHIP_READER,		/* Use chip reader */
        MSG_NEW_NOT_ACCEPTED,
        MSG_NEW_PIN_OK,
        MSG_NEW_PLEASE_WAIT,
        MSG_NEW_PROCESSING_ERROR,
        MSG_NEW_USE_MAGSTRIPE,		/* Use magstripe */
        MSG_NEW_TRY_AGAIN,
        MSG_NEW_AUTHORIZING,
        MSG_NEW_TRANSACTION_ERROR,
        MSG_NEW_TERMINATED,
        MSG_NEW_ADVICE,
        MSG_NEW_TIMEOUT,
        MSG_NEW_PROCESSING,              /* It is used when the processing process is time-consuming. */
        MSG_NEW_PIN_TRY_LIMIT_EXCEEDED,
        MSG_NEW_ISSUER_AUTH_FAILED,
        MSG_NEW_CONTINUE_PROCESS,
        MSG_NEW_GET_PIN_ERROR,
        MSG_NEW_GET_PIN_FAILED,
        MSG_NEW_NOKEY_GET_PIN,			/* press pin form keypad and yet no pinpad keypad */
        MSG_NEW_CANCELLED,
        MSG_NEW_LAST_PIN_TRY,
        MSG_NEW_WELCOME,
        MSG_NEW_AMOUNT_OTHER,
        MSG_NEW_ENTER_AMOUNT_OTHER,
        MSG_NEW_CAPK_HASH_VALUE_FAIL,
        MSG_NEW_REMOVE_CARD,
        RFU_40,
        RFU_41,
        RFU_42,
        RFU_43,
        RFU_44,
        RFU_45,
        RFU_46,
        RFU_47,
        MSG_NEW_GO_ONLINE,
        RFU_49,
        RFU_50,
        RFU_51,
        RFU_52,
        RFU_53,
        RFU_54,
        RFU_55,
        RFU_56,
        RFU_57,
        RFU_58,
        RFU_59,
        RFU_60,
        RFU_61,
        RFU_62,
        RFU_63,
        RFU_64,
        MSG_NEW_TRY_MSR_AGAIN,
        MSG_NEW_LAST_MSR_TRY,
        MSG_NEW_TRY_ICC_AGAIN,
        MSG_NEW_REMVOE_CARD_1,
        MSG_NEW_THANK_YOU,
        MSG_NEW_NOT_AUTHORIZED,
        MSG_NEW_COMPLETED,
        MSG_NEW_FAIL,
        MSG_NEW_ERROR,
        MSG_NEW_STOP,
        MSG_NEW_SEE_PHONE,
        MSG_NEW_PLEASE_SIGN,
        MSG_NEW_SIGNATURE_REQUIRED,
        MSG_NEW_NOT_CONNECTED,
        MSG_NEW_TOO_MANY_TAPS,
        MSG_NEW_FORM_ERROR,
        MSG_NEW_OFFLINE_AMOUNT,
        MSG_NEW_BALANCE,
        MSG_NEW_REFUND,
        MSG_NEW_SWIPE_CARD,
        MSG_NEW_PRESENT_CARD,
        MSG_NEW_PRESENT_SWIPE_CARD,
        MSG_NEW_INSERT_PRESENT_CARD,
        MSG_NEW_INSERT_PRESENT_SWIPE_CARD,
        MSG_NEW_USE_CHIP_PIN,
        MSG_NEW_TRY_OTHER_INTERFACE,
        MSG_NEW_USE_OTHER_CARD,
        MSG_NEW_PLEASE_USE_OTHER_VISA_CARD,
        MSG_NEW_USE_ALTERNATIVE_PAYMENT_METHOD,
        MSG_NEW_NO_CARD,
        MSG_NEW_PRESENT_ONE_CARD_ONLY,
        MSG_NEW_INTERNATIONAL_CARD_ONLY,
        MSG_NEW_FALLBACK_SWIPE_AGAIN,
        MSG_NEW_FALLBACK_SWIPE_LAST,
        MSG_NEW_INSERT_CARD_AGAIN,
        MSG_NEW_CARD_BLOCKED,
        MSG_NEW_TO_CORRECT_PIN,
        MSG_NEW_ENTER_PIN_AGAIN,
        MSG_NEW_UNABLE_TO_ENTER_PIN,
        MSG_NEW_SELECT_NEXT,
        MSG_NEW_CARD_READ_OK_REMOVE_CARD,
        MSG_NEW_AVAILABLE,
        MSG_NEW_PLEASE_WAIT_1,                /* for Thai language support */
        MSG_NEW_INITIALIZING_PLEASE_WAIT,     /* for Thai language support */
        MSG_NEW_APPROVED_BAL,                 /* approved balance */
        MSG_NEW_DECLINED_BAL,                 /* declined balance */
        MSG_NEW_PIN_REQUIRED,                 /* pin required */
        MSG_NEW_PAYMENT_TYPE_NOT_ACCEPTED,    /* payment type check */
        MSG_NEW_ONLINE_APPROVED,              /* online message */
        MSG_NEW_ONLINE_DECLINED,              /* online message */
        MSG_NEW_ONLINE_FAIL,                  /* online message */
        MSG_NEW_BLACK_LIST,                   /* online message */
        MSG_NEW_CARD_EXPIRED,                 /* online message */
        MSG_NEW_ONLINE_APPROVED_BAL,          /* online message */
        MSG_NEW_ONLINE_DECLINED_BAL,          /* online message */
        MSG_NEW_ODA_PERFORMED_SDA_SUCCESS,    /* online ODA messages */
        MSG_NEW_ODA_PERFORMED_FDDA_SUCCESS,   /* online ODA messages */
        MSG_NEW_ODA_PERFORMED_SDA_FAIL,       /* online ODA messages */
        MSG_NEW_ODA_PERFORMED_FDDA_FAIL,      /* online ODA messages */
        MSG_NEW_ODA_FAIL,                     /* online ODA messages */
        MSG_NEW_SEE_PINPAD,                   /* wait for enter pin message during EMV transaction */
        TRANS_MSG_NEW_TBL_LIMIT,              /* PayPass TBL Limitation */

        /* insert new message before this line */
        /* This message collection is based on EMV Contactless A&D Book and Card Personalization Requirements.
         * No change in message collection from EMV Contactless Book B-3. */
    }
}
