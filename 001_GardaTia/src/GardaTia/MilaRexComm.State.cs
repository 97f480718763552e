/*
 * The declared state of MilaRexComm: the fields and properties the other MilaRexComm parts use,
 * the static command/read queues, the constructor, and the few helpers the parts call by name
 * (parseIP, ping, simplePing, timeString, resetSDKStatus, updateHIDDevice, ...).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using GardaTia.HID;
using GardaTia.SerialPorts;
using HidSharp;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        /// <summary>
        /// commandQueue and readQueue are static, so every MilaRexComm instance shares one command
        /// queue and one read queue. The static constructor creates both once, before any instance
        /// or static member is first used.
        /// </summary>
        static MilaRexComm()
        {
            commandQueue = new Queue<bool>();
            readQueue = new Queue<byte[]>();
        }

        /// <summary>
        /// Each instance gets its own random _guid. Every other field keeps its declared default
        /// until a connect path fills it in.
        /// </summary>
        public MilaRexComm()
        {
            _guid = Guid.NewGuid();
        }

        #region Connection
        public bool uninitialized;
        public int pid;
        public bool isKB;
        public int _isQCKB;
        /// <summary>
        /// Only the value 1 counts as a QC keyboard; 0, 2 or any other number reads as false.
        /// </summary>
        public bool isQCKB { get => _isQCKB == 1; }
        public bool qcKBMode;
        /// <summary>
        /// usb_LookForDevice and updateHIDDevice overwrite this with the HID device path of the
        /// device they adopt.
        /// </summary>
        public string PATH = "";
        public int COM;
        private string _COM_LINUX;
        /// <summary>
        /// Path of the serial device on Linux: the path set with setCOM_LINUX, else the path in the
        /// environment variable GARDATIA_COM&lt;COM&gt;, else /dev/ttyS&lt;COM&gt;.
        /// </summary>
        public string COM_LINUX
        {
            get
            {
                // A value set through the setter takes priority; setting null or an empty string
                // brings back the environment lookup.
                if (!string.IsNullOrEmpty(_COM_LINUX))
                {
                    return _COM_LINUX;
                }
                string path = Environment.GetEnvironmentVariable("GARDATIA_COM" + COM);
                // With COM 3 and no GARDATIA_COM3 variable this yields /dev/ttyS3. An empty
                // variable counts as unset.
                return string.IsNullOrEmpty(path) ? "/dev/ttyS" + COM : path;
            }
            set { _COM_LINUX = value; }
        }
        private string _ident;
        private string _prevIdent;
        private string sNumber;
        private string _deviceName;
        private Guid _guid;
        private IDT_DEVICE_Types _deviceType = IDT_DEVICE_Types.IDT_DEVICE_NONE;
        private DEVICE_INTERFACE_Types _connection = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN;
        private DEVICE_PROTOCOL_Types _protocol = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN;
        private bool _isClosed;
        public bool IsClosed { get => _isClosed; }
        public bool closing;
        private bool _bypassClose;
        private bool __portIsOpened;
        private bool __ipIsOpened;
        private bool __ajIsOpened;
        private bool __DataFrame;
        private int _baudRate;
        public object zmqDevice;
        public object commDevice;
        public string URLOverride;
        public int appVersion;
        public bool errorTriggered;
        #endregion

        #region Serial
        public ISerialPort myPort;
        public Stream myPortstream;
        private bool serialThreadRunning;
        private bool comDataLoopOn;
        private bool pauseSerialLoop;
        private bool redirectSerial;
        private Queue<byte[]> serialQueue = new Queue<byte[]>();
        private readonly object serialBufferLock = new object();
        private byte[] _lastSerialResponse;
        private byte[] lastSerialData;
        private int bufPos;
        private int resetBuffer;
        private byte[] verifyBuffer;
        private byte[] verifyBufferTemp = new byte[10000];
        private int verifyBufferSize;
        private Queue<byte[]> VirtualReadQueue = new Queue<byte[]>();
        private VirtualWrite _VirtualWriteCallback;
        private AP6800ReadDataCb myAP6800ReadDataCb;
        private AP6800WriteCmdCb myAP6800WriteCmdCb;
        #endregion

        #region IP
        private string ipaddr;
        private int port;
        private int timeoutPort;
        private TcpClient ipclient;
        private NetworkStream ipstream;
        private SslStream ipstreamS;
        private string SslAddress;
        private bool closingIP;
        private bool _isSecure;
        /// <summary>
        /// Send and receive timeouts both default to 6000 ms.
        /// </summary>
        private int _sendTimeout = 6000;
        private int _receiveTimeout = 6000;
        private bool btServerStarted;
        private bool btServerConnected;
        #endregion

        #region USB
        public HIDDev usbDevice;
        public HidDevice usbDeviceInfo;
        private int _isAlternate;
        private bool _isSRED;
        private bool _isOriginal;
        private bool _isCombinedInterface;
        private bool _isBootloader;
        #endregion

        #region Command/Read
        private bool clearArray;
        public byte[] lastCommand;
        public byte[] lastResponse;
        public byte[] _lastResponse;
        private byte[] lastProcessCommand;
        private int lastTimeout;
        private byte injectedCommandByte;
        public int timeout;
        private byte[] readData;
        private byte[] asyncResponse;
        private byte[] buffer = new byte[10000];
        private int bufferPos;
        private int timeoutVal;
        private bool timeoutReached;
        private DateTime endTimeout;
        private readonly object endTimeoutLock = new object();
        /// <summary>
        /// Created unsignalled, so a WaitOne on it blocks until some code calls Set. Being an
        /// AutoResetEvent, it releases one waiter per Set and then resets itself.
        /// </summary>
        private AutoResetEvent AutoEvent = new AutoResetEvent(false);
        private byte[] response63;
        private byte[] notificationBuffer;
        private byte[] data63Buffer = new byte[65536];
        private int data63pointer;
        private byte[] remoteCommandResponse;
        private bool commandResponseReceived;
        public bool inRKI;
        private int _commandTimeout;
        private int _retryCount;
        private int _mintimeout;
        private string _lastErrorString;
        private int _delay9003Write;
        private int _delay9003Read;
        private int _delayRead;
        private int _delayWrite;
        private bool _calcNextITP;
        private bool _calcNextNGA;
        private bool _calcNextIDG;
        #endregion

        #region Reboot
        public bool rebootPending;
        public bool rebootComplete;
        private bool isFWReboot;
        private bool doubleReboot;
        private bool addRebootDelay;
        private bool isC775;
        /// <summary>
        /// Starts in the state where neither a reboot nor a disconnect is expected.
        /// </summary>
        public RebootDisconnectExpectingState markForReboot = RebootDisconnectExpectingState.RebootAndDisconnectAreNotExpecting;
        #endregion

        #region Status/events
        private bool _cameraEvent;
        private bool _emvEvent;
        private bool _getEvent;
        private int _swipeTimeout;
        private bool _transactionCancelling;
        private bool _fileTransfer;
        private int _fileTransferBytesCompleted;
        private int _fileTransferBytesTotal;
        private string _fileTransferPath;
        private FileStream _fileTransferStream;
        private readonly object ftLock = new object();
        private byte[] ftStatus = new byte[6];
        private bool _creditdebitEvent;
        private bool _verifyWarning;
        private bool _cardSwiped;
        private bool _manual;
        private bool _bootloaderMode;
        private bool _pinblockEvent;
        private bool _pinpadEvent;
        private bool _ctlsEvent;
        private bool _firmwareUpdate;
        private bool _archiveUpdate;
        private bool _rkiUpdate;
        private bool _vivoUpdate;
        private bool _cancelvivoUpdate;
        private bool _rkiUpdateSM;
        private bool _bypassCheck;
        private bool _infirmwareUpdate;
        private byte[] _lastCardStatus;
        private RETURN_CODE _lastCardStatusRC;
        private DateTime _lastCardStatusDate;
        private bool _cancelTransfer;
        private bool _processingEMV;
        private bool _cardRemoved;
        private bool _autoPoll;
        private bool _burstMode;
        private bool _lcdMode;
        private bool _disableAugustaLED;
        public bool sigEvent;
        public int _ledStatus;
        #endregion

        #region Device settings
        private bool _enablePassthrough;
        private bool _enablePassthroughl80;
        private bool _softwareControlMSRLED;
        private bool _softwareControlBeeper;
        private int _blockSize;
        private string _ProductName;
        private string _JsonConfig;
        private bool _virtualDevice;
        private bool _virtualKBMode;
        private bool _isPAE;
        private bool _captureMSR;
        private bool _WorldPayActive;
        private bool _WorldNetActive;
        public WorldPay worldPay;
        public bool WPLicense;
        private string _firmwareVersion;
        private int _fwResponseCode;
        private bool _lcdDisplayDetected;
        private bool _isEncryptedCheck;
        private bool _useSecureMag;
        private bool _isSMFallback;
        private byte _messageOverride = 255;
        #endregion

        #region Transaction state
        public bool _allowFallback;
        public bool _forceOnline;
        public bool _autoAuthenticate;
        public byte[] _autoAuthenticateTags;
        public bool _bypassCompletion;
        public bool _cancelEMV;
        public bool _lastTransCancelled;
        public int _lastSP;
        public int _timeout;
        public bool __fallbackEMV;
        public bool __isFastEMV;
        public double __amount;
        public double __amtOther;
        public int __exponent;
        public int __type;
        public int __timeout;
        public byte[] __tags;
        public byte[] __options;
        public int removalTimeout;
        public int insertTimeout;
        public int transactionTimeout;
        public bool isMSREncryptionEnabled;
        public bool isCheckDataKeyExist;
        public bool needCheckDataKeyExist;
        private bool _isFastEMV;
        private bool _setEMV;
        public bool emvTerminate;
        public DateTime lastCancel;
        public bool timeoutValid;
        private DateTime endtime;
        private int _pinTimeoutValue;
        private bool supressCancel;
        private bool _skipTermMessage;
        public Dictionary<string, buttonCallback> buttonDict;
        public Dictionary<string, tenKeyCallback> tenKeyDict;
        private CallBackIP _transactionCallback;
        private SwipeCallback _pinInputCallback;
        private SwipeCallback _pinSwipeCallback;
        private FailureCallback _pinFailureCallback;
        private TimeoutCallback _pinTimeoutCallback;
        private CancelPromptCallback _pinCancelPromptCallback;
        private CancelPromptCallback _msrCancelPromptCallback;
        private SwipeCallback _msrCallback;
        private TimeoutCallback _msrTimeoutCallback;
        private FailureCallback _msrDecodeErrorCallback;
        #endregion

        #region Feature objects
        public MilaRex_parse parse;
        private MilaRex_msr _msr;
        private MilaRex_lcd _lcd;
        private MilaRex_icc _icc;
        private MilaRex_emv _emv;
        private MilaRex_device _device;
        private MilaRex_pin _pin;
        private MilaRex_config _config;
        private MilaRex_ctls _ctls;
        #endregion

        private bool disposed;
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        public string timeString()
        {
            // Local time on a 24-hour clock with milliseconds, for example 14:05:09.123.
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// Clears every busy flag that checkSDKStatus reports, so the next command may run.
        /// </summary>
        public void resetSDKStatus()
        {
            // resetStatus runs first; the two flags after it are cleared through their properties.
            resetStatus();
            transactionCancelling = false;
            creditdebitEvent = false;
        }

        public void Close()
        {
            deviceClose();
        }

        /// <summary>
        /// Opens the device found by usb_LookForDevice so that it keeps listening.
        /// </summary>
        public void deviceConnected()
        {
            // false is the inReboot argument, the same flag updateHIDDevice passes on when a
            // device returns after a reboot.
            deviceOpen(false);
        }

        /// <summary>
        /// Looks for a HID device with the vendor and product id; when found it becomes this comm's device.
        /// </summary>
        public bool usb_LookForDevice(uint vid, uint productId)
        {
            // GetHidDevices filters the local device list by both ids, each cast to int. With
            // several matching interfaces, the first one enumerated is taken.
            HidDevice found = DeviceList.Local.GetHidDevices((int)vid, (int)productId).FirstOrDefault();
            // When nothing matched, the comm's device info, path and pid stay as they were.
            if (found == null)
            {
                return false;
            }
            usbDeviceInfo = found;
            PATH = found.DevicePath;
            // pid is taken from the argument, so isGen3 and the device-table lookups see the id
            // that was searched for.
            pid = (int)productId;
            return true;
        }

        /// <summary>
        /// Takes the HID device that came back after a reboot as this comm's device and opens it.
        /// </summary>
        private RETURN_CODE updateHIDDevice(HidDevice hidDevice, bool inReboot)
        {
            // A null device returns before deviceClose, so the current connection stays open.
            if (hidDevice == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            // The old connection is closed before the path and device info change. usbDevice is
            // cleared so deviceOpen starts from the new HidDevice rather than the previous HIDDev.
            deviceClose();
            PATH = hidDevice.DevicePath;
            usbDeviceInfo = hidDevice;
            usbDevice = null;
            // A failed open leaves the comm closed with the new path, reported as ERR_DISCONNECT.
            if (!deviceOpen(inReboot))
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// True when the device table names this comm's product id as a generation 3 reader.
        /// </summary>
        public bool isGen3()
        {
            // The first table entry with this pid decides; later entries with the same pid are
            // never checked. A pid not in the table gives false.
            foreach (MilaRexDevices device in Profile.milarexDevices)
            {
                if (device.pid == pid)
                {
                    return device.gen == 3;
                }
            }
            return false;
        }

        public bool isKiosk()
        {
            // Nine kiosk types count. Every other type, IDT_DEVICE_KIOSKIII included, gives false.
            switch (deviceType)
            {
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK_VISTA:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK2000:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK3000:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM:
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_MOB:
                    return true;
            }
            return false;
        }

        #region IP helpers
        /// <summary>
        /// Splits "address[:port]" into the address and the port. Without a port the default is used:
        /// 1443 for a secure connection (the SSL port the configuration commands default to), else 5216.
        /// </summary>
        public static void parseIP(string ipaddress, bool secure, ref string address, ref int ipPort)
        {
            // address and port are set before any check, so a null or empty input returns with
            // address equal to that input and the default port.
            address = ipaddress;
            ipPort = secure ? 1443 : 5216;
            if (string.IsNullOrEmpty(ipaddress))
            {
                return;
            }
            int colon = ipaddress.LastIndexOf(':');
            int value;
            if (colon > 0 && int.TryParse(ipaddress.Substring(colon + 1), out value))
            {
                address = ipaddress.Substring(0, colon);
                ipPort = value;
            }
        }

        /// <summary>
        /// One ICMP echo to the address (an "address:port" string is reduced to its address).
        /// </summary>
        public bool simplePing(string address)
        {
            string host = null;
            int hostPort = 0;
            // Only the host from parseIP is used; the port it returns is discarded, so isSecure
            // affects nothing here beyond that unused default.
            parseIP(address, isSecure, ref host, ref hostPort);
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            try
            {
                using (Ping pinger = new Ping())
                {
                    // One echo with a 1000 ms timeout. Any exception, such as a host that cannot
                    // be resolved, becomes false.
                    return pinger.Send(host, 1000).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries up to attempts times to open a TCP connection to the address on this comm's port
        /// (or the default port for a secure/plain connection when none is set).
        /// </summary>
        public bool ping(string address, bool secure, int attempts)
        {
            string host = null;
            int hostPort = 0;
            parseIP(address, secure, ref host, ref hostPort);
            // A port already set on this comm overrides both the parsed port and the default port.
            if (this.port > 0)
            {
                hostPort = this.port;
            }
            // Math.Max keeps at least one try even for a count of 0 or less. Three attempts at an
            // unreachable host take about three seconds before returning false.
            for (int i = 0; i < Math.Max(attempts, 1); i++)
            {
                try
                {
                    using (TcpClient probe = new TcpClient())
                    {
                        IAsyncResult ar = probe.BeginConnect(host, hostPort, null, null);
                        // Each try waits up to 1000 ms for the connect. A timeout or an exception
                        // falls through to the next try, and disposing the TcpClient ends the
                        // pending attempt.
                        if (ar.AsyncWaitHandle.WaitOne(1000) && probe.Connected)
                        {
                            probe.EndConnect(ar);
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }
        #endregion
    }
}
