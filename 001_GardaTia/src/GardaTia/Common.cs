using System;
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// MFC messages to C#/VB backwards compatiblity
    /// </summary>
    /// <param name="parameters">Message structure defining message result and parameter</param>
    public delegate void MFCCallBack(Parameters parameters);

    /// <summary>
    /// Structure defining the message to return to C#/VB via CallBacks (actually MFCCallBacks)
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct Parameters
    {
        /// <summary>The sender.</summary>
        [System.Runtime.InteropServices.FieldOffset(0)] public int sender;//used

        /// <summary>The state.</summary>
        [System.Runtime.InteropServices.FieldOffset(4)] public int state;//used
        
        /// <summary>IntPtr to the to current data as byte[] for state like DEVICE_RESPONSE, DUKPT_KSN or 
        /// LOGGING.  For LOGGING state, a null character will be appended if it is a different
        /// color than the previous log string.</summary>
        [System.Runtime.InteropServices.FieldOffset(16)] public IntPtr data;
        
        /// <summary>The size (in bytes) of the current data.</summary>
        [System.Runtime.InteropServices.FieldOffset(8)] public Int32 dataSize;
        
        /// <summary>The status of the last function call.</summary>
        [System.Runtime.InteropServices.FieldOffset(12)] public Int32 transactionResultCode;//used
        
        /// <summary>IntPtr to the transaction pointer to support nested EMV operation behaviors.</summary>
        [System.Runtime.InteropServices.FieldOffset(24)] public IntPtr emvCallback;

        /// <summary>IntPtr to the strcture of EMV_SRED_CARD to support swipe behavior.</summary>
        [System.Runtime.InteropServices.FieldOffset(32)] public IntPtr card;
    }

    /// <summary>
    /// Delegate for user-defined C#, VB or C++ function to receive data from iOS
    /// </summary>
    /// <param name="ident">String used to identify the device to/from which to read/write data</param>
    /// <returns>byte array with the received data</returns>
    public delegate byte[] UWPreadHID(string ident);

    /// <summary>
    /// Delegate for user-defined C#, VB or C++ function to write data to iOS
    /// </summary>
    /// <param name="data">byte array with the data to write</param>
    /// <param name="ident">>String used to identify the device to/from which to read/write data</param>
    /// <returns>write success or failure</returns>
    public delegate UInt32 UWPwriteHID(byte[] data, string ident);

    /// <summary>
    /// Delegate for user-defined C#, VB or C++ function to open device
    /// </summary>
    /// <param name="ident">String used to identify the device to/from which to read/write data</param>
    /// <returns>Whether device opened successfully or not</returns>
    public delegate bool UWPopenDevice(string ident);

    /// <summary>
    /// Delegate for user-defined C#, VB or C++ function to close device
    /// </summary>
    /// <param name="ident">String used to identify the device to/from which to read/write data</param>
    public delegate void UWPcloseDevice(string ident);

    /// <summary>
    /// Delegate for user-defined C#, VB or C++ function to get report from keyboard device
    /// </summary>
    /// <param name="ident">String used to identify the device to/from which to read/write data</param>
    /// <returns>byte array of keyboard report</returns>
    public delegate byte[] UWPreadKB(string ident);

    /// <summary>
    /// Delegate for user-defined C#, VB or C++ function to writedata to keyboard device
    /// This api can be used set data to display on keyboard.
    /// </summary>
    /// <param name="data">The data to write</param>
    /// <param name="ident">String used to identify the device to/from which to read/write data</param>
    public delegate void UWPwriteKB(byte[] data, string ident);

    /// <summary>
    /// Delegate to read data from an AP6800 device
    /// </summary>
    /// <returns>byte array with the received data</returns>
    public delegate byte[] AP6800ReadDataCb();

    /// <summary>
    /// Delegate to write a command to an AP6800 device
    /// </summary>
    /// <param name="cmd">The command to write</param>
    /// <returns>write success or failure</returns>
    public delegate bool AP6800WriteCmdCb(byte[] cmd);

    /// <summary>
    /// Delegate to get the version of the binding library
    /// </summary>
    /// <returns>The version string</returns>
    public delegate string bindingLibraryVersion();

    /// <summary>
    /// Delegate to get the list of found BLE devices
    /// </summary>
    /// <returns>List of BLE device names</returns>
    public delegate List<string> bleDeviceList();

    /// <summary>
    /// Delegate to check for an Android USB device
    /// </summary>
    /// <returns>String identifying the device</returns>
    public delegate string checkAndroidUSB();

    /// <summary>
    /// Delegate to check for a UWP USB device
    /// </summary>
    public delegate void checkUwpUsb();

    /// <summary>
    /// Delegate to close an Android USB device
    /// </summary>
    /// <param name="ident">String used to identify the device</param>
    public delegate void closeAndroidUSB(string ident);

    /// <summary>
    /// Delegate to connect to an audio jack reader
    /// </summary>
    /// <returns>Whether the connection succeeded</returns>
    public delegate bool connectToAudioReader();

    /// <summary>
    /// Delegate to send data to a device and receive its response
    /// </summary>
    /// <param name="data">The data to send</param>
    /// <param name="timeout">Timeout for the response</param>
    /// <returns>byte array with the response</returns>
    public delegate byte[] dataReceiveToDeviceCallback(byte[] data, int timeout);

    /// <summary>
    /// Delegate to send data to a device
    /// </summary>
    /// <param name="data">The data to send</param>
    public delegate void dataToDeviceCallback(byte[] data);

    /// <summary>
    /// Delegate to read from an Android USB device
    /// </summary>
    /// <param name="ident">String used to identify the device</param>
    /// <returns>byte array with the received data</returns>
    public delegate byte[] readAndroidUSB(string ident);

    /// <summary>
    /// Delegate to receive data from a device
    /// </summary>
    /// <param name="timeout">Timeout for the receive</param>
    public delegate void receiveToDeviceCallback(int timeout);

    /// <summary>
    /// Delegate to query whether a reset is executing
    /// </summary>
    /// <returns>Whether a reset is executing</returns>
    public delegate bool resetExecuting();

    /// <summary>
    /// Delegate to set the baud rate of an Android USB serial device
    /// </summary>
    /// <param name="baud">The baud rate</param>
    /// <returns>Whether the setting succeeded</returns>
    public delegate bool serialAndroidUSB(int baud);

    /// <summary>
    /// Delegate to start an audio jack device
    /// </summary>
    /// <param name="type">The device type</param>
    /// <returns>Whether the start succeeded</returns>
    public delegate bool startAudioJack(IDT_DEVICE_Types type);

    /// <summary>
    /// Delegate to start a BLE scan
    /// </summary>
    /// <param name="type">The device type</param>
    /// <param name="bleName">The BLE name to look for</param>
    /// <returns>Whether the scan started</returns>
    public delegate bool startBLEScan(IDT_DEVICE_Types type, string bleName);

    /// <summary>
    /// Delegate to write to an Android USB device
    /// </summary>
    /// <param name="data">The data to write</param>
    /// <param name="ident">String used to identify the device</param>
    /// <returns>write success or failure</returns>
    public delegate bool writeAndroidUSB(byte[] data, string ident);
}
