namespace GardaTia
{
    public enum DEVICE_PROTOCOL_Types
    {
        DEVICE_PROTOCOL_UNKNOWN = 0x00,
        DEVICE_PROTOCOL_NGA = 0x01,  // Unique Protocol
        DEVICE_PROTOCOL_IDG = 0x02,  // IDG Tagged Based v1.0
        DEVICE_PROTOCOL_KB = 0x03    // RFU for KB Mode
    }
}
