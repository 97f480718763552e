/*
 * Protocol bytes, table ids, timeouts and result aliases that the comm, parse, PIN, device and RKI
 * code names as enum members; their values follow the frames those callers build and compare.
 */
namespace GardaTia
{
    /// <summary>ViVOtech2 command bytes for multi-part replies and for ending PIN entry.</summary>
    public enum grsiP2
    {
        GRSI_P2_ENTRY_OR_EMV_TERMINATE = 0x62,  // 62 00: cancel PIN entry (pin_cancelPINEntry sends the same)
        GRSI_P2_MULTIPART_END_GET = 0x63,       // command byte of a multi-part reply; status 00 ends it
        GRSI_P2_CONTINUE_TO_GET = 0x63          // status of a multi-part frame with more to come
    }

    /// <summary>First byte of an ITP reply.</summary>
    public enum ITP_CMD_Types
    {
        ITP_CMD_C06 = 0x06,
        ITP_CMD_C15 = 0x15,
        ITP_CMD_CLAC16 = 0x16
    }

    /// <summary>Single-byte acknowledgements of the NGA/ITP protocols.</summary>
    public enum ZALNORIADeviceProtocol
    {
        ACK = 0x06,
        NAK = 0x15
    }

    /// <summary>Framing bytes the RKI exchange checks replies against; a ViVOtech2 reply starts with 'V'.</summary>
    public enum COMM_STRUCTURE
    {
        SUCCESSFUL_RESP_CODE = 0x00,
        STX = 0x02,
        ACK = 0x06,
        DLE = 0x10,
        NGA_PACKET_VERSION = 0x56
    }

    /// <summary>ViVOtech2 command bytes of the RKI tables (90 07 01 ends the secure task, 92 0x are the key steps).</summary>
    public enum ZALNORIA_P2_IDGSetTable
    {
        IDG_TABLE_MILAREX = 0x90,
        IDG_TABLE_NPSCLIENT = 0x92
    }

    /// <summary>Sub-commands of the RKI tables.</summary>
    public enum ZALNORIA_P2_ParameterList
    {
        NPSCLIENT_PARAM_ID_SET_HOST_CERT = 0x01,
        NPSCLIENT_PARAM_ID_KEY_REQUEST = 0x02,
        NPSCLIENT_PARAM_ID_SET_KEY = 0x03,
        NPSCLIENT_PARAM_ID_KEY_VERIFICATION = 0x04,
        NPSCLIENT_PARAM_ID_CARD_STATUS = 0x07,
        MILAREX_GROUP_REVERSE_SIGHT_INJECTION = 0x08,
        MILAREX_GROUP_REVERSE_SIGHT_CONFIRMATION = 0x09,
        MILAREX_GROUP_REVERSE_SIGHT_FINAL = 0x0A
    }

    public enum CardStatusType
    {
        CARD_STATUS_END_SECURE_TASK = 0x01
    }

    /// <summary>NGA command groups whose replies carry one extra byte before the status.</summary>
    public enum NGAGroup
    {
        NGA_GROUP_MSTRIPE = 0x21,
        NGA_GROUP_BIOPASS = 0x2F
    }

    /// <summary>Command timeouts in milliseconds.</summary>
    public enum TIME_Out
    {
        TIMEOUT_3000MS = 3000,
        TIMEOUT_5000MS = 5000,
        TIMEOUT_10000MS = 10000,
        TIMEOUT_15000MS = 15000,
        TIMEOUT_20000MS = 20000,
        TIMEOUT_25000MS = 25000,
        TIMEOUT_30000MS = 30000,
        TIMEOUT_50000MS = 50000,
        TIMEOUT_120000MS = 120000,
        TIMEOUT_300000MS = 300000
    }

    /// <summary>PIN pad modes (the callers note 0 and 3).</summary>
    public enum MilaRex_pin_mode
    {
        PIN_MODE_CLEAR_CONSOLE = 0,
        PIN_MODE_RAW = 3
    }

    /// <summary>USB product ids the parser compares comm.pid with.</summary>
    public static class IDT_DEVICE_PID
    {
        public const int DEVICE_PID_KIOSK_ACCESS_SPECTRUM = 0x4850;
        public const int DEVICE_PID_KIOSK_ACCESS_REGATTA = 0x4860;
    }

    /// <summary>Result names of the device and RKI steps, as the RETURN_CODE each one means.</summary>
    public static class errorCodeSDK
    {
        public const RETURN_CODE rT_SUCCESS = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        public const RETURN_CODE rT_ILLEGAL_ARGUMENT = RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        public const RETURN_CODE rT_ERR_INVALID_COMMAND = RETURN_CODE.RETURN_CODE_P2_UNKNOWN_COMMAND;
        public const RETURN_CODE rT_CMD_IS_NOT_AVAILABLE = RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        public const RETURN_CODE rT_DEVICE_SELECTION_ERROR = RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
        public const RETURN_CODE rT_EMV_CANCEL_FAIL = RETURN_CODE.RETURN_CODE_FAILED;
        public const RETURN_CODE rT_RKI_PRE_INFO_ERROR = RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER;
        public const RETURN_CODE rT_RKI_PROCESS_RUNNING = RETURN_CODE.RETURN_CODE_RKI_STARTING_RKI_UPDATE;
        public const RETURN_CODE rT_RKI_PROCESS_SUCCESS = RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS;
        public const RETURN_CODE rT_RKI_PROCESS_FAIL = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
        public const RETURN_CODE rT_RKI_PROCESS_EXCEPTION = RETURN_CODE.RETURN_CODE_RKI_ERROR_UNKNOWN_FAILURE;
        public const RETURN_CODE rT_RKI_SET_KEY_ERROR = RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_SET_KEYS_FAILED;
        public const RETURN_CODE rT_RKI_KEY_VERIFICATION_ERROR = RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_VERIFY_KEYS_FAILED;
        public const RETURN_CODE rT_RKI_CREATE_SETKEY_FLOW_ERROR = RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_FAILED;
        public const RETURN_CODE rT_RKI_CREATE_KEYVERIFY_FLOW_ERROR = RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_FAILED;
    }
}
