/*
 * Opens and checks a TCP link to a device, keeps a per-instance temporary file workspace, and
 * holds the settings and event handlers used elsewhere in the class. openIP parses the address,
 * pings it, connects and writes a fixed handshake frame. It accepts the link only when the reply
 * starts with two expected bytes, and it reports each outcome through IDT_Device.sendCallback. If
 * an unexpected exception occurs, openIP retries on a TcpClient already cached in
 * IDT_Device.lastIP, and closeIP tears down whichever stream matches isSecure. The file helpers
 * all work under a folder made from the system temp path plus guid, so files written by saveFile
 * are what getFile, fileExists and unzipFile later find. Each handler property is paired with a d_
 * method that runs the handler on a background task after a short pause, and the two timeout
 * properties switch to an SslTcpServer.sslDictionary entry keyed by timeoutPort when isSecure is
 * set.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading.Tasks;
using GardaTia;
using NLog;

namespace GardaTia
{
    public partial class MilaRexComm : IDisposable
    {
        /// <summary>
        /// Returns true right away when this path is already open and force is false, or when the
        /// device answers the handshake with the expected first two bytes; otherwise it returns
        /// false. pingAttempts is passed on to ping, reporting decides whether callbacks are sent,
        /// and force makes an already-open path reconnect.
        /// </summary>
        public bool openIP(string ipaddress, int pingAttempts = 1, bool reporting = true, bool force = false)
        {
            // Strings shorter than five characters are rejected before any parsing: "1.2." has
            // length 4 and fails here. This failure is reported even when reporting is false; the
            // failure is carried by DeviceState.SocketFailed, while the return code slot holds
            // RETURN_CODE_DO_SUCCESS.
            if (ipaddress == null || ipaddress.Length < 5)
            {
                string msg = "Invalid IP Address";
                byte[] dataResponse = Encoding.ASCII.GetBytes(msg);
                IDT_Device.sendCallback(DeviceState.SocketFailed, dataResponse, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                return false;
            }
            Profile.DebugWriteLine(ident, "openIP ");
            // parseIP fills the ipaddr and port fields by reference, and every network step below
            // uses ipaddr rather than the raw argument.
            parseIP(ipaddress, isSecure, ref ipaddr, ref port);
            // The raw argument is compared with PATH, so a second call with the same text while
            // _ipIsOpened is set does no new handshake unless force is passed.
            if (_ipIsOpened && ipaddress.Equals(PATH) && !force)
            {
                return true;
            }
            try
            {
                // With reporting off, a failed simplePing ends the call at once with no callback.
                if (!simplePing(ipaddr) && !reporting)
                {
                    return false;
                }
                // The fuller ping runs with pingAttempts, but its failure branch is entered only
                // when reporting is true. With reporting off, a host that passed simplePing goes
                // on to connect even if this ping fails.
                if (!ping(ipaddr, isSecure, pingAttempts) & reporting)
                {
                    string msg = "Could not ping IP address";
                    byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                    if (reporting)
                    {
                        IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddr);
                    }
                    return false;
                }
                // Any earlier connection is closed before a new client is created, so one instance
                // never drives two sockets.
                deviceClose();
                Profile.DebugWriteLine("", "Creating TcpClient First start " + ipaddr + ":" + port.ToString() + " - " + timeString(), 0);
                // Fixed 16-byte handshake frame written straight after connecting; the
                // cached-client retry below sends the same bytes.
                byte[] data = Common.getByteArray("5669564f74656368320029000000dea0");
                Profile.DebugWriteLine("", "Creating TcpClient First end " + ipaddr + ":" + port.ToString() + " - " + timeString(), 0);
                if (!isSecure)
                {
                    Profile.DebugWriteLine("", "Non-Secure IP Connection Attempt " + timeString(), 0);
                    // The new client is registered in IDT_Device under ipaddr before Connect, so
                    // the shared registry already holds it if Connect throws.
                    ipclient = new TcpClient();
                    IDT_Device.addIPClient(ipaddr, ipclient);
                    this.ipclient.Connect(ipaddr, port);
                    // timeoutPort is the key the sendTimeout and receiveTimeout getters use for
                    // the SSL lookup, so it is stored before those properties are read on the next
                    // lines.
                    this.timeoutPort = this.port;
                    this.ipclient.SendTimeout = sendTimeout;
                    this.ipclient.ReceiveTimeout = receiveTimeout;
                    this.ipstream = ipclient.GetStream();
                    this.ipstream.Write(data, 0, data.Length);
                }
                // The reply goes into a fresh 256-byte buffer. A single Read may return fewer
                // bytes, but only the first two bytes decide validity.
                data = new byte[256];
                String responseData = String.Empty;
                int bytes = 0;
                if (isSecure)
                {
                    bytes = this.ipstreamS.Read(data, 0, data.Length);
                }
                else
                {
                    bytes = this.ipstream.Read(data, 0, data.Length);
                }
                responseData = Encoding.ASCII.GetString(data, 0, bytes);
                DebugWriteLine("Received: " + responseData, 0);
                // A zero-byte read leaves the buffer all zero, so isvalid comes out false and the
                // link is closed below.
                bool isvalid = data[0] == 0x56 && data[1] == 0x69;// RalreRio2\0
                // reporting only controls the callbacks. A valid reply with reporting off falls
                // into the else branch, but no failure is sent, and true is still returned.
                if (isvalid && reporting)
                {
                    IDT_Device.sendCallback(DeviceState.SocketEstablished, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                }
                else
                {
                    string msg = "Didn't respond with expected data. May not be ViVo product";
                    byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                    if (reporting)
                    {
                        IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                    }

                }

                // An unexpected reply is closed at once so the stream is not left open on a device
                // that failed the handshake.
                if (!isvalid)
                {
                    closeIP();
                }
                return isvalid;
            }
            catch (ArgumentNullException e)
            {
                // ArgumentNullException and SocketException are handled the same way: report if
                // allowed, log, close the stream and return false.
                string msg = "ArgumentNullException: " + e.Message;
                byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                if (reporting)
                {
                    IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                }
                DebugWriteLine("ArgumentNullException: " + e, 0);
                closeIP();
                return false;
            }
            catch (SocketException e)
            {
                string msg = "SocketException: " + e.Message;
                byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                if (reporting)
                {
                    IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                }
                DebugWriteLine("SocketException: " + e, 0);
                closeIP();
                return false;
            }
            catch (Exception e) //Close and reopen
            {
                // For any other exception, the shared lastIP table is locked, and if it holds a
                // client for ipaddr, the handshake is tried again on that cached client instead of
                // failing.
                lock (IDT_Device.lastIP)
                {
                    if (IDT_Device.lastIP.ContainsKey(ipaddr))
                    {
                        // Secure connections are never retried on the cached client; they report,
                        // close and return false here.
                        if (isSecure)
                        {
                            string msg = "Exception: " + e.Message;
                            byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                            if (reporting)
                            {
                                IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                            }
                            DebugWriteLine("SocketException: " + e, 0);
                            closeIP();
                            return false;
                        }
                        try
                        {
                            byte[] data = Common.getByteArray("5669564f74656368320029000000dea0");
                            // The cached client takes the place of ipclient, gets the current
                            // timeouts, and receives the same handshake frame on its stream.
                            this.ipclient = IDT_Device.lastIP[ipaddr];
                            this.ipclient.SendTimeout = this.sendTimeout;
                            this.ipclient.ReceiveTimeout = this.receiveTimeout;
                            this.ipstream = ipclient.GetStream();
                            this.ipstream.Write(data, 0, data.Length);
                            data = new byte[256];
                            String responseData = String.Empty;
                            int bytes = 0;
                            if (isSecure)
                            {
                                bytes = this.ipstreamS.Read(data, 0, data.Length);
                            }
                            else
                            {
                                DebugWriteLine("OpenIP, Before Data:  ", 0);
                                bytes = this.ipstream.Read(data, 0, data.Length);
                            }
                            responseData = Encoding.ASCII.GetString(data, 0, bytes);
                            DebugWriteLine("Received: " + responseData, 0);
                            // The same two-byte check as the first attempt decides the result of
                            // the retry.
                            bool isvalid = data[0] == 0x56 && data[1] == 0x69;// RalreRio2\0
                            if (isvalid && reporting)
                            {
                                IDT_Device.sendCallback(DeviceState.SocketEstablished, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                            }
                            else
                            {
                                string msg = "Didn't respond with expected data. May not be ViVo product";
                                byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                                if (reporting)
                                {
                                    IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                                }

                            }

                            if (!isvalid)
                            {
                                closeIP();
                            }

                            return isvalid;
                        }
                        catch (ArgumentNullException e1)
                        {
                            string msg = "ArgumentNullException: " + e1.Message;
                            byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                            if (reporting)
                            {
                                IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                            }
                            DebugWriteLine("ArgumentNullException: " + e, 0);
                            closeIP();
                            // Any failure of the retry also drops the cached client from lastIP
                            // while the lock is held, so the next openIP does not reuse it.
                            IDT_Device.lastIP.Remove(ipaddr);
                            return false;
                        }
                        catch (SocketException se)
                        {
                            string msg = "SocketException: " + se.Message;
                            byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                            if (reporting)
                            {
                                IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                            }
                            DebugWriteLine("SocketException: " + e, 0);
                            closeIP();
                            IDT_Device.lastIP.Remove(ipaddr);
                            return false;
                        }
                        catch (Exception e2)
                        {
                            string msg = "Other Exception: " + e2.Message;
                            byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                            if (reporting)
                            {
                                IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                            }
                            DebugWriteLine("Other Exception: " + e, 0);
                            closeIP();
                            IDT_Device.lastIP.Remove(ipaddr);
                            return false;
                        }
                    }
                }
                {
                    // Reached only when no client is cached for ipaddr; the exception is reported
                    // and the call returns false.
                    string msg = "Other Exception: " + e.Message;
                    byte[] msgBytes = Encoding.ASCII.GetBytes(msg);
                    if (reporting)
                    {
                        IDT_Device.sendCallback(DeviceState.SocketFailed, msgBytes, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ipaddress);
                    }
                    DebugWriteLine("Other Exception: " + e, 0);
                    closeIP();
                    return false;
                }
            }

        }
        /// <summary>
        /// In secure mode closeIP closes ipstreamS, clears SslAddress and returns without touching
        /// ipstream or the client registry. In plain mode it closes ipstream and removes the client
        /// for ipaddr from IDT_Device. A stream that is already null is skipped, so a second call
        /// only repeats the registry removal.
        /// </summary>
        private void closeIP()
        {
            if (this.isSecure)
            {
                if (this.ipstreamS != null)
                {
                    this.ipstreamS.Flush();
                    this.ipstreamS.Close();
                    this.ipstreamS.Dispose();
                }
                ipstreamS = null;
                SslAddress = null;
                return;
            }
            if (this.ipstream != null)
            {
                // closingIP is raised only when there was a plain stream to close.
                closingIP = true;
                this.ipstream.Flush();
                this.ipstream.Close();
                this.ipstream.Dispose();
            }
            this.ipstream = null;
            IDT_Device.removeIPClient(ipaddr);
        }
        /// <summary>
        /// Resolved on first read: when _deviceName is null or empty, the first
        /// Profile.milarexDevices entry whose pid equals this pid supplies the name, and the name
        /// is cached. With no match the field stays empty, and the search runs again on every read.
        /// </summary>
        public string deviceName
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceName))
                {
                    foreach (MilaRexDevices device in Profile.milarexDevices)
                    {
                        if (device.pid == pid)
                        {
                            _deviceName = device.name;
                            break;
                        }
                    }
                }
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }
        /// <summary>
        /// Works depth first: files go first, then each subfolder is emptied by recursion and
        /// deleted. FolderName itself is kept, so callers delete it afterwards.
        /// </summary>
        private void clearFolder(string FolderName)
        {
            DirectoryInfo dir = new DirectoryInfo(FolderName);

            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                clearFolder(di.FullName);
                di.Delete();
            }
        }
        public void clearTempDirectory()
        {
            // The workspace path joins the temp path and guid directly, with no separator added,
            // matching every other helper here.
            var path1 = Path.GetTempPath() + guid.ToString();
            if (System.IO.Directory.Exists(path1))
            {
                clearFolder(path1);
                System.IO.Directory.Delete(path1);
            }
        }
        public bool deleteFile(String filename)
        {
            // Returns true only when the file existed and was deleted. filename is relative to the
            // workspace and may include subfolders.
            var path = Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename;

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Takes a full path, and anything outside the system temp path returns false without
        /// touching it. A file directly in the temp folder is deleted alone; otherwise its whole
        /// parent folder is deleted recursively. For example, temp/abc/fw.bin removes temp/abc with
        /// everything in it. Any exception gives false.
        /// </summary>
        public bool deleteFromTempPath(String filename)
        {
            if (filename.StartsWith(Path.GetTempPath()))
            {
                try
                {
                    var parentDir = Path.GetDirectoryName(filename);
                    if (String.Equals(parentDir.TrimEnd(Path.DirectorySeparatorChar), Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Delete(filename);
                        return true;
                    }
                    Directory.Delete(parentDir, true);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Only builds the workspace path; it does not check whether the file exists.
        /// </summary>
        public String getFullPath(String filename)
        {
            var path = Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename;
            return path;
        }
        /// <summary>
        /// Returns true only when the exact file exists. Otherwise it looks in the folder part of
        /// filename inside the workspace and sets json to the first file there whose name ends in
        /// JSON, ignoring case, yet still returns false. For example, a missing "fw/pkg.zip" next
        /// to "fw/cfg.json" gives false with json set to fw combined with cfg.json. Callers must
        /// check json even after a false result.
        /// </summary>
        public bool fileExists(String filename, ref String json)
        {
            var path = Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename;

            if (System.IO.File.Exists(path))
            {
                return true;
            }
            // A leading separator is added so the folder part can be appended straight after guid;
            // an empty folder part means the workspace root.
            var dir = Path.GetDirectoryName(filename);
            if (!String.IsNullOrEmpty(dir))
            {
                dir = Path.DirectorySeparatorChar + dir;
            }
            // When the folder is missing, false is returned and json is left as the caller passed
            // it.
            if (!System.IO.Directory.Exists(Path.GetTempPath() + guid.ToString() + dir))
            {
                return false;
            }
            var tempJson = System.IO.Directory.GetFiles(Path.GetTempPath() + guid.ToString() + dir);
            if (tempJson != null)
            {
                foreach (var file in tempJson)
                {
                    if (file.ToUpper().EndsWith("JSON"))
                    {
                        json = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileName(file));
                        break;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Creates the workspace root if needed and deletes any earlier file of the same name. Null
        /// or empty data then returns true with no file left, so this doubles as a delete. Only the
        /// root is created, so a filename that names a subfolder needs that subfolder to exist
        /// already or the write fails and returns false.
        /// </summary>
        public bool saveFile(String filename, byte[] data, string ident)
        {
            if (filename == null || filename.Length == 0)
            {
                return false;
            }
            if (!System.IO.Directory.Exists(Path.GetTempPath() + guid.ToString()))
            {
                System.IO.Directory.CreateDirectory(Path.GetTempPath() + guid.ToString());
            }
            var path = Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename;
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename);
            }
            if (data == null || data.Length == 0)
            {
                return true;
            }
            try
            {
                System.IO.File.WriteAllBytes(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename, data);
            }
            catch (Exception e)
            {
                // Write failures reach the caller as a message tagged with ident, plus the false
                // return.
                IDT_Device.sendCallbackMessage("Save File Exception: " + e.Message, ident);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Deletes the whole workspace recursively; returns false when it did not exist or the
        /// delete threw.
        /// </summary>
        public bool deleteTempFiles()
        {
            if (System.IO.Directory.Exists(Path.GetTempPath() + guid.ToString()))
            {
                try
                {
                    System.IO.Directory.Delete(Path.GetTempPath() + guid.ToString(), true);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;

        }
        /// <summary>
        /// The archive name is relative to the workspace. If the archive is missing but a JSON file
        /// sits in the same folder, that JSON file is extracted instead. The destination folder is
        /// removed first, and the archive is deleted only after a successful extraction. If
        /// extraction throws, the archive stays and false is returned.
        /// </summary>
        public bool unzipFile(String filename, String destinationfolder, string ident)
        {
            if (filename == null || filename.Length == 0)
            {
                return false;
            }
            String json = null;
            // The archive is looked up before the destination is checked, so a missing archive
            // returns false even when the destination is valid.
            if (!fileExists(filename, ref json))
            {
                if (json != null)
                {
                    filename = json;
                }
                else
                {
                    return false;
                }
            }
            if (destinationfolder == null || destinationfolder.Length == 0)
            {
                return false;
            }

            var path = Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + destinationfolder;
            // Any existing destination is emptied and deleted first because ExtractToDirectory
            // throws on files that already exist.
            if (System.IO.Directory.Exists(path))
            {
                clearFolder(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + destinationfolder);
                System.IO.Directory.Delete(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + destinationfolder);
            }
            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename, Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + destinationfolder);
                System.IO.File.Delete(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename);
            }
            catch (Exception e)
            {
                IDT_Device.sendCallbackMessage("Unzip File Exception: " + e.Message, ident);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Searches the whole workspace recursively for the one file ending in TXT or FM, ignoring
        /// case. Two such files return null, as in a.txt plus b.fm, and finding none also returns
        /// null. An exception such as a missing workspace is reported with ident and also returns
        /// null.
        /// </summary>
        public String getSingleFWFile()
        {
            try
            {
                String txtFile = null;
                foreach (var file in System.IO.Directory.EnumerateFiles(Path.GetTempPath() + guid.ToString(), "*", System.IO.SearchOption.AllDirectories))
                {
                    if (file.ToUpper().EndsWith("TXT"))
                    {
                        if (txtFile != null)
                        {
                            return null;
                        }
                        txtFile = file;
                    }
                    if (file.ToUpper().EndsWith("FM"))
                    {
                        if (txtFile != null)
                        {
                            return null;
                        }
                        txtFile = file;
                    }
                }
                return txtFile;
            }
            catch (Exception e)
            {
                IDT_Device.sendCallbackMessage("getSingleFWFile File Exception: " + e.Message, ident);
                return null;
            }

        }
        /// <summary>
        /// Returns the full path of the first file whose name contains partialFilename, searched
        /// from the workspace or from destinationfolder inside it. Enumeration order is not fixed,
        /// so with several matches any one may come back. "" means no match, while null means the
        /// search threw.
        /// </summary>
        public String getFilePathFromPartialName(String partialFilename, String destinationfolder = null)
        {
            try
            {
                var path = Path.GetTempPath() + guid.ToString();
                if (destinationfolder != null)
                {
                    path = path + Path.DirectorySeparatorChar + destinationfolder;
                }
                foreach (var file in System.IO.Directory.EnumerateFiles(path, "*" + partialFilename + "*", System.IO.SearchOption.AllDirectories))
                {
                    return file;
                }
                return "";
            }
            catch (Exception e)
            {
                IDT_Device.sendCallbackMessage("getFilePathFromPartialName File Exception: " + e.Message, ident);
                return null;
            }
        }
        /// <summary>
        /// Returns null for an empty name, a missing file or a read error, so callers only need to
        /// test for null.
        /// </summary>
        public byte[] getFile(String filename)
        {
            if (filename == null || filename.Length == 0)
            {
                return null;
            }
            if (!System.IO.File.Exists(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename))
            {
                return null;
            }
            try
            {
                return System.IO.File.ReadAllBytes(Path.GetTempPath() + guid.ToString() + Path.DirectorySeparatorChar + filename);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// On XamarinAndroid the getter ignores _guid and returns a fresh default Guid, so all
        /// instances share one workspace path there, and the setter has no visible effect.
        /// </summary>
        public Guid guid
        {
            get
            {
                if (Profile.XamarinAndroid)
                {
                    return new Guid();
                }
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }
        /// <summary>
        /// In secure mode, if sslDictionary has an entry for timeoutPort, reads and writes go to
        /// that entry. If there is no entry, the setter drops the value while the getter falls back
        /// to _sendTimeout. In plain mode only the field is used.
        /// </summary>
        public int sendTimeout
        {
            get
            {
                if (isSecure && SslTcpServer.sslDictionary != null && SslTcpServer.sslDictionary.ContainsKey(timeoutPort))
                {
                    return SslTcpServer.sslDictionary[timeoutPort].sendTimeout;
                }
                return this._sendTimeout;
            }
            set
            {
                if (isSecure)
                {
                    if (SslTcpServer.sslDictionary != null && SslTcpServer.sslDictionary.ContainsKey(timeoutPort))
                    {
                        SslTcpServer.sslDictionary[timeoutPort].sendTimeout = value;
                    }
                }
                else
                {
                    this._sendTimeout = value;
                }
            }
        }
        /// <summary>
        /// Follows the same routing as sendTimeout: a secure-mode sslDictionary entry for
        /// timeoutPort, or else _receiveTimeout.
        /// </summary>
        public int receiveTimeout
        {
            get
            {
                if (isSecure && SslTcpServer.sslDictionary != null && SslTcpServer.sslDictionary.ContainsKey(timeoutPort))
                {
                    return SslTcpServer.sslDictionary[timeoutPort].receiveTimeout;
                }
                return this._receiveTimeout;
            }
            set
            {
                if (isSecure)
                {
                    if (SslTcpServer.sslDictionary != null && SslTcpServer.sslDictionary.ContainsKey(timeoutPort))
                    {
                        SslTcpServer.sslDictionary[timeoutPort].receiveTimeout = value;
                    }
                }
                else
                {
                    this._receiveTimeout = value;
                }
            }
        }
        /// <summary>
        /// Only stores the flag and the tag bytes for later use; nothing is checked here.
        /// </summary>
        public void emv_autoAuthenticate(bool authenticate, byte[] tags)
        {
            _autoAuthenticate = authenticate;
            _autoAuthenticateTags = tags;
        }
        public void emv_allowFallback(bool allow)
        {
            _allowFallback = allow;
        }
        public void emv_forceOnline(bool allow)
        {
            _forceOnline = allow;
        }
        /// <summary>
        /// The getter returns null unless virtualDevice is set, while the setter always stores the
        /// value. A handler set earlier therefore shows up once virtualDevice is turned on.
        /// </summary>
        public VirtualWrite VirtualWriteCallback
        {
            get
            {
                if (!virtualDevice)
                {
                    return null;
                }
                return _VirtualWriteCallback;
            }
            set
            {
                _VirtualWriteCallback = value;
            }
        }
        public int blockSize
        {
            get
            {
                return _blockSize;
            }
            set
            {
                _blockSize = value;
            }
        }
        public bool isBootloader
        {
            get
            {
                return _isBootloader;
            }
            set
            {
                _isBootloader = value;
            }
        }
        public bool isCombinedInterface
        {
            get
            {
                return _isCombinedInterface;
            }
            set
            {
                _isCombinedInterface = value;
            }
        }
        public string serialNumber
        {
            get
            {
                return sNumber;
            }
            set
            {
                sNumber = value;
            }
        }
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                _ProductName = value;
            }
        }
        public string JsonConfig
        {
            get
            {
                return _JsonConfig;
            }
            set
            {
                _JsonConfig = value;
            }
        }
        public bool virtualDevice
        {
            get
            {
                return _virtualDevice;
            }
            set
            {
                _virtualDevice = value;
            }
        }
        public bool virtualKBMode
        {
            get
            {
                return _virtualKBMode;
            }
            set
            {
                _virtualKBMode = value;
            }
        }
        public bool isPAE
        {
            get
            {
                return _isPAE;
            }
            set
            {
                _isPAE = value;
            }
        }
        public bool captureMSR
        {
            get
            {
                return _captureMSR;
            }
            set
            {
                _captureMSR = value;
            }
        }
        public bool WorldPayActive
        {
            get
            {
                return _WorldPayActive;
            }
            set
            {
                _WorldPayActive = value;
            }
        }
        public bool WorldNetActive
        {
            get
            {
                return _WorldNetActive;
            }
            set
            {
                _WorldNetActive = value;
            }
        }
        /// <summary>
        /// Only null becomes ""; any other value, including an empty one, is left alone.
        /// </summary>
        public void setFWVersion()
        {
            if (this.firmwareVersion == null || this.firmwareVersion.Length == 0)
            {
                this.firmwareVersion = "";
            }
        }
        /// <summary>
        /// Blanks the serial number when it is null, equals "No Serial Number" or starts with "No
        /// Serial Number:", starts with "0000", or has fewer than 10 characters. For example,
        /// "0000123456789" becomes "", "12345" becomes "", and "ABCDEFGHIJ" is kept.
        /// writeToGlobalLog is only used to choose this blanking.
        /// </summary>
        public void setSerialNumber()
        {
            bool writeToGlobalLog = false;
            if ((this.serialNumber != null && this.serialNumber.Equals("No Serial Number")) ||
                (this.serialNumber != null && this.serialNumber.StartsWith("No Serial Number:")))
            {
                writeToGlobalLog = true;
            }
            // A value starting with "0000" is cleared first, so it then fails the length test as
            // well.
            if (this.serialNumber != null && (this.serialNumber.StartsWith("0000")))
            {
                this.serialNumber = "";
            }

            if (this.serialNumber == null || this.serialNumber.Length < 10)
            {//The serial number must be at least 10 digits
                writeToGlobalLog = true;
            }

            if ((this.serialNumber == null || this.serialNumber.Length == 0) || (writeToGlobalLog))
            {
                this.serialNumber = "";                
            }
        }
        public bool isSecure
        {
            get
            {
                return this._isSecure;
            }
            set
            {
                this._isSecure = value;
            }
        }
        public CallBackIP transactionCallback
        {
            get
            {
                return this._transactionCallback;
            }
            set
            {
                this._transactionCallback = value;
            }
        }
        public byte messageOverride
        {
            get
            {
                return this._messageOverride;
            }
            set
            {
                this._messageOverride = value;
            }
        }
        public SwipeCallback pinInputCallback
        {
            get
            {
                return this._pinInputCallback;
            }
            set
            {
                this._pinInputCallback = value;
            }
        }
        /// <summary>
        /// Queues the handler on a task so the caller returns at once. The handler field is read
        /// only after the pause, so a handler cleared in the meantime, for example by
        /// clearAllCallbacks, is skipped. An exception thrown by the handler stays inside the task.
        /// </summary>
        public void d_pinInputCallback(string ipAddress, IDTTransactionData transactionData)
        {
            Task.Factory.StartNew(() => t_pic(ipAddress, transactionData));
        }
        public void t_pic(string ipAddress, IDTTransactionData transactionData)
        {
            // After Common.pause(50), the current value of _pinInputCallback is checked and called
            // on the task thread.
            Common.pause(50);
            if (this._pinInputCallback != null)
            {
                this._pinInputCallback(ipAddress, transactionData);
            }
        }
        public SwipeCallback pinSwipeCallback
        {
            get
            {
                return this._pinSwipeCallback;
            }
            set
            {
                this._pinSwipeCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch for the PIN swipe handler, following the same pattern as
        /// d_pinInputCallback.
        /// </summary>
        public void d_pinSwipeCallback(string ipAddress, IDTTransactionData transactionData)
        {
            Task.Factory.StartNew(() => t_psc(ipAddress, transactionData));
        }
        public void t_psc(string ipAddress, IDTTransactionData transactionData)
        {
            Common.pause(50);
            if (this._pinSwipeCallback != null)
            {
                this._pinSwipeCallback(ipAddress, transactionData);
            }
        }
        public FailureCallback pinFailureCallback
        {
            get
            {
                return this._pinFailureCallback;
            }
            set
            {
                this._pinFailureCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of a PIN failure with its RETURN_CODE; the handler is skipped if it is
        /// null when the task runs.
        /// </summary>
        public void d_pinFailureCallback(string ipAddress, RETURN_CODE errorCode)
        {
            Task.Factory.StartNew(() => t_pfc(ipAddress, errorCode));
        }
        public void t_pfc(string ipAddress, RETURN_CODE errorCode)
        {
            Common.pause(50);
            if (this._pinFailureCallback != null)
            {
                this._pinFailureCallback(ipAddress, errorCode);
            }
        }
        public TimeoutCallback pinTimeoutCallback
        {
            get
            {
                return this._pinTimeoutCallback;
            }
            set
            {
                this._pinTimeoutCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of a PIN timeout for the given address.
        /// </summary>
        public void d_pinTimeoutCallback(string ipAddress)
        {
            Task.Factory.StartNew(() => t_ptc(ipAddress));
        }
        public void t_ptc(string ipAddress)
        {
            Common.pause(50);
            if (this._pinTimeoutCallback != null)
            {
                this._pinTimeoutCallback(ipAddress);
            }
        }
        public CancelPromptCallback pinCancelPromptCallback
        {
            get
            {
                return this._pinCancelPromptCallback;
            }
            set
            {
                this._pinCancelPromptCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of a PIN cancel-prompt event.
        /// </summary>
        public void d_pinCancelPromptCallback(string ipAddress)
        {
            Task.Factory.StartNew(() => t_pcp(ipAddress));
        }
        public void t_pcp(string ipAddress)
        {
            Common.pause(50);
            if (this._pinCancelPromptCallback != null)
            {
                this._pinCancelPromptCallback(ipAddress);
            }
        }

        public CancelPromptCallback msrCancelPromptCallback
        {
            get
            {
                return this._msrCancelPromptCallback;
            }
            set
            {
                this._msrCancelPromptCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of the MSR cancel-prompt event, using the same delayed null check as
        /// the PIN handlers.
        /// </summary>
        public void d_msrCancelPromptCallback(string ipAddress)
        {
            Task.Factory.StartNew(() => t_mcp(ipAddress));
        }
        public void t_mcp(string ipAddress)
        {
            Common.pause(50);
            if (this._msrCancelPromptCallback != null)
            {
                this._msrCancelPromptCallback(ipAddress);
            }
        }
        public int fwResponseCode
        {
            get
            {
                return this._fwResponseCode;
            }
            set
            {
                this._fwResponseCode = value;
            }
        }
        public bool lcdDisplayDetected
        {
            get
            {
                return this._lcdDisplayDetected;
            }
            set
            {
                this._lcdDisplayDetected = value;
            }
        }
        public bool isFastEMV
        {
            get
            {
                return this._isFastEMV;
            }
            set
            {
                this._isFastEMV = value;
            }
        }
        public bool setEMV
        {
            get
            {
                return this._setEMV;
            }
            set
            {
                this._setEMV = value;
            }
        }
        public bool useSecureMag
        {
            get
            {
                return this._useSecureMag;
            }
            set
            {
                this._useSecureMag = value;
            }
        }
        public bool isSMFallback
        {
            get
            {
                return this._isSMFallback;
            }
            set
            {
                this._isSMFallback = value;
            }
        }
        /// <summary>
        /// Clears the nine MSR and PIN handler fields. transactionCallback and the
        /// VirtualWriteCallback field are left set. Tasks already queued by a d_ method find null
        /// after their pause and do nothing.
        /// </summary>
        public void clearAllCallbacks()
        {
            _msrCallback = null;
            _msrTimeoutCallback = null;
            _msrDecodeErrorCallback = null;
            _pinInputCallback = null;
            _pinSwipeCallback = null;         
            _pinFailureCallback = null;
            _pinTimeoutCallback = null;
            _pinCancelPromptCallback = null;
            _msrCancelPromptCallback = null;
        }
        public SwipeCallback msrCallback
        {
            get
            {
                return this._msrCallback;
            }
            set
            {
                this._msrCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of swipe data to msrCallback on a background task.
        /// </summary>
        public void d_msrCallback(string ipAddress, IDTTransactionData transactionData)
        {
            Task.Factory.StartNew(() => t_mc(ipAddress, transactionData));
        }
        public void t_mc(string ipAddress, IDTTransactionData transactionData)
        {
            Common.pause(50);
            if (this._msrCallback != null)
            {
                this._msrCallback(ipAddress, transactionData);
            }
        }
        public TimeoutCallback msrTimeoutCallback
        {
            get
            {
                return this._msrTimeoutCallback;
            }
            set
            {
                this._msrTimeoutCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of an MSR timeout.
        /// </summary>
        public void d_msrTimeoutCallback(string ipAddress)
        {
            Task.Factory.StartNew(() => t_mtc(ipAddress));
        }
        public void t_mtc(string ipAddress)
        {
            Common.pause(50);
            if (this._msrTimeoutCallback != null)
            {
                this._msrTimeoutCallback(ipAddress);
            }
        }
        public FailureCallback msrDecodeErrorCallback
        {
            get
            {
                return this._msrDecodeErrorCallback;
            }
            set
            {
                this._msrDecodeErrorCallback = value;
            }
        }
        /// <summary>
        /// Deferred dispatch of an MSR decode error with its RETURN_CODE.
        /// </summary>
        public void d_msrDecodeErrorCallback(string ipAddress, RETURN_CODE errorCode)
        {
            Task.Factory.StartNew(() => t_mdec(ipAddress, errorCode));
        }
        public void t_mdec(string ipAddress, RETURN_CODE errorCode)
        {
            Common.pause(50);
            if (this._msrDecodeErrorCallback != null)
            {
                this._msrDecodeErrorCallback(ipAddress, errorCode);
            }
        }

        /// <summary>
        /// Exposes _commandTimeout under a different public name; no unit or range is checked here.
        /// </summary>
        public int commandTimeoutValue
        {
            get
            {
                return this._commandTimeout;
            }
            set
            {
                this._commandTimeout = value;
            }
        }
        public bool isEncryptedCheck
        {
            get
            {
                return this._isEncryptedCheck;
            }
            set
            {
                this._isEncryptedCheck = value;
            }
        }
        public string firmwareVersion
        {
            get
            {
                return this._firmwareVersion;
            }
            set
            {
                this._firmwareVersion = value;
            }

        }
    }
}
