/*
 * Runs the 008 program's remote key injection (-rki:) against a DeviceStandIn reader and an
 * RkiServer process, then checks what each of the three printed. Rki008 owns the whole setup: it
 * starts both helper processes and points the program at them. The reader is found through
 * GARDATIA_USB_SERIAL and the server through -rkiURL, and Rki008 tears both down afterwards. The
 * tests vary the -rki mode, the key name and the server's key list. They assert on the program's
 * result lines and exit code, on the server's log and on the reader's log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>008's remote key injection (-rki:) against the stand-in reader and the stand-in key server (stubs/RkiServer).</summary>
    public class RkiTests
    {
        private const int Port = 47661;

        /// <summary>
        /// Returns the program's exit code and output, plus the server and reader logs captured
        /// while it ran. When keys is given, it is passed to the server as -keys:.
        /// </summary>
        private static (int code, string output, string server, string reader) Rki008(string args, string keys = null)
        {
            var server = new StringBuilder();
            using (var reader = new StandIn())
            using (var p = Run.Start(Run.Exe("stubs/RkiServer", "RkiServer.exe"), "-port:" + Port + (keys == null ? "" : " -keys:" + keys)))
            {
                p.OutputDataReceived += (s, e) => { lock (server) server.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                // Waits up to 50 × 100 ms = 5 s for the server to print "listening", so the
                // program does not start before the port accepts connections.
                for (var i = 0; i < 50 && !server.ToString().Contains("listening"); i++) Thread.Sleep(100);
                try
                {
                    var env = new Dictionary<string, string> { ["GARDATIA_USB_SERIAL"] = reader.Tty + "=13616" };
                    var r = Run.Program(Run.Exe("008_UpdateIDTCore", "UpdateIDT_Core.exe"), args + " -rkiURL:http://127.0.0.1:" + Port + "/rki", env);
                    // Gives the reader and the server 300 ms to print their last lines. The
                    // snapshot is taken under both locks because their output handlers append on
                    // other threads.
                    Thread.Sleep(300);
                    lock (reader.Log) lock (server) return (r.code, r.output, server.ToString(), reader.Log.ToString());
                }
                finally
                {
                    // The server is killed even when the program throws or times out. The reader
                    // is unplugged when its using block ends.
                    p.Kill();
                }
            }
        }

        [Fact]
        public void RevA_LoadsTheServersKeyIntoTheReader()
        {
            var r = Rki008("-rki:0");
            Assert.Contains("<RKI_SUCCESS> RKI Successful.", r.output);
            Assert.Equal(0, r.code);
            Assert.Contains("MILAREX03Y", r.server);
            Assert.Contains("RKI: symmetric key injected", r.reader);
        }

        [Fact]
        public void RevB_LoadsTheNamedKey()
        {
            var r = Rki008("-rki:2 -KeyName:demo-revb");
            Assert.Contains("<RKI_SUCCESS> RKI Successful.", r.output);
            Assert.Contains("key DEMO-REVB confirmed", r.server);
            Assert.Contains("5669564f746563683200900a", r.reader); // 90 0A: the key went to the reader in a ViVOtech2 frame
        }

        [Fact]
        public void Pki_LoadsAKeyWrappedForTheReadersCertificate()
        {
            var r = Rki008("-rki:4");
            Assert.Contains("<RKI_SUCCESS> PKI-RKI Successful.", r.output);
            Assert.Contains("RKI: PKI key injected", r.reader);
            Assert.Contains("RKI: secure task ended", r.reader);
        }

        [Theory]
        [InlineData(null, "Starting RKI Update Type 0.")] // the server's own list starts with DEMO-REVA=REV_A_DEMO
        [InlineData("DEMO-REVB=REV_B_DEMO", "Starting RKI Update Type 2.")]
        [InlineData("DEMO-PKI=PKI_DEMO", "Starting PKI-RKI Update Type 4.")]
        public void Auto_RunsTheFlowOfTheFirstKeyTheServerLists(string keys, string flow)
        {
            // With keys null the server keeps its own list, so the expected OK line falls back to
            // that list's first entry.
            var r = Rki008("-rki:6", keys);
            Assert.Contains("OK;" + (keys ?? "DEMO-REVA=REV_A_DEMO"), r.server);
            Assert.Contains(flow, r.output);
            Assert.Contains("Successful.", r.output);
            Assert.Equal(0, r.code);
        }

        [Fact]
        public void RefusedStep_PrintsTheFailure()
        {
            var r = Rki008("-rki:0 -KeyName:nosuch");
            Assert.Contains("MILAREX01NNO KEY NOSUCH", r.output);
            Assert.Contains("<RKI_ERROR> RKI Fail Error Code: 0x14", r.output);
            // The exit code equals the printed error code, 0x14, and the reader never logs an
            // injected key.
            Assert.Equal(0x14, r.code);
            Assert.DoesNotContain("key injected", r.reader);
        }
    }
}
