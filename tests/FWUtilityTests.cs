using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FWUtility;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 002 FWUtility as its user runs it, in this process under X (xvfb-run gives DISPLAY): the menu
    /// form's mode button opens FW_Utility, the USB stand-in reader gets its tab, and the tab's
    /// button and the menu items do their jobs through the form's own handlers.
    /// </summary>
    public class FWUtilityTests
    {
        /// <summary>
        /// The program on an STA thread with its message loop. A timer on that thread answers the
        /// dialogs as a user would: input boxes get the next of Answers, then every dialog gets OK;
        /// the captions seen are kept in Boxes.
        /// </summary>
        private sealed class FormRun : IDisposable
        {
            /// <summary>
            /// Assigned on the UI thread inside the Shown handler. It is read only after the
            /// constructor's wait on ready has returned, which orders the write before any read.
            /// </summary>
            public FW_Utility Utility;
            /// <summary>
            /// Captions are appended by the UI-thread timer and read by the test thread. Nothing
            /// removes duplicates, so a caption shown twice is listed twice.
            /// </summary>
            public readonly List<string> Boxes = new List<string>();
            /// <summary>
            /// Answers are used one per input box, in the order the dialogs appear. When the queue
            /// is empty, an input box is left as it is and still confirmed.
            /// </summary>
            public readonly Queue<string> Answers = new Queue<string>();
            private readonly Thread thread;
            /// <summary>
            /// Captured before the constructor overwrites it, so Dispose can put back the process's
            /// earlier value, null included.
            /// </summary>
            private readonly string oldUsb = Environment.GetEnvironmentVariable("GARDATIA_USB_SERIAL");

            public FormRun(string modeButton, string usbReader)
            {
                // Forms need an X display; checking here gives a clear message instead of an
                // exception from inside WinForms.
                Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "no X display: run the tests under xvfb-run -a");
                // Set before any form exists, so everything the forms start sees this reader
                // mapping. Tests that connect by IP or serial port pass an empty string.
                Environment.SetEnvironmentVariable("GARDATIA_USB_SERIAL", usbReader);
                var ready = new ManualResetEventSlim();
                thread = new Thread(() =>
                {
                    // All controls are created on this thread, because WinForms controls belong to
                    // the thread that made them.
                    var menu = new Form1();
                    // A Windows Forms timer ticks on the thread that runs the loop, including
                    // during a modal dialog's nested loop. AnswerDialogs can therefore touch any
                    // open form, and a blocking dialog waits at most about 100 ms.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) => AnswerDialogs();
                    timer.Start();
                    // Shown fires once the menu is visible and its loop is running, so clicking
                    // the mode button can open the utility form. The new form is then looked up in
                    // OpenForms.
                    menu.Shown += (s, e) =>
                    {
                        menu.Controls.OfType<Button>().First(b => b.Text == modeButton).PerformClick();
                        Utility = Application.OpenForms.OfType<FW_Utility>().First();
                        ready.Set();
                    };
                    Application.Run(menu);
                });
                // WinForms expects an STA thread. A background thread does not keep the test
                // process alive if the loop never ends.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                // Blocks until Utility has been assigned; 30 seconds allows for a slow first
                // start.
                Assert.True(ready.Wait(30000), "the form did not open");
            }

            private void AnswerDialogs()
            {
                // Snapshot with ToList, because clicking OK closes a form and changes OpenForms
                // during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Only visible forms other than the menu and the utility form count as
                    // dialogs.
                    if (f is Form1 || f is FW_Utility || !f.Visible)
                        continue;
                    lock (Boxes) Boxes.Add(f.Text);
                    // The input box is looked for only among the dialog's direct children. The OK
                    // button is looked for at any depth, and a dialog without one is closed
                    // instead.
                    TextBox input = f.Controls.OfType<TextBox>().FirstOrDefault();
                    if (input != null && Answers.Count > 0)
                        input.Text = Answers.Dequeue();
                    Button ok = All(f).OfType<Button>().FirstOrDefault(b => b.Text == "OK");
                    if (ok != null) ok.PerformClick(); else f.Close();
                }
            }

            /// <summary>
            /// Depth-first flattening: each child comes first, then all its descendants. For
            /// example, a panel holding a button yields the panel, then the button.
            /// </summary>
            private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

            /// <summary>
            /// Invoke runs the delegate on the UI thread and blocks until it returns, handing back
            /// its result. Controls must not be touched from the test thread.
            /// </summary>
            public T Do<T>(Func<T> f) => (T)Utility.Invoke(f);
            public void Do(Action f) => Utility.Invoke(f);

            /// <summary>
            /// Reads a field of the form by name through reflection, which also reaches private
            /// fields. A name that does not exist gives a null FieldInfo and a
            /// NullReferenceException.
            /// </summary>
            public T Field<T>(string name) => (T)typeof(FW_Utility).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Utility);

            /// <summary>Clicks a menu item of the form (by its field name), as the user does.</summary>
            public void ClickMenu(string item) => Do(() => Field<ToolStripMenuItem>(item).PerformClick());

            /// <summary>
            /// A tab is found by its caption, which the tests take from the connected-devices list.
            /// The result is null when no tab matches. Tab and TabButton do not marshal by
            /// themselves, so tests call them inside Do.
            /// </summary>
            public TabPage Tab(string ident) => Field<TabControl>("Devices").TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == ident);
            public Button TabButton(string ident) => Tab(ident)?.Controls.OfType<Button>().FirstOrDefault();
            /// <summary>
            /// The output box is the tab's text box whose Tag string begins with "1". A missing tab
            /// or box yields an empty string, so a polling Contains keeps waiting.
            /// </summary>
            public string Output(string ident) => Do(() => Tab(ident)?.Controls.OfType<TextBox>().FirstOrDefault(t => ((string)t.Tag).StartsWith("1"))?.Text ?? "");
            public string[] Devices() => Do(() => Field<ListBox>("connectedDevicesList").Items.Cast<string>().ToArray());

            /// <summary>
            /// Polls every 200 ms until the deadline, then checks once more. A condition that turns
            /// true during the last sleep still counts, and ms of 0 gives a single check.
            /// </summary>
            public bool Until(Func<bool> done, int ms)
            {
                for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(200))
                    if (done()) return true;
                return done();
            }

            /// <summary>Waits for the reader's tab with its button enabled; returns the reader's ident.</summary>
            public string ReaderTab(string tty)
            {
                string ident = null;
                // The lambda sets ident as a side effect, so after success it holds the matching
                // list entry. An entry whose tab button is missing or disabled keeps the loop
                // waiting.
                Assert.True(Until(() => (ident = Devices().FirstOrDefault(d => d.StartsWith(tty))) != null && Do(() => TabButton(ident)?.Enabled == true), 20000),
                    "no tab for " + tty + ": " + string.Join(",", Devices()));
                return ident;
            }

            /// <summary>Closes the form as the user does (window close), which closes every device.</summary>
            public void Dispose()
            {
                // Restored first, so the next test starts from the earlier value even if closing
                // fails.
                Environment.SetEnvironmentVariable("GARDATIA_USB_SERIAL", oldUsb);
                // The close runs on the UI thread like a user's window close. Any exception is
                // swallowed so disposal completes; Join then waits at most 10 seconds for the
                // thread.
                try { Utility.Invoke(new Action(() => Utility.Close())); } catch (Exception) { }
                thread.Join(10000);
            }
        }

        /// <summary>Files the test puts in the program folder (Application.StartupPath), removed afterwards with logs/.</summary>
        private sealed class ProgramFolder : IDisposable
        {
            /// <summary>
            /// Application.StartupPath is the folder of this process, which the program running in
            /// the same process also uses.
            /// </summary>
            public readonly string Dir = Application.StartupPath;
            private readonly List<string> made = new List<string>();

            public string Add(string name, byte[] content)
            {
                // Overwrites any file with that name. The path is recorded so Dispose removes it
                // even when the test fails.
                string path = Path.Combine(Dir, name);
                File.WriteAllBytes(path, content);
                made.Add(path);
                return path;
            }

            public void Dispose()
            {
                // Deletes only the files made here, plus the whole logs folder that the firmware
                // test reads.
                foreach (string f in made) File.Delete(f);
                if (Directory.Exists(Path.Combine(Dir, "logs"))) Directory.Delete(Path.Combine(Dir, "logs"), true);
            }
        }

        /// <summary>
        /// A firmware package: manifest + image in the layout the SDK sends (64-byte header with
        /// the block count and address, two 256-byte blocks, one 1 KB block, the last 256 bytes).
        /// Its script is skipped while the reader runs 1.01.000 or later, unless versions are bypassed.
        /// </summary>
        private static byte[] Package(string version, string config = null)
        {
            var header = new byte[64];
            header[16] = 1;
            header[20] = 0x40;
            // 256+256+1024+256 = 1792 bytes, beginning with the ASCII version text and
            // zero-padded. The firmware test expects the reader state to contain this text after
            // the run.
            var body = new byte[256 + 256 + 1024 + 256];
            byte[] text = Encoding.ASCII.GetBytes("VP3300 USB NEO v" + version);
            Array.Copy(text, body, text.Length);
            // The manifest asks for one script on fw.fm. When config is given, it also names a
            // configuration file that the archive does not contain.
            string manifest = "{\"TargetDevice\":\"VP3300\",\"RequiredPID\":[13616],\"StartScript\":\"Main\",\"CompleteSuccessMessage\":\"Reader updated\"," +
                "\"Scripts\":[{\"ScriptName\":\"Main\",\"ScriptType\":\"SCRIPT_TYPE_FIRMWARE_DOWNLOAD\",\"Type\":\"FIRMWARE_TYPE_K81\",\"Filename\":\"fw.fm\"," +
                "\"BypassWhenVersionGreaterOrEqualTo\":\"1.01.000\",\"ResultScripts\":[]}]" +
                (config == null ? "" : ",\"VivoDescription\":{\"fname\":\"" + config + "\"}") + "}";
            using (var ms = new MemoryStream())
            {
                // The archive is left open over ms and is disposed before ToArray, so the ZIP's
                // central directory is written into the returned bytes.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    using (var w = new StreamWriter(zip.CreateEntry("manifest.json").Open())) w.Write(manifest);
                    using (var s = zip.CreateEntry("fw.fm").Open()) { s.Write(header, 0, header.Length); s.Write(body, 0, body.Length); }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The version column is the firmware text the reader must report at the end: 1.02.000 when
        /// the package was installed, 1.01.090 when the script was skipped.
        /// </summary>
        [Theory]
        [InlineData(true, "1.02.000", null)]
        [InlineData(false, "1.01.090", null)] // the reader's version is at the package's BypassWhenVersionGreaterOrEqualTo: skipped
        [InlineData(false, "1.01.090", "missing.json")] // skipped, then the package's configuration file cannot be sent
        public void Firmware_TabButtonUpdatesTheReaderFromThePackage_OrSkipsIt_WithLog(bool bypass, string version, string config)
        {
            using (var reader = new StandIn())
            using (var folder = new ProgramFolder())
            {
                // The combo box on the reader's tab is expected to show this file name without
                // ".zip".
                folder.Add("VP3300_FW_1.02.000.zip", Package("1.02.000", config));
                // 13616 is also the RequiredPID listed in the manifest.
                using (var app = new FormRun("Firmware Update", reader.Tty + "=13616"))
                {
                    string ident = app.ReaderTab(reader.Tty);
                    Assert.Equal("VP3300_FW_1.02.000", app.Do(() => app.TabButton(ident).Parent.Controls.OfType<ComboBox>().First().Text));
                    // Both options are clicked before the update starts. Version bypass is set
                    // only in the first case.
                    if (bypass) app.ClickMenu("bypassVersionChecking");
                    app.ClickMenu("enableLog");
                    app.Do(() => app.TabButton(ident).PerformClick());
                    // The awaited text ends both the success and the failure messages; the checks
                    // below tell them apart.
                    Assert.True(app.Until(() => app.Output(ident).Contains("Update From Archive Completed"), 90000), app.Output(ident));
                    if (config != null)
                    {
                        Assert.Contains("Update From Archive Completed With Failure", app.Output(ident));
                        Assert.DoesNotContain("Update From Archive Completed Successfully", app.Output(ident));
                        // The configuration-failure case ends here, without the firmware-state and
                        // log-file checks.
                        return;
                    }
                    Assert.Contains("Update From Archive Completed Successfully", app.Output(ident));
                    Assert.Contains("Log Enabled", app.Boxes);
                }
                // Checked after the using block, when the form has already been closed. Single
                // also asserts that exactly one log file was written.
                Assert.Contains("fw=VP3300 USB NEO v" + version, reader.State);
                string log = Directory.GetFiles(Path.Combine(folder.Dir, "logs", "success")).Single();
                Assert.Contains("Update From Archive Completed Successfully", File.ReadAllText(log));
            }
        }

        [Fact]
        public void RkiSingleKey_TheChosenDemoKeyOfASymmetricReaderIsInjected()
        {
            string oldUrl = Environment.GetEnvironmentVariable("GARDATIA_RKI_URL");
            // Points the program at the local stub server started below on the same port 47662.
            // The finally block restores the earlier value.
            Environment.SetEnvironmentVariable("GARDATIA_RKI_URL", "http://127.0.0.1:47662/rki");
            using (var reader = new StandIn("-nocert"))
            using (var server = Run.Start(Run.Exe("stubs/RkiServer", "RkiServer.exe"), "-port:47662"))
            using (var app = new FormRun("RKI Single Key", reader.Tty + "=13616"))
            {
                try
                {
                    string ident = app.ReaderTab(reader.Tty);
                    ComboBox keys = app.Do(() => app.Tab(ident).Controls.OfType<ComboBox>().First());
                    string label = null;
                    // Items can appear after the tab does, so the test polls for the first one
                    // starting with "Demo: " and keeps its text.
                    Assert.True(app.Until(() => (label = app.Do(() => keys.Items.Cast<object>().Select(i => i.ToString()).FirstOrDefault(i => i.StartsWith("Demo: ")))) != null, 20000),
                        string.Join(",", app.Do(() => keys.Items.Cast<object>().Select(i => i.ToString()).ToArray())));
                    app.Do(() => keys.SelectedItem = label);
                    app.Do(() => app.TabButton(ident).PerformClick());
                    Assert.True(app.Until(() => { lock (reader.Log) return reader.Log.ToString().Contains("key injected"); }, 30000), reader.Log.ToString());
                }
                finally
                {
                    // Runs even when an assertion fails, so the stub process and the environment
                    // do not leak into later tests.
                    server.Kill();
                    Environment.SetEnvironmentVariable("GARDATIA_RKI_URL", oldUrl);
                }
            }
        }

        [Fact]
        public void ViVOconfig_TabButtonWritesAndVerifiesTheJsonFile()
        {
            using (var reader = new StandIn())
            using (var folder = new ProgramFolder())
            {
                // One command is sent and one verify-only command checks its response. The
                // reader's state must afterwards hold the written value.
                folder.Add("TerminalCountry.json", Encoding.ASCII.GetBytes(
                    "{\"version\":\"1.0.0\",\"install_rules\":{\"execute_device_commands\":true},\"device_commands\":[" +
                    "{\"name\":\"Set terminal country\",\"command\":\"04009F1A020840\",\"protocol\":\"IDG\"}," +
                    "{\"name\":\"Read terminal data\",\"command\":\"0302\",\"protocol\":\"IDG\",\"verify_only\":true,\"verify_response\":\"9F1A020840\"}]}"));
                using (var app = new FormRun("ViVOconfig Write", reader.Tty + "=13616"))
                {
                    string ident = app.ReaderTab(reader.Tty);
                    app.Do(() => app.TabButton(ident).PerformClick());
                    Assert.True(app.Until(() => app.Boxes.Contains("Write Success"), 20000), string.Join(",", app.Boxes) + "\n" + app.Output(ident));
                    Assert.Contains("Verfied device command \"Read terminal data\"", app.Output(ident));
                }
                // Checked after the form has closed.
                Assert.Contains("ctls-term|=9f1a020840", reader.State);
            }
        }

        [Fact]
        public void ViVOconfig_AWriteWhoseReadBackDiffersIsReportedWithErrors()
        {
            using (var reader = new StandIn())
            using (var folder = new ProgramFolder())
            {
                // The write should produce a read-back that differs from 0C, so the run ends with
                // the errors dialog and no success dialog.
                folder.Add("BadTerminalType.json", Encoding.ASCII.GetBytes(
                    "{\"version\":\"1.0.0\",\"install_rules\":{\"install_Mode_terminal_data\":\"OVERWRITE\"}," +
                    "\"contact\":{\"terminal\":{\"configuration\":\"0C\",\"data\":\"5F360102\"}}}"));
                using (var app = new FormRun("ViVOconfig Write", reader.Tty + "=13616"))
                {
                    string ident = app.ReaderTab(reader.Tty);
                    app.Do(() => app.TabButton(ident).PerformClick());
                    Assert.True(app.Until(() => app.Boxes.Contains("Write with Errors"), 20000), string.Join(",", app.Boxes) + "\n" + app.Output(ident));
                    Assert.DoesNotContain("Write Success", app.Boxes);
                    Assert.Contains("Verification Failed: Terminal Type 0C", app.Output(ident));
                }
            }
        }

        [Fact]
        public void Ip_ConnectsToTheTypedAddress_ThenStandbyWakeAndDisconnect()
        {
            // The empty USB mapping means only the IP connection made below appears in the list.
            using (var reader = new StandIn("-tcp:47641"))
            using (var app = new FormRun("ViVOconfig Write", ""))
            {
                string ip = "127.0.0.1:47641";
                // Each prompting menu item takes one queued answer. The answer has to be queued
                // before the click, because the dialog is answered on a later timer tick.
                app.Answers.Enqueue(ip);
                app.ClickMenu("connectWithoutTLS12ToolStripMenuItem");
                string ident = null;
                // The list entry starts with the address and a colon. The whole entry becomes the
                // ident used for the tab.
                Assert.True(app.Until(() => (ident = app.Devices().FirstOrDefault(d => d.StartsWith(ip + ":"))) != null, 20000), string.Join(",", app.Boxes));
                app.Answers.Enqueue(ip);
                app.ClickMenu("standbyModeToolStripMenuItem");
                Assert.True(app.Until(() => app.Output(ident).Contains("Standby Mode"), 10000), app.Output(ident));
                app.Answers.Enqueue(ip);
                app.ClickMenu("wakeAllDevicesToolStripMenuItem");
                Assert.True(app.Until(() => app.Output(ident).Contains("Wake"), 10000), app.Output(ident));
                Assert.Contains("Standby Mode Successful", app.Output(ident));
                Assert.Contains("Wake Executed Successful", app.Output(ident));
                lock (reader.Log) Assert.Contains("<- 5669564f746563683200f003", reader.Log.ToString()); // the standby command (F0 03)
                // the wake packets go to 127.0.0.1:9, by IP with the MAC the reader gave at standby, then by that MAC
                string magic = "wake: magic packet for 020000003300, this reader wakes";
                Assert.True(app.Until(() => { lock (reader.Log) return reader.Log.ToString().Contains(magic); }, 5000), reader.Log.ToString());
                app.Answers.Enqueue(ip);
                app.ClickMenu("standbyModeToolStripMenuItem");
                // Waking by MAC takes the MAC as its only answer. Afterwards exactly two magic
                // lines are expected: one from the earlier wake and one from this one.
                app.Answers.Enqueue("020000003300");
                app.ClickMenu("wakeDeviceByMACToolStripMenuItem");
                Assert.True(app.Until(() => { lock (reader.Log) return reader.Log.ToString().Split('\n').Count(l => l.Contains(magic)) == 2; }, 5000), reader.Log.ToString());

                // Disconnect acts on the selected list entry, so that entry is selected first on
                // the UI thread.
                app.Do(() => app.Field<ListBox>("connectedDevicesList").SelectedItem = ident);
                app.ClickMenu("disconnectToolStripMenuItem");
                // Checked without polling: ClickMenu runs through Invoke, so the handler has
                // already finished when it returns.
                Assert.Empty(app.Devices());
                Assert.True(app.Until(() => { lock (reader.Log) return reader.Log.ToString().Contains("closed"); }, 5000));
                Assert.True(app.Until(() => app.Do(() => app.Tab(ident)) == null, 5000), "the tab stays");

                // connecting again brings a working tab back
                app.Answers.Enqueue(ip);
                app.ClickMenu("connectWithoutTLS12ToolStripMenuItem");
                // ident is assigned again, because the new connection's entry is looked up afresh.
                Assert.True(app.Until(() => (ident = app.Devices().FirstOrDefault(d => d.StartsWith(ip + ":"))) != null && app.Do(() => app.Tab(ident)) != null, 20000), "no tab again");
                app.Answers.Enqueue(ip);
                app.ClickMenu("standbyModeToolStripMenuItem");
                Assert.True(app.Until(() => app.Output(ident).Contains("Standby Mode Successful"), 10000), app.Output(ident));
            }
        }

        [Fact]
        public void SerialPort_ConnectsOnTheListedPortAtTheChosenBaud()
        {
            using (var reader = new StandIn("", "/dev/ttyS57"))
            using (var app = new FormRun("ViVOconfig Write", ""))
            {
                // The baud is chosen before connecting, and the port prompt receives the number
                // 57.
                app.ClickMenu("b19200");
                app.Answers.Enqueue("57");
                app.ClickMenu("vP3300ToolStripMenuItem");
                string ident = null;
                Assert.True(app.Until(() => (ident = app.Devices().FirstOrDefault(d => d.StartsWith(reader.Tty + ":"))) != null, 10000), string.Join(",", app.Boxes));
                // The baud is read from the library's stored connection profile, not from the
                // form.
                Assert.Equal(19200, GardaTia.Profile.getComm(ident).baudRate);
                Assert.DoesNotContain("No COM Ports", app.Boxes);
            }
        }

        [Fact]
        public void Usb_RescanFindsAReaderPluggedLater_ClosingTheFormClosesIt()
        {
            using (var reader = new StandIn())
            {
                // Unplugged before the form opens, so the first scan finds nothing.
                reader.Unplug();
                using (var app = new FormRun("ViVOconfig Write", reader.Tty + "=13616"))
                {
                    Assert.Empty(app.Devices());
                    reader.Plug();
                    app.ClickMenu("rescanForDevicesToolStripMenuItem");
                    Assert.True(app.Until(() => app.Devices().Any(d => d.StartsWith(reader.Tty + ":")), 10000), "not found");
                    // Exactly one connection is held. After the form closes, the library's profile
                    // holds none.
                    Assert.Single(GardaTia.Profile.getAllConnections());
                }
                Assert.Empty(GardaTia.Profile.getAllConnections());
            }
        }
    }
}
