/*
 * Keeps the process-wide list of open reader comms, and finds, opens, names and closes those
 * comms. scanUSB is run by discoverDevice, devListChanged, initializeDeviceUSB and the monitor
 * thread. It lists HID devices whose vendor id is in the device table, plus the tty paths named in
 * GARDATIA_USB_SERIAL. New readers are opened through openComm, and readers that went away are
 * dropped through dropComm. Scanning runs under discoverLock; host notifications are collected as
 * actions and run only after the lock is released. connectionDict, usbSerialComms, hostClosed and
 * heardBy are shared between the monitor thread and callers and are only touched under locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GardaTia.HID;
using GardaTia.SerialPorts.Abstractions;
using HidSharp;

namespace GardaTia
{
    /// <summary>
    /// The registry of open comms (one MilaRexComm per reader), USB discovery, the USB device
    /// table, serial settings and the loggers.
    /// </summary>
    public static class Profile
    {
        public enum SDKRuntimeOS
        {
            Windows,
            Linux,
            OSX
        }

        #region Flags
        public static bool XamarinAndroid = false;
        public static bool XamariniOS = false;
        public static bool MauiAndroid = false;
        public static bool MauiiOS = false;
        /// <summary>
        /// noUSBMonitoring skips both the first scan in startMonitor and every loop pass;
        /// pauseUSBLoop only skips loop passes.
        /// </summary>
        public static bool noUSBMonitoring = false;
        public static bool pauseUSBLoop = false;
        public static bool notifyRebootFinish = false;
        public static bool keepFW_Update = false;
        public static bool isFirmwarePackage = false;
        /// <summary>
        /// True while discoverDevice is scanning; scanUSBSerial uses it to reopen readers the host
        /// had closed.
        /// </summary>
        public static bool _indiscoverDevice = false;
        public static int rebootCounter = 0;
        /// <summary>Milliseconds a reader needs to come back from a reboot.</summary>
        public static int rebootDelaySTD = 30000;
        public static Dictionary<string, string> FWUpdateRebootDeviceAddress = new Dictionary<string, string>();

        public static SDKRuntimeOS RuntimeOS
        {
            get
            {
                // MacOSX is checked first; any platform other than MacOSX or Unix counts as
                // Windows.
                if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    return SDKRuntimeOS.OSX;
                }
                return Environment.OSVersion.Platform == PlatformID.Unix ? SDKRuntimeOS.Linux : SDKRuntimeOS.Windows;
            }
        }
        #endregion

        #region Logging
        public class SDKLogManager
        {
            private static string loggerName(string prefix, string name)
            {
                // Prefix "Device" with name "COM3" gives "Device_COM3"; a null or empty name gives
                // the bare prefix.
                return prefix + (string.IsNullOrEmpty(name) ? "" : "_" + name);
            }

            public NLog.Logger GetDeviceLogger(string ident)
            {
                return NLog.LogManager.GetLogger(loggerName("Device", ident));
            }

            public NLog.Logger GetModuleLogger(string module)
            {
                return NLog.LogManager.GetLogger(loggerName("Module", module));
            }

            public NLog.Logger GetCommonLogger()
            {
                return NLog.LogManager.GetLogger("Common");
            }
        }

        public static SDKLogManager logManager = new SDKLogManager();

        public static void DebugWriteLine(string ident, string log, int level = 0)
        {
            // Writes at Debug level to the device logger named from ident.
            logManager.GetDeviceLogger(ident).Debug(log);
        }
        #endregion

        #region Device table
        /// <summary>
        /// Every table row gets this vendor id through row(); scanHID lists only HID devices whose
        /// vendor id appears in the table.
        /// </summary>
        private const uint VID = 0x0ACD;

        private static MilaRexDevices row(string name, IDT_DEVICE_Types type, uint pid, DEVICE_PROTOCOL_Types protocol, byte gen, bool isKB = false)
        {
            // isKB defaults to false, and no table row sets it.
            return new MilaRexDevices { name = name, type = type, vid = VID, pid = pid, protocol = protocol, gen = gen, isKB = isKB };
        }

        /// <summary>The USB readers the SDK knows, by vendor/product id.</summary>
        public static List<MilaRexDevices> milarexDevices = new List<MilaRexDevices>
        {
            row("VP3300 Audio Jack", IDT_DEVICE_Types.IDT_DEVICE_VP3300, 0x3520, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("VP3300 USB", IDT_DEVICE_Types.IDT_DEVICE_VP3300, 0x3530, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("VP3300 Bluetooth", IDT_DEVICE_Types.IDT_DEVICE_VP3300, 0x3540, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("UniPay 1.5", IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V, 0x3140, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("Augusta", IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA, 0x3830, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("VP3600", IDT_DEVICE_Types.IDT_DEVICE_NEO2, 0x4311, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("VP5300M", IDT_DEVICE_Types.IDT_DEVICE_VP5300, 0x4450, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("NEO2 SRED", IDT_DEVICE_Types.IDT_DEVICE_NEO2, 0x4460, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("NEO2 SRED", IDT_DEVICE_Types.IDT_DEVICE_NEO2, 0x4500, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("NEO2 SRED", IDT_DEVICE_Types.IDT_DEVICE_NEO2, 0x4501, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
            row("VP5300", IDT_DEVICE_Types.IDT_DEVICE_VP5300, 0x4610, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, 3),
        };

        /// <summary>The table row of a product id (the first row when several types share it), or null.</summary>
        private static MilaRexDevices tableRow(int pid)
        {
            // Returns null when no row matches, which scanHID and scanUSBSerial turn into device
            // type NONE with the IDG protocol.
            return milarexDevices.FirstOrDefault(d => d.pid == pid);
        }

        public static string IDT_DEVICE_Names(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, string ident)
        {
            // IDT_DEVICE_VP3300 on DEVICE_INTERFACE_USB with ident "x" gives "VP3300 (USB) x"; the
            // NONE type reads "Unknown Device".
            string name = type == IDT_DEVICE_Types.IDT_DEVICE_NONE ? "Unknown Device" : type.ToString().Replace("IDT_DEVICE_", "");
            string iface = connection.ToString().Replace("DEVICE_INTERFACE_", "");
            return name + " (" + iface + ")" + (string.IsNullOrEmpty(ident) ? "" : " " + ident);
        }

        public static string IDT_DEVICE_String(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, string ident, string serialNumber)
        {
            string s = IDT_DEVICE_Names(type, connection, ident);
            if (string.IsNullOrEmpty(serialNumber))
            {
                // With no serial number given, the registered comm's serial number is used. If
                // that is blank too, no " SN: " part is added.
                MilaRexComm comm = string.IsNullOrEmpty(ident) ? null : getComm(ident);
                serialNumber = comm?.serialNumber;
            }
            return string.IsNullOrEmpty(serialNumber) ? s : s + " SN: " + serialNumber;
        }

        /// <summary>Device type of a display name such as "NEO2", "SpectrumPro" or "KioskIII".</summary>
        public static IDT_DEVICE_Types deviceTypeFromName(string name)
        {
            // Underscores and spaces are dropped and the name is upper-cased: "Unimag Pro" becomes
            // "UNIMAGPRO", which matches IDT_DEVICE_UNIMAG_PRO. A name that matches no member
            // gives IDT_DEVICE_NONE.
            string wanted = (name ?? "").Replace("_", "").Replace(" ", "").ToUpper();
            foreach (IDT_DEVICE_Types t in Enum.GetValues(typeof(IDT_DEVICE_Types)))
            {
                if (t.ToString().Replace("IDT_DEVICE_", "").Replace("_", "").Equals(wanted))
                {
                    return t;
                }
            }
            return IDT_DEVICE_Types.IDT_DEVICE_NONE;
        }
        #endregion

        #region Serial settings
        public static int serialBaudRate(IDT_DEVICE_Types type)
        {
            // KIOSKIII uses 38400 baud, BTMAG and SECUREMAG use 9600, and every other type uses
            // 115200. Every type gets 8 data bits, no parity and one stop bit.
            switch (type)
            {
                case IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII:
                    return 38400;
                case IDT_DEVICE_Types.IDT_DEVICE_BTMAG:
                case IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG:
                    return 9600;
                default:
                    return 115200;
            }
        }

        public static int serialBits(IDT_DEVICE_Types type)
        {
            return 8;
        }

        public static Parity serialParity(IDT_DEVICE_Types type)
        {
            return Parity.None;
        }

        public static StopBits serialStopBits(IDT_DEVICE_Types type)
        {
            return StopBits.One;
        }
        #endregion

        #region Connections
        /// <summary>
        /// A list despite its name; every access locks on the list itself.
        /// </summary>
        public static List<MilaRexComm> connectionDict = new List<MilaRexComm>();

        /// <summary>The comm with this ident (or earlier ident, or path); ""/null is the default comm IDT_Device._path.</summary>
        public static MilaRexComm getComm(string ident)
        {
            // A null or empty ident means the default device path. If that is empty too, there is
            // no comm to return.
            if (string.IsNullOrEmpty(ident))
            {
                ident = IDT_Device._path;
            }
            if (string.IsNullOrEmpty(ident))
            {
                return null;
            }
            lock (connectionDict)
            {
                // The current ident is tried first, then prevIdent, then PATH. After openComm
                // renames a reader to "path:serial", a caller still holding the bare path can find
                // it.
                return connectionDict.FirstOrDefault(c => ident.Equals(c.ident))
                    ?? connectionDict.FirstOrDefault(c => ident.Equals(c.prevIdent))
                    ?? connectionDict.FirstOrDefault(c => ident.Equals(c.PATH));
            }
        }

        /// <summary>
        /// The first comm of the type (any type for NONE) on the interface, limited to ident when given.
        /// A reader listed in GARDATIA_USB_SERIAL counts as a USB reader.
        /// </summary>
        public static MilaRexComm getComm(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, string ident = "")
        {
            // An ident that matches no comm returns null rather than falling back to any comm of
            // the type.
            MilaRexComm byIdent = string.IsNullOrEmpty(ident) ? null : getComm(ident);
            if (!string.IsNullOrEmpty(ident) && byIdent == null)
            {
                return null;
            }
            lock (connectionDict)
            {
                foreach (MilaRexComm c in connectionDict)
                {
                    if (byIdent != null && c != byIdent)
                    {
                        continue;
                    }
                    // A reader from GARDATIA_USB_SERIAL has connection SERIAL, but it also matches
                    // requests for USB.
                    bool iface = c.connection == connection || (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB && isUSBSerial(c));
                    if (iface && (type == IDT_DEVICE_Types.IDT_DEVICE_NONE || c.deviceType == type))
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public static List<string> getAllConnections()
        {
            lock (connectionDict)
            {
                // Returns a snapshot of idents, so callers can close devices while looping over
                // the result.
                return connectionDict.Select(c => c.ident).ToList();
            }
        }

        public static MilaRexComm KioskIIIComm
        {
            // A USB KioskIII is preferred over a serial one.
            get { return getComm(IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") ?? getComm(IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, ""); }
        }

        public static bool deviceIsInitialized(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            return getComm(type, connection, "") != null;
        }

        /// <summary>True while the reader of the type is registered, so it keeps being listened to.</summary>
        public static bool listenOnBackground(IDT_DEVICE_Types type)
        {
            // Same test as deviceIsInitialized, fixed to USB.
            return getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") != null;
        }

        /// <summary>True when a ViVOconfig run of the comm was cancelled.</summary>
        public static bool checkVivoCancel(MilaRexComm comm)
        {
            return comm != null && comm.cancelvivoUpdate;
        }

        /// <summary>Opens the comm, registers it and names it by its port/path and serial number.</summary>
        internal static bool openComm(MilaRexComm comm, string path)
        {
            // The ident is the path while opening. A comm that fails to open is never registered.
            comm.SetIdent(path);
            if (!comm.deviceOpen())
            {
                return false;
            }
            lock (connectionDict)
            {
                // The comm is registered before its serial number is read.
                connectionDict.Add(comm);
            }
            string sn = "";
            if (comm.config.config_getSerialNumber(ref sn) == RETURN_CODE.RETURN_CODE_DO_SUCCESS && !string.IsNullOrEmpty(sn))
            {
                comm.serialNumber = sn.Trim();
                comm.SetPrevIdent(path);
                // The path "/dev/ttyACM0" with serial "123" gives the ident "/dev/ttyACM0:123",
                // and the path moves to prevIdent. With no serial number, the ident stays the
                // path.
                comm.SetIdent(path + ":" + comm.serialNumber);
            }
            // The reader opened most recently becomes the default device.
            IDT_Device._path = comm.ident;
            logManager.GetCommonLogger().Info("opened {0}", comm.ident);
            return true;
        }

        /// <summary>Makes the opened comm the default device and tells the host it is connected.</summary>
        internal static void announce(MilaRexComm comm)
        {
            // The default device is set before the host hears of the reader.
            IDT_Device.setDeviceType(comm.deviceType, comm.connection, comm.protocol, comm.ident, comm.pid);
            Delegate host = hostCallback(comm);
            // The callback is recorded even when it is null, so discoverDevice can announce the
            // reader again once a host callback appears or changes.
            lock (heardBy) { heardBy[comm] = host; }
            if (host == null)
            {
                return; // no host callback yet: a later discoverDevice tells the host of this reader
            }
            IDT_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
        }

        public static bool closeDevice(string ident)
        {
            MilaRexComm comm = getComm(ident);
            if (comm == null)
            {
                return false;
            }
            bool removed;
            lock (connectionDict)
            {
                // removed is false when the comm was already unregistered; the reader is still
                // closed, but no second Disconnected is sent.
                removed = connectionDict.Remove(comm);
            }
            lock (usbSerialComms)
            {
                // hostClosed shares the usbSerialComms lock. scanUSBSerial does not reopen a
                // serial reader listed here until its path disappears or discoverDevice runs.
                hostClosed.Add(comm);
            }
            comm.deviceClose();
            if (comm.ident.Equals(IDT_Device._path))
            {
                // A closed default device leaves no default path.
                IDT_Device._path = "";
            }
            if (removed)
            {
                IDT_Device.sendCallbackDisconnected(comm.getDeviceType(), comm.serialNumber, comm.ident);
            }
            return true;
        }

        public static bool closeDevice(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            MilaRexComm comm = getComm(type, connection, "");
            // False when no comm of that type is registered on that interface.
            return comm != null && closeDevice(comm.ident);
        }

        public static void closeAllDevices()
        {
            // Loops over a snapshot of idents, since each closeDevice removes an entry from the
            // list.
            foreach (string ident in getAllConnections())
            {
                closeDevice(ident);
            }
            IDT_Device._path = "";
        }

        /// <summary>Closes every comm and forgets the readers found so far, so a new discovery finds them again.</summary>
        public static void closeAllCommConnections()
        {
            closeAllDevices();
            lock (usbSerialComms)
            {
                // Forgets the tty readers, so the next scan creates new comms for the paths still
                // listed.
                usbSerialComms.Clear();
            }
        }
        #endregion

        #region USB discovery
        /// <summary>
        /// Result of the last successful HID listing; it stays unchanged when listing throws.
        /// </summary>
        public static HidDevice[] usbDevices;
        /// <summary>
        /// Serializes scans. startMonitor holds it while it scans, which works because C# locks can
        /// be taken again by the thread that holds them.
        /// </summary>
        internal static readonly object discoverLock = new object();
        /// <summary>Readers of GARDATIA_USB_SERIAL by tty path.</summary>
        private static Dictionary<string, MilaRexComm> usbSerialComms = new Dictionary<string, MilaRexComm>();
        /// <summary>
        /// Comms the host closed; guarded by the usbSerialComms lock.
        /// </summary>
        private static HashSet<MilaRexComm> hostClosed = new HashSet<MilaRexComm>();
        private static Thread monitorThread;

        internal static bool isUSBSerial(MilaRexComm comm)
        {
            lock (usbSerialComms)
            {
                return usbSerialComms.ContainsValue(comm);
            }
        }

        /// <summary>GARDATIA_USB_SERIAL: "path=pid;path2=pid2" (pid decimal or 0x hex).</summary>
        private static Dictionary<string, int> usbSerialPaths()
        {
            Dictionary<string, int> paths = new Dictionary<string, int>();
            string env = Environment.GetEnvironmentVariable("GARDATIA_USB_SERIAL");
            if (string.IsNullOrEmpty(env))
            {
                return paths;
            }
            foreach (string entry in env.Split(';'))
            {
                // LastIndexOf keeps any '=' inside the path. Entries with no '=' or an empty path
                // are skipped.
                int eq = entry.LastIndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string p = entry.Substring(eq + 1).Trim();
                int pid;
                // "/dev/ttyACM0=0x4450" and "/dev/ttyACM0=17488" both give pid 0x4450. A pid that
                // does not parse skips its entry, and a path listed again takes the later pid.
                bool ok = p.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? int.TryParse(p.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out pid) : int.TryParse(p, out pid);
                if (ok)
                {
                    paths[entry.Substring(0, eq).Trim()] = pid;
                }
            }
            return paths;
        }

        /// <summary>Looks for attached readers (HID and GARDATIA_USB_SERIAL) and opens the new ones.</summary>
        public static void checkUSB()
        {
            discoverDevice();
        }

        public static void discoverDevice()
        {
            // The flag is reset in finally, so a scan that throws still clears it.
            _indiscoverDevice = true;
            try
            {
                scanUSB(true);
            }
            finally
            {
                _indiscoverDevice = false;
            }
            // a host that set its callback after a reader was opened hears of it now (002 discovers, then sets it)
            foreach (MilaRexComm c in getAllComms())
            {
                Delegate was;
                bool known;
                // Only readers announced before are considered. A reader is announced again when a
                // host callback now exists and differs from the recorded one.
                lock (heardBy) { known = heardBy.TryGetValue(c, out was); }
                if (known && hostCallback(c) != null && !Equals(was, hostCallback(c))) { announce(c); }
            }
        }

        /// <summary>The host callback each opened reader was announced to (null: none was set).</summary>
        private static readonly Dictionary<MilaRexComm, Delegate> heardBy = new Dictionary<MilaRexComm, Delegate>();

        private static Delegate hostCallback(MilaRexComm comm)
        {
            // A callback set for this ident wins over the global callback.
            return (Delegate)IDT_Device.getIPCallback(comm.ident, false) ?? IDT_Device.myCallback;
        }

        private static List<MilaRexComm> getAllComms()
        {
            // Returns a copy, so callers can loop over it without holding the lock.
            lock (connectionDict) { return new List<MilaRexComm>(connectionDict); }
        }

        public static void devListChanged(object sender, EventArgs e)
        {
            scanUSB(true);
        }

        /// <summary>
        /// One pass over the attached readers: opens and registers new ones (Connected callback),
        /// and, with removals, drops the ones that went away (Disconnected callback).
        /// </summary>
        private static void scanUSB(bool removals)
        {
            // Connected and Disconnected notifications are collected here while discoverLock is
            // held.
            List<Action> events = new List<Action>();
            lock (discoverLock)
            {
                scanHID(removals, events);
                scanUSBSerial(removals, events);
            }
            // the host hears of the changes outside the lock, so its callback may call back in
            foreach (Action e in events)
            {
                e();
            }
        }

        private static void scanHID(bool removals, List<Action> events)
        {
            HidDevice[] found;
            try
            {
                // Listing errors are only logged, and the scan leaves every comm unchanged.
                found = DeviceList.Local.GetHidDevices().Where(d => milarexDevices.Any(r => r.vid == d.VendorID)).ToArray();
            }
            catch (Exception ex)
            {
                logManager.GetCommonLogger().Debug("HID enumeration failed: {0}", ex.Message);
                return;
            }
            usbDevices = found;
            List<MilaRexComm> hidComms;
            lock (connectionDict)
            {
                hidComms = connectionDict.Where(c => c.connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB && c.usbDeviceInfo != null).ToList();
            }
            foreach (HidDevice d in found)
            {
                // Readers that are already open are matched by device path and skipped.
                if (hidComms.Any(c => d.DevicePath.Equals(c.PATH)))
                {
                    continue;
                }
                MilaRexDevices r = tableRow(d.ProductID);
                // An unknown product id still opens, with type NONE and the IDG protocol.
                MilaRexComm comm = new MilaRexComm
                {
                    connection = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB,
                    deviceType = r == null ? IDT_DEVICE_Types.IDT_DEVICE_NONE : r.type,
                    protocol = r == null ? DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG : r.protocol,
                    isKB = r != null && r.isKB,
                    pid = d.ProductID,
                    usbDeviceInfo = d,
                    PATH = d.DevicePath,
                };
                if (openComm(comm, d.DevicePath))
                {
                    // The announcement is queued and runs after discoverLock is released.
                    events.Add(() => announce(comm));
                }
            }
            if (!removals)
            {
                return;
            }
            foreach (MilaRexComm c in hidComms)
            {
                // A reader with a reboot pending is kept while it is gone from the bus, so a
                // reboot does not end in Disconnected.
                if (!c.rebootPending && !found.Any(d => d.DevicePath.Equals(c.PATH)))
                {
                    dropComm(c, events);
                }
            }
        }

        private static void scanUSBSerial(bool removals, List<Action> events)
        {
            foreach (KeyValuePair<string, int> entry in usbSerialPaths())
            {
                MilaRexComm comm;
                lock (usbSerialComms)
                {
                    usbSerialComms.TryGetValue(entry.Key, out comm);
                }
                // A tty reader counts as present while its path exists as a file.
                bool present = File.Exists(entry.Key);
                bool registered;
                lock (connectionDict)
                {
                    registered = comm != null && connectionDict.Contains(comm);
                }
                // Readers with a reboot pending are neither reopened nor dropped.
                if (comm != null && comm.rebootPending)
                {
                    continue;
                }
                // a reader the host closed stays closed until it is plugged again or a discovery asks for it
                if (present && !registered && (comm == null || !hostClosed.Contains(comm) || _indiscoverDevice))
                {
                    MilaRexDevices r = tableRow(entry.Value);
                    MilaRexComm c = new MilaRexComm
                    {
                        connection = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL,
                        deviceType = r == null ? IDT_DEVICE_Types.IDT_DEVICE_NONE : r.type,
                        protocol = r == null ? DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG : r.protocol,
                        pid = entry.Value,
                        PATH = entry.Key,
                    };
                    c.setCOM_LINUX(entry.Key);
                    lock (usbSerialComms)
                    {
                        // The comm enters usbSerialComms before it is opened, so isUSBSerial is
                        // already true for it during openComm. It is taken out again if opening
                        // fails.
                        usbSerialComms[entry.Key] = c;
                    }
                    if (openComm(c, entry.Key))
                    {
                        events.Add(() => announce(c));
                    }
                    else
                    {
                        lock (usbSerialComms)
                        {
                            usbSerialComms.Remove(entry.Key);
                        }
                    }
                }
                else if (!present && comm != null && removals)
                {
                    // A path that vanished is forgotten and loses its host-closed mark, so
                    // plugging it in again reopens it.
                    lock (usbSerialComms)
                    {
                        usbSerialComms.Remove(entry.Key);
                        hostClosed.Remove(comm);
                    }
                    if (registered)
                    {
                        dropComm(comm, events);
                    }
                }
            }
        }

        /// <summary>A reader that went away: unregister, close, tell the host (unless its read loop already did).</summary>
        private static void dropComm(MilaRexComm comm, List<Action> events)
        {
            bool removed;
            lock (connectionDict)
            {
                // False when closeDevice or another scan already unregistered the comm; returning
                // here avoids a second close and a second Disconnected.
                removed = connectionDict.Remove(comm);
            }
            if (!removed)
            {
                return;
            }
            try
            {
                // A failing close is only logged; the Disconnected notification is still queued.
                comm.deviceClose();
            }
            catch (Exception ex)
            {
                logManager.GetCommonLogger().Debug("close failed: {0}", ex.Message);
            }
            events.Add(() =>
            {
                IDT_Device.sendCallbackDisconnected(comm.getDeviceType(), comm.serialNumber, comm.ident, false);
                // Dropping the default device resets the default device type to NONE with an empty
                // path.
                if (comm.ident.Equals(IDT_Device._path))
                {
                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN, "", -1);
                }
            });
        }

        /// <summary>Starts the thread that looks for readers coming and going every 500 ms.</summary>
        internal static void startMonitor()
        {
            lock (discoverLock)
            {
                // A second call does nothing, so only one monitor thread ever runs.
                if (monitorThread != null)
                {
                    return;
                }
                if (!noUSBMonitoring) { try { scanUSB(true); } catch (Exception) { } } // readers already attached are open when setCallbackIP returns
                monitorThread = new Thread(() =>
                {
                    while (true)
                    {
                        // Each pass sleeps first, so the first loop scan comes 500 ms after the
                        // synchronous one above.
                        Thread.Sleep(500);
                        if (noUSBMonitoring || pauseUSBLoop)
                        {
                            continue;
                        }
                        try
                        {
                            scanUSB(true);
                        }
                        catch (Exception ex)
                        {
                            logManager.GetCommonLogger().Debug("USB monitor: {0}", ex.Message);
                        }
                    }
                });
                // A background thread does not keep the process alive when the host exits.
                monitorThread.IsBackground = true;
                monitorThread.Start();
            }
        }

        /// <summary>Opens the first attached reader of the type (scanning the USB readers for it).</summary>
        public static bool initializeDeviceUSB(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol, bool notify = false, bool reinitialize = false)
        {
            if (reinitialize)
            {
                // Closing first also marks a serial reader host-closed, and scanUSBSerial reopens
                // it only while discoverDevice is running.
                closeDevice(type, connection);
            }
            if (!deviceIsInitialized(type, connection))
            {
                // The scan runs without removals, so it only adds readers.
                scanUSB(false);
            }
            MilaRexComm comm = getComm(type, connection, "");
            if (comm == null)
            {
                return false;
            }
            // DEVICE_PROTOCOL_UNKNOWN keeps the protocol the comm already has.
            if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                comm.protocol = protocol;
            }
            if (notify)
            {
                // The host hears of the reader only when notify is set.
                announce(comm);
            }
            return true;
        }

        public static bool initializeDevice(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol)
        {
            return initializeDeviceUSB(type, connection, protocol);
        }

        /// <summary>Sends an IDG command straight to a HID reader (its comm closed) and returns the response frame.</summary>
        public static byte[] sendIDGtoUSB(byte[] command, HidDevice device, HIDDev usbDevice, int timeout)
        {
            // The command goes out as given, so it must already be a complete IDG frame.
            return sendToHID(command, device, timeout);
        }

        /// <summary>Sends an NGA command straight to a HID reader (its comm closed) and returns the response frame.</summary>
        public static byte[] sendNGAtoUSB(byte[] command, HidDevice device, HIDDev usbDevice, int timeout)
        {
            // Common.makeCommand wraps the NGA command before it is sent.
            return sendToHID(Common.makeCommand(command), device, timeout);
        }

        private static byte[] sendToHID(byte[] command, HidDevice device, int timeout)
        {
            HidStream stream;
            // A null device or command, or a device that does not open, gives null.
            if (device == null || command == null || !device.TryOpen(out stream))
            {
                return null;
            }
            using (stream)
            {
                // Each 64-byte report carries one marker byte and up to 63 command bytes. A
                // 100-byte command needs (100 + 62) / 63 = 2 reports.
                int reports = (command.Length + 62) / 63;
                for (int i = 0; i < reports; i++)
                {
                    byte[] report = new byte[64];
                    // 0x01 marks a single report. Otherwise 0x02 marks the first report, 0x04 the
                    // last and 0x03 any report in between; the unused tail of the last report
                    // stays zero.
                    report[0] = (byte)(reports == 1 ? 0x01 : (i == 0 ? 0x02 : (i == reports - 1 ? 0x04 : 0x03)));
                    Array.Copy(command, i * 63, report, 1, Math.Min(63, command.Length - i * 63));
                    stream.Write(report);
                }
                stream.ReadTimeout = timeout;
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    byte[] report = stream.Read();
                    message.Write(report, 1, Math.Min(63, report.Length - 1));
                    // Reading goes on while the marker is 0x02 or 0x03, and any other marker ends
                    // the message.
                    if (report[0] != 0x02 && report[0] != 0x03)
                    {
                        break;
                    }
                }
                byte[] data = message.ToArray();
                int len = data.Length;
                // The zero tail of the last report is cut using the frame's own length. A frame
                // starting 56 69 has a big-endian length at bytes 12–13 plus 16, so 00 05 keeps 21
                // bytes. A frame starting 02 has a little-endian length at bytes 1–2 plus 6.
                if (len > 13 && data[0] == 0x56 && data[1] == 0x69)
                {
                    len = Math.Min(len, 16 + data[12] * 256 + data[13]);
                }
                else if (len > 3 && data[0] == 0x02)
                {
                    len = Math.Min(len, data[1] + data[2] * 256 + 6);
                }
                return Common.subBytes(data, 0, len);
            }
        }
        #endregion

        #region Bluetooth
        /// <summary>No Bluetooth transport is built: there is nothing to discover.</summary>
        public static void discoverDeviceBT()
        {
            logManager.GetCommonLogger().Info("discoverDeviceBT: no Bluetooth transport");
        }

        /// <summary>No Bluetooth transport is built: no Bluetooth reader can go away.</summary>
        public static void checkForDisconnectBT()
        {
            logManager.GetCommonLogger().Info("checkForDisconnectBT: no Bluetooth transport");
        }
        #endregion

        /// <summary>Splits TLV data into the card data's unencrypted, masked and encrypted tags.</summary>
        public static void processTLVStream(byte[] tlv, ref IDTTransactionData transData, bool eosTag)
        {
            // Null data or a null card object leaves everything unchanged.
            if (tlv == null || transData == null)
            {
                return;
            }
            // The three groups are read with the dictionary indexer, so each one must be present
            // in the parse result or the lookup throws.
            Dictionary<string, Dictionary<string, string>> tags = Common.processTLV(tlv, eosTag);
            transData.emv_unencryptedTags = Common.encodeTags(tags["unencrypted"]);
            transData.emv_maskedTags = Common.encodeTags(tags["masked"]);
            transData.emv_encryptedTags = Common.encodeTags(tags["encrypted"]);
        }
    }
}
