using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// The static half of the controller: the shared instance, the feature getters, the default
    /// device, the host callbacks and the connection calls.
    /// </summary>
    public sealed partial class IDT_Device
    {
        #region Shared controller
        /// <summary>
        /// Created on first read of SharedController and kept for the life of the process.
        /// </summary>
        private static IDT_Device sharedController;
        /// <summary>
        /// Guards creation of the shared instance and also the start and stop of the IP monitor
        /// thread.
        /// </summary>
        private static readonly object syncRoot = new object();

        public static IDT_Device SharedController
        {
            get
            {
                // The unlocked check skips the lock once the instance exists; the second check
                // inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_Device();
                        }
                    }
                }
                return sharedController;
            }
        }

        public static string SDK_Version()
        {
            // Reads the version of the assembly that holds this type, so it changes only when that
            // assembly is rebuilt with a new version.
            return typeof(IDT_Device).Assembly.GetName().Version.ToString();
        }

        public static bool isUnix()
        {
            // On newer .NET runtimes macOS reports PlatformID.Unix, so this is true there through
            // the first comparison.
            return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
        }

        public static bool isMac = false;
        public static bool debugPause = false;
        public static bool bypassUSBCheck = false;
        public static int usbDeviceCount = 0;
        public static bool softwareControlICCLED = false;
        public static string commonString = null;
        private static bool _hasUI = false;

        public static void hasUI(bool val)
        {
            _hasUI = val;
        }

        public static void aLog(string message)
        {
            // Writes at Info level to the logger shared by all readers, not to a per-reader
            // logger.
            Profile.logManager.GetCommonLogger().Info(message);
        }

        public static void logConsole(string function, string message)
        {
            // Writes at Debug level as "function: message"; for example logConsole("open", "ok")
            // logs "open: ok".
            Profile.logManager.GetCommonLogger().Debug("{0}: {1}", function, message);
        }
        #endregion

        #region ZSDK
        /// <summary>The ZSDK (remote) transport is not built: every call goes over the local comms.</summary>
        public static bool isZSDK = false;

        /// <summary>Calls method of the ZSDK class className with parameters; UNSUPPORTED when the class is not built.</summary>
        public static RETURN_CODE invokeZSDKMethod(string className, bool isStatic, string method, ref object[] parameters)
        {
            // Looks the type up by its full name within this assembly alone, so className must not
            // carry the namespace; the result is null when no such type is built in.
            Type t = typeof(IDT_Device).Assembly.GetType("GardaTia." + className);
            MethodInfo m = t == null ? null : t.GetMethod(method);
            // A missing class or method gives UNSUPPORTED instead of an exception, so callers can
            // try this path and then fall back.
            if (m == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            // An instance method runs on a fresh object built with the parameterless constructor,
            // so no state carries over from one call to the next.
            object target = isStatic ? null : Activator.CreateInstance(t);
            // The invoked method must return a RETURN_CODE. MethodInfo.Invoke writes ref and out
            // arguments back into the parameters array, which is how results reach the caller.
            return (RETURN_CODE)m.Invoke(target, parameters);
        }
        #endregion

        #region Feature getters
        /// <summary>
        /// Each getter resolves the comm for ident ("" = default reader) and returns one of its
        /// feature objects, or null when no comm matches.
        /// </summary>
        public static MilaRex_device get_device(string ident = "") { return Profile.getComm(ident)?.device; }
        public static MilaRex_pin get_pin(string ident = "") { return Profile.getComm(ident)?.pin; }
        public static MilaRex_lcd get_lcd(string ident = "") { return Profile.getComm(ident)?.lcd; }
        public static MilaRex_emv get_emv(string ident = "") { return Profile.getComm(ident)?.emv; }
        public static MilaRex_ctls get_ctls(string ident = "") { return Profile.getComm(ident)?.ctls; }
        public static MilaRex_icc get_icc(string ident = "") { return Profile.getComm(ident)?.icc; }
        public static MilaRex_config get_config(string ident = "") { return Profile.getComm(ident)?.config; }
        public static MilaRex_msr get_msr(string ident = "") { return Profile.getComm(ident)?.msr; }
        #endregion

        #region Default device
        /// <summary>Ident of the last opened or selected device: the comm that "" means.</summary>
        public static string _path = "";
        /// <summary>
        /// These three defaults answer getDeviceType, getConnectionType and getProtocolType
        /// whenever no comm matches the ident.
        /// </summary>
        public static IDT_DEVICE_Types _deviceType = IDT_DEVICE_Types.IDT_DEVICE_NONE;
        public static DEVICE_INTERFACE_Types _connectionType = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN;
        public static DEVICE_PROTOCOL_Types _protocolType = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN;
        public static bool clearArrays = false;
        public static bool allowEncrypt = false;

        public static void setclearArrays(bool clear)
        {
            clearArrays = clear;
        }

        public static string currentIdent()
        {
            return _path;
        }

        /// <summary>Sets the default device type (and the type, protocol and pid of the comm of ident when it is open).</summary>
        public static void setDeviceType(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types protocol = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN, string ident = "", int pid = -1)
        {
            // Computed before the field is overwritten, so the change event fires only when the
            // type really differs from the previous default.
            bool changed = type != _deviceType;
            _deviceType = type;
            _connectionType = connection;
            _protocolType = protocol;
            // With NONE no comm is looked up, so no comm's fields change and the event carries "",
            // which sendCallback then replaces with _path.
            MilaRexComm comm = type == IDT_DEVICE_Types.IDT_DEVICE_NONE ? null : Profile.getComm(ident);
            if (comm != null)
            {
                comm.deviceType = type;
                // UNKNOWN protocol and a pid of zero or less (the default is -1) keep the values
                // the comm already has.
                if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
                {
                    comm.protocol = protocol;
                }
                if (pid > 0)
                {
                    comm.pid = pid;
                }
            }
            if (changed)
            {
                // The new type is passed as sender, so sendCallback does not look it up. Example:
                // NEO2 to NONE gives changed = true, comm = null, and an event for the default
                // reader.
                sendCallback(DeviceState.DefaultDeviceTypeChange, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm == null ? "" : comm.ident, true, type);
            }
        }

        public static IDT_DEVICE_Types getDeviceType(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            // An open comm's own type takes precedence over the static default.
            return comm == null ? _deviceType : comm.getDeviceType();
        }

        public static DEVICE_INTERFACE_Types getConnectionType(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            return comm == null ? _connectionType : comm.getDeviceConnection();
        }

        public static DEVICE_PROTOCOL_Types getProtocolType(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            return comm == null ? _protocolType : comm.getDeviceProtocol();
        }

        public static void resetSDKStatus(string ident = "")
        {
            // Does nothing when no comm matches.
            Profile.getComm(ident)?.resetSDKStatus();
        }

        public static void setCommandTimeout(int milliseconds, string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm != null)
            {
                // The value is stored as given, without a range check.
                comm.commandTimeoutValue = milliseconds;
            }
        }

        public static int getCommandTimeout(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            // Returns 0 when no comm matches.
            return comm == null ? 0 : comm.commandTimeoutValue;
        }

        public static string getlastErrorString(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            // Returns "" when no comm matches.
            return comm == null ? "" : comm.lastErrorString;
        }

        public static int getSerialPort()
        {
            bool isOpen = false;
            MilaRexComm comm = Profile.getComm("");
            // Always asks the default reader; the open flag getCOM fills in is discarded, and -1
            // means no default comm.
            return comm == null ? -1 : comm.getCOM(ref isOpen);
        }

        public static void setsoftwareControlMSRLED(bool enable, string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm != null)
            {
                comm.softwareControlMSRLED = enable;
            }
        }

        public static void setsoftwareControlBeeper(bool enable, string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm != null)
            {
                comm.softwareControlBeeper = enable;
            }
        }

        public static void enablePassthrough(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            // Finds the comm by type and connection, not by ident; when none matches, the call
            // does nothing. The flag is only ever set to true here.
            MilaRexComm comm = Profile.getComm(type, connection, "");
            if (comm != null)
            {
                comm.enablePassthrough = true;
            }
        }

        public static void enablePassthroughl80(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            MilaRexComm comm = Profile.getComm(type, connection, "");
            if (comm != null)
            {
                comm.enablePassthroughl80 = true;
            }
        }

        /// <summary>The RKI server URL 008 sets with -rkiURL:; GARDATIA_RKI_URL when not set.</summary>
        public static string RKI_URL
        {
            // The setter's value wins whenever it is not null, even an empty string, because ??
            // tests only for null. Example: RKI_URL = "" returns "" even when the environment
            // variable is set; RKI_URL = null falls back to the variable, then to "".
            get { return _rkiURL ?? Environment.GetEnvironmentVariable("GARDATIA_RKI_URL") ?? ""; }
            set { _rkiURL = value; }
        }
        private static string _rkiURL;

        /// <summary>The server URL for the comm: its own override, else RKI_URL.</summary>
        public static string getURLOverride(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            // An empty override counts as none, so the global URL is returned.
            if (comm != null && !string.IsNullOrEmpty(comm.URLOverride))
            {
                return comm.URLOverride;
            }
            return RKI_URL;
        }
        #endregion

        #region Opening and closing
        /// <summary>Opens serial port port (COM port; GARDATIA_COM&lt;port&gt; or /dev/ttyS&lt;port&gt; on Linux) or the Linux path for the device type.</summary>
        public static bool useSerialPort(IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol, int port, int baud = 0, string path = "", string ident = "")
        {
            // NGA is kept; any other protocol, UNKNOWN included, becomes IDG.
            MilaRexComm comm = new MilaRexComm
            {
                connection = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL,
                deviceType = type,
                protocol = protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ? protocol : DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
            };
            // setCOM runs first, so a non-empty path then replaces the Linux device path it
            // derived.
            comm.setCOM(port);
            if (!string.IsNullOrEmpty(path))
            {
                comm.setCOM_LINUX(path);
            }
            // A baud of zero or less keeps the comm's default rate.
            if (baud > 0)
            {
                comm.baudRate = baud;
            }
            // The lookup key depends on the OS: the Linux device path on Unix, else "COM" + port,
            // for example port 3 gives "COM3". The path argument therefore affects only Unix.
            comm.PATH = isUnix() ? comm.COM_LINUX : "COM" + port;

            // A serial comm already open at that path is reused: it becomes the default and true
            // is returned without reopening, so a new baud rate is not applied.
            MilaRexComm open = Profile.getComm(comm.PATH);
            if (open != null && open.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                _path = open.ident;
                return true;
            }
            // On failure nothing is announced and the default reader stays as it was.
            if (!Profile.openComm(comm, comm.PATH))
            {
                return false;
            }
            // Announcing only after a successful open keeps the host from hearing of a reader that
            // did not open.
            Profile.announce(comm);
            return true;
        }

        public static bool useSerialPort(IDT_DEVICE_Types type, int port, int baud = 0, string ident = "")
        {
            // This overload always uses IDG and leaves the Linux path as setCOM derives it.
            return useSerialPort(type, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, "", ident);
        }

        public static bool closeDevice(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, string ident = "")
        {
            // An empty ident closes by type and connection; any other ident closes exactly that
            // comm.
            return string.IsNullOrEmpty(ident) ? Profile.closeDevice(type, connection) : Profile.closeDevice(ident);
        }

        /// <summary>Starts watching for USB readers (HID and GARDATIA_USB_SERIAL) coming and going.</summary>
        public static void startUSBMonitoring()
        {
            Profile.startMonitor();
        }

        public static bool rebootExecuting()
        {
            // False when the host has set no hook.
            return rebootExecutingCallback != null && rebootExecutingCallback();
        }

        /// <summary>Host hook: true while the host itself handles a reader's reboot.</summary>
        public static resetExecuting rebootExecutingCallback;
        public static serialAndroidUSB mySerialAndroidUSB;
        public static readAndroidUSB myReadAndroidUSB;
        public static writeAndroidUSB myWriteAndroidUSB;
        public static dataToDeviceCallback mydataToDeviceCallback;
        #endregion

        #region IP
        /// <summary>
        /// Every access made here locks the dictionary object itself.
        /// </summary>
        public static Dictionary<string, TcpClient> lastIP = new Dictionary<string, TcpClient>();
        public static Dictionary<string, bool> StandbyDictionary = new Dictionary<string, bool>();

        public static void addIPClient(string ip, TcpClient client)
        {
            lock (lastIP)
            {
                // The indexer replaces an earlier client for the same ip instead of throwing on a
                // duplicate.
                lastIP[ip] = client;
            }
        }

        public static void removeIPClient(string ip)
        {
            // Dictionary.Remove throws on a null key, so null returns early; an unknown ip is a
            // no-op.
            if (ip == null)
            {
                return;
            }
            lock (lastIP)
            {
                lastIP.Remove(ip);
            }
        }

        public static bool simplePing(string address)
        {
            // Uses a throwaway comm that is never opened or registered.
            return new MilaRexComm().simplePing(address);
        }

        /// <summary>Connects to the reader at ip ("address[:port]") and makes it the default device.</summary>
        public bool ip_connectToSocket(string ip, bool useTLS = false, int attempts = 1, IDT_DEVICE_Types type = IDT_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types protocol = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
        {
            // An IP comm already open for this ip is reused and becomes the default reader.
            MilaRexComm open = Profile.getComm(ip);
            if (open != null && open.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
            {
                _path = open.ident;
                return true;
            }
            // Each attempt uses a fresh comm, one right after another with no delay; attempts of
            // zero or less still try once.
            for (int i = 0; i < Math.Max(attempts, 1); i++)
            {
                MilaRexComm comm = new MilaRexComm
                {
                    connection = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP,
                    deviceType = type,
                    protocol = protocol,
                };
                comm.setPath(ip, useTLS);
                if (Profile.openComm(comm, ip))
                {
                    Profile.announce(comm);
                    return true;
                }
            }
            // Sent only after every attempt failed; the data is the ip as ASCII bytes, and a null
            // ip becomes empty.
            sendCallback(DeviceState.SocketFailed, Encoding.ASCII.GetBytes(ip ?? ""), null, null, RETURN_CODE.RETURN_CODE_ERR_DISCONNECT, ip);
            return false;
        }

        public bool ip_firstConnectToSocket(string IP)
        {
            return ip_connectToSocket(IP);
        }

        /// <summary>Watches the IP readers every 15 s and connects again to the ones that come back.</summary>
        public void ip_autoConnectToSocket()
        {
            // Enables probing with reconnection, every 15 seconds, one probe attempt each.
            ip_monitorSocketConnectionStatus(true, true, 15, 1);
        }

        /// <summary>
        /// State shared between ip_monitorSocketConnectionStatus and the monitor loop; the thread
        /// reference is guarded by syncRoot.
        /// </summary>
        private static Thread ipMonitorThread;
        private static bool ipMonitorEnabled;
        private static bool ipMonitorConnect;
        private static int ipMonitorInterval = 15;
        private static int ipMonitorRetry = 1;
        /// <summary>
        /// Holds closed comm objects, kept for their path, security, type and protocol, which are
        /// reused to reconnect.
        /// </summary>
        private static List<MilaRexComm> droppedIP = new List<MilaRexComm>();

        /// <summary>
        /// Every interval seconds each IP reader is probed (retryCount attempts); one that does not
        /// answer is closed (Disconnected). With monitorConnect the dropped readers are connected
        /// again once they answer (Connected).
        /// </summary>
        public void ip_monitorSocketConnectionStatus(bool enable, bool monitorConnect, int interval, int retryCount)
        {
            // The settings are written before the lock, so a loop already running picks up new
            // values on its next pass; interval and retry are clamped to at least 1, so 0 becomes
            // 1.
            ipMonitorEnabled = enable;
            ipMonitorConnect = monitorConnect;
            ipMonitorInterval = Math.Max(interval, 1);
            ipMonitorRetry = Math.Max(retryCount, 1);
            lock (syncRoot)
            {
                // Disabling only clears the flag, and the loop ends after its current sleep;
                // enabling while a thread exists only updates the settings.
                if (!enable || ipMonitorThread != null)
                {
                    return;
                }
                ipMonitorThread = new Thread(ipMonitorLoop);
                // A background thread does not keep the process alive at exit.
                ipMonitorThread.IsBackground = true;
                ipMonitorThread.Start();
            }
        }

        private void ipMonitorLoop()
        {
            while (ipMonitorEnabled)
            {
                // Sleeps before probing, so the first probe comes one interval after start, and a
                // disable takes up to one interval to end the loop.
                Thread.Sleep(ipMonitorInterval * 1000);
                List<MilaRexComm> ipComms;
                lock (Profile.connectionDict)
                {
                    // A snapshot taken under the lock lets the slow network probes run without
                    // holding connectionDict.
                    ipComms = Profile.connectionDict.Where(c => c.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP).ToList();
                }
                foreach (MilaRexComm comm in ipComms)
                {
                    // A reader that fails every retry is closed and recorded for reconnection.
                    if (!comm.ping(comm.PATH, comm.isSecure, ipMonitorRetry))
                    {
                        Profile.closeDevice(comm.ident);
                        lock (droppedIP)
                        {
                            droppedIP.Add(comm);
                        }
                    }
                }
                if (!ipMonitorConnect)
                {
                    // Without reconnection the dropped list is not processed.
                    continue;
                }
                List<MilaRexComm> dropped;
                lock (droppedIP)
                {
                    dropped = droppedIP.ToList();
                }
                foreach (MilaRexComm comm in dropped)
                {
                    // A single quick ping comes first, so a full connect is tried only on a reader
                    // that answers; the reconnect reuses the saved path, TLS flag, type and
                    // protocol.
                    if (comm.ping(comm.PATH, comm.isSecure, 1) && ip_connectToSocket(comm.PATH, comm.isSecure, 1, comm.deviceType, comm.protocol))
                    {
                        lock (droppedIP)
                        {
                            // Removed only after a successful reconnect; failures stay in the list
                            // and are tried again next pass.
                            droppedIP.Remove(comm);
                        }
                    }
                }
            }
            // Clearing the reference under the lock lets a later enable start a new thread.
            lock (syncRoot)
            {
                ipMonitorThread = null;
            }
        }

        public static bool ip_switchToSocket(string ip, IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol)
        {
            MilaRexComm comm = Profile.getComm(ip);
            // Only an open IP comm can be switched to.
            if (comm == null || comm.connection != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP)
            {
                return false;
            }
            _path = comm.ident;
            // The comm becomes the default first, then its type and protocol are updated through
            // its own ident.
            setDeviceType(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, protocol, comm.ident);
            return true;
        }

        public static bool ip_closeSocket(string ip, IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol)
        {
            MilaRexComm comm = Profile.getComm(ip);
            // The && chain calls closeDevice only for an open IP comm; otherwise false is
            // returned.
            return comm != null && comm.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP && Profile.closeDevice(comm.ident);
        }

        public static List<string> ip_getSocketList()
        {
            lock (Profile.connectionDict)
            {
                // Returns a copy of the idents, so callers can iterate after the lock is released.
                return Profile.connectionDict.Where(c => c.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP).Select(c => c.ident).ToList();
            }
        }

        public static bool ip_isConnected(string ip, int attempts = 1, bool isSecure = false)
        {
            // Uses the open comm when there is one, else a throwaway comm, so it also works for
            // readers not yet connected.
            return (Profile.getComm(ip) ?? new MilaRexComm()).ping(ip, isSecure, attempts);
        }

        /// <summary>Keeps the server settings (timeouts) of the port on which readers connect in.</summary>
        public static void monitorNetworkForDevices(bool monitorON, int port = 0, bool authClient = false, int sendTimeout = 6000, int receiveTimeout = 6000)
        {
            lock (SslTcpServer.sslDictionary)
            {
                // The entry for the port is always removed first, so turning it on replaces the
                // old settings and turning it off deletes them.
                SslTcpServer.sslDictionary.Remove(port);
                if (monitorON)
                {
                    SslTcpServer.sslDictionary.Add(port, new SslTcpServer { sendTimeout = sendTimeout, receiveTimeout = receiveTimeout, aliveCheck = authClient });
                }
            }
        }

        /// <summary>
        /// Wakes a reader in standby: a Wake-on-LAN packet (6 x FF, then the MAC 16 times) to UDP port 9
        /// of its IP address. With only the MAC, the packet goes to the readers put into standby under
        /// that MAC (broadcast when none is known); with only the IP address, it carries the MAC kept
        /// for that reader; with neither, the serial reader. The reader leaves the standby list.
        /// </summary>
        public static RETURN_CODE device_wakeDevice(string macAddress = "", string ipAddress = "")
        {
            // With only an IP address, the MAC comes from the stored mapping for that address.
            if (string.IsNullOrEmpty(macAddress) && !string.IsNullOrEmpty(ipAddress))
            {
                macAddress = SharedController.getMacFromDict(ipAddress);
            }
            // Colons and dashes are removed before hex parsing, so "00:11:22:33:44:55" and
            // "001122334455" give the same 6 bytes.
            byte[] mac = string.IsNullOrEmpty(macAddress) ? null : Common.getByteArray(macAddress.Replace(":", "").Replace("-", ""));
            // Any length other than 6 bytes is rejected before anything is sent or the standby
            // list changes.
            if (mac != null && mac.Length != 6)
            {
                return RETURN_CODE.RETURN_CODE_INVALID_INPUT_PARAMETERS;
            }
            // the readers put into standby under this MAC
            List<string> macPaths = new List<string>();
            if (mac != null)
            {
                lock (StandbyDictionary)
                {
                    // Compares each standby reader's stored MAC with the hex form of the given
                    // MAC, ignoring case.
                    macPaths = StandbyDictionary.Keys.Where(path => SharedController.getMacFromDict(path).Equals(Common.getHexStringFromBytes(mac), StringComparison.OrdinalIgnoreCase)).ToList();
                }
                // 6 bytes of 0xFF plus 16 copies of the 6-byte MAC make 102 bytes.
                byte[] packet = new byte[6 + 16 * 6];
                for (int i = 0; i < 6; i++)
                {
                    packet[i] = 0xFF;
                }
                for (int i = 0; i < 16; i++)
                {
                    Array.Copy(mac, 0, packet, 6 + i * 6, 6);
                }
                // An explicit IP address takes precedence over the standby readers matched by MAC.
                List<string> targets = string.IsNullOrEmpty(ipAddress) ? macPaths : new List<string> { ipAddress };
                using (UdpClient udp = new UdpClient())
                {
                    udp.EnableBroadcast = true;
                    foreach (string target in targets)
                    {
                        string host = null;
                        int port = 0;
                        // parseIP splits off any port, but the packet always goes to port 9.
                        MilaRexComm.parseIP(target, false, ref host, ref port);
                        udp.Send(packet, packet.Length, host, 9);
                    }
                    if (targets.Count == 0)
                    {
                        // Broadcast happens only when no IP address was given and no standby
                        // reader matched the MAC.
                        udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, 9));
                    }
                }
            }
            lock (StandbyDictionary)
            {
                // With neither MAC nor IP, no packet is sent; only the "SERIAL" standby entry is
                // cleared.
                if (mac == null && string.IsNullOrEmpty(ipAddress))
                {
                    StandbyDictionary.Remove("SERIAL");
                }
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    StandbyDictionary.Remove(ipAddress);
                }
                // macPaths is empty when no MAC was given, so this loop then removes nothing.
                foreach (string path in macPaths)
                {
                    StandbyDictionary.Remove(path);
                }
            }
            // Returns success even when nothing was sent, as in the serial case.
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        #endregion

        #region Firmware update helpers
        /// <summary>Earliest time the next firmware script of a manifest may start.</summary>
        private static DateTime lastUpdateTime = DateTime.MinValue;

        /// <summary>Takes the reader back out of ADF mode when the manifest update switched it in.</summary>
        private void restoreADF(bool switchedToADF, MilaRexComm comm)
        {
            // Does nothing unless the update switched the reader into ADF mode and the comm is
            // known.
            if (switchedToADF && comm != null)
            {
                adf_setADFMode(false, comm.ident);
            }
        }
        #endregion

        #region Kiosk III / SP pairing
        /// <summary>Cancels the transaction started last on the reader (MSR swipe or EMV).</summary>
        public static RETURN_CODE cancelSP(string ident = "")
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            // Cancels the MSR swipe when _lastSP is 1; any other value cancels the EMV
            // transaction.
            return comm._lastSP == 1 ? comm.msr.msr_cancelMSRSwipe() : comm.emv.emv_cancelTransaction();
        }

        public static RETURN_CODE cancelKIII()
        {
            // The Kiosk III calls ignore idents and use Profile.KioskIIIComm, giving NOT_ATTACHED
            // when it is null.
            MilaRexComm comm = Profile.KioskIIIComm;
            return comm == null ? RETURN_CODE.RETURN_CODE_NOT_ATTACHED : comm.ctls.ctls_cancelTransaction();
        }

        public static RETURN_CODE startKIII(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            MilaRexComm comm = Profile.KioskIIIComm;
            return comm == null ? RETURN_CODE.RETURN_CODE_NOT_ATTACHED : comm.ctls.ctls_startTransactionKIII(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        public static RETURN_CODE activateKIII(int timeout, byte[] tags, bool forceOnline)
        {
            MilaRexComm comm = Profile.KioskIIIComm;
            return comm == null ? RETURN_CODE.RETURN_CODE_NOT_ATTACHED : comm.ctls.ctls_activateTransactionKIII(timeout, tags, forceOnline);
        }
        #endregion

        #region Callbacks
        public static CallBack myCallback;
        public static CallBackIP myCallbackIP;
        /// <summary>
        /// Set only by the two-argument overloads; when null, callbacks run on the thread that
        /// raised them.
        /// </summary>
        private static SynchronizationContext callbackContext;
        /// <summary>
        /// Keyed by reader ident, with "" as the entry for every reader.
        /// </summary>
        private static Dictionary<string, CallBackIP> ipCallbacks = new Dictionary<string, CallBackIP>();
        public static Dictionary<string, CallBackIP> wpcallbackDict = new Dictionary<string, CallBackIP>();
        private static Dictionary<string, FirmwareUpdateCallback> fwCallbacks = new Dictionary<string, FirmwareUpdateCallback>();
        private static Dictionary<string, longPressCallback> longPressCallbacks = new Dictionary<string, longPressCallback>();
        private static CardNotificationCallback cardNotificationCallback;
        public static DeviceLogCallback deviceLogCallback;

        public static void setCallback(CallBack my_Callback)
        {
            // Leaves any earlier SynchronizationContext in place, so callbacks may still be
            // marshalled to it.
            myCallback = my_Callback;
        }

        public static void setCallback(CallBack my_Callback, SynchronizationContext context)
        {
            myCallback = my_Callback;
            callbackContext = context;
        }

        /// <summary>A native host's callback (function pointer), called through the host's context.</summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            // The native function pointer must stay valid for as long as callbacks can fire.
            setCallback((CallBack)Marshal.GetDelegateForFunctionPointer(my_Callback, typeof(CallBack)), context);
        }

        /// <summary>Sets the callback of the reader ident ("" = every reader) and starts watching for USB readers.</summary>
        public static void setCallbackIP(CallBackIP my_Callback, string ident = "")
        {
            lock (ipCallbacks)
            {
                // A null ident is stored under "", the same as the entry for every reader.
                ipCallbacks[ident ?? ""] = my_Callback;
            }
            if (string.IsNullOrEmpty(ident))
            {
                // The catch-all callback is also kept in myCallbackIP, which getIPCallback returns
                // as a last resort.
                myCallbackIP = my_Callback;
            }
            startUSBMonitoring();
        }

        /// <summary>
        /// The host's callback for ident (else the one for every reader). Unless exact, a WorldPay sale running on
        /// ident takes the reader's events first (wpcallbackDict); it hands on what it does not handle itself.
        /// </summary>
        public static CallBackIP getIPCallback(string ident, bool exact)
        {
            CallBackIP cb;
            lock (wpcallbackDict)
            {
                // exact skips the sale callbacks, so the sale handler itself can reach the host's
                // callback.
                if (!exact && ident != null && wpcallbackDict.TryGetValue(ident, out cb))
                {
                    return cb;
                }
            }
            lock (ipCallbacks)
            {
                if (ident != null && ipCallbacks.TryGetValue(ident, out cb))
                {
                    return cb;
                }
            }
            // Falls back to the catch-all callback, which may be null.
            return myCallbackIP;
        }

        public static void setCardNotificationCallback(CardNotificationCallback my_Callback)
        {
            cardNotificationCallback = my_Callback;
        }

        public static void setLongPressCallback(longPressCallback callback, string ident = "")
        {
            lock (longPressCallbacks)
            {
                // A null ident is stored under "", the fallback entry sendlongPressCallback uses.
                longPressCallbacks[ident ?? ""] = callback;
            }
        }

        public static void setFWUpdateCallback(FirmwareUpdateCallback callback, string ident = "")
        {
            lock (fwCallbacks)
            {
                // A null ident is stored under "", the fallback entry sendFirmwareUpdateCallback
                // uses.
                fwCallbacks[ident ?? ""] = callback;
            }
        }

        /// <summary>Tells the host (setCallback and setCallbackIP callbacks) of a device event.</summary>
        public static void sendCallback(DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string ident = "", bool useContext = true, IDT_DEVICE_Types sender = IDT_DEVICE_Types.IDT_DEVICE_NONE)
        {
            if (string.IsNullOrEmpty(ident))
            {
                // An empty ident means the default reader, so the host always receives an ident
                // when one is known.
                ident = _path ?? "";
            }
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_NONE)
            {
                // The sender type comes from the reader's comm, else from the static default.
                sender = getDeviceType(ident);
            }
            // IsEntered is true only when this very thread holds discoverLock; the queued call
            // runs on a pool thread that does not hold it, so it proceeds normally there.
            if (Monitor.IsEntered(Profile.discoverLock))
            {
                // a reader being opened by a scan: the host hears of it from another thread, as it may wait on the scan (002's UI in discoverDevice)
                byte[] copy = data == null ? null : (byte[])data.Clone();
                ThreadPool.QueueUserWorkItem(_ => sendCallback(state, copy, cardData, emvCallback, transactionResultCode, ident, useContext, sender));
                return;
            }
            // Both delegates are captured now, so a setCallback made before the call runs does not
            // change who receives this event.
            CallBack cb = myCallback;
            CallBackIP cbIP = getIPCallback(ident, false);
            Action call = () =>
            {
                // The general callback runs first, then the per-reader one, with the same
                // arguments.
                cb?.Invoke(sender, state, data, cardData, emvCallback, transactionResultCode, ident);
                cbIP?.Invoke(sender, state, data, cardData, emvCallback, transactionResultCode, ident);
            };
            try
            {
                if (useContext && callbackContext != null)
                {
                    // Send is synchronous, so sendCallback returns only after the host's context
                    // has run both callbacks.
                    callbackContext.Send(_ => call(), null);
                }
                else
                {
                    call();
                }
            }
            catch (Exception ex)
            {
                // An exception from either callback or the context is logged and not rethrown; if
                // the general callback throws, the per-reader one is not called.
                Profile.logManager.GetDeviceLogger(ident).Error("callback {0} failed: {1}", state, ex);
            }
        }

        public static void sendCallbackDisconnected(IDT_DEVICE_Types type, string serialNumber, string ident, bool useContext = true)
        {
            // The serial number travels as ASCII bytes, or null when empty.
            byte[] data = string.IsNullOrEmpty(serialNumber) ? null : Encoding.ASCII.GetBytes(serialNumber);
            sendCallback(DeviceState.Disconnected, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, useContext, type);
        }

        public static void sendCallbackMessage(string message, string ident = "")
        {
            sendCallback(DeviceState.DeviceMessage, Encoding.ASCII.GetBytes(message ?? ""), null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
        }

        public static RETURN_CODE sendViVOConfigCallback(string ident, string message, RETURN_CODE code = RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE)
        {
            // Encodes as UTF-8, unlike the ASCII used for plain messages, and always reports
            // success to the caller.
            sendCallback(DeviceState.ViVOconfig, Encoding.UTF8.GetBytes(message ?? ""), null, null, code, ident);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public static void sendDataReceiveCallback(IDT_DEVICE_Types type, byte[] data, string ident = "")
        {
            sendCallback(DeviceState.DataReceived, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, true, type);
        }

        public static void sendDataSentCallback(IDT_DEVICE_Types type, byte[] data, string ident = "")
        {
            sendCallback(DeviceState.DataSent, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident, true, type);
        }

        public static void sendRKICallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE code, string ident = "")
        {
            sendCallback(DeviceState.RKI, data, null, null, code, ident, true, type);
        }

        /// <summary>Firmware update progress: to the update's own callback (setFWUpdateCallback) and the host callbacks.</summary>
        public static void sendFirmwareUpdateCallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE code, string ident = "")
        {
            FirmwareUpdateCallback fw;
            lock (fwCallbacks)
            {
                // Looks for the reader's own callback first, then the one registered under "".
                if (!fwCallbacks.TryGetValue(ident ?? "", out fw))
                {
                    fwCallbacks.TryGetValue("", out fw);
                }
            }
            // The update's own callback runs before the general FirmwareUpdate event.
            fw?.Invoke(data, code, ident);
            sendCallback(DeviceState.FirmwareUpdate, data, null, null, code, ident, true, type);
        }

        /// <summary>Raw bytes read from (received) or written to the comm.</summary>
        public static void sendStreamCallback(MilaRexComm comm, byte[] data, bool received)
        {
            // off the comm's thread: a host that waits for a reply on the thread its callback
            // marshals to (002 on its UI thread) would otherwise hold up the reply itself
            ThreadPool.QueueUserWorkItem(_ => sendCallback(received ? DeviceState.StreamReceived : DeviceState.StreamSent, data, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident, true, comm.getDeviceType()));
        }

        public static void sendButtonCallback(ushort screenID, ushort itemID, string screenName, string buttonName, bool isLongPress, string ident, buttonCallback callback)
        {
            // The callback is passed in rather than looked up, and a null callback is skipped.
            callback?.Invoke(getDeviceType(ident), screenID, itemID, screenName, buttonName, isLongPress, ident);
        }

        public static void sendTenKeyCallback(ushort screenID, string screenName, string data, string ident, tenKeyCallback callback)
        {
            callback?.Invoke(getDeviceType(ident), screenID, screenName, data, ident);
        }

        public static void sendlongPressCallback(ushort screenID, byte location, string ident)
        {
            longPressCallback cb;
            lock (longPressCallbacks)
            {
                // Same fallback as firmware updates: the reader's own entry, then "".
                if (!longPressCallbacks.TryGetValue(ident ?? "", out cb))
                {
                    longPressCallbacks.TryGetValue("", out cb);
                }
            }
            cb?.Invoke(getDeviceType(ident), screenID, location, ident);
        }

        /// <summary>An ICC card was seated (true) or removed (false): card notification 1 / 0.</summary>
        public static void iccSeated(bool seated, string ident)
        {
            // Sends 1 for a seated card and 0 for a removed card; nothing happens without a
            // registered callback.
            cardNotificationCallback?.Invoke((byte)(seated ? 1 : 0), ident);
        }
        #endregion

        /// <summary>True for a complete IDG frame with a good CRC, or an NGA frame (06/15 … 03) with good LRC and checksum.</summary>
        public static bool IsEligible(byte[] data)
        {
            // Under 3 bytes there is no length field to read, so the frame is rejected.
            if (data == null || data.Length < 3)
            {
                return false;
            }
            // A frame of at least 16 bytes that starts with 0x56 0x69 is checked by CRC alone.
            if (data.Length >= 16 && data[0] == 0x56 && data[1] == 0x69)
            {
                ushort crc = Common.CalculateCRC(data, data.Length - 2);
                // The CRC covers all but the last two bytes and is stored high byte first; a CRC
                // of 0x1234 must end the frame with 0x12 0x34.
                return data[data.Length - 2] == (byte)(crc >> 8) && data[data.Length - 1] == (byte)crc;
            }
            // The length is little-endian in bytes 1 and 2; data[1] = 0x04 and data[2] = 0x00 give
            // 4.
            int len = data[2] * 256 + data[1];
            // The total must be len + 6: a 3-byte header, the body and three trailing bytes, so a
            // length of 4 means a 10-byte frame.
            if (data.Length != len + 6 || (data[0] != 0x06 && data[0] != 0x15 && data[data.Length - 1] != 0x03))
            {
                return false;
            }
            // The body starts right after the 3-byte header.
            byte[] body = Common.subBytes(data, 3, len);
            int sum = 0;
            foreach (byte b in body)
            {
                sum += b;
            }
            // The third-from-last byte must equal the body's LRC and the second-from-last the low
            // byte of its sum; a body of 0x01 0x02 0xFF sums to 0x102, so that byte must be 0x02.
            return data[data.Length - 3] == Common.CalculateLRC(body, body.Length) && data[data.Length - 2] == (byte)sum;
        }
    }
}
