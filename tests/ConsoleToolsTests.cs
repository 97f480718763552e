using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>006 GetSysLog, 009 UpdateVP3300 and 010 part run as their users do, against the stand-in reader on USB.</summary>
    public class ConsoleToolsTests
    {
        private static Dictionary<string, string> Usb(string tty) =>
            new Dictionary<string, string> { { "GARDATIA_USB_SERIAL", tty + "=13616" } };

        // The programs read and write beside themselves (006 Logs/, 009 Firmware/ in its working folder): run a copy.
        private static string CopyOf(string part, string exe)
        {
            // Only the top-level files of the program's build folder are copied; its subfolders
            // are not.
            string dir = Run.TempDir();
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(Run.Exe(part, exe))))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            return Path.Combine(dir, exe);
        }

        // Main firmware image as the SDK sends it: 64-byte header (block count at 16, address at 18),
        // two 256-byte header blocks, two 1 KB blocks, the last 256 bytes; the version string after byte 64.
        private static void Firmware(string path, string version)
        {
            // 64 + 512 + 2048 + 256 gives 2880 bytes, all zero except the three writes below.
            byte[] image = new byte[64 + 512 + 2048 + 256];
            // The block count of 2 matches the two 1 KB blocks; of the address field that starts
            // at 18, only byte 20 is set.
            image[16] = 2;
            image[20] = 0x80;
            // The version text overwrites the first bytes of the first 256-byte header block.
            Encoding.ASCII.GetBytes(version).CopyTo(image, 64);
            File.WriteAllBytes(path, image);
        }

        [Fact]
        public void GetSysLogSavesEachSyslogFileOfTheReader()
        {
            string syslog = Run.TempDir();
            File.WriteAllText(Path.Combine(syslog, "SYSLOG0"), "boot ok\nline two\n");
            // Each line is five digits plus " reader event\n", 19 bytes in all, so SYSLOG1 is 250
            // × 19 = 4750 bytes, far more than the two short lines of SYSLOG0.
            File.WriteAllText(Path.Combine(syslog, "SYSLOG1"), string.Concat(Enumerable.Range(0, 250).Select(i => i.ToString("D5") + " reader event\n")));
            string exe = CopyOf("006_GetSysLog", "GetSysLog.exe");
            using (var reader = new StandIn("-syslog:" + syslog))
            {
                var r = Run.Program(exe, "", Usb(reader.Tty));
                Assert.Contains("All SysLog files successful read:", r.output);
                // Exactly one run folder must appear under Logs/K81, and it must hold both files.
                string[] saved = Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(exe), "Logs", "K81"));
                Assert.Single(saved);
                foreach (string name in new[] { "SYSLOG0", "SYSLOG1" })
                    Assert.Equal(File.ReadAllBytes(Path.Combine(syslog, name)), File.ReadAllBytes(Path.Combine(saved[0], name + ".txt")));
            }
        }

        [Fact]
        public void GetSysLogWithoutReaderSaysNoDevice()
        {
            string exe = CopyOf("006_GetSysLog", "GetSysLog.exe");
            // The device path names a file in a fresh temporary folder that is never created, so
            // the program finds no reader.
            var r = Run.Program(exe, "1050", Usb(Path.Combine(Run.TempDir(), "ttyGT0")));
            Assert.Contains("<ERROR> No Communication Established.  Cannot locate device.", r.output);
            // With no reader, the program must not create a Logs folder at all.
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(exe), "Logs")));
        }

        // About 80 s: the SDK waits out each of the three reboots (bootloader, intermediate image, final image).
        [Fact]
        public void UpdateVP3300FlashesIntermediateThenFinalImage()
        {
            string exe = CopyOf("009_UpdateVP3300", "UpdateVP3300.exe");
            string fw = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(exe), "Firmware")).FullName;
            // the intermediate image leaves the reader in its bootloader V3.10.003, which the tool checks for
            Firmware(Path.Combine(fw, "VP3300 USB NEO v1.05.007_USBHID.txt"), "VP3300 Boot-BL-V3.10.003");
            Firmware(Path.Combine(fw, "VP3300 USB NEO v1.10.055.txt"), "VP3300 USB NEO v1.10.055");
            using (var reader = new StandIn())
            {
                // The 180000 ms limit leaves room for the roughly 80 s of reboots; "\n" is written
                // to standard input.
                var r = Run.Program(exe, "-silent", Usb(reader.Tty), "\n", 180000);
                Assert.Contains("VP3300/VP8300: USB Model Detected", r.output);
                // The tool must report success once per image: once for the intermediate and once
                // for the final.
                Assert.Equal(2, r.output.Split('\n').Count(l => l.StartsWith("<FW_SUCCESS> Firmware Update Successful")));
                Assert.Contains("All Operations Finished.", r.output);
                Assert.Contains("fw=VP3300 USB NEO v1.10.055", reader.State);
            }
        }

        [Fact]
        public void PartDetectsPlugUnplugAndRebootWithoutEvents()
        {
            using (var reader = new StandIn())
            {
                // Starting unplugged makes the program begin by waiting for a device, which is the
                // first prompt awaited below.
                reader.Unplug();
                var output = new StringBuilder();
                using (var p = Run.Start(Run.Exe("010_part", "part.exe"), "", Usb(reader.Tty)))
                {
                    p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // Closing standard input means any read the program makes from it gets end of
                    // input instead of blocking.
                    p.StandardInput.Close();
                    try
                    {
                        WaitFor(output, "Testing Device Detection:  Please plug in device");
                        reader.Plug();
                        WaitFor(output, "Testing Device Removal:  Please unplug device");
                        reader.Unplug();
                        WaitFor(output, "DEVICE REMOVED");
                        reader.Plug();
                        // The captured output is the failure message, so a timeout shows how far
                        // the program got.
                        Assert.True(p.WaitForExit(60000), output.ToString());
                    }
                    finally
                    {
                        // This runs when an assert or WaitFor throws, so the child process is not
                        // left running after the test.
                        if (!p.HasExited)
                            p.Kill();
                    }
                }
                string o = output.ToString();
                Assert.Contains("Device Rebooted Successfully without connection events", o);
                Assert.Contains("Getting FW version success. Communication Good", o);
                Assert.Contains("VP3300 USB NEO v1.01.090", o);
                Assert.Contains("All Tests Passed", o);
            }
        }

        /// <summary>
        /// The loop polls 300 times at 100 ms, about 30 s in all; the lock is needed because the
        /// output handlers append from other threads.
        /// </summary>
        private static void WaitFor(StringBuilder output, string text)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (output)
                    if (output.ToString().Contains(text))
                        return;
                Thread.Sleep(100);
            }
            // On timeout, the failure message shows everything captured so far.
            lock (output)
                Assert.Fail("no \"" + text + "\" in:\n" + output);
        }
    }
}
