/*
 * Holds the per-device connection state of a reader, its status flags and the code that opens and
 * closes its transport. deviceOpen picks a path by the connection type (IP, Bluetooth, USB HID,
 * audio jack or serial), records whether the link is up in _isClosed and, for stream-based links,
 * starts startReadCOM once on a background task. deviceClose clears the queued commands and reads
 * under their locks before tearing the transport down. The busy flags are raised and cleared
 * through the properties here, and checkSDKStatus turns them into a single busy code. The feature
 * objects (msr, lcd, emv and the rest) are created lazily and each holds a back-reference to this
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NLog;
using System.Diagnostics.CodeAnalysis;
using GardaTia.SerialPorts.Abstractions;
using GardaTia.HID;
using System.Threading.Tasks;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        /// <summary>
        /// Plain wrapper over _deviceType. getDeviceType and the serial port settings in deviceOpen
        /// read this value.
        /// </summary>
        public ZALNORIA_DEVICE_Types deviceType
        {
            get { return _deviceType; }
            set
            {
                _deviceType = value;
            }
        }

        public DEVICE_INTERFACE_Types connection { get => _connection; set => _connection = value; }
        /// <summary>
        /// The getter reports HID_ONLY for a QPOSMINI while enablePassthrough is on. The setter
        /// still stores into _protocol, so turning passthrough off brings back the stored value
        /// without setting it again.
        /// </summary>
        public DEVICE_PROTOCOL_Types protocol
        {
            get
            {
                if (_deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_QPOSMINI && this.enablePassthrough)
                {
                    return DEVICE_PROTOCOL_Types.HID_ONLY;
                }
                return _protocol;
            }
            set { _protocol = value; }
        }
        /// <summary>
        /// True only when the SRED flag is set and no alternate mode is stored. For example,
        /// _isSRED true with _isAlternate 2 reads as false here, while isAlternateSRED reads as
        /// true.
        /// </summary>
        public bool isSRED { get => _isSRED && this._isAlternate == 0; set => _isSRED = value; }
        public bool enablePassthrough { get => _enablePassthrough; set => _enablePassthrough = value; }
        public bool enablePassthroughl80 { get => _enablePassthroughl80; set => _enablePassthroughl80 = value; }
        public bool softwareControlMSRLED { get => _softwareControlMSRLED; set => _softwareControlMSRLED = value; }
        public bool softwareControlBeeper { get => _softwareControlBeeper; set => _softwareControlBeeper = value; }
        /// <summary>
        /// Compares the raw _isAlternate field, not the isAlternate property, so it can be true
        /// even while isAlternate reports 0 because SRED is set.
        /// </summary>
        public bool isSMKB { get => _isAlternate == (int)Tech_HIDDevice.HIDAlternate.ALTERNATE_SM_KB || _isAlternate == (int)Tech_HIDDevice.HIDAlternate.ALTERNATE_EPP_KB_MIMIC; }
        /// <summary>
        /// Gives back the stored alternate mode only when it is positive and SRED is off; otherwise
        /// it reports 0. The setter stores any value unchanged, so the SRED filter applies only on
        /// reads.
        /// </summary>
        public int isAlternate
        {
            get
            {
                if (_isAlternate > 0 && !_isSRED)
                {
                    return _isAlternate;
                }
                return 0;
            }
            set { this._isAlternate = value; }
        }
        /// <summary>
        /// Reads as false whenever SRED is set, whatever was stored.
        /// </summary>
        public bool isOriginal { get => _isOriginal && !_isSRED; set => _isOriginal = value; }
        /// <summary>
        /// The getter replaces a null backing value with an empty string, so callers never receive
        /// null from this property.
        /// </summary>
        public string lastErrorString
        {
            get
            {
                if (_lastErrorString == null)
                {
                    _lastErrorString = "";
                }
                return _lastErrorString;
            }
            set
            {
                _lastErrorString = value;
            }
        }

        /// <summary>
        /// Stores the array reference as given, with no copy. getLastCardStatus1 copies it out, and
        /// only when it is exactly 6 bytes long.
        /// </summary>
        public byte[] lastCardStatus
        {
            get { return this._lastCardStatus; }
            set { this._lastCardStatus = value; }
        }

        public RETURN_CODE lastCardStatusRC
        {
            get { return this._lastCardStatusRC; }
            set { this._lastCardStatusRC = value; }
        }

        public DateTime lastCardStatusDate
        {
            get { return this._lastCardStatusDate; }
            set { this._lastCardStatusDate = value; }
        }

        /// <summary>
        /// Static, so the value is shared by every MilaRexComm instance, not just this device.
        /// </summary>
        public static bool noTimeoutFOID
        {
            get { return _noTimeoutFOID; }
            set { _noTimeoutFOID = value; }
        }

        /// <summary>
        /// Both branches assign IDT_DEVICE_NONE when the type is already IDT_DEVICE_NONE, whatever
        /// isKB is. The method therefore returns the stored deviceType unchanged.
        /// </summary>
        public ZALNORIA_DEVICE_Types getDeviceType()
        {
            if (deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE && this.isKB)
            {
                deviceType = ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE;
            }
            else if (deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE && !this.isKB)
            {
                deviceType = ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE;
            }
            return deviceType;
        }
        public DEVICE_INTERFACE_Types getDeviceConnection()
        {
            // a USB reader that shows up as a tty (GARDATIA_USB_SERIAL) is a USB reader on a serial transport
            return Profile.isUSBSerial(this) ? DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB : connection;
        }
        /// <summary>
        /// Goes through the protocol property, so a QPOSMINI in passthrough reports HID_ONLY here.
        /// </summary>
        public DEVICE_PROTOCOL_Types getDeviceProtocol()
        {
            return protocol;
        }
        /// <summary>
        /// Returns the instance's enablePassthrough flag.
        /// </summary>
        public bool l100PassthroughEnabled(string ip = "")
        {
            return enablePassthrough;
        }
        /// <summary>
        /// Returns the instance's enablePassthroughl80 flag.
        /// </summary>
        public bool l80PassthroughEnabled(string ip = "")
        {
            return enablePassthroughl80;
        }
        public void setFastEMV(bool val)
        {
            this.isFastEMV = val;
            return;
        }
        public void setSetEMV(bool val, string ip = "")
        {
            this.setEMV = val;
            return;
        }

        #region Status/events

        /// <summary>
        /// The setter skips the store when the value is unchanged. resetStatus clears this flag
        /// only if it is currently set.
        /// </summary>
        public bool cameraEvent
        {
            get
            {
                return this._cameraEvent;
            }
            set
            {
                if (!value) { value = false; }
                if (this._cameraEvent == value) { return; }
                this._cameraEvent = value;
            }
        }

        public bool emvEvent
        {
            get
            {
                return this._emvEvent;
            }
            set
            {
                if (!value) { value = false; }
                if (this._emvEvent == value) { return; }
                this._emvEvent = value;
            }
        }

        /// <summary>
        /// A raised getEvent makes checkSDKStatus report BUSY_GET_EVENT before bypassCheck is
        /// looked at.
        /// </summary>
        public bool getEvent
        {
            get
            {
                return this._getEvent;
            }
            set
            {
                if (!value) { value = false; }
                if (this._getEvent == value) { return; }
                this._getEvent = value;
            }
        }

        public int swipeTimeout { get { return this._swipeTimeout; } set { this._swipeTimeout = value; } }

        /// <summary>
        /// checkSDKStatus reports this as DEVICE_FINALIZING_TRANSACTION. resetStatus does not clear
        /// it, so whoever sets it must clear it.
        /// </summary>
        public bool transactionCancelling
        {
            get
            {
                return this._transactionCancelling;
            }
            set
            {
                if (this._transactionCancelling == value) { return; }
                this._transactionCancelling = value;
            }
        }

        /// <summary>
        /// The busy flag for file transfers. The byte counters, path and stream below are separate
        /// plain fields, and none of them is reset when this flag is cleared.
        /// </summary>
        public bool fileTransfer
        {
            get
            {
                return this._fileTransfer;
            }
            set
            {
                if (this._fileTransfer == value) { return; }
                this._fileTransfer = value;
            }
        }

        public int fileTransferBytesCompleted
        {
            get { return this._fileTransferBytesCompleted; }
            set { this._fileTransferBytesCompleted = value; }
        }

        public int fileTransferBytesTotal
        {
            get { return this._fileTransferBytesTotal; }
            set { this._fileTransferBytesTotal = value; }
        }

        public string fileTransferPath
        {
            get { return this._fileTransferPath; }
            set { this._fileTransferPath = value; }
        }
        public FileStream fileTransferStream
        {
            get { return this._fileTransferStream; }
            set { this._fileTransferStream = value; }
        }

        public int delay9003Write
        {
            get { return this._delay9003Write; }
            set { this._delay9003Write = value; }
        }

        public int delay9003Read
        {
            get { return this._delay9003Read; }
            set { this._delay9003Read = value; }
        }

        public int delayRead
        {
            get { return this._delayRead; }
            set { this._delayRead = value; }
        }

        public int delayWrite
        {
            get { return this._delayWrite; }
            set { this._delayWrite = value; }
        }

        public bool creditdebitEvent
        {
            get { return this._creditdebitEvent; }
            set { this._creditdebitEvent = value; }
        }

        public bool verifyWarning
        {
            get { return this._verifyWarning; }
            set { this._verifyWarning = value; }
        }

        /// <summary>
        /// Clearing cardSwiped also clears _pinpadEvent, and pinpadEvent does the same in reverse.
        /// Each writes the other's backing field directly instead of its property, so the two
        /// setters never call each other.
        /// </summary>
        public bool cardSwiped
        {
            get
            {
                return this._cardSwiped;
            }
            set
            {
                // Runs before the equality check, so assigning false also clears the pinpad flag
                // even when cardSwiped was already false.
                if (!value) { _pinpadEvent = false; }
                if (this._cardSwiped == value) { return; }
                this._cardSwiped = value;
            }
        }

        public bool manual
        {
            get
            {
                return this._manual;
            }
            set
            {
                if (this._manual == value) { return; }
                this._manual = value;
            }
        }

        public bool bootloaderMode
        {
            get { return this._bootloaderMode; }
            set { this._bootloaderMode = value; }
        }

        public bool pinblockEvent
        {
            get
            {
                return this._pinblockEvent;
            }
            set
            {
                if (this._pinblockEvent == value) { return; }
                this._pinblockEvent = value;
            }
        }

        /// <summary>
        /// The mirror of cardSwiped: assigning false clears _cardSwiped too, even when pinpadEvent
        /// was already false.
        /// </summary>
        public bool pinpadEvent
        {
            get
            {
                return this._pinpadEvent;
            }
            set
            {
                if (!value) { _cardSwiped = false; }
                if (this._pinpadEvent == value) { return; }
                this._pinpadEvent = value;
            }
        }

        public bool ctlsEvent
        {
            get
            {
                return this._ctlsEvent;
            }
            set
            {
                if (this._ctlsEvent == value) { return; }
                this._ctlsEvent = value;
            }
        }

        public bool firmwareUpdate
        {
            get { return this._firmwareUpdate; }
            set { this._firmwareUpdate = value; }
        }

        public bool archiveUpdate
        {
            get { return this._archiveUpdate; }
            set { this._archiveUpdate = value; }
        }

        public bool rkiUpdate
        {
            get { return this._rkiUpdate; }
            set { this._rkiUpdate = value; }
        }

        public bool vivoUpdate
        {
            get
            {
                return this._vivoUpdate;
            }
            set
            {
                if (this._vivoUpdate == value) { return; }
                this._vivoUpdate = value;
            }
        }

        /// <summary>
        /// Not touched by resetStatus or checkSDKStatus here.
        /// </summary>
        public bool cancelvivoUpdate
        {
            get
            {
                return this._cancelvivoUpdate;
            }
            set { this._cancelvivoUpdate = value; }
        }

        public bool rkiUpdateSM
        {
            get { return this._rkiUpdateSM; }
            set { this._rkiUpdateSM = value; }
        }

        /// <summary>
        /// Makes checkSDKStatus return success before it looks at any other busy flag except
        /// getEvent and the ZSDK remote-mode check. resetStatus leaves it as is.
        /// </summary>
        public bool bypassCheck
        {
            get { return this._bypassCheck; }
            set { this._bypassCheck = value; }
        }

        public bool infirmwareUpdate
        {
            get { return this._infirmwareUpdate; }
            set { this._infirmwareUpdate = value; }
        }

        /// <summary>
        /// Clears thirteen busy flags. It leaves transactionCancelling, bypassCheck,
        /// infirmwareUpdate, rkiUpdateSM and cancelvivoUpdate as they are.
        /// </summary>
        public void resetStatus()
        {
            if (manual) { manual = false; }
            // Clearing cardSwiped through its setter also clears _pinpadEvent, so after this line
            // the pinpadEvent check below is already false.
            if (cardSwiped) { cardSwiped = false; }
            if (pinpadEvent) { pinpadEvent = false; }
            if (pinblockEvent) { pinblockEvent = false; }
            if (ctlsEvent) { ctlsEvent = false; }
            if (emvEvent) { emvEvent = false; }
            if (getEvent) { getEvent = false; }
            if (firmwareUpdate) { firmwareUpdate = false; }
            if (archiveUpdate) { archiveUpdate = false; }
            if (rkiUpdate) { rkiUpdate = false; }
            if (fileTransfer) { fileTransfer = false; }
            if (cameraEvent) { cameraEvent = false; }
            if (vivoUpdate) { vivoUpdate = false; }
        }

        /// <summary>
        /// Gives back the first matching condition in a fixed order, so when several flags are
        /// raised only the highest one is reported. For example, with manual and ctlsEvent both set
        /// the result is BUSY_MSR, not BUSY_CTLS. Returns success only when no checked flag is set.
        /// </summary>
        public RETURN_CODE checkSDKStatus(bool bypassZSDKCheck = false)
        {
            // The ZSDK remote-mode check runs first unless the caller passes true. It rejects
            // commands even when no flag is set.
            if (!bypassZSDKCheck)
            {
                if (ZALNORIA_Device.isZSDK)
                {
                    return RETURN_CODE.RETURN_CODE_SDK_INVALID_CMD_REMOTE_MODE;
                }
            }

            if (getEvent) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_GET_EVENT; }
            // Placed after the getEvent check, so an outstanding get-event still blocks even when
            // bypassCheck is set.
            if (bypassCheck) { return RETURN_CODE.RETURN_CODE_DO_SUCCESS; }
            if (transactionCancelling) { return RETURN_CODE.RETURN_CODE_DEVICE_FINALIZING_TRANSACTION; }
            if (manual) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_MSR; }
            if (cardSwiped) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_MSR; }
            // A raised pinpad or PIN-block flag reports the same pinpad busy code.
            if (pinpadEvent || pinblockEvent) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_PINPAD; }
            if (ctlsEvent) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_CTLS; }
            if (emvEvent) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV; }
            if (getEvent) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_GET_EVENT; }

            // Update and transfer states come after the transaction states. For example,
            // firmwareUpdate together with archiveUpdate reports only the firmware code.
            if (firmwareUpdate) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_FIRMWARE_UPDATE; }
            if (archiveUpdate) { return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS; }
            if (vivoUpdate) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_VIVOCONFIG; }
            if (fileTransfer) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_FILE_TRANSFER; }
            if (rkiUpdate) { return RETURN_CODE.RETURN_CODE_SDK_BUSY_RKI_UPDATE; }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        #endregion Status/events

        #region Logging
        /// <summary>
        /// Local time in 24-hour form with milliseconds, for example "14:05:09.042".
        /// </summary>
        public string GetTimestamp()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }
        public static string sGetTimestamp()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }
        /// <summary>
        /// Passes this instance's ident so the log line can be tied to the device. The level is
        /// forwarded unchanged.
        /// </summary>
        public void DebugWriteLine(string log, int level = 0)
        {
            Profile.DebugWriteLine(this.ident, log, level);
        }
        #endregion Logging

        #region BT_Related
        /// <summary>
        /// Static handler that asks Profile to run Bluetooth discovery again when a device
        /// attaches.
        /// </summary>
        private static void btAttached_EventArrived()
        {
            Profile.discoverDeviceBT();
        }

        /// <summary>
        /// Static handler that asks Profile to check for Bluetooth devices that have gone away.
        /// </summary>
        private static void btRemoved_EventArrived()
        {
            Profile.checkForDisconnectBT();
        }

        /// <summary>
        /// Read-only here; SetIdent replaces it. Feature objects already created by the lazy
        /// getters keep the ident they were built with.
        /// </summary>
        public string ident { get => _ident; }
        public void SetIdent(string ident, string message = "")
        {
            _ident = ident;
        }
        public string prevIdent { get => _prevIdent; }
        public void SetPrevIdent(string ident, string message = "")
        {
            _prevIdent = ident;
        }
        #endregion BT_Related

        #region misc
        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public bool noMAC()
        {
            return true;
        }
        /// <summary>
        /// Only UNIPAY devices query the reader. All other types return the cached appVersion as it
        /// stands. The query runs only while appVersion is 0, so a parsed non-zero version is
        /// cached and later calls skip the device round trip.
        /// </summary>
        public int getAppVersion()
        {
            if (deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAY)
            {
                if (this.appVersion == 0)
                {
                    byte[] receivedAppVersion = Array.Empty<byte>();
                    byte[] appname = new byte[] { 0x23 };
                    // Sends the command through the shared controller. On return,
                    // receivedAppVersion holds the raw response, or stays empty or null if the
                    // device gives nothing back.
                    ZALNORIA_Device.SharedController.device_sendMacDataCommand(0x76, appname, null, false, ref receivedAppVersion);

                    if (receivedAppVersion == null || receivedAppVersion.Length == 0)
                    {
                        return this.appVersion;
                    }

                    // Only a response longer than 60 bytes that starts with 0x06 is parsed. Any
                    // other response leaves appVersion at 0, so the next call asks again.
                    if (receivedAppVersion.Length > 60 && receivedAppVersion[0] == 0x06)
                    {
                        // Each length in the response is two bytes, low byte first. For example,
                        // bytes 6 and 7 of 4 and 0 skip 4 bytes and put index at 12.
                        int index = 8 + receivedAppVersion[6] + receivedAppVersion[7] * 256;

                        // Reads the name length from the next two bytes and skips over the name.
                        // For example, 3,0 at offsets 12 and 13 moves index to 14 + 3 = 17.
                        int appNameLength = receivedAppVersion[index++];
                        appNameLength += receivedAppVersion[index++] * 256;
                        index += appNameLength;

                        // Reads the info length the same way. For example, 5,0 at offsets 17 and
                        // 18 leaves index at 19 with a 5-byte info block.
                        int appInfoLength = receivedAppVersion[index++];
                        appInfoLength += receivedAppVersion[index++] * 256;

                        byte[] appInfo = new byte[appInfoLength];
                        System.Array.Copy(receivedAppVersion, index, appInfo, 0, appInfo.Length);

                        int verIndex = index;
                        // Keeps the position of the last 0x2E byte (ASCII '.') in the info block,
                        // so the version is the text after the final dot.
                        for (int i = 0; i < appInfo.Length; i++)
                        {
                            if (appInfo[i] == 0x2E)
                            {
                                verIndex = i;
                            }
                        }
                        // For example, the info text "ab.17" has its last dot at 2, giving a 5 - 2
                        // - 1 = 2 byte slice "17".
                        byte[] ver = new byte[appInfo.Length - verIndex - 1];
                        System.Array.Copy(appInfo, verIndex + 1, ver, 0, ver.Length);

                        string verString = Encoding.UTF8.GetString(ver);
                        if (verString.Length > 0)
                        {
                            // Non-numeric text after the dot makes Convert.ToInt32 throw, and
                            // nothing here catches it. A parsed 0 leaves the cache empty, so the
                            // query repeats.
                            this.appVersion = Convert.ToInt32(verString);
                        }
                    }
                }
                return this.appVersion;
            }
            else
            {
                return this.appVersion;
            }
        }


        #endregion misc


        #region Path/COMS

        /// <summary>
        /// Stores the device path and the secure flag together. deviceOpen uses PATH as the IP
        /// target and as the logger name when ident is empty.
        /// </summary>
        public void setPath(string path, bool secure)
        {
            this.PATH = path;
            this.isSecure = secure;
        }

        public string getPath()
        {
            return this.PATH;
        }
        public void setCOM(int com)
        {
            this.COM = com;
        }

        public void setCOM_LINUX(string path)
        {
            this.COM_LINUX = path;
        }

        /// <summary>
        /// isOpen reports whether a port object exists, not whether the port is actually open.
        /// deviceClose sets myPort to null, which makes this report false afterwards.
        /// </summary>
        public int getCOM(ref bool isOpen)
        {
            isOpen = false;

            isOpen = (this.myPort != null) ? true : false;

            return this.COM;
        }

        #endregion Path/COMS

        #region InternetProtocol
        public void ServerConnectThread()
        {
        }
        #endregion InternetProtocol

        /// <summary>
        /// Closes the transport, waits 500 ms and opens it again with inReboot false.
        /// </summary>
        public void Reset()
        {
            this.deviceClose();
            Common.pause(500);
            this.deviceOpen(false);
        }
        /// <summary>
        /// Builds a fresh HIDDev on every call and opens it with commDevice. deviceOpen's USB path
        /// instead reuses any existing HIDDev and passes null.
        /// </summary>
        public bool uwpOpen()
        {
            this.usbDevice = new HID.HIDDev(this);
            return usbDevice.Open(this.usbDeviceInfo, this.commDevice);
        }

        #region Open/Close
        /// <summary>
        /// Dispatches on the connection type. Each path leaves _isClosed as the inverse of its
        /// result, and stream transports start startReadCOM on a background task once it is not
        /// already running. A connection type that matches no branch falls through, is logged as a
        /// failure and returns false.
        /// </summary>
        public bool deviceOpen(bool inReboot = false)
        {
            NLog.Logger myLogger = Profile.logManager.GetDeviceLogger(string.IsNullOrEmpty(this.ident) ? this.PATH : this.ident);
            myLogger.Info("deviceOpen, inReboot: {}", inReboot);
            if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
            {
                // Repeat calls while the IP link is up return true without reconnecting or
                // starting a second reader.
                if (this._ipIsOpened)
                {
                    return true;
                }
                else
                {
                    this._ipIsOpened = this.openIP(this.PATH, 1, true);

                    if (this._ipIsOpened && !this.serialThreadRunning)
                    {
                        // serial read thread for IP connections
                        Task.Factory.StartNew(() => this.startReadCOM(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                    }

                    this._isClosed = !this._ipIsOpened;

                    return this._ipIsOpened;
                }
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_BT)
            {
                // The server thread is started only once for the life of the instance, because
                // btServerStarted is never cleared here.
                if (!this.btServerStarted)
                {
                    this.btServerStarted = true;
                    Thread _btThread = new Thread(new ThreadStart(this.ServerConnectThread));
                    _btThread.Start();
                }

                // Polls the connected flag up to 50 times at 100 ms, so it waits about 5 seconds
                // at most and stops early as soon as btServerConnected becomes true.
                for (int i = 0; ((!this.btServerConnected) && (i < 50)); i++)
                {
                    Common.pause(100);
                }


                this._isClosed = !this.btServerConnected;

                return this.btServerConnected;
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                // A virtual device may open without usbDeviceInfo. A real one cannot, because
                // there is nothing to open.
                if (this.usbDeviceInfo == null && !this.virtualDevice)
                {
                    myLogger.Warn("deviceOpen USB failed, usbDeviceInfo == null");
                    this._isClosed = true;
                    return false;
                }
                // Keeps an existing HIDDev so that reopening reuses the same object. uwpOpen
                // always replaces it.
                if (this.usbDevice == null)
                {
                    myLogger.Info("deviceOpen USB usbDevice == null, create new HIDDev for path: {}", this.PATH);
                    this.usbDevice = new HID.HIDDev(this);
                }

                bool openResult = usbDevice.Open(this.usbDeviceInfo, null);
                myLogger.Warn("deviceOpen USB open: {}", openResult);
                this._isClosed = !openResult;
                return openResult;
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK || this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK)
            {
                // There is no port object to open on this path. The link is marked open and the
                // reader task is started directly.
                this._portIsOpened = true;

                // serial read thread for serial connections
                if (!this.serialThreadRunning)
                {
                    Task.Factory.StartNew(() => this.startReadCOM(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                }

                this._isClosed = false;

                return true;
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL || this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                // A baud rate of 0 means not yet chosen, so the per-device-type default from
                // Profile is used and kept for later opens.
                if (this.baudRate == 0)
                {
                    this.baudRate = Profile.serialBaudRate(this.deviceType);
                }

                // On Android builds this path marks the port open and starts the reader without
                // creating a port object in this method.
                if (Profile.XamarinAndroid || Profile.MauiAndroid)
                {
                    if ((this.connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL) && (!ZALNORIA_Device.mySerialAndroidUSB(this.baudRate)))
                    {
                        return false;
                    }

                    this._portIsOpened = true;
                    // serial read thread for android serial connections
                    if (!this.serialThreadRunning)
                    {
                        Task.Factory.StartNew(() => this.startReadCOM(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                    }

                    this._isClosed = false;

                    return true;
                }
                else
                {
                    // Immediately set the port status back to true for any Android device, because there isn't an ACTUAL
                    // port, per se, since it is an ACM device. Host code expects this port open to successfully
                    // return immediately, though.
                    if (this.COM == -1)
                    {
                        this._portIsOpened = true;
                    }

                    // An already-open port returns true at once, which also keeps a second reader
                    // task from starting.
                    if (this._portIsOpened)
                    {
                        return true;
                    }
                    else
                    {
                        // Decides whether the port may be opened. Unix accepts any configured
                        // path. COM 100 is the in-process virtual port. Any other number must be
                        // in the system port list.
                        bool validPort = ZALNORIA_Device.isUnix();

                        if (validPort)
                        {
                        }
                        else if (this.COM == 100)
                        {
                            // Registers this instance as the static virtual port. deviceClose
                            // clears it again.
                            MilaRexComm.virtualComm = this;
                            validPort = true;
                        }
                        else
                        {
                            validPort = false;
                            if (!Profile.MauiAndroid && !Profile.MauiiOS && !Profile.XamarinAndroid && !Profile.XamariniOS)
                            {
                                // Matches the exact name, so COM 3 matches only "COM3". On mobile
                                // builds the list is not consulted and validPort stays false, so
                                // the open fails below.
                                string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                                foreach (string s in ports)
                                {
                                    if (s.Equals("COM" + this.COM))
                                    {
                                        validPort = true;
                                    }
                                }
                            }
                        }

                        if (!validPort)
                        {
                            return false;
                        }

                        int openRc = 0;

                        if (this.COM != 100)
                        {
                            if (ZALNORIA_Device.isUnix())
                            {
                                // Unix ports use COM_LINUX as the device path. Reads return as
                                // soon as one byte is available (MinimumBytesToRead 1 with
                                // ReadTimeout 0). Data bits, parity and stop bits come from
                                // Profile per device type.
                                this.myPort = new SerialPorts.LinuxSerialPort.LinuxSerialPort(this.COM_LINUX)
                                {
                                    EnableDrain = false,
                                    MinimumBytesToRead = 1,
                                    ReadTimeout = 0,
                                    BaudRate = this.baudRate,
                                    DataBits = Profile.serialBits(this.deviceType),
                                    Parity = Profile.serialParity(this.deviceType),
                                    StopBits = Profile.serialStopBits(this.deviceType),
                                    Handshake = Handshake.None,
                                    DtrEnable = true,
                                    RtsEnable = true,
                                };
                            }
                            else if (!Profile.MauiiOS && !Profile.MauiAndroid && !Profile.XamarinAndroid && !Profile.XamariniOS)
                            {
                                // Windows ports wrap System.IO.Ports.SerialPort by COM number.
                                // Reads block with no timeout, so the reader task waits for data
                                // instead of failing on idle.
                                this.myPort = new SerialPorts.WindowsSerialPort.WindowsSerialPort(new System.IO.Ports.SerialPort("COM" + this.COM))
                                {
                                    BaudRate = this.baudRate,
                                    DataBits = Profile.serialBits(this.deviceType),
                                    Parity = Profile.serialParity(this.deviceType),
                                    StopBits = Profile.serialStopBits(this.deviceType),
                                    Handshake = Handshake.None,
                                    ReadTimeout = System.IO.Ports.SerialPort.InfiniteTimeout,
                                    DtrEnable = true,
                                    RtsEnable = true,
                                };
                            }
                        }

                        if (openRc == 0)
                        {
                            try
                            {
                                // A3700 devices on real ports take this path. An exception from
                                // Open returns false at once rather than retrying.
                                if (this.deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_A3700 && this.COM != 100)
                                {
                                    //just loop to open port
                                    int cnt = 0;
                                    bool open = false;
                                    while(!open)
                                    {
                                        try
                                        {
                                            try
                                            {
                                                myPort.Open();
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugWriteLine("Could not open serial port: " + ex.Message);
                                                return false;
                                            }
                                            open = true;
                                            // Keeps the port's stream for the reader and for
                                            // deviceClose, which closes this stream before the
                                            // port.
                                            myPortstream = myPort.BaseStream;
                                        }
                                        catch
                                        {
                                            cnt++;
                                            if(cnt == 5)
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        if (this.COM != 100)
                                        {
                                            // Open can return without throwing, so IsOpen is
                                            // checked as well and a closed port fails the call.
                                            this.myPort.Open();
                                            this._portIsOpened = (this.myPort.IsOpen);
                                            if (!this._portIsOpened)
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            this._portIsOpened = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        //for Macs
                                        if (ZALNORIA_Device.isUnix())
                                        {
                                            this.myPort = new SerialPorts.LinuxSerialPort.LinuxSerialPort("/dev/cu.usbserial")
                                            {
                                                EnableDrain = false,
                                                MinimumBytesToRead = 1,
                                                ReadTimeout = 0,
                                                BaudRate = this.baudRate,
                                                DataBits = Profile.serialBits(this.deviceType),
                                                Parity = Profile.serialParity(this.deviceType),
                                                StopBits = Profile.serialStopBits(this.deviceType),
                                                Handshake = Handshake.None,
                                                DtrEnable = true,
                                                RtsEnable = true,
                                            };
                                            ZALNORIA_Device.isMac = true;
                                            try
                                            {
                                                myPort.Open();
                                            }
                                            catch (Exception ex_mac)
                                            {
                                                ZALNORIA_Device.isMac = false;
                                                DebugWriteLine("Could not open serial port: " + ex_mac.Message);
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            DebugWriteLine("Could not open serial port: " + ex.Message);
                                            return false;
                                        }
                                    }

                                    // The virtual port has no stream, so only real ports capture
                                    // BaseStream.
                                    if (this.COM != 100)
                                    {
                                        this.myPortstream = this.myPort.BaseStream;
                                    }
                                }
                            }
                            catch
                            {
                                this._isClosed = true;
                                return false;
                            }
                        }//end open port here
                    }
                }//end Android else

                // Set here for every successful path, including the Unix fallback, which does not
                // set it itself.
                this._portIsOpened = true;

                // serial read thread for Windows/Unix serial connections
                if (!this.serialThreadRunning && this.COM != 100)
                {
                    Task.Factory.StartNew(() => this.startReadCOM(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                }

                this._isClosed = false;

                return true;
            }
            myLogger.Warn("deviceOpen open failed");
            this._isClosed = true;
            return false;
        }

        /// <summary>
        /// Closes the USB link, waits one second and opens it again.
        /// </summary>
        public void resetUSB()
        {
            this.usb_Close();
            Common.pause(1000);
            this.usb_Open();
        }

        /// <summary>
        /// Marks the instance as closing and stops the data loop before clearing the command and
        /// read queues under their locks. This way no stale command or reply survives into the next
        /// session.
        /// </summary>
        public void deviceClose()
        {
            Profile.logManager.GetDeviceLogger(string.IsNullOrEmpty(this.ident) ? this.PATH : this.ident).Info("deviceClose");

            // virtualComm is static, so closing any instance clears the registered virtual port.
            MilaRexComm.virtualComm = null;
            this.qcKBMode = false;
            this.closing = true;
            this.comDataLoopOn = false;
            DebugWriteLine("CLOSE>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");

            lock (commandLock)
            {
                commandQueue.Clear();
            }
            lock (queueLock)
            {
                // readQueue is static, so this empties queued reads for every instance, not just
                // this device.
                MilaRexComm.readQueue.Clear();
            }

            if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
            {
                try
                {
                    DebugWriteLine("CLOSE>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>   1");
                    if (this.ipclient != null)
                    {
                        DebugWriteLine("CLOSE>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>   2");
                        // When _bypassClose is set, the client is left open and registered, and
                        // only the pause and closeIP below run.
                        if (!this._bypassClose)
                        {
                            DebugWriteLine("CLOSE>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>   3");
                            this._bypassClose = false;
                            if (this.ipclient.Connected)
                            {
                                DebugWriteLine("CLOSE>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>   4");
                                // Closes the network stream first, and only while still connected,
                                // before closing the client itself.
                                this.ipclient.GetStream().Close();
                            }
                            this.ipclient.Close();
                            // Removes the client from ZALNORIA_Device's registry by address, so a
                            // later open can register the same address again.
                            ZALNORIA_Device.removeIPClient(this.ipaddr);
                            this.ipclient = null;
                        }
                    }
                    // Waits 1.5 seconds before closeIP.
                    Common.pause(1500);
                    this.closeIP();
                }
                catch
                {
                    // On any exception the client is still removed from the registry and dropped,
                    // so a later open starts fresh.
                    ZALNORIA_Device.removeIPClient(this.ipaddr);
                    this.ipclient = null;
                }
                this._ipIsOpened = false;
                // Returns before the final assignment, so _isClosed is not changed on the IP path.
                return;
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_BT)
            {
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                // Nothing is done unless the port reports open. The stream is closed before the
                // port, and errors from closing the stream are ignored.
                if (this.serial_IsOpened())
                {
                    try
                    {
                        this._portIsOpened = false;

                        if (this.myPortstream != null)
                        {
                            this.myPortstream.Close();
                        }

                    }
                    catch
                    {

                    }
                    this.myPortstream = null;

                    if (this.myPort != null)
                    {
                        this.myPort.Close();
                    }
                    // Dropping both references makes getCOM report the port as not open
                    // afterwards.
                    this.myPort = null;
                }
                // Returns before the final assignment, so _isClosed is not changed on the serial
                // path.
                return;
            }
            else if (this.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                // Both protocols close the USB link the same way.
                if (this.protocol == DEVICE_PROTOCOL_Types.HID_ONLY)
                {
                    this.usb_Close();
                }
                else
                {
                    this.usb_Close();
                }
            }
            this._isClosed = true;
        }

        protected bool _DataFrame { get => this.__DataFrame; set => this.__DataFrame = value; }

        /// <summary>
        /// Only raises the _DataFrame flag; it does not block or wait for data.
        /// </summary>
        public void awaitDataFrame()
        {
            this._DataFrame = true;
        }

        /// <summary>
        /// Created on first access with the current ident and a back-reference to this instance.
        /// Later reads return the same object, so an ident changed afterwards is not passed on to
        /// it. The lcd, icc, emv, device, pin, config and ctls getters below follow the same
        /// pattern.
        /// </summary>
        public MilaRex_msr msr
        {
            get
            {
                if (this._msr == null)
                {
                    this._msr = new MilaRex_msr(this.ident);
                    this._msr.comm = this;
                }
                return this._msr;
            }
        }

        public MilaRex_lcd lcd
        {
            get
            {
                if (this._lcd == null)
                {
                    this._lcd = new MilaRex_lcd(this.ident);
                    this._lcd.comm = this;
                }
                return this._lcd;
            }
        }

        public MilaRex_icc icc
        {
            get
            {
                if (this._icc == null)
                {
                    this._icc = new MilaRex_icc(this.ident);
                    this._icc.comm = this;
                }
                return this._icc;
            }
        }

        public MilaRex_emv emv
        {
            get
            {
                if (this._emv == null)
                {
                    this._emv = new MilaRex_emv(this.ident);
                    this._emv.comm = this;
                }
                return this._emv;
            }
        }

        public MilaRex_device device
        {
            get
            {
                if (this._device == null)
                {
                    this._device = new MilaRex_device(this.ident);
                    this._device.comm = this;
                }
                return this._device;
            }
        }

        public MilaRex_pin pin
        {
            get
            {
                if (this._pin == null)
                {
                    this._pin = new MilaRex_pin(this.ident);
                    this._pin.comm = this;
                }
                return this._pin;
            }
        }

        public MilaRex_config config
        {
            get
            {
                if (this._config == null)
                {
                    this._config = new MilaRex_config(this.ident);
                    this._config.comm = this;
                }
                return this._config;
            }
        }

        public MilaRex_ctls ctls
        {
            get
            {
                if (this._ctls == null)
                {
                    this._ctls = new MilaRex_ctls(this.ident);
                    this._ctls.comm = this;
                }
                return this._ctls;
            }
        }

        public bool calcNextITP { get => this._calcNextITP; set => this._calcNextITP = value; }

        public bool calcNextNGA { get => this._calcNextNGA; set => this._calcNextNGA = value; }

        public bool calcNextIDG { get => this._calcNextIDG; set => this._calcNextIDG = value; }

        /// <summary>
        /// Static, so it is shared by every instance.
        /// </summary>
        public static int lastExtendedErrorCode { get => _lastExtendedErrorCode; set => _lastExtendedErrorCode = value; }

        #endregion Open/Close

        /// <summary>
        /// This method returns the most recent card status.
        /// </summary>
        public static RETURN_CODE getLastCardStatus(ref byte[] status, ref DateTime time)
        {
            // Looks up the current instance through currentComm and reports NOT_ATTACHED when
            // there is none, so callers need no instance of their own.
            MilaRexComm cc = currentComm();
            if (cc == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            return cc.getLastCardStatus1(ref status, ref time);
        }

        /// <summary>
        /// time is always filled, even on failure. Only a stored status of exactly 6 bytes is
        /// returned. Anything else, null included, yields a zeroed 6-byte array and
        /// NO_DATA_AVAILABLE.
        /// </summary>
        public RETURN_CODE getLastCardStatus1(ref byte[] status, ref DateTime time)
        {
            time = this.lastCardStatusDate;
            if (this.lastCardStatus == null || this.lastCardStatus.Length != 6)
            {
                status = new byte[6];
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }

            // Copies into a new array so the caller cannot change the stored status.
            status = new byte[this.lastCardStatus.Length];
            System.Array.Copy(this.lastCardStatus, status, status.Length);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Reads the raw fields, so it is true exactly when isAlternate and isSRED would hide each
        /// other. For example, _isAlternate 2 with SRED set gives true here, while isAlternate
        /// reads 0 and isSRED reads false.
        /// </summary>
        public bool isAlternateSRED
        {
            get
            {
                return (this._isAlternate > 0 && this._isSRED);
            }
        }

        public bool autoPoll
        {
            get
            {
                return this._autoPoll;
            }
            set
            {
                this._autoPoll = value;
            }
        }

        public bool burstMode
        {
            get
            {
                return this._burstMode;
            }
            set
            {
                this._burstMode = value;
            }
        }

        public bool lcdMode
        {
            get
            {
                return this._lcdMode;
            }
            set
            {
                this._lcdMode = value;
            }
        }

        #region EMV

        /// <summary>
        /// Reading a raised flag consumes it: it calls resetSDKStatus, clears the flag and returns
        /// true, so a second read returns false until it is set again.
        /// </summary>
        public bool cancelTransfer
        {
            get { if (this._cancelTransfer) { resetSDKStatus(); this._cancelTransfer = false; return true; } return this._cancelTransfer; }
            set { this._cancelTransfer = value; }
        }

        public bool processingEMV
        {
            get { return this._processingEMV; }
            set { this._processingEMV = value; }
        }

        public int baudRate
        {
            get { return this._baudRate; }
            set { this._baudRate = value; }
        }

        /// <summary>
        /// Clears the static wait flag shared by all instances.
        /// </summary>
        public static void emvCallbackCommitted()
        {
            MilaRexComm.emvCallbackWaiting = false;
        }

        /// <summary>
        /// Sets the same static flag that emvCallbackCommitted clears.
        /// </summary>
        public static void emvCallbackContinueWhenNoResponse()
        {
            MilaRexComm.emvCallbackWaiting = true;
        }

        /// <summary>
        /// Maps the exact, case-sensitive name "felica" to "ctls" and returns every other name
        /// unchanged. A null name throws on Equals.
        /// </summary>
        private string mapName(string name)
        {
            if (name.Equals("felica"))
            {
                return "ctls";
            }
            return name;
        }

        public int retryCount
        {
            get { return this._retryCount; }
            set { this._retryCount = value; }
        }

        public bool cardRemoved
        {
            get { return this._cardRemoved; }
            set { this._cardRemoved = value; }
        }

        public int mintimeout
        {
            get { return this._mintimeout; }
            set { this._mintimeout = value; }
        }

        /// <summary>
        /// Needs at least 16 bytes, because bytes 10 and 11 are compared. Shorter or null commands
        /// leave timeout untouched. A match replaces the caller's timeout outright, even one that
        /// was larger.
        /// </summary>
        private void adjustTimeout(byte[] command, ref int timeout)
        {
            if (command == null || command.Length < 16)
            {
                return;
            }

            if (command[10] == 0x92 && command[11] == 0x03)
            {
                timeout = 30000;//30 seconds for the certificate downloading, otherwise it'll timeout and return 0xFF88 but actually still downloads
            }
            // For example, a command with 0x04 at byte 10 and 0x09 at byte 11 gets 15000 ms, even
            // when the caller passed 60000.
            if (command[10] == 0x04 && command[11] == 0x09)
            {
                timeout = 15000;
            }
        }

        #endregion EMV
    }
}
