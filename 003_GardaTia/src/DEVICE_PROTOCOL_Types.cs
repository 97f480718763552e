namespace GardaTia
{
    public enum DEVICE_PROTOCOL_Types
    {
        DEVICE_PROTOCOL_UNKNOWN = 0x00,
        DEVICE_PROTOCOL_NGA = 0x01,  // Unique Protocol
        DEVICE_PROTOCOL_IDG = 0x02,  // IDG Tagged Based v1.0
        DEVICE_PROTOCOL_KB = 0x03,   // RFU for KB Mode
        // Protocol kinds the device classes pass for their serial, Linux-path and HID-only connections
        DEVICE_PROTOCOL_SERIAL,
        PROTOCOL_SERIAL_LINUX,
        PROTOCOL_PTLINUX,
        PROTOCOL_UART_LIN,
        DEVICE_PROTOCOL_VendIII_P3,
        SERIAL_OVER_USB_LINUX,
        PROT_SERIAL_WithoutChecksum,
        DEVICE_PROTOCOL_ZALNORIA_ISC_LINUX,
        DEVICE_PROTOCOL_ZALNORIA_KIOSK1_LINUX,
        HID_ONLY,
        PROTOCOL_SPEC3_IDG,
        MILAREX_EMV_ITC_PROTOCOL_SHARED_BUFFER
    }
}
