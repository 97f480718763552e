using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>007 PinPadBridgeService (RequestPin over HTTPS) and 004 BridgeServiceWrapper (its update check).</summary>
    public class PinBridgeTests
    {
        /// <summary>The Mono HttpListener certificate of an https port, as README says (makecert into ~/.config/.mono/httplistener/).</summary>
        private static void EnsureCert(int port)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", ".mono", "httplistener");
            Directory.CreateDirectory(dir);
            // An existing .cer means this port was set up in an earlier run, so makecert runs at
            // most once per port.
            if (File.Exists(Path.Combine(dir, port + ".cer"))) return;
            var p = Process.Start(new ProcessStartInfo("makecert", $"-r -n CN=localhost -sv {port}.pvk {port}.cer") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is drained before waiting, so a full pipe cannot stall makecert.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }

        /// <summary>A copy of a program's bin folder with some config values changed.</summary>
        private static string CopyBin(string part, string config, params (string from, string to)[] edits)
        {
            var dir = Run.TempDir();
            var src = Path.Combine(Run.Root, part, "bin", "Debug");
            foreach (var f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            var text = File.ReadAllText(Path.Combine(dir, config));
            // Plain text replacements over the whole config, applied in order. An edit that
            // matches nothing leaves the text unchanged.
            foreach (var e in edits) text = text.Replace(e.from, e.to);
            File.WriteAllText(Path.Combine(dir, config), text);
            return dir;
        }

        private static void Stop(Process p)
        {
            // WaitForExit is bounded at 5 seconds, so a process that ignores the kill cannot hang
            // the test.
            if (!p.HasExited) p.Kill();
            p.WaitForExit(5000);
        }

        [Theory]
        [InlineData("")]
        [InlineData("-pincancel")]
        public void RequestPinOverHttpsReturnsTheReadersKsnAndPinBlockOrTheCancel(string readerOptions)
        {
            EnsureCert(47634);
            // The quoted port value in the config is replaced with 47634, the port whose
            // certificate was just ensured.
            var dir = CopyBin("007_PinPadBridgeService", "PinPadBridgeService.exe.config", ("\"8443\"", "\"47634\""));
            using (var reader = new StandIn(readerOptions))
            {
                var svc = Run.Start(Path.Combine(dir, "PinPadBridgeService.exe"), "", new Dictionary<string, string> { ["GARDATIA_USB_SERIAL"] = reader.Tty + "=17169" });
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                    string answer = null;
                    // Up to 40 tries, 250 ms apart, while the service starts. If it never answers,
                    // answer stays null and the checks below fail.
                    for (var i = 0; i < 40 && answer == null; i++)
                    {
                        try
                        {
                            using (var web = new WebClient())
                            {
                                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                                answer = web.UploadString("https://127.0.0.1:47634/api/RequestPin", "\"4111111111111111\"");
                            }
                        }
                        catch (WebException) { Thread.Sleep(250); }
                    }
                    Thread.Sleep(200);
                    if (readerOptions == "-pincancel")
                    {
                        Assert.Contains("\"Message\":\"The pin transaction was canceled by user", answer);
                        Assert.Contains("\"Status\":1", answer);
                        return;
                    }
                    // The key serial number is 20 hex digits and the PIN block 16. Both groups
                    // must reappear in the service's JSON answer.
                    var entered = Regex.Match(reader.Log.ToString(), "KSN and PIN block ([0-9A-F]{20})([0-9A-F]{16})");
                    Assert.True(entered.Success, reader.Log.ToString());
                    Assert.Contains("\"KeySerialNumber\":\"" + entered.Groups[1].Value + "\"", answer);
                    Assert.Contains("\"EncryptedPinBlock\":\"" + entered.Groups[2].Value + "\"", answer);
                    Assert.Contains("\"Status\":0", answer);
                }
                finally { Stop(svc); }
            }
        }

        /// <summary>GET api/PinTest of the service on port, or null while it does not answer.</summary>
        private static string PinTest(int port)
        {
            // Set here as well, so this helper works even when it runs before any other request.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            try { using (var web = new WebClient()) return web.DownloadString("https://127.0.0.1:" + port + "/api/PinTest"); }
            catch (WebException) { return null; }
        }

        [Fact]
        public void WrapperRefusesAWrongChecksumAndInstallsAGoodUpdate()
        {
            EnsureCert(47635);
            var srv = Run.TempDir();
            var dir = CopyBin("004_BridgeServiceWrapper", "BridgeServiceWrapper.exe.config",
                ("127.0.0.1:8000", "127.0.0.1:47636"), ("\"60000\"", "\"1000\""), ("\"8443\"", "\"47635\""));
            // the new build answers PinTest with its own version
            var service = Path.Combine(dir, "PinPadBridgeService.exe");
            // The version text is stored as UTF-16 in the binary, so it is searched for and
            // replaced as UTF-16 bytes.
            byte[] build = File.ReadAllBytes(service), was = Encoding.Unicode.GetBytes("Running Service 1.0.1.0"), next = Encoding.Unicode.GetBytes("Running Service 1.0.2.0");
            // Byte-wise search for the first occurrence. The replacement has the same length, so
            // the rest of the binary keeps its offsets.
            int at = Enumerable.Range(0, build.Length - was.Length).First(i => build.Skip(i).Take(was.Length).SequenceEqual(was));
            next.CopyTo(build, at);
            var zip = Path.Combine(srv, "bridge.zip");
            using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var w = z.CreateEntry("PinPadBridgeService.exe").Open()) w.Write(build, 0, build.Length);
                using (var w = new StreamWriter(z.CreateEntry("update.txt").Open())) w.Write("new bridge files");
            }
            // MD5 of the whole zip as lowercase hex, the form written into the manifest's
            // Checksum.
            string md5 = string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(zip)).Select(b => b.ToString("x2")));
            Action<string, string> manifest = (version, sum) => File.WriteAllText(Path.Combine(srv, "manifest.json"),
                "{\"Version\":\"" + version + "\",\"Archive\":\"bridge.zip\",\"PubDate\":\"2026-12-18\",\"Checksum\":\"" + sum + "\"}");
            // The first manifest carries a checksum that cannot match the zip, so the wrapper must
            // report "Checksum Failed".
            manifest("1.0.1.0", new string('0', 32));

            // Serves the srv folder on 47636, the address the edited wrapper config now points to.
            var http = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 47636") { WorkingDirectory = srv, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            var wrapper = Run.Start(Path.Combine(dir, "BridgeServiceWrapper.exe"), "");
            var log = new StringBuilder();
            // Output lines arrive on another thread and are collected under a lock. The handler is
            // attached before reading starts, so no line is lost.
            wrapper.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            wrapper.BeginOutputReadLine();
            Func<Func<bool>, bool> until = done =>
            {
                // 100 tries, 100 ms apart: about 10 seconds per wait.
                for (var i = 0; i < 100; i++) { if (done()) return true; Thread.Sleep(100); }
                return false;
            };
            Func<string, bool> waitFor = text => until(() => { lock (log) return log.ToString().Contains(text); });
            try
            {
                Assert.True(waitFor("Checksum Failed"), log.ToString());
                // After the failed checksum, nothing was extracted and the old service still
                // answers with 1.0.1.0.
                Assert.False(File.Exists(Path.Combine(dir, "update.txt")));
                Assert.Equal("\"Running Service 1.0.1.0\"", PinTest(47635));
                // Only the checksum changes, now to the zip's real MD5, and the wrapper is then
                // expected to stop the service to install the update.
                manifest("1.0.1.0", md5);
                Assert.True(waitFor("Stopped Bridge Service"), log.ToString());
                // once installed, the manifest names the installed version, so the wrapper stays on it
                manifest(AssemblyName.GetAssemblyName(service).Version.ToString(), md5);
                // The extra zip entry proves the archive was extracted into the service folder.
                Assert.Equal("new bridge files", File.ReadAllText(Path.Combine(dir, "update.txt")));
                Assert.True(until(() => PinTest(47635) == "\"Running Service 1.0.2.0\""), log.ToString());
                lock (log) Assert.DoesNotContain("Update Failed", log.ToString());
            }
            finally
            {
                // Both processes are stopped even when an assertion fails.
                Stop(wrapper);
                Stop(http);
            }
        }
    }
}
