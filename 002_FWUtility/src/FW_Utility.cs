/*
 * Gives each connected card reader its own tab and drives one of four jobs on it: firmware update
 * from package archives, remote key injection, multi-key injection, or writing a saved
 * configuration file. setMode picks the job, loads its data (package manifests or json files),
 * registers MessageCallBack with the SDK and starts discovery. The SDK then reports connects,
 * disconnects and progress through MessageCallBack, which creates or removes tabs and fills each
 * tab's selector. The tab's button sends the chosen item to executeFW, executeRKI or executeVC,
 * whose results come back later through the same callback. Tabs are found by Text equal to the
 * device ident, and their controls by a Tag made of one digit plus that ident, so getTab and
 * getTabObject must agree on that scheme. Per-ident log text lives in logDictionary, which both
 * refills the output box and becomes the saved log file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Windows.Forms;
using GardaTia;
using Microsoft.VisualBasic;

namespace FWUtility
{
    public partial class FW_Utility : Form
    {
        /// <summary>
        /// Maps each firmware package display name to its file path, filled by
        /// Common.getAllManifestFromPackages in mode 0. executeFW looks up the selector text here,
        /// and a null or empty result at load time leads to FinishLoading and the application
        /// exiting.
        /// </summary>
        SortedDictionary<string, string> dict;
        /// <summary>
        /// Per device ident, the key names the key server reported, mapped to their key type.
        /// RKIKeyInfo replaces an ident's entry on every query, and executeRKI reads it to turn a
        /// selected label back into an RKI_KEY_TYPE.
        /// </summary>
        SortedDictionary<string, Dictionary<string, RKI_KEY_TYPE>> rkiDict = new SortedDictionary<string, Dictionary<string, RKI_KEY_TYPE>>();
        Dictionary<string, Config> config = new Dictionary<string, Config>();
        /// <summary>
        /// Configuration file name without extension mapped to its full path, limited to json files
        /// in the program folder that Common.validViVOConfigFile accepts. Being sorted, the names
        /// bind to the selector in alphabetical order.
        /// </summary>
        SortedDictionary<string, string> ViVOConfigFiles = new SortedDictionary<string, string>();
        List<string> supportedDevices;



        /// <summary>
        /// Package name mapped to the product IDs it applies to; populateList matches the connected
        /// reader's pid against each list.
        /// </summary>
        private Dictionary<string, List<int>> pidDict;
        /// <summary>
        /// Package name mapped to whether it targets production-keyed readers. populateList indexes
        /// it with every matching key from pidDict, so it must hold every package name that pidDict
        /// holds or the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, bool> productionDict;
        private string currentDevice = "";
        /// <summary>
        /// Last IP address that connectIP reached successfully, offered as the default in the next
        /// prompt.
        /// </summary>
        private string _lastIP = "";
        private string _lastFW = "";
        private string _lastTransfer = "";
        private string _lastCAPK = "";
        private bool inStartup;
        /// <summary>
        /// The designer's "No Device" tab, captured in the constructor. getTab copies its
        /// properties onto every new device tab, so it must be set before the first device
        /// connects.
        /// </summary>
        private TabPage defaultTabPage = null;
        private bool isSoloApp;
        /// <summary>
        /// Current job: 0 firmware update, 1 key injection, 2 multi-key injection, 3 configuration
        /// write. Set in setMode and read by MessageCallBack, RKIKeyInfo, executeRKI and the button
        /// dispatcher.
        /// </summary>
        private int mode;
        private string NEONAME = "NEO2";

        /// <summary>
        /// Idents already seen as connected. A repeated DEVICE_CONNECTED event for a listed ident
        /// is ignored, and DEVICE_DISCONNECTED removes the ident so a later reconnect builds a
        /// fresh tab and header.
        /// </summary>
        private List<string> connectedList = new List<string>();
        /// <summary>
        /// Serializes getTab so two threads asking for the same new ident cannot both build a tab.
        /// The lock is reentrant on one thread, which matters because getTab calls removeTab and
        /// removeTab can call getTab.
        /// </summary>
        private static object tabLock = new object();

        /// <summary>
        /// Menu form shown again by Exit To Main Menu. Solo start passes null through setMode, and
        /// that is why the constructor hides the exit item in that case.
        /// </summary>
        private Form1 _parent;
        /// <summary>
        /// Number of connections seen at the last rebuild of the device list; _refreshDevices
        /// compares the current count against it to decide whether to rebuild.
        /// </summary>
        private int usbCount;
        public int dialogResponse = 0;
        private bool formIsClosing = false;
        /// <summary>
        /// Serial rate for the next serial connect. Zero means the device default; any other value
        /// comes from the text of the clicked rate menu item.
        /// </summary>
        private int baud = 0;
        /// <summary>
        /// Property names getTab may copy by reflection from the template controls onto a new tab's
        /// controls. Anything not listed, such as Name, Enabled, Visible or DataSource, is left at
        /// its new-control default.
        /// </summary>
        string[] properties = new string[] { "ForeColor", "BackColor", "Dock", "Font", "Location", "Margin", "Multiline", "Size", "Tag", "Text", "TextAlign", "ReadOnly", "ScrollBars", "AutoSize", "Padding", "UseVisualStyleBackColor" };

        private delegate void DisplayMSRPrompt(string text, string ident);
        private delegate void comboboxdelegate(string ident, List<string> keys);
        private delegate object getTabDelegate(string ident, int type);
        private delegate void refreshAllDevices();

        public string selectKeyName = "";
        public string selectKeyIdent = "";

        private bool multiLoad = false;
        private int multiCounter = 0;

        /// <summary>
        /// Accumulated output text per ident. SetOutputText appends to it and rewrites the whole
        /// output box from it, Devices_SelectedIndexChanged reloads the box from it, removeTab
        /// drops it, and saveLog writes it to a file.
        /// </summary>
        Dictionary<string, string> logDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Default shown in the standby prompt; when empty, the prompt offers a fixed fallback
        /// address instead.
        /// </summary>
        private string currentIPAddress = "";

        /// <summary>
        /// isRKI only changes the button caption. With isSolo, discovery and setMode(0) run on a
        /// background task after a delay. Otherwise only the connection table is cleared and
        /// discovery started, and the mode, title and callback wait for a call to the public
        /// setMode.
        /// </summary>
        public FW_Utility(bool isRKI = false, bool isSolo = false)
        {
            inStartup = true;
            // Must run before the template search below, because that search walks the
            // designer-built tab pages.
            InitializeComponent();
            if (isRKI)
            {
                ClearLogsButton.Text = "LOAD KEY";
            }

            //Enable for production            
            if (defaultTabPage == null)
            {
                // Finds the template by its "No Device" caption; removeTab and getTab use the same
                // caption for the placeholder tab.
                foreach (TabPage t in Devices.TabPages)
                {
                    if (t.Text.Equals("No Device"))
                    {
                        defaultTabPage = t;
                    }
                }
            }

            try
            {
                // Optional compatibility text. If the file is missing or unreadable, the catch
                // leaves the compatibility box empty and startup goes on.
                string comp = File.ReadAllText(Application.StartupPath + "\\COMPATIBILITY_SINGLE.txt");
                // The four replacements turn any line-ending style into CRLF. For "A\nB": "A|B"
                // becomes "A\r\nB". For "A\r\n\r\nB": "A||||B", then the non-overlapping collapse
                // gives "A||B", which becomes "A\r\n\r\nB", so one blank line survives.
                comp = comp.Replace("\n", "|");
                comp = comp.Replace("\r", "|");
                comp = comp.Replace("||", "|");
                comp = comp.Replace("|", "\r\n");
                compat.Text = comp;
            }
            catch
            {
                //skip
            }

            if (isSolo)
            {
                isSoloApp = true;
                // A solo instance has no parent form to return to, so the exit item is hidden.
                exitToMainMenuToolStripMenuItem.Visible = false;
                // Runs on the thread pool so the constructor returns and the form can be shown
                // while discovery and setMode happen.
                Task.Factory.StartNew(() => { delayStart(); }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default);
            }
            else
            {
                // Clears stale connection entries before discovering, so devices left from an
                // earlier session are looked up again.
                Profile.connectionDict.Clear();
                Profile.discoverDevice();
            }
            
        }

        /// <summary>
        /// The one-second pause gives the form time to get its window handle. Without a handle,
        /// InvokeRequired reports false and setMode would run its UI work on this worker thread.
        /// </summary>
        private void delayStart()
        {
            Common.pause(1000);
            Profile.connectionDict.Clear();
            Profile.discoverDevice();
            setMode(0, null); //0 = firmware update
        }

        /// <summary>
        /// Called on a background task when no usable packages were found. It waits two seconds,
        /// shows a blocking error box and then ends the application.
        /// </summary>
        private void FinishLoading()
        {
            Common.pause(2000);
            MessageBox.Show("ERROR: There are no valid Northwind Firmware Update Archives in the program folder.  Please re-start the application with correct data files available.", "No Data Files Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }

        /// <summary>
        /// Writes the ident's accumulated log to logs\success or logs\failure under the program
        /// folder, only while Enable Log is checked. For ident "A:B" finishing at 14:03:09 the file
        /// is A_B_14-03-09.txt, because colons are not allowed in Windows file names (nor the slashes
        /// of a Linux tty path in the ident, "/dev/ttyS0:B" gives _dev_ttyS0_B_...). A second log
        /// for the same ident within the same second overwrites the first. Every exception is
        /// swallowed, so a failed write never interrupts update reporting.
        /// </summary>
        private void saveLog(string ident, bool isSuccess)
        {
            if (enableLog.Checked)
            {
                String startup = Application.StartupPath;
                String successFolder = startup + "\\logs\\success";
                String failureFolder = startup + "\\logs\\failure";
                String fileName;
                try
                {
                    if (!Directory.Exists(successFolder))
                    {
                        Directory.CreateDirectory(successFolder);
                    }
                    if (!Directory.Exists(failureFolder))
                    {
                        Directory.CreateDirectory(failureFolder);
                    }

                    // The failure path is built first and replaced only when isSuccess is true.
                    fileName = failureFolder + "\\" + ident.Replace(":", "_").Replace("/", "_") + "_" + DateTime.Now.ToString("HH-mm-ss") + ".txt";
                    if (isSuccess)
                    {
                        fileName = successFolder + "\\" + ident.Replace(":", "_").Replace("/", "_") + "_" + DateTime.Now.ToString("HH-mm-ss") + ".txt";
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Firmware Update Log");
                    sb.AppendLine("");
                    // With no log entry for the ident, the file holds only the header and the
                    // closing rule.
                    if (logDictionary.ContainsKey(ident))
                    {
                        sb.AppendLine(logDictionary[ident]);
                    }
                    sb.AppendLine("=================================");
                    File.WriteAllText(fileName, sb.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread, hides the firmware-only menu items, then sets the
        /// title, captions and data for the chosen mode. It ends by registering MessageCallBack
        /// with the SDK and rediscovering devices. A parent of null marks a solo instance.
        /// </summary>
        public void setMode(int theMode, Form1 parent)
        {
            if (this.InvokeRequired)
            {
                // If Invoke throws, for example because the form is closing, the call is dropped
                // and the method returns without changing the mode.
                try
                {
                    {
                        this.Invoke(new MethodInvoker(delegate { setMode(theMode, parent); }));
                    }
                }
                catch
                {

                }
                return;
            }

 
            this.inStartup = true;
            this._parent = parent;
            this.mode = theMode;
            string sdkVersion = IDT_Device.SDK_Version();
            string appVersion = Application.ProductVersion;
            string progPath = Application.StartupPath;
            // Hidden first, so in every mode except 0, where they are shown again below, these
            // firmware menu items stay hidden.
            autoLoadLine.Visible = false;
            enableLog.Visible = false;
            bypassVersionChecking.Visible = false;

            if (mode == 0) //0 = firmware update
            {
                this.enableLog.Visible = true;
                this.bypassVersionChecking.Visible = true;
                this.autoLoadLine.Visible = true;
                SetTitleText("Northwind FW Utility: SDK: " + sdkVersion + "  /  App: " + appVersion);
                prog.Text = "Firmware Update Utility";
                // Besides the name-to-path map, this fills pidDict, supportedDevices and
                // productionDict, which populateList later uses to filter packages for each
                // connected reader.
                dict = Common.getAllManifestFromPackages(progPath, out pidDict, out supportedDevices, out productionDict);

                if (dict == null || dict.Count == 0)
                {
                    //Read failed. Program will exit
                    Task.Factory.StartNew(() =>
                    {
                        FinishLoading();
                    }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default);
                }

                // Docked Top in firmware mode, the list leaves room for the compatibility panel
                // below it; the other modes hide that panel and let the list fill the side pane.
                connectedDevicesList.Dock = DockStyle.Top;
                compat.Visible = true;
                compatTB.Visible = true;

            }
            else if (mode == 1) //rki mode
            {
                SetTitleText("Northwind RKI Utility: SDK: " + sdkVersion + "  /  App: " + appVersion);
                ClearLogsButton.Text = "LOAD KEY";
                prog.Text = "RKI Update Utility";
                // A fresh dictionary drops keys reported during an earlier session.
                rkiDict = new SortedDictionary<string, Dictionary<string, RKI_KEY_TYPE>>();
                compat.Visible = false;
                compatTB.Visible = false;
                connectedDevicesList.Dock = DockStyle.Fill;
            }
            else if (mode == 2) // multi key
            {
                SetTitleText("Northwind RKI Multi Key Utility: SDK: " + sdkVersion + "  /  App: " + appVersion);
                ClearLogsButton.Text = "LOAD KEY";
                prog.Text = "RKI Multi Key Update Utility";
                rkiDict = new SortedDictionary<string, Dictionary<string, RKI_KEY_TYPE>>();
                compat.Visible = false;
                compatTB.Visible = false;
                connectedDevicesList.Dock = DockStyle.Fill;
            }
            else if (mode == 3) //3 = Write device configuration (Vivoconfig) 
            {
                SetTitleText("Northwind ViVOconfig Write Utility: SDK: " + sdkVersion + "  /  App: " + appVersion);
                prog.Text = "ViVOconfig Write Utility";

                // Directory.GetFiles without a search option looks only in the program folder
                // itself, not in subfolders.
                string[] files = Directory.GetFiles(progPath, "*.json");
                ViVOConfigFiles = new SortedDictionary<string, string>();
                foreach (string f in files)
                {
                    if (Common.validViVOConfigFile(f))
                    {
                        ViVOConfigFiles.Add(Path.GetFileNameWithoutExtension(f), f);
                    }
                }
                compat.Visible = false;
                compatTB.Visible = false;
                connectedDevicesList.Dock = DockStyle.Fill;
            }


            // From here on, SDK device events for this form arrive at MessageCallBack. The
            // following discovery pass makes devices that are already attached report in.
            IDT_Device.setCallbackIP(MessageCallBack, "");
            Profile.discoverDevice();
            this.inStartup = false;
        }


        /////////////////////////////////////////////////////////////////////
        //Only used in this app
        /////////////////////////////////////////////////////////////////////
        private bool isVP8800()
        {
            string tabCheck = (string)this.connectedDevicesList.SelectedItem;
            if (tabCheck == null)
            {
                tabCheck = "";
            }

            string devCheck = (string)connectedDevicesList.SelectedItem;
            if (devCheck == null)
            {
                devCheck = "";
            }

            return (tabCheck.Equals("VP8800") || devCheck.Equals("VP8800") || tabCheck.Equals(NEONAME) || devCheck.Equals("NEO2"));
        }

        private void closeAllDevices()
        {
            Profile.closeAllCommConnections();
        }

        /// <summary>
        /// Closes every SDK communication connection before the form goes away.
        /// </summary>
        private void UniPayDemo_FormClosing(object sender, FormClosingEventArgs e)
        {
            closeAllDevices();
        }

        /// <summary>
        /// Time of day with milliseconds and two trailing spaces, for example "14:03:09.123  ".
        /// </summary>
        public static string GetTimestamp()
        {
            return DateTime.Now.ToString(@"HH:mm:ss.fff") + "  ";
        }

        /// <summary>
        /// Marshals the device-list rebuild onto the UI thread, because the SDK callback and the
        /// background tasks may call it from other threads.
        /// </summary>
        private void refreshDevices()
        {
            if (this.connectedDevicesList.InvokeRequired)
            {
                refreshAllDevices method = new refreshAllDevices(_refreshDevices);
                this.Invoke(method);    // if in a different thread, delegate to the main thread
                return;
            }
            _refreshDevices();
        }

        /// <summary>
        /// Rebuilds the device list when it no longer matches Profile.getAllConnections and keeps
        /// the earlier selection if that device is still present. Example: the list holds A and B
        /// with B selected, and the connections are now A and C. The count is still 2, but B is
        /// gone, so the list becomes A, C; found stays false and the first entry, A, is selected.
        /// </summary>
        private void _refreshDevices()
        {
            List<string> connections = Profile.getAllConnections();
            string saveLast = "";

            //Determine if the currently selected device remains in the list.
            bool found = false;
            if (connectedDevicesList != null && connectedDevicesList.SelectedItem != null)
            {
                saveLast = (string)connectedDevicesList.SelectedItem;
            }

            bool removeNeeded = false;
            // A change in the number of connections alone is enough to force a rebuild.
            if (connections.Count != usbCount) //If the number of devices changed, then we need to do a remove and add sequence
            {
                removeNeeded = true;
            }

            // Same count, but the previously selected device is no longer among the connections.
            if (connections.Count == usbCount && saveLast != null && !connections.Contains(saveLast)) //number devices is the same, but old selected device is gone
            {
                removeNeeded = true;
            }

            // Same count, but some listed entry is stale, meaning one device replaced another.
            if (connections.Count == usbCount && connections.Count > 0)
            {
                foreach (string s in connectedDevicesList.Items)
                {
                    if (!connections.Contains(s))
                    {
                        removeNeeded = true;
                    } //If the available connection doesn't show up in the list
                }
            }

            // With no selection the list is always rebuilt, so the code below can give it one.
            if (connectedDevicesList.SelectedItem == null)
            {
                removeNeeded = true;
            }

            if (connectedDevicesList.SelectedItem != null && connectedDevicesList.SelectedItem.ToString().Length == 0)
            {
                removeNeeded = true;
            }

            if (removeNeeded == true)
            {
                // Recorded so the next call can tell whether the number of connections changed.
                usbCount = connections.Count;

                //purge the list box
                connectedDevicesList.Items.Clear();

                if (connections != null && connections.Count > 0)
                {
                    foreach (string connection in connections)
                    {
                        connectedDevicesList.Items.Add(connection);
                        // found becomes true only when the earlier selection reappears in the new
                        // list.
                        if (saveLast.Length > 0 && saveLast.Equals(connection))
                        {
                            found = true;
                        }

                    }
                }
            }

            // Setting the selection raises connectedDevicesList_SelectedIndexChanged, which
            // selects the matching tab and creates it through getTab if it does not exist yet.
            if (connectedDevicesList.Items.Count > 0)
            {
                if (found == true)
                {
                    connectedDevicesList.SelectedItem = saveLast;
                }
                else
                {
                    if (connectedDevicesList.SelectedItem == null)
                    {
                        connectedDevicesList.SelectedIndex = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Binds a key list to the ident's selector and enables its button, marshalling to the UI
        /// thread first because RKIKeyInfo runs on a worker task. If Invoke fails, the update is
        /// silently skipped.
        /// </summary>
        private void setComboBox(string ident, List<string> keys)
        {
            if (tbOutput.InvokeRequired)
            {
                try
                {
                    comboboxdelegate d = setComboBox;
                    this.Invoke(d, new object[] { ident, keys });
                }
                catch
                {

                }
            }
            else
            {
                // getTabObject goes through getTab, so an ident without a tab gets one created
                // here.
                ComboBox fwbox = (ComboBox)getTabObject(ident, 4);
                if (fwbox != null)
                {
                    fwbox.DataSource = keys;
                }

                Button b = (Button)getTabObject(ident, 3);
                if (b != null)
                {
                    if (!b.Enabled)
                    {
                        enableButton(b);
                    }
                }

            }
        }

        delegate void bEnable(Button theButton);
        /// <summary>
        /// Enables a given button on the UI thread; unlike enableButton(string), it leaves Visible
        /// alone.
        /// </summary>
        private void enableButton(Button theButton)
        {
            if (theButton.InvokeRequired)
            {
                try
                {
                    bEnable d = enableButton;
                    this.Invoke(d, new object[] { theButton });
                }
                catch
                {

                }
            }
            else
            {
                theButton.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a worker task started by refreshRKIServer. It asks the reader for its
        /// certificate type, asks the key server which keys are available, and fills the selector
        /// with labels that executeRKI later decodes. The button is always enabled at the end,
        /// whatever the server answered.
        /// </summary>
        private void RKIKeyInfo(string ident)
        {
            List<string> keys = new List<string>();
            int t = 0;

            // Any result other than RKI_NOT_SUPPORTED counts as PKI. t then holds the certificate
            // type that populateList also uses: 0 no PKI certificate, 1 demo, 2 production.
            bool isPKI = !(IDT_Device.SharedController.device_certificateType(ref t, ident) == RETURN_CODE.RETURN_CODE_FAILED_NOT_PKI_DEVICE);
            bool isMulti = false;
            // Multi-key mode asks the server for multi-key lists and tags each label with "-M".
            if (mode == 2)
            {
                isMulti = true;
            }

            string errorStr = null;
            Dictionary<string, RKI_KEY_TYPE> availableKeys = null;
            if (isPKI) //is PKI  
            {
                // Type 0: query demo keys first and fall back to production only if the demo query
                // returned none.
                if (t == 0)
                {
                    string demoP = "Demo";
                    string multiLabel = "";
                    if (isMulti)
                    {
                        multiLabel = "-M";
                    }
                    bool production = false;
                    bool found = false;
                    bool multi = false;
                    if (IDT_Device.SharedController.device_getRKIStatus(production, isMulti, ref errorStr, ref availableKeys, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (errorStr != null && errorStr.Length > 0)
                        {
                            SetOutputText(errorStr, ident);
                        }
                        if (availableKeys != null && availableKeys.Count > 0)
                        {
                            // The ident's previous entry is removed before Add, because Add throws
                            // on an existing key.
                            if (this.rkiDict.ContainsKey(ident))
                            {
                                this.rkiDict.Remove(ident);
                            }
                            this.rkiDict.Add(ident, availableKeys);
                            foreach (KeyValuePair<string, RKI_KEY_TYPE> kvp in availableKeys)
                            {
                                // Demo labels here read "Demo: name" or "Demo-M: name". executeRKI
                                // decodes labels only through the prefixes it strips, so label
                                // formats and those Replace calls must be kept in step.
                                keys.Add(demoP + multiLabel + ": " + kvp.Key);
                            }
                            found = true;
                        }
                    }
                    // Production is asked for only when the demo query failed or came back empty.
                    if (!found)
                    {
                        demoP = "Production";
                        production = true;
                        availableKeys = null;
                        if (IDT_Device.SharedController.device_getRKIStatus(production, isMulti, ref errorStr, ref availableKeys, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            if (errorStr != null && errorStr.Length > 0)
                            {
                                SetOutputText(errorStr, ident);
                            }
                            if (availableKeys != null && availableKeys.Count > 0)
                            {
                                if (this.rkiDict.ContainsKey(ident))
                                {
                                    this.rkiDict.Remove(ident);
                                }
                                this.rkiDict.Add(ident, availableKeys);
                                foreach (KeyValuePair<string, RKI_KEY_TYPE> kvp in availableKeys)
                                {
                                    // Production labels read "Production Key: name" or
                                    // "Production-M Key: name".
                                    keys.Add(demoP + multiLabel + " Key: " + kvp.Key);
                                }
                                found = true;
                            }
                        }

                    }

                    if (found)
                    {
                        setMessageText("Found PKI Demo Keys. Please Select Key.", ident);
                    }
                    else if (multi)
                    {
                        setMessageText("Found PKI Production Keys. Please Select Key.", ident);
                    }
                    else
                    {
                        setMessageText("No Available PKI Key Reported By Server", ident);
                    }
                    // The key-less request entries are offered only in single-key mode. A type of
                    // 0 or 1 takes the first branch, so the production entry appears only for type
                    // 2.
                    if ((t == 0 || t == 1) && mode == 1)
                    {
                        keys.Add("Attempt PKI Demo Key Request Without Key ID");
                    }
                    else if ((t == 0 || t == 2) && mode == 1)
                    {
                        keys.Add("Attempt PKI Production Key Request Without Key ID");
                    }

                    // When nothing was added, the selector stays cleared from refreshRKIServer.
                    if (keys.Count > 0)
                    {
                        setComboBox(ident, keys);
                    }
                }


                // Types 1 and 2 need a single query of the matching kind: type 2 asks for
                // production keys, type 1 for demo keys.
                if (t == 1 || t == 2)
                {
                    string pString = "Demo";
                    string multiLabel = "";
                    if (isMulti)
                    {
                        multiLabel = "-M";
                    }
                    bool production = false;
                    if (t == 2) //PRODUCTION KEY TYPE
                    {
                        pString = "Production";
                        production = true;
                    }


                    if (IDT_Device.SharedController.device_getRKIStatus(production, isMulti, ref errorStr, ref availableKeys, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (errorStr != null && errorStr.Length > 0)
                        {
                            SetOutputText(errorStr, ident);
                        }
                        // Here the ident's entry is replaced with whatever came back, including an
                        // empty or null result.
                        if (this.rkiDict.ContainsKey(ident))
                        {
                            this.rkiDict.Remove(ident);
                        }
                        this.rkiDict.Add(ident, availableKeys);
                        if (availableKeys != null && availableKeys.Count > 0)
                        {
                            foreach (KeyValuePair<string, RKI_KEY_TYPE> kvp in availableKeys)
                            {
                                // Example: type 2 in multi-key mode with key K1 gives
                                // "Production-M Key: K1", which executeRKI strips back to "K1".
                                keys.Add(pString + multiLabel + " Key: " + kvp.Key);
                            }

                            // The message wording follows the count: one key gives "Key", more
                            // give "Keys".
                            if (availableKeys.Count == 1)
                            {
                                setMessageText("Found PKI " + pString + " Key. Please Select Key.", ident);
                            }
                            else
                            {
                                setMessageText("Found PKI " + pString + " Keys. Please Select Key.", ident);
                            }
                        }
                        else
                        {
                            setMessageText("No Available PKI " + pString + " Key Reported By Server", ident);
                        }
                    }
                    else
                    {
                        setMessageText("No Available PKI " + pString + " Key Reported By Server", ident);
                    }

                    if ((t == 0 || t == 1) && mode == 1)
                    {
                        keys.Add("Attempt PKI Demo Key Request Without Key ID");
                    }
                    else if ((t == 0 || t == 2) && mode == 1)
                    {
                        keys.Add("Attempt PKI Production Key Request Without Key ID");
                    }

                    if (keys.Count > 0)
                    {
                        setComboBox(ident, keys);
                    }
                }
            }
            else //sym
            {
                // Symmetric readers follow the same demo-then-production order as type 0, with
                // labels "Demo: name" or "Production: name" and their "-M" forms.
                string demoP = "Demo";
                string multiLabel = "";
                if (isMulti)
                {
                    multiLabel = "-M";
                }
                bool production = false;
                bool found = false;
                bool multi = false;
                if (IDT_Device.SharedController.device_getRKIStatus(production, isMulti, ref errorStr, ref availableKeys, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (errorStr != null && errorStr.Length > 0)
                    {
                        SetOutputText(errorStr, ident);
                    }
                    if (availableKeys != null && availableKeys.Count > 0)
                    {
                        if (this.rkiDict.ContainsKey(ident))
                        {
                            this.rkiDict.Remove(ident);
                        }
                        this.rkiDict.Add(ident, availableKeys);
                        foreach (KeyValuePair<string, RKI_KEY_TYPE> kvp in availableKeys)
                        {
                            keys.Add(demoP + multiLabel + ": " + kvp.Key);
                        }
                        found = true;
                    }
                }
                if (!found)
                {
                    demoP = "Production";
                    production = true;
                    availableKeys = null;
                    if (IDT_Device.SharedController.device_getRKIStatus(production, isMulti, ref errorStr, ref availableKeys, ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (errorStr != null && errorStr.Length > 0)
                        {
                            SetOutputText(errorStr, ident);
                        }
                        if (availableKeys != null && availableKeys.Count > 0)
                        {
                            if (this.rkiDict.ContainsKey(ident))
                            {
                                this.rkiDict.Remove(ident);
                            }
                            this.rkiDict.Add(ident, availableKeys);
                            foreach (KeyValuePair<string, RKI_KEY_TYPE> kvp in availableKeys)
                            {
                                keys.Add(demoP + multiLabel + ": " + kvp.Key);
                            }
                            found = true;
                        }
                    }

                }

                if (found)
                {
                    setMessageText("Found Sym Demo Keys. Please Select Key.", ident);
                }
                else if (multi)
                {
                    setMessageText("Found Sym Production Keys. Please Select Key.", ident);
                }
                else
                {
                    setMessageText("No Available Sym Key Reported By Server", ident);
                }
                // These four key-less requests are always appended, so a symmetric reader always
                // has a non-empty list and the selector is always rebound. executeRKI matches
                // these exact strings.
                keys.Add("Attempt Sym-A Demo Key Request Without Key ID");
                keys.Add("Attempt Sym-A Production Key Request Without Key ID");
                keys.Add("Attempt Sym-B Demo Key Request Without Key ID");
                keys.Add("Attempt Sym-B Production Key Request Without Key ID");

                if (keys.Count > 0)
                {
                    setComboBox(ident, keys);
                }
            }
            // Re-enables and shows the button that refreshRKIServer disabled, whether or not keys
            // were found.
            enableButton(ident);

        }

        /// <summary>
        /// Disables the button, clears the selector, then runs the server query on the thread pool
        /// so the network round trip does not freeze the window. It runs on connect in key modes
        /// and after every key-injection result, so the list shows what the server still offers.
        /// </summary>
        private void refreshRKIServer(string ident)
        {
            disableButton(ident);

            ComboBox fwbox = (ComboBox)getTabObject(ident, 4);
            if (fwbox != null)
            {
                // The bound list is cleared before the text, so no stale key can stay selected
                // while the query runs.
                fwbox.DataSource = null;
                fwbox.Text = "";
            }

            setMessageText("Contacting server for RKI key information...", ident);
            Task.Factory.StartNew(() =>
			{
				RKIKeyInfo(ident);
			}, new CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default);

        }

        /// <summary>
        /// Started on a worker task from MessageCallBack, but it immediately re-invokes itself on
        /// the UI thread. The certificate polling below therefore runs on the UI thread, for up to
        /// 20 × 200 ms = 4 s plus the call time.
        /// </summary>
        private void populateList(MilaRexComm comm)
        {
            if (this.InvokeRequired)
            {
                try
                {
                    {
                        this.Invoke(new MethodInvoker(delegate { populateList(comm); }));
                    }
                }
                catch
                {

                }
                return;
            }

            string ident = comm.ident;

            int t = 0;
            // For this product ID the certificate query is skipped, so t stays 0 and every package
            // matching the pid is listed.
            if (comm.pid != 0x4470)
            {
                RETURN_CODE code = IDT_Device.SharedController.device_certificateType(ref t, ident);
                // While the reader answers RKI_IN_PROGRESS_WAIT, it is asked again up to 20 more
                // times, 200 ms apart.
                for (int i = 0; code == RETURN_CODE.RETURN_CODE_SDK_BUSY_RKI_UPDATE && i < 20; i++)
                {
                    Common.pause(200);
                    code = IDT_Device.SharedController.device_certificateType(ref t, ident);
                }
            }

            bool found = false;
            if (comm != null)
            {
                int pid = comm.pid;
                List<string> files = new List<string>();
                foreach (KeyValuePair<string, List<int>> kvp in pidDict)
                {
                    // A package applies when its pid list holds the reader's pid, or when the
                    // reader reports pid 0, which matches every package. Example: P1 covers pid 10
                    // and is not production, P2 covers pid 10 and is production. A pid-10 reader
                    // of type 2 sees only P2, type 1 sees only P1, and type 0 sees both.
                    if (kvp.Value.Contains(pid) || pid == 0)
                    {
                        if (t > 0) //0 = nonpki, 1 = PKI demo, 2 = PKI production
                        {
                            if ((t == 1 && productionDict[kvp.Key] == false) || (t == 2 && productionDict[kvp.Key] == true)) //if we're using a demo key to prog a supposed production device, then don't show the file
                            {
                                found = true;
                                files.Add(kvp.Key);
                            }
                        }
                        else
                        {
                            found = true;
                            files.Add(kvp.Key);
                        }
                    }
                }

                // The list is bound even when it is empty, so the selector always reflects the
                // current reader.
                ComboBox fwbox = (ComboBox)getTabObject(ident, 4);
                if (fwbox != null)
                {
                    fwbox.DataSource = files;
                }
            }

            // The button is enabled only when at least one package applies; otherwise it stays
            // disabled, as getTab created it.
            if (found)
            {
                setMessageText("Select File And Update Device", ident);
                Button b = (Button)getTabObject(ident, 3);
                if (b != null)
                {
                    enableButton(b);
                }
            }
            else
            {
                
                setMessageText("No FW Files Found For This Device", ident);
            }

        }

        /// <summary>
        /// The SDK delivers every device event here. The call is marshalled onto the UI thread with
        /// the synchronous Invoke, so the SDK thread that raised the event waits until the
        /// handling, including any message box, has finished. Messages sent to "app" are dropped by
        /// SetOutputText, which writes only to device tabs.
        /// </summary>
        void MessageCallBack(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string ident)
        {
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new MethodInvoker(delegate { MessageCallBack(type, state, data, cardData, emvCallback, transactionResultCode, ident); }));
                }
                catch
                {
                    // Invoke failed, possibly due to closing form.
                }
                return;
            }


            // Interfaces are tried in the order USB, network, IP, serial, HID, and the first match
            // wins. If none matches, comm stays null and devConn keeps USB only for the
            // description strings.
            MilaRexComm comm = Profile.getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, ident);
            if (comm == null)
            {
                comm = Profile.getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, ident);
            }
            if (comm == null)
            {
                comm = Profile.getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, ident);
            }
            if (comm == null)
            {
                comm = Profile.getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, ident);
            }
            if (comm == null)
            {
                comm = Profile.getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, ident);
            }

            DEVICE_INTERFACE_Types devConn = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB;
            if (comm != null)
            {
                devConn = comm.getDeviceConnection();
            }

            switch (state)
            {
                case DeviceState.DefaultDeviceTypeChange:
                    SetOutputText("\n" + "SDK Default Device =  " + Profile.IDT_DEVICE_String(type, devConn, "", null), "app");
                    break;
                case DeviceState.Connected:
                    // The SDK may report the same connection more than once; only the first report
                    // builds the tab and the header.
                    if (connectedList.Contains(ident)) { return; }
                    connectedList.Add(ident);
                    SetOutputText(GetTimestamp() + "\n" + "Connected " + Profile.IDT_DEVICE_String(type, devConn, ident, null), "app");
                    var app = ident;
                    // Creates the device tab before the header lines below, which need its output
                    // box to exist.
                    getTab(app);
                    string sdkVersion = IDT_Device.SDK_Version();
                    string appVersion = Application.ProductVersion;
                    // The header goes into logDictionary like any other output, so it opens every
                    // saved log file. The final empty line adds nothing, because SetOutputText
                    // skips text that is empty after trimming.
                    SetOutputText("Application Version: " + appVersion, ident);
                    SetOutputText("SDK Version: " + sdkVersion, ident);
                    SetOutputText("Device: " + ident, ident);
                    SetOutputText("Timestamp: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH-mm-ss"), ident);
                    SetOutputText("=================================", ident);
                    SetOutputText("", ident);
                    refreshDevices();
                    // Key modes start a background query to the key server for this reader.
                    if (this.mode == 1 || this.mode == 2)
                    {
                        refreshRKIServer(ident);
                    }
                    // Configuration mode offers every valid json file to every reader; no
                    // per-device filtering is done.
                    if (this.mode == 3) //VC
                    {
                        List<string> files = new List<string>();
                        foreach (KeyValuePair<string, string> kvp in this.ViVOConfigFiles)
                        {
                            files.Add(kvp.Key);
                        }
                        if (files.Count > 0)
                        {
                            ComboBox fwbox = (ComboBox)this.getTabObject(ident, 4);
                            if (fwbox != null)
                            {
                                fwbox.DataSource = files;
                            }
                            setMessageText("Select File And Update Device", ident);
                            Button b = (Button)getTabObject(ident, 3);
                            if (b != null)
                            {
                                // Set directly, because this code already runs on the UI thread.
                                b.Enabled = true;
                            }
                        }
                        else
                        {
                            setMessageText("No VC Files Found In Prog. Directory", ident);
                        }
                    }

                    if (mode == 0)
                    {
                        // Package filtering runs on the thread pool, though populateList marshals
                        // itself back to the UI thread.
                        Task.Factory.StartNew(() =>
                        {
                            populateList(comm);
                        }, new CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default);
                    }

                    break;
                case DeviceState.Disconnected:
                    // Dropping the ident lets a later reconnect pass the duplicate check and
                    // rebuild the tab.
                    if (connectedList.Contains(ident))
                    {
                        connectedList.Remove(ident);
                    }

                    SetOutputText(GetTimestamp() + "\n" + "Disconnected " + Profile.IDT_DEVICE_String(type, devConn, ident, null), "app");
                    // removeTab also discards the ident's log text, so anything not saved by
                    // saveLog before this point is gone.
                    removeTab(ident);
                    refreshDevices();
                    break;
                case DeviceState.ConnectionFailed:
                    SetOutputText("\n" + "Connection Failed" + "\n", "app");
                    break;

                case DeviceState.FirmwareUpdate:
                    switch (transactionResultCode)
                    {
                        case RETURN_CODE.RETURN_CODE_FW_STARTING_UPDATE:
                            SetOutputText(" Starting Firmware Update\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                            SetOutputText(" Firmware Update Successful\n", ident);
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_IDVENDOR_VEND_2020)
                            {
                                SetOutputText("The device will now reboot and validate the firmware file.  This process may take up to 5 minutes. You may proceed once device is recognized" + "\n", ident);
                            }
                            break;
                        case RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE:
                            SetOutputText(" Applying Firmware Update....\n", ident);
                            IDT_Device.debugPause = true;
                            setMessageText("Please Wait.....", ident);
                            break;
			            case RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE:
                            SetOutputText(" Entering Bootloader Mode....\n", ident);
				            break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_COMPLETE:
                            SetOutputText(" Multiple Firmware Update Sequence Complete\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_STARTING_NEXT:
                            SetOutputText(" Starting Next Firmware Update...\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_MULTI_FW_UPDATE_FAILED:
                            SetOutputText(" Multi Firmware Update process failed\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR:
                            SetOutputText("PID Mismatch in Manifest\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND:
                            SetOutputText("Script Not Found in Manifest\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS:
                            SetOutputText("Update From Archive In Process\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED:
                            SetOutputText("Update From Archive Started...\n", ident);
                            setMessageText("Update Starting...", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS:
                            SetOutputText("Update From Archive Completed Successfully\n", ident);
                            setMessageText("Update Complete. Please disconnect device.", ident);
                            // Only the two archive-complete outcomes write a log file, into the
                            // success or failure folder respectively.
                            saveLog(ident, true);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE:
                            SetOutputText("Update From Archive Completed With Failure\n", ident);
                            setMessageText("Update Complete. Please disconnect device.", ident);
                            saveLog(ident, false);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_COULD_NOT_RETRIEVE_DEVICE_INFO:
                            SetOutputText("Update From Archive Problem Retrieving Device Info\n", ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE:
                            if (data != null && data.Length > 0)
                            {
                                // Informational text from the update process arrives as ASCII
                                // bytes.
                                string infomsg = System.Text.Encoding.ASCII.GetString(data);
                                SetOutputText(infomsg + "\n", ident);
                            }
                            break;
                        // With two bytes, each byte is a value: {5, 20} shows "5 of 20". With four
                        // or more, each pair is a big-endian 16-bit value: {0x01, 0x2C, 0x03,
                        // 0xE8} gives 300 of 1000. A fifth byte names the firmware part through
                        // Common.FirmwareType. At least two bytes must be present.
                        case RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS:
                            int pos = (int)data[0];
                            int end = (int)data[1];

                            if (data.Length > 3)
                            {
                                pos = (data[0] << 8) + data[1];
                                end = (data[2] << 8) + data[3];
                            }
                            string utype = "";
                            if (data.Length > 4)
                            {
                                utype = Common.FirmwareType((FIRMWARE_TYPE)(int)data[4]);
                            }
                            setMessageText(utype + " :  " + pos + " of " + end, ident);
                            break;

                        default:
                            // The code is cast to ushort and printed in hex, so a value of 255
                            // prints as "0xFF", followed by the SDK's text for it.
                            SetOutputText(" Firmware Update Error Code: 0x" + string.Format("{0:X}", (ushort)transactionResultCode) + ": " + errorCode.getErrorString(transactionResultCode) + "\r\n", ident);
                            break;

                    }
                    break;
                // Each key-injection result is logged with the reader's serial number when the
                // connection is known. Every result except the start notice then re-queries the
                // server, which refreshes the key list and re-enables the button that executeRKI
                // disabled.
                case DeviceState.RKI:
                    switch (transactionResultCode)                    
                    {
                        case RETURN_CODE.RETURN_CODE_RKI_STARTING_RKI_UPDATE:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  Staring RKI Process.  Please Wait....\n", ident); }
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: Could not retrieve serial number\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: Could not retrieve certificates\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_KEY_DEVICE_GROUP:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: Could not retrieve key device group\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDI_FAILED:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: PEDI Failed\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_INVALID_RSA:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: Invalid RSA\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_FAILED:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: PEDK Failed\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDK_SET_KEYS_FAILED:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: PEDK Set Keys Failed\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_FAILED:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: PEDV Failed\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_PEDV_VERIFY_KEYS_FAILED:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: PEDV Verify Keys Failed\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Update Finished: Success\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_COMPLETED_RKI_UPDATE_SUCCESS_MORE_KEYS_AVAILABLE:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Update Finished:  More Keys Availble\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_ENDING_SECURE_TASK:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: Could not end secure task mode\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_UNKNOWN_FAILURE:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  RKI Error: Unknown Failure\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_REQUEST:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  Failed on device key request, symmetric RKI.\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_RECEIVE_KEY:
                            if (comm != null) { SetOutputText(comm.serialNumber + ": Failed to get keys from the server, symmetric RKI.\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_DEVICE_KEY_SET:
                            if (comm != null) { SetOutputText(comm.serialNumber + ":  Failed on device to set key, symmetric RKI.\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_ERROR_FAILED_SERVER_VALIDATE_KEY:
                            if (comm != null) { SetOutputText(comm.serialNumber + ": Failed to validate key with server, symmetric RKI.\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        case RETURN_CODE.RETURN_CODE_RKI_FAILURE:
                            if (comm != null) { SetOutputText(comm.serialNumber + ": FW Failure.\n", ident); }

                            refreshRKIServer(ident);
                            break;
                        default:
                            break;
                    }
                    // Any payload sent with a key-injection event is appended as UTF-8 text after
                    // the ident.
                    if (data != null && data.Length > 0)
                    {
                        SetOutputText(ident + System.Text.Encoding.UTF8.GetString(data) + "\n", ident);
                    }
                    break;
                case DeviceState.ViVOconfig:
                    // The configuration report text is logged before vcComplete announces the
                    // outcome.
                    string str = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                    SetOutputText(str, ident);
                    vcComplete(transactionResultCode, ident);
                    break;
                case DeviceState.SocketEstablished:
                    SetOutputText(" Socket connection established to: " + ident + " \r\n", "app");
                    break;
                case DeviceState.SocketFailed:
                    SetOutputText(" Socket connection failed to: " + ident + " \r\n", "app");
                    if (data != null)
                    {
                        var sdata = System.Text.Encoding.ASCII.GetString(data);
                        SetOutputText(sdata + " \r\n", ident);
                    }
                    break;
                    
                default:
                    break;
            }

        }

        /// <summary>
        /// Turns the six write and verify outcomes into a status line and a modal message box, and
        /// clears the connection's verifyWarning flag. Any other code changes nothing. The box
        /// blocks the UI thread, and through Invoke the SDK thread too, until it is closed.
        /// </summary>
        private void vcComplete(RETURN_CODE verify, string ident)
        {
            MilaRexComm comm = Profile.getComm(ident);

            if (verify == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_VERIFY_SUCCESS)
            {
                setMessageText("ViVOconfig Process Complete", ident);
                MessageBox.Show("Verification process completed successfully. No differences found.", "Verify Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                comm.verifyWarning = false;
            }
            if (verify == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_VERIFY_SUCCESS_WITH_WARNING)
            {
                setMessageText("ViVOconfig Process Complete", ident);
                MessageBox.Show("Verification process completed with warnings. Please evaluate the log.", "Verify with Errors", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                comm.verifyWarning = false;
            }
            if (verify == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_VERIFY_FAILED)
            {
                setMessageText("ViVOconfig Process Complete", ident);
                MessageBox.Show("Verification process FAILED. Please evaluate the log.", "Verify Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                comm.verifyWarning = false;
            }
            if (verify == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS)
            {
                setMessageText("ViVOconfig Process Complete", ident);
                MessageBox.Show("Write process completed successfully.", "Write Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                comm.verifyWarning = false;
            }
            if (verify == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING)
            {
                setMessageText("ViVOconfig Process Complete", ident);
                MessageBox.Show("Write process completed with warnings. Please evaluate the log.", "Write with Errors", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                comm.verifyWarning = false;
            }
            if (verify == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_FAILED)
            {
                setMessageText("ViVOconfig Process Complete", ident);
                MessageBox.Show("Write process FAILED. Please evaluate the log.", "Write Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                comm.verifyWarning = false;
            }

        }

        /// <summary>
        /// Finds one control on the ident's tab by the digit its Tag starts with and its exact
        /// runtime type: 0 status TextBox, 1 output TextBox, 3 update Button, 4 file or key
        /// ComboBox. Other type values return null. It goes through getTab, so an unknown ident
        /// gets a new tab; empty idents and "app" return null.
        /// </summary>
        private object getTabObject(string ident, int type)
        {
            TabPage tp = getTab(ident);
            if (tp == null)
            {
                return null;
            }

            foreach (Control c in tp.Controls)
            {
                string tag = (string)c.Tag;
                if (tag != null && tag.Length > 0)
                {
                    if (type == 0 && tag.StartsWith("0") && c.GetType() == typeof(TextBox)) //status message
                    {
                        return (TextBox)c;
                    }
                    if (type == 1 && tag.StartsWith("1") && c.GetType() == typeof(TextBox)) //output screen
                    {
                        return (TextBox)c;
                    }
                    if (type == 3 && tag.StartsWith("3") && c.GetType() == typeof(Button)) //update button
                    {
                        return (Button)c;
                    }
                    if (type == 4 && tag.StartsWith("4") && c.GetType() == typeof(ComboBox)) //firmware files
                    {
                        return (ComboBox)c;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Drops the ident's log text and tab. If that leaves no tab at all, a fresh "No Device"
        /// placeholder is built. Tracing the placeholder: getTab("No Device") first calls
        /// removeTab("No Device"), which finds nothing, and then clones the template under that
        /// caption.
        /// </summary>
        private void removeTab(string ident)
        {
            if (logDictionary.ContainsKey(ident))
            {
                logDictionary.Remove(ident);
            }

            foreach (TabPage tp in Devices.TabPages)
            {
                if (tp.Text.Equals(ident))
                {
                    // Returning right after Remove keeps the foreach from going on over a changed
                    // collection, which would throw InvalidOperationException.
                    Devices.TabPages.Remove(tp);
                    if (Devices.TabPages.Count == 0 && !ident.Equals("No Device"))
                    {
                        getTab("No Device");
                    }
                    return;
                }
            }
        }


        /// <summary>
        /// True only for names in properties, compared exactly and case-sensitively; null or empty
        /// names give false.
        /// </summary>
        private bool copySource(string name)
        {
            if (name == null || name.Length == 0)
            {
                return false;
            }



            foreach (string s in properties)
            {
                if (name.Equals(s))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the tab whose Text equals ident, or builds one by cloning the template tab and
        /// its four controls. Every real lookup first removes the "No Device" placeholder, so the
        /// placeholder disappears as soon as any device tab is asked for.
        /// </summary>
        private TabPage getTab(string ident)
        {
            lock (tabLock)
            {
                // Empty idents and "app" never get a tab, which is why output sent to "app" is
                // dropped.
                if (ident == null || ident.Length == 0)
                {
                    return null;
                }
                if (ident.Equals("app"))
                {
                    return null;
                }

                this.removeTab("No Device");

                foreach (TabPage tp in Devices.TabPages)
                {
                    if (tp.Text.Equals(ident))
                    {
                        return tp;

                    }
                }

                //not found....create a new one from the default tab page and set the ident to the name.
                TabPage d = new TabPage();


                //set the properties of the new tab page
                foreach (var prop in defaultTabPage.GetType().GetProperties())
                {
                    if (copySource(prop.Name))
                    {
                        var value = prop.GetValue(defaultTabPage, null);
                        prop.SetValue(d, value, null);
                    }

                }
                // The caption is the ident, and it is the key every later lookup compares against.
                d.Text = ident;


                Button b = new Button();
                d.Controls.Add(b);
                TextBox t = new TextBox();
                d.Controls.Add(t);
                TextBox o = new TextBox();
                d.Controls.Add(o);
                ComboBox f = new ComboBox();
                d.Controls.Add(f);

                //adjust update button
                try
                {
                    // A property setter that throws ends this copy loop early and leaves the
                    // remaining properties at their defaults; the catch keeps the tab usable.
                    foreach (var prop in ClearLogsButton.GetType().GetProperties())
                    {
                        if (copySource(prop.Name))
                        {
                            var value = prop.GetValue(ClearLogsButton, null);
                            prop.SetValue(b, value, null);

                        }
                    }
                }
                catch
                {
                }


                // The digit 3 marks the update button, and the rest is the ident that the click
                // handlers recover with Substring(1). Tag "3DEV1" yields "DEV1".
                b.Tag = "3" + ident;
                // Every cloned button shares the template's handler, which dispatches on the
                // current mode.
                b.Click += new System.EventHandler(this.btnClearLogs_Click_1);
                // Stays disabled until a file or key list has been loaded for this reader.
                b.Enabled = false;

                //adjust label for status
                try
                {
                    foreach (var prop in messagebox.GetType().GetProperties())
                    {
                        if (copySource(prop.Name))
                        {
                            var value = prop.GetValue(messagebox, null);
                            prop.SetValue(t, value, null);
                        }
                    }
                }
                catch
                {
                }


                t.Text = "";
                // The digit 0 marks the status line. Text is cleared because the template's text
                // is a placeholder message.
                t.Tag = "0" + ident;
                t.ReadOnly = true;




                //adjust firmware files
                try
                {
                    foreach (var prop in fwBox.GetType().GetProperties())
                    {
                        if (copySource(prop.Name))
                        {
                            var value = prop.GetValue(fwBox, null);
                            prop.SetValue(f, value, null);
                        }
                    }
                }
                catch
                {
                }

                // DataSource is not in the copy list, but it is cleared here too, so the new
                // selector starts empty until populateList, RKIKeyInfo or the configuration branch
                // binds a list.
                f.DataSource = null;
                f.Text = "";
                f.Tag = "4" + ident;


                //adjust output text
                try
                {
                    foreach (var prop in tbOutput.GetType().GetProperties())
                    {
                        if (copySource(prop.Name))
                        {
                            var value = prop.GetValue(tbOutput, null);
                            prop.SetValue(o, value, null);
                        }
                    }
                }
                catch
                {
                }

                o.Text = "";
                o.Tag = "1" + ident;

                // Adding to Devices.Controls adds the page as a new tab.
                Devices.Controls.Add(d);
                // Docking is applied in reverse z-order. After these calls the front-to-back order
                // is o, f, t, b, so the button takes the bottom edge, the status line the top, the
                // selector goes under it, and the Fill output box gets the space left.
                b.BringToFront();
                t.BringToFront();
                f.BringToFront();
                o.BringToFront();
                return d;
            }
        }

        /// <summary>
        /// Unlike the Button overload, this also makes the button visible again, undoing the hiding
        /// done by executeFW and executeVC. Invoke failures are not caught here.
        /// </summary>
        private void enableButton(string ident)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { enableButton(ident); }));
                return;
            }

            Button b = (Button)getTabObject(ident, 3);
            if (b != null)
            {
                b.Visible = true;
                b.Enabled = true;
            }

        }

        /// <summary>
        /// Disables the ident's button on the UI thread, so no second request can start while one
        /// is running.
        /// </summary>
        private void disableButton(string ident)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { disableButton(ident); }));
                return;
            }

            Button b = (Button)getTabObject(ident, 3);
            if (b != null)
            {
                b.Enabled = false;
            }

        }
        /// <summary>
        /// Starts a firmware update from the package named in the tab's selector, or from filen
        /// when given. An unknown or missing name returns silently. The whole archive is read into
        /// memory and handed to the SDK. Progress and the result come back through the
        /// DEVICE_FIRMWARE_UPDATE events of MessageCallBack.
        /// </summary>
        private void executeFW(Button sender, string ident = "", string filen = "")
        {
            if (multiLoad)
            {
                multiCounter++;
            }

            // A button Tag is "3" plus the ident, so dropping the first character gives the ident.
            if (ident.Length == 0)
            {
                ident = sender.Tag.ToString().Substring(1);
            }

            if (filen.Length == 0)
            {
                filen = ((ComboBox)getTabObject(ident, 4)).Text;
            }

            if (dict == null || filen == null)
            {
                return;
            }

            if (!dict.ContainsKey(filen))
            {
                return;
            }

            string fn = dict[filen];
            RETURN_CODE ret = RETURN_CODE.RETURN_CODE_DO_SUCCESS;


            byte[] file = null;
            try
            {
                // A read failure is reported on the tab and the update is not started.
                file = File.ReadAllBytes(dict[filen]);
            }
            catch
            {
                SetOutputText("Error loading file", ident);
                return;
            }

            if (file == null)
            {
                SetOutputText("Error loading file", ident);
                return;
            }

            // The final argument passes the Bypass Version Checking menu state as it is at the
            // moment of the click.
            ret = IDT_Device.SharedController.device_updateFirmwareFromZip(file, ident, false, false, null, this.bypassVersionChecking.Checked);

            // DEVICE_SUCCESS here means the update was accepted and started; the final outcome
            // arrives later through the callback.
            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                setMessageText("Firmware Update In Progress", ident);
            }
            else
            {
                setMessageText("Firmware Update Failed", ident);

                SetOutputText(" Firmware Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)ret) + ": " + errorCode.getErrorString(ret) + "\r\n", ident);
            }

            // The button is hidden after any attempt, success or not. In firmware mode nothing
            // shown here makes it visible again, so another attempt needs the tab rebuilt by a
            // disconnect and reconnect.
            if (sender != null)
            {
                sender.Visible = false;
            }
        }

        /// <summary>
        /// Writes the selected configuration file with write-then-verify. The results come back as
        /// DEVICE_VERIFY_CONFIGURATION events, which vcComplete turns into a message box. A missing
        /// selector or an unknown name returns silently.
        /// </summary>
        private void executeVC(Button sender)
        {
            string ident = sender.Tag.ToString().Substring(1);
            ComboBox cb = (ComboBox)getTabObject(ident, 4);
            if (ViVOConfigFiles == null || cb == null || cb.Text == null)
            {
                return;
            }

            if (!ViVOConfigFiles.ContainsKey(cb.Text))
            {
                return;
            }

            string fn = ViVOConfigFiles[cb.Text];
            RETURN_CODE ret = IDT_Device.SharedController.device_sendConfiguration(fn, VC_OPERATION_TYPE.VC_OPERATION_TYPE_WRITE, false, ident);

            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                setMessageText("ViVOconfig Update In Progress", ident);
            }
            else
            {
                setMessageText("ViVOconfig Update Failed", ident);
                SetOutputText(" ViVOconfig Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)ret) + ": " + errorCode.getErrorString(ret) + "\r\n", ident);
            }

            sender.Visible = false;
        }

        /// <summary>
        /// Turns the selected label back into a key request. The fixed key-less entries map to the
        /// initial key types, labels starting with Demo or Production are stripped and looked up in
        /// rkiDict, and anything else returns. The button is disabled afterwards and comes back
        /// when a result event triggers refreshRKIServer.
        /// </summary>
        private void executeRKI(Button sender)
        {
            string ident = sender.Tag.ToString().Substring(1);
            ComboBox cb = (ComboBox)getTabObject(ident, 4);
            string keyname = null;

            if (rkiDict == null || cb == null || cb.Text == null)
            {
                return;
            }
            RKI_KEY_TYPE keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_NONE;
            if (cb.Text.Equals("Attempt PKI Demo Key Request Without Key ID"))
            {
                keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_PKI_DEMO;
            }
            else if (cb.Text.Equals("Attempt PKI Production Key Request Without Key ID"))
            {
                keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_PKI_PROD;
            }
            else if (cb.Text.Equals("Attempt Sym-A Demo Key Request Without Key ID"))
            {
                keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_REV_A_DEMO;
            }
            else if (cb.Text.Equals("Attempt Sym-A Production Key Request Without Key ID"))
            {
                keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_REV_A_PROD;
            }
            else if (cb.Text.Equals("Attempt Sym-B Demo Key Request Without Key ID"))
            {
                keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_REV_B_DEMO;
            }
            else if (cb.Text.Equals("Attempt Sym-B Production Key Request Without Key ID"))
            {
                keyType = RKI_KEY_TYPE.RKI_KEY_TYPE_REV_B_PROD;
            }

            else if (cb.Text.StartsWith("Demo") || cb.Text.StartsWith("Production"))
            {
                // Strips the label prefixes RKIKeyInfo adds. Example: "Demo Key: K7" becomes "K7",
                // which is then looked up in the ident's rkiDict entry.
                keyname = cb.Text.Replace("Demo-M Key: ", "");
                keyname = keyname.Replace("Production-M Key: ", "");
                keyname = keyname.Replace("Demo-M: ", "");
                keyname = keyname.Replace("Production-M: ", "");
                keyname = keyname.Replace("Demo Key: ", "");
                keyname = keyname.Replace("Production Key: ", "");
                keyname = keyname.Replace("Demo: ", "");
                keyname = keyname.Replace("Production: ", "");
                if (rkiDict.ContainsKey(ident))
                {
                    Dictionary<string, RKI_KEY_TYPE> d = rkiDict[ident];
                    if (d.ContainsKey(keyname))
                    {
                        keyType = d[keyname];
                    }
                }
            }
            else
            {

                return;
            }

            // A name not found in rkiDict leaves KEY_NONE, and the request is dropped without a
            // message.
            if (keyType == RKI_KEY_TYPE.RKI_KEY_TYPE_NONE)
            {
                return;
            }

            // Single-key mode sends only the key type; multi-key mode also sends the chosen key
            // name.
            if (mode == 1) //normal rki, not multi
            {
                keyname = null;
            }
            RETURN_CODE ret = IDT_Device.SharedController.device_RemoteKeyInjection(keyType, keyname, ident);
            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                setMessageText("RKI Update In Progress", ident);
            }
            else
            {
                setMessageText("RKI Update Failed", ident);
                SetOutputText(" RKI Update Failed Error Code: 0x" + string.Format("{0:X}", (ushort)ret) + ": " + errorCode.getErrorString(ret) + "\r\n", ident);
            }
            disableButton(ident);
        }

        /// <summary>
        /// Shared by the template button and every cloned tab button; the mode decides which
        /// operation runs, and a mode outside 0 to 3 does nothing.
        /// </summary>
        private void btnClearLogs_Click_1(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            switch (mode)
            {
                case 0:
                    executeFW(b);
                    break;
                case 1:
                case 2:
                    executeRKI(b);
                    break;
                case 3:
                    executeVC(b);
                    break;
                default:

                    break;
            }
        }

        private string getIdentValue()
        {
            // The SDK's current ident; menu actions use it as the tab for their messages.
            return IDT_Device.currentIdent();
        }

        /// <summary>
        /// Selecting a list entry selects that device's tab and creates it through getTab if
        /// needed.
        /// </summary>
        private void connectedDevicesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            string sel = (string)connectedDevicesList.SelectedItem;
            Devices.SelectedTab = getTab(sel);
        }

        private void UniversalSDKDemo_FormClosed(object sender, FormClosedEventArgs e)
        {
            formIsClosing = true;
        }

        private delegate void SetTextCallback(string text, string ident);
        private delegate void SetTextCallbackWithTextAlign(string text, string ident, bool withAlign = false);
        /// <summary>
        /// Appends text directly to the ident's output box, falling back to IDT_Device._path when
        /// no ident is given; null or empty text clears the box. The text is not kept in
        /// logDictionary, so it is lost when a tab change reloads the box from the log, and saveLog
        /// never writes it.
        /// </summary>
        private void tbOutputAppendText(string text, string ident)
        {
            if (tbOutput.InvokeRequired)
            {
                try
                {
                    SetTextCallback d = tbOutputAppendText;
                    this.Invoke(d, new object[] { text, ident });
                }
                catch
                {
                    // Invoke failed, possibly due to closing form.

                }
            }
            else
            {
                if (ident == null || ident.Length == 0)
                {
                    ident = IDT_Device._path;
                }

                TextBox tb = (TextBox)getTabObject(ident, 1);
                if (tb == null)
                {
                    return;
                }

                if (text == null || text.Length == 0)
                {
                    tb.Text = "";
                    return;
                }

                try
                {
                    tb.AppendText(text);
                }
                catch (Exception)
                {
                }
            }
            text = "";
        }

        /// <summary>
        /// Replaces the ident's status line. "app" is ignored, an empty ident falls back to
        /// IDT_Device._path, and empty text clears the line. Invoke failures are swallowed.
        /// </summary>
        private void setMessageText(string text, string ident = "")
        {
            if (tbOutput.InvokeRequired)
            {
                try
                {
                    SetTextCallback d = setMessageText;
                    this.Invoke(d, new object[] { text, ident });
                }
                catch
                {

                    // Invoke failed, possibly due to closing form.

                }
            }
            else
            {
                if (ident == null || ident.Length == 0)
                {
                    ident = IDT_Device._path;
                }

                TextBox tb = null;

                if (ident.Equals("app"))
                {
                    return;
                }
                else
                {
                    tb = (TextBox)getTabObject(ident, 0);
                }

                if (tb == null)
                {
                    return;
                }

                if (text == null || text.Length == 0)
                {
                    tb.Text = "";
                    return;
                }

                try
                {
                    TextBox m = new TextBox();
                    m.Text = text;
                    tb.Text = m.Text;
                    tb.TabStop = false;
                }
                catch (Exception)
                {
                }
            }
            text = "";
        }

        /// <summary>
        /// Adds one line to the ident's log and rewrites the output box from it, so the box always
        /// equals the logDictionary entry. The default ident "app" makes the call a no-op. Null
        /// text resets both the log and the box.
        /// </summary>
        private void SetOutputText(string text, string ident = "app")
        {
            if (tbOutput.InvokeRequired)
            {
                try
                {
                    SetTextCallback d = SetOutputText;
                    this.Invoke(d, new object[] { text, ident });
                }
                catch
                {

                    // Invoke failed, possibly due to closing form.

                }
            }
            else
            {
                if (ident == null || ident.Length == 0)
                {
                    ident = IDT_Device._path;
                }

                TextBox tb = null;

                if (ident.Equals("app"))
                {
                    return;
                }
                else
                {
                    tb = (TextBox)getTabObject(ident, 1);
                }

                if (tb == null)
                {
                    return;
                }

                if (!logDictionary.ContainsKey(ident))
                {
                    logDictionary.Add(ident, "");
                }

                if (text == null)
                {
                    if (logDictionary.ContainsKey(ident))
                    {
                        logDictionary.Remove(ident);
                    }
                    logDictionary.Add(ident, "");
                    tb.Text = logDictionary[ident];
                    return;
                }


                try
                {
                    // Trailing CR and LF are trimmed and exactly one CRLF is added. "Done\n"
                    // becomes "Done\r\n", while "\n" alone adds nothing but still rewrites the
                    // box.
                    text = text.TrimEnd('\r', '\n');
                    string t = logDictionary[ident];
                    if (text.Length > 0)
                    {
                        t += (text + "\r\n");
                    }
                    logDictionary.Remove(ident);
                    logDictionary.Add(ident, t);
                    tb.Text = logDictionary[ident];
                }
                catch (Exception)
                {
                }
            }
            text = "";
        }

        delegate void SetTitleTextCallback(string text);
        /// <summary>
        /// Sets the window title, marshalling to the UI thread when needed; setMode may run on the
        /// solo-start worker task.
        /// </summary>
        private void SetTitleText(string text)
        {
            if (this.InvokeRequired)
            {
                SetTitleTextCallback d = SetTitleText;
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.Text = text;
            }
        }
        
        /// <summary>
        /// Asks the SDK to discover attached devices again; new devices report in through
        /// MessageCallBack.
        /// </summary>
        private void rescanForDevicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Profile.discoverDevice();
        }

        /// <summary>
        /// Lists the numbers of COM ports not already used by a listed device. A port counts as
        /// used when some list entry ends with its name, so "COM3" is skipped if an entry ends in
        /// "COM3". Names whose suffix is not a number throw in Convert and are skipped, and port 0
        /// is never returned.
        /// </summary>
        private List<int> getavailablePorts()
        {
            List<int> ports = new List<int>();
            string[] portNames = SerialPort.GetPortNames();
            if (portNames != null && portNames.Length > 0)
            {
                foreach (string p in portNames)
                {
                    // Mono on Linux names port N /dev/ttyS<N>, the path the SDK opens for COM N
                    string number = p == null ? null : p.StartsWith("COM") ? p.Substring(3) : p.StartsWith("/dev/ttyS") ? p.Substring(9) : null;
                    if (number != null)
                    {
                        int val = 0;
                        try
                        {
                            val = Convert.ToInt32(number);
                            if (connectedDevicesList.Items.Count > 0)
                            {
                                foreach (object j in connectedDevicesList.Items)
                                {
                                    if (((string)j).EndsWith(p))
                                        val = 0;
                                }
                            }

                            if (val > 0)
                            {
                                ports.Add(val);
                            }
                        }
                        catch
                        {
                            //Thrown if the port can not be converted to an int.
                        }
                    }
                }
            }
            return ports;
        }

        /// <summary>
        /// Every serial device-model menu item shares this handler; the device type comes from the
        /// clicked item's text. One free port is used directly. With several, the user types a
        /// number, and any positive number is accepted even if it was not listed. With ports 3 and
        /// 5, typing "5" picks 5, while "abc" or "0" keeps 3.
        /// </summary>
        private void bTMagToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<int> ports = getavailablePorts();
            if (ports == null || (ports != null && ports.Count == 0))
            {
                MessageBox.Show("No available COM ports to open", "No COM Ports", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            IDT_DEVICE_Types t = Profile.deviceTypeFromName(((ToolStripMenuItem)sender).Text.Trim());
            int choice = ports[0];
            if (ports.Count > 1)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Please choose from the following COM ports:");
                foreach (int i in ports)
                {
                    sb.Append(i.ToString() + "   ");
                }
                sb.AppendLine("");

                String p = Interaction.InputBox(sb.ToString(), "Data", ports[0].ToString());
                int convert = 0;
                try
                {
                    convert = Convert.ToInt32(p);
                }
                catch
                {
                    //skip
                }

                if (convert > 0)
                {
                    choice = convert;
                }
            }

            bool multiple = false;
            if (baud == 0)
            {
                multiple = IDT_Device.useSerialPort(t, choice, 0, "");
            }
            else
            {
                multiple = IDT_Device.useSerialPort(t, choice, this.baud, "");
            }

            // A false result means no device answered on that port, and the device type is not
            // set.
            if (!multiple)
            {
                tbOutputAppendText("Failed to locate device on specified COM port", getIdentValue());
                return;
            }
            // On success the SDK is told to use this device type over serial with the standard
            // protocol.
            IDT_Device.setDeviceType(t, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "", -1);

        }

        private void connectUsingTLS12ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            connectIP(true);
        }
        private void connectWithoutTLS12ToolStripMenuItem_Click(object sender, EventArgs e)
        {
           connectIP(false);
        }
        /// <summary>
        /// Prompts for an address, defaulting to the last successful one, and opens a socket as a
        /// NEO2-type device using the IDG protocol, with or without TLS. Cancelling the VB InputBox
        /// returns an empty string, which is reported the same way as no entry. Only a successful
        /// connect updates _lastIP and the device list.
        /// </summary>
        private void connectIP(bool useTLS)
        {
            string ident = getIdentValue();
            string ip = Interaction.InputBox("What IP Address Is The VP6800 Located At?", "IP Address", _lastIP);
            if (ip.Length == 0)
            {
                tbOutputAppendText("No IP Address specified.  \r\n", ident);
                return;
            }
            if (!IDT_Device.SharedController.ip_connectToSocket(ip, useTLS, 1, IDT_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG))
            {
                tbOutputAppendText("Attempted connection to \"" + ip + "\" failed.  \r\n", ident);
                return;
            }

            _lastIP = ip;
            refreshDevices();
        }

        /// <summary>
        /// Closes the selected device. The tab is not removed here; removeTab runs only from the
        /// DEVICE_DISCONNECTED case of MessageCallBack.
        /// </summary>
        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (connectedDevicesList.SelectedItem != null)
            {
                Profile.closeDevice((string)connectedDevicesList.SelectedItem);
                refreshDevices();
            }
            else
            {
                MessageBox.Show("No device selected that can be disconnected.", "No Device", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Makes the rate items behave like radio buttons: all are unchecked, then the clicked one
        /// is checked. "bDefault" sets baud to 0, meaning device default; any other item's text is
        /// parsed, so "19200" sets 19200. The value applies to the next serial connect only.
        /// </summary>
        private void bDefault_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem clk = (ToolStripMenuItem)sender;
            bDefault.Checked = false;
            b2400.Checked = false;
            b4800.Checked = false;
            b9600.Checked = false;
            b19200.Checked = false;
            b38400.Checked = false;
            b57600.Checked = false;
            b115200.Checked = false;
            clk.Checked = true;
            if (clk.Name.Equals("bDefault"))
            {
                baud = 0;
            }
            else
            {
                baud = Convert.ToInt32(clk.Text);
            }
        }

        /// <summary>
        /// Asks for the address of the device to put into standby, defaulting to currentIPAddress
        /// or a fixed fallback, and reports the SDK result on the current device's tab.
        /// </summary>
        private void standbyModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string ident = getIdentValue();
            string ip = currentIPAddress;
            if (currentIPAddress == null || currentIPAddress.Length == 0)
            {
                ip = "10.12.32.98";
            }
            string ip2 = Interaction.InputBox("What IP Address Is NEO 2 Device To Put Into Standby Located At?", "Close IP Address", ip);
            if (ip2.Length == 0)
            {
                tbOutputAppendText("No IP Address specified.  \r\n", ident);
                return;
            }
            RETURN_CODE ret = IDT_Device.SharedController.device_enterStandbyMode(ip2);
            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutputAppendText("Standby Mode Successful\r\n", ident);
            }
            else
            {
                tbOutputAppendText("Standby Mode Error Code: 0x" + string.Format("{0:X}", (ushort)ret) + ": " + errorCode.getErrorString(ret) + "\r\n", ident);
            }
        }

        /// <summary>
        /// Wakes by IP address with an empty MAC; an empty entry, including Cancel, is reported as
        /// invalid.
        /// </summary>
        private void wakeAllDevicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string ident = getIdentValue();
            string ip = Interaction.InputBox("What IP Address To Wake?", "IP Address", "10.12.34.42", -1, -1);
            if (ip.Length == 0)
            {
                tbOutputAppendText("Invalid IP address.  \r\n", ident);
                return;
            }

            RETURN_CODE ret = IDT_Device.device_wakeDevice("", ip);

            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutputAppendText("Wake Executed Successful\r\n", ident);
            }
            else
            {
                tbOutputAppendText("Wake  Error Code: 0x" + string.Format("{0:X}", (ushort)ret) + ": " + errorCode.getErrorString(ret) + "\r\n", ident);
            }
        }

        /// <summary>
        /// Wakes by MAC with an empty IP. Only the length is checked, so the entry must be exactly
        /// 12 characters but is not tested for hex digits.
        /// </summary>
        private void wakeDeviceByMACToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string ident = getIdentValue();
            string mac = Interaction.InputBox("What MAC Address To Wake?", "MAC Address", "782079001028", -1, -1);
            if (mac.Length != 12)
            {
                tbOutputAppendText("Invalid MAC address.  \r\n", ident);
                return;
            }

            RETURN_CODE ret = IDT_Device.device_wakeDevice(mac, "");

            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tbOutputAppendText("Wake Executed Successful\r\n", ident);
            }
            else
            {
                tbOutputAppendText("Wake  Error Code: 0x" + string.Format("{0:X}", (ushort)ret) + ": " + errorCode.getErrorString(ret) + "\r\n", ident);
            }
        }

        /// <summary>
        /// Closes every device before hiding, so the parent menu starts with no open connections.
        /// Depends on _parent, which is set only outside solo mode, where this item is visible.
        /// </summary>
        private void exitToMainMenuToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Profile.closeAllDevices();
            this.Hide();
            _parent.Show();
        }

        private void FW_Utility_Activated(object sender, EventArgs e)
        {

        }

        private void FW_Utility_Enter(object sender, EventArgs e)
        {

        }

        private void FW_Utility_VisibleChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reloads the newly selected tab's output box from its log and syncs the device list to
        /// the same ident. The two selection handlers call each other, but the loop stops because
        /// each control is then already at the target selection and raises no further change.
        /// </summary>
        private void Devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabPage tp = Devices.SelectedTab;
            if (tp != null)
            {
                string t = tp.Text;

                if (logDictionary.ContainsKey(t))
                {
                    ((TextBox)getTabObject(t, 1)).Text = logDictionary[t];
                }

                if (connectedDevicesList.Items.Contains(t))
                {
                    connectedDevicesList.SelectedItem = t;
                }
            }
        }

        private void fwBox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void messagebox_TextChanged(object sender, EventArgs e)
        {

        }

        private void remove(string ident)
        {

        }

        /// <summary>
        /// Calls Show on every page whose caption equals ident; it does not change
        /// Devices.SelectedTab.
        /// </summary>
        private void ShowTab(string ident)
        {
            foreach (TabPage tp in Devices.TabPages)
            {
                if (tp.Text.Equals(ident))
                {
                    tp.Show();
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.removeTab("No Device");
           
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Devices.TabPages.Add(defaultTabPage);
        }

        private void FW_Utility_Load(object sender, EventArgs e)
        {

        }

        private void autoLoadOn_Click(object sender, EventArgs e)
        {

        }

        private void Devices_DrawItem(object sender, DrawItemEventArgs e)
        {

        }

        /// <summary>
        /// Flips the menu check and confirms the new state. saveLog reads this check only when an
        /// archive update finishes, so toggling it mid-update still decides whether that update is
        /// logged.
        /// </summary>
        private void enableLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            enableLog.Checked = !enableLog.Checked;
            if (enableLog.Checked)
            {
                MessageBox.Show("Log has been enabled. Log files will save to the program folder", "Log Enabled", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Log has been disabled. Log files will not save to the program folder", "Log Disabled", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Flips the menu check; executeFW reads it each time an update starts.
        /// </summary>
        private void bypassVersionChecking_Click(object sender, EventArgs e)
        {
            bypassVersionChecking.Checked = !bypassVersionChecking.Checked;
        }
    }
}
