/*
 * Runs the 008 program UpdateIDT_Core.exe as a separate process against a DeviceStandIn reader
 * over USB, serial or TCP. It checks the program's printed lines, exit codes and log file, and the
 * reader's log and state file. Each test starts its own reader, builds any input files in the
 * reader's directory, and runs the program once or more through Run.Program. Covered are argument
 * errors, device information, USB interface mode switching, firmware updates from files and from a
 * zip archive with a manifest, and writing and verifying an EMV configuration. Failures covered
 * are a short image, a missing configuration file and no reader at all.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>008 UpdateIDT_Core.exe run as its user does, against the stand-in reader.</summary>
    public class UpdateIDTCoreTests
    {
        private static readonly string Exe = Run.Exe("008_UpdateIDTCore", "UpdateIDT_Core.exe");

        /// <summary>
        /// The USB reader is found through GARDATIA_USB_SERIAL, mapped to the reader's Tty. The
        /// number after = is the same value ArchiveWithManifest's manifest lists as RequiredPID.
        /// </summary>
        private static Dictionary<string, string> Usb(StandIn reader) =>
            new Dictionary<string, string> { { "GARDATIA_USB_SERIAL", reader.Tty + "=13616" } };

        // Main firmware image as the SDK sends it: 64-byte header (block count at 16, address at 18),
        // two 256-byte header blocks, the 1 KB blocks, the last 256 bytes; the version string after byte 64.
        private static string FirmwareFile(string dir, string name, string version)
        {
            // The image is 1856 bytes: a 64-byte header, 512 bytes of header blocks, one 1 KB
            // block and the last 256 bytes. The block count of 1 at byte 16 matches the single
            // block, which is why FirmwareFullAndTypedUpdates expects "Sent block 1 of 1".
            byte[] image = new byte[64 + 512 + 1024 + 256];
            image[16] = 1;
            image[20] = 0x40;
            byte[] v = Encoding.ASCII.GetBytes(version);
            // The version string written after the header is what the reader reports once the
            // image is loaded, which the Final Firmware Version and state checks rely on.
            v.CopyTo(image, 64);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, image);
            return path;
        }

        [Fact]
        public void NoArgumentsPrintsHelpAndBadParameterExits4()
        {
            var help = Run.Program(Exe, "");
            // Help and a bad parameter end with different exit codes, 10 and 4.
            Assert.Equal(10, help.code);
            Assert.Contains("Usage: dotnet UpdateIDT_Core.dll", help.output);

            var bad = Run.Program(Exe, "-device:abc");
            Assert.Equal(4, bad.code);
            Assert.Contains("Invalid -device parameter.", bad.output);
        }

        [Fact]
        public void UsbReaderInfoSilentWithLogFile()
        {
            // TempDir is used only to get a unique name. The log goes to a Logs folder beside the
            // program, where -log: puts it, and finally deletes it.
            string logName = "p008-" + Path.GetFileName(Run.TempDir()) + ".log";
            string logPath = Path.Combine(Path.GetDirectoryName(Exe), "Logs", logName);
            using (var reader = new StandIn())
            {
                try
                {
                    var r = Run.Program(Exe, "-interface:0 -silent -log:" + logName, Usb(reader));
                    Assert.Equal(0, r.code);
                    // With -silent no line mentioning Kestrel reaches the output, while the log
                    // file still gets the full device report.
                    Assert.DoesNotContain("Kestrel", r.output);
                    string log = File.ReadAllText(logPath);
                    Assert.Contains("Device Type: VP3300", log);
                    Assert.Contains("Firmware Version: VP3300 USB NEO v1.01.090", log);
                    Assert.Contains("USB Bootloader: V3.10.003", log);
                    Assert.Contains("1050 Version: RT1050 v1.00.000", log);
                    Assert.Contains("Serial Number: 1234567890", log);
                    Assert.Contains("All Operations Finished.", log);
                }
                finally
                {
                    File.Delete(logPath);
                }
            }
        }

        [Fact]
        public void SerialPortWithBaud()
        {
            using (var reader = new StandIn("-serial:SN0080001"))
            {
                // GARDATIA_COM7 maps port 7 to the reader's Tty.
                var env = new Dictionary<string, string> { { "GARDATIA_COM7", reader.Tty } };
                var r = Run.Program(Exe, "-device:14 -interface:1 -port:7 -baud:115200 -start:KB", env);
                Assert.Equal(0, r.code);
                Assert.Contains("Device Type: VP3300 (SERIAL)", r.output);
                // -start: applies only to USB, so on a serial reader it gives a warning and the
                // run still succeeds with code 0.
                Assert.Contains("WARNING: -start parameter not valid on a device that is not connected through USB", r.output);
                Assert.Contains("Serial Number: SN0080001", r.output);
                Assert.Contains("Final Result Code: 0x0", r.output);
            }
        }

        [Fact]
        public void UsbInterfaceModeSwitchedAtStartAndFinish()
        {
            using (var reader = new StandIn())
            {
                var r = Run.Program(Exe, "-interface:0 -start:KB -finish:HID", Usb(reader));
                Assert.Equal(0, r.code);
                Assert.Contains("Device Type: VP3300 (USB)", r.output);
                Assert.Contains("Switching into KB mode successful", r.output);
                Assert.Contains("Switching into HID mode successful", r.output);
                // The reader's log must show KB before HID, and its state must record HID, so both
                // switches reached the reader in that order.
                Assert.Matches("USB interface mode KB[\\s\\S]*USB interface mode HID", reader.Log.ToString());
                Assert.Contains("usb=HID", reader.State);
            }
        }

        [Fact]
        public void TcpWithTargetSerialNumber()
        {
            using (var reader = new StandIn("-tcp:47611 -serial:SN0080002"))
            {
                // An IP reader needs no environment variable. -targetSN must match the -serial:
                // value the reader was started with.
                var r = Run.Program(Exe, "-device:19 -interface:2 -port:127.0.0.1:47611 -targetSN:SN0080002");
                Assert.Equal(0, r.code);
                Assert.Contains("Device Type: NEO2 (IP)", r.output);
                Assert.Contains("Firmware Version: VP3300 USB NEO v1.01.090", r.output);
                Assert.Contains("Serial Number: SN0080002", r.output);
            }
        }

        [Fact]
        public void FirmwareFullAndTypedUpdates()
        {
            using (var reader = new StandIn())
            {
                string fw = FirmwareFile(reader.Dir, "fw.bin", "VP3300 USB NEO v1.02.000");
                string rt = Path.Combine(reader.Dir, "rt.bin");
                // The second image is its version string followed by 1500 zero bytes.
                File.WriteAllBytes(rt, Encoding.ASCII.GetBytes("RT1050 v1.01.000").Concat(new byte[1500]).ToArray());
                // -fwName and -fwType pair up in order: the first file goes with type 255 and the
                // second with type 16. The state then shows both fw and rt1050 updated.
                var r = Run.Program(Exe, "-fwName:" + fw + " -fwType:255 -fwName:" + rt + " -fwType:16", Usb(reader));
                Assert.Equal(0, r.code);
                Assert.Contains(" Entering Bootloader Mode....", r.output);
                Assert.Contains("Firmware: Sent block 1 of 1", r.output);
                Assert.Contains("<FW_SUCCESS> Firmware Update Complete", r.output);
                Assert.Contains("<FW_SUCCESS> Firmware Update Successful", r.output);
                Assert.Contains("Final Firmware Version: VP3300 USB NEO v1.02.000", r.output);
                Assert.Contains("Final 1050 Version: RT1050 v1.01.000", r.output);
                Assert.Contains("fw=VP3300 USB NEO v1.02.000", reader.State);
                Assert.Contains("rt1050=RT1050 v1.01.000", reader.State);
            }
        }

        [Fact]
        public void ArchiveWithManifest()
        {
            using (var reader = new StandIn())
            {
                string fw = FirmwareFile(reader.Dir, "main.bin", "VP3300 USB NEO v1.04.000");
                // The manifest starts script Main, which loads main.bin. Its
                // VersionVerificationString matches the version written into that image, and
                // RequiredPID matches the USB mapping.
                string manifest = @"{ ""TargetDevice"": ""VP3300"", ""StartScript"": ""Main"", ""StartMessage"": ""Package start"",
                  ""CompleteSuccessMessage"": ""Package done"",
                  ""Scripts"": [ { ""ScriptName"": ""Main"", ""ScriptType"": ""SCRIPT_TYPE_FIRMWARE_DOWNLOAD"", ""Type"": ""FIRMWARE_TYPE_K81"",
                    ""Filename"": ""main.bin"", ""RequiredPID"": [13616], ""VersionVerificationString"": ""v1.04.000"",
                    ""ResultScripts"": [ { ""Result"": ""SCRIPT_RESULT_SUCCESS"", ""Message"": ""Main firmware updated"", ""RunScript"": """" },
                                         { ""Result"": ""SCRIPT_RESULT_FAILED"", ""Message"": ""Main firmware failed"", ""RunScript"": """" } ] } ] }";
                string zip = Path.Combine(reader.Dir, "package.zip");
                // The archive holds the image and manifest.json at its root. The using block must
                // end so the zip is complete before the program reads it.
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(fw, "main.bin");
                    using (var w = new StreamWriter(archive.CreateEntry("manifest.json").Open()))
                        w.Write(manifest);
                }
                var r = Run.Program(Exe, "-archive:" + zip, Usb(reader));
                Assert.Equal(0, r.code);
                Assert.Contains("Update From Archive Started...", r.output);
                Assert.Contains("Package start", r.output);
                Assert.Contains("Main firmware updated", r.output);
                Assert.Contains("Update From Archive Completed Successfully", r.output);
                Assert.Contains("<ARCHIVE_SUCCESS> Archive Update Successful", r.output);
                Assert.Contains("fw=VP3300 USB NEO v1.04.000", reader.State);
            }
        }

        [Fact]
        public void ConfigurationWrittenAndVerified()
        {
            using (var reader = new StandIn())
            {
                string config = Path.Combine(reader.Dir, "vivo.json");
                File.WriteAllText(config, @"{ ""version"": ""1.0.0"",
                  ""config_meta"": { ""version"": ""1.0.0"", ""Firmware Version"": ""VP3300"" },
                  ""install_rules"": { ""install_Mode_terminal_data"": ""OVERWRITE"", ""install_Mode_AID"": ""ADD"" },
                  ""contact"": { ""terminal"": { ""configuration"": ""2C"", ""data"": ""5F3601029F1A0208409F33036028C8"" },
                                ""aid"": [ { ""name"": ""A0000000031010"", ""value"": ""9F0607A00000000310105F570100"" } ] } }");
                // -configType:0 writes the profile and then reads each part back, printing a
                // verified line for it. The state file holds keys and values in lowercase hex, so
                // the uppercase hex from the JSON appears lowercased.
                var r = Run.Program(Exe, "-config:" + config + " -configType:0 -configFWMatch", Usb(reader));
                Assert.Equal(0, r.code);
                Assert.Contains("ViVOconfig > Started loading profile to device...", r.output);
                Assert.Contains("ViVOconfig > Verfied Contact AID A0000000031010", r.output);
                Assert.Contains("ViVOconfig > Verfied Terminal Settings", r.output);
                Assert.Contains("ViVOconfig > Finished loading profile to device", r.output);
                Assert.Contains("cfg.emv-aid|a0000000031010=", reader.State);
                Assert.Contains("cfg.emv-term|=5f3601029f1a0208409f33036028c8", reader.State);
            }
        }

        [Fact]
        public void ConfigurationOnANeo2Reader_VerifiedBeforeAndAfterTheWrite()
        {
            // One reader serves all three runs, so what the write stores is still there for the
            // final verify.
            using (var reader = new StandIn("-tcp:47612"))
            {
                string config = Path.Combine(reader.Dir, "neo2.json");
                File.WriteAllText(config, @"{ ""version"": ""1.0.0"",
                  ""install_rules"": { ""install_Mode_AID"": ""ADD"", ""install_Mode_AID_CTLS"": ""ADD"" },
                  ""contact"": { ""aid"": [ { ""name"": ""A0000000031010"", ""value"": ""9F0607A00000000310105F570100"" } ] },
                  ""contactless"": { ""aid"": [ { ""name"": ""A0000000041010"", ""value"": ""9F0607A0000000041010DFEE2D0100"" } ] } }");
                string neo2 = "-device:19 -interface:2 -port:127.0.0.1:47612 -config:" + config;

                // -configType:1 only verifies. Before any write it finds the contact AID missing,
                // exits 0x33, and leaves the state without an emv-aid entry.
                var before = Run.Program(Exe, neo2 + " -configType:1");
                Assert.Equal(0x33, before.code);
                Assert.Contains("Verification Failed: Missing  Contact AID A0000000031010", before.output);
                Assert.Contains("ViVOconfig > Finished verifying profile on device", before.output);
                Assert.DoesNotContain("emv-aid", reader.State);

                // The write stores both the contact and the contactless AID.
                var write = Run.Program(Exe, neo2 + " -configType:0");
                Assert.Equal(0, write.code);
                Assert.Contains("cfg.emv-aid|a0000000031010=", reader.State);
                Assert.Contains("cfg.ctls-aid|a0000000041010=", reader.State);

                var after = Run.Program(Exe, neo2 + " -configType:1");
                Assert.Equal(0, after.code);
                Assert.Contains("ViVOconfig > Verfied CTLS AID A0000000041010", after.output);
            }
        }

        [Fact]
        public void ConfigurationWriteWhoseReadBackDiffersEndsWithTheWarning()
        {
            using (var reader = new StandIn())
            {
                string config = Path.Combine(reader.Dir, "badtype.json");
                // Terminal configuration 0C is written but reads back differently. The run
                // therefore ends with code 0x38 after the verification message.
                File.WriteAllText(config, @"{ ""version"": ""1.0.0"", ""install_rules"": { ""install_Mode_terminal_data"": ""OVERWRITE"" },
                  ""contact"": { ""terminal"": { ""configuration"": ""0C"", ""data"": ""5F360102"" } } }");
                var r = Run.Program(Exe, "-config:" + config + " -configType:0", Usb(reader));
                Assert.Equal(0x38, r.code);
                Assert.Contains("Verification Failed: Terminal Type 0C", r.output);
                Assert.Contains("Final Result Code: 0x38", r.output);
            }
        }

        [Fact]
        public void TruncatedFirmwareImageLeavesTheReaderInItsApplication()
        {
            using (var reader = new StandIn())
            {
                string fw = Path.Combine(reader.Dir, "short.bin");
                // The image is only 100 bytes, shorter than the 64-byte header plus its blocks.
                File.WriteAllBytes(fw, new byte[100]);
                var r = Run.Program(Exe, "-fwName:" + fw + " -fwType:255", Usb(reader));
                Assert.Equal(0x21, r.code);
                Assert.Contains("<FW_ERROR> Firmware Update Failed Error Code: 0x21", r.output);
                // Log is read under its lock because the output handler may still be appending.
                lock (reader.Log) Assert.DoesNotContain("5669564f746563683200c741", reader.Log.ToString()); // never sent to its bootloader
            }
        }

        [Fact]
        public void MissingConfigurationFileExits89()
        {
            using (var reader = new StandIn())
            {
                var r = Run.Program(Exe, "-config:" + Path.Combine(reader.Dir, "none.json"), Usb(reader));
                Assert.Equal(89, r.code);
                Assert.Contains("Configuration failed. Unable to locate", r.output);
            }
        }

        [Fact]
        public void NoReaderExits1()
        {
            // The link path names a file in a fresh, empty directory, so no reader can answer and
            // the program exits 1.
            var env = new Dictionary<string, string> { { "GARDATIA_USB_SERIAL", Path.Combine(Run.TempDir(), "ttyNone") + "=13616" } };
            var r = Run.Program(Exe, "-interface:0", env);
            Assert.Equal(1, r.code);
            Assert.Contains("<ERROR> No Communication Established.  Cannot locate device.", r.output);
        }
    }
}
