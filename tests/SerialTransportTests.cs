/*
 * Tests the SDK's serial transport on a pseudo-terminal whose master end is served by the test
 * itself. Reader opens the master and publishes the slave's path as GARDATIA_COM<port>. A
 * background thread then polls and reads, cuts the byte stream into request frames, and writes
 * back the frames an answer function returns, pausing before each write. Reader opens the SDK on
 * that port and runs the test body, closing the SDK before stopping the thread. The answers are
 * shaped to check reassembly of split, joined and segmented replies, a read-back setting, and a
 * reply in the longer ViVOtech3 layout. A last test checks CPU use after an IP reader hangs up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GardaTia;
using Xunit;

namespace Security.Tests
{
    /// <summary>The SDK on a real pseudo-terminal: the test plays the reader on the master side.</summary>
    public class SerialTransportTests
    {
        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int poll(short[] fds, uint nfds, int timeout);
        [DllImport("libc")] private static extern int close(int fd);

        /// <summary>
        /// A success reply: status byte 0x00 and the ASCII text as data, framed by
        /// Common.grsiP2Command.
        /// </summary>
        private static byte[] Reply(byte cmd, string data)
        {
            return Common.grsiP2Command(cmd, 0x00, Encoding.ASCII.GetBytes(data), true);
        }

        /// <summary>
        /// Set by the reader thread just before it calls answer, so an answer can look at the
        /// request's data bytes. It is static, so only one Reader may run at a time.
        /// </summary>
        private static byte[] request; // the frame being answered

        /// <summary>Answers each request frame from the SDK with what answer returns, written as the writes it lists.</summary>
        private static void Reader(string port, Func<byte, byte, List<byte[]>> answer, Action<int> test)
        {
            int fd = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            Assert.True(fd >= 0 && grantpt(fd) == 0 && unlockpt(fd) == 0);
            // useSerialPort below gets the same port number, so the SDK opens this
            // pseudo-terminal's slave side instead of a physical port.
            Environment.SetEnvironmentVariable("GARDATIA_COM" + port, Marshal.PtrToStringAnsi(ptsname(fd)));
            bool done = false;
            var reader = new Thread(() =>
            {
                var buf = new List<byte>();
                var chunk = new byte[256];
                var pfd = new short[] { 0, 1, 0, 0 }; // struct pollfd { int fd; short events (POLLIN); short revents; }
                // The fd's four bytes pass through chunk so they can be split into two shorts in
                // the machine's own byte order. pfd[2] = 1 then sets the POLLIN request.
                BitConverter.GetBytes(fd).CopyTo(chunk, 0);
                pfd[0] = BitConverter.ToInt16(chunk, 0); pfd[1] = BitConverter.ToInt16(chunk, 2); pfd[2] = 1;
                while (!done)
                {
                    // The 100 ms timeout lets the loop notice done. Without POLLIN in revents,
                    // nothing is read.
                    if (poll(pfd, 1, 100) <= 0 || (pfd[3] & 1) == 0) continue;
                    int n = read(fd, chunk, (IntPtr)chunk.Length);
                    for (int i = 0; i < n; i++) buf.Add(chunk[i]);
                    // A frame is 16 bytes plus the big-endian data length in bytes 12 and 13. For
                    // example, 10 data bytes (0x00, 0x0A) give a 26-byte frame. The loop cuts off
                    // every complete frame and leaves any partial one in buf for the next read.
                    while (buf.Count >= 16 && buf.Count >= 16 + buf[12] * 256 + buf[13])
                    {
                        // Bytes 10 and 11 of a request are its command and subcommand.
                        byte cmd = buf[10], sub = buf[11];
                        request = buf.GetRange(0, 16 + buf[12] * 256 + buf[13]).ToArray();
                        buf.RemoveRange(0, request.Length);
                        foreach (var w in answer(cmd, sub))
                        {
                            // The 150 ms pause before each write makes the listed writes arrive at
                            // separate times, so a reply split across two writes reaches the SDK
                            // in two pieces.
                            Thread.Sleep(150);
                            write(fd, w, (IntPtr)w.Length);
                        }
                    }
                }
            }) { IsBackground = true };
            reader.Start();
            try
            {
                Assert.True(IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_NEO2, int.Parse(port), 115200));
                test(int.Parse(port));
            }
            finally
            {
                // The SDK is closed before done is set, while the thread is still running. The
                // master fd is closed only after the thread has ended, so no read or write touches
                // a closed descriptor.
                Profile.closeAllDevices();
                done = true;
                reader.Join();
                close(fd);
            }
        }

        [Fact]
        public void SplitResponseIsReassembled()
        {
            Reader("91", (cmd, sub) =>
            {
                var frame = cmd == 0x12 ? Reply(0x12, "9876543210") : Reply(cmd, "VP3300 USB NEO v1.01.090");
                // The reply is written in two pieces, the first only 7 bytes long, so the SDK must
                // hold a partial frame until the rest arrives.
                return new List<byte[]> { frame.Subarray(0, 7), frame.Subarray(7, frame.Length - 7) };
            }, port =>
            {
                string version = "";
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.device_getFirmwareVersion(ref version, ""));
                Assert.Equal("VP3300 USB NEO v1.01.090", version);
            });
        }

        [Fact]
        public void JoinedFramesAreSplitAndEachDelivered()
        {
            byte[] first = Reply(0x29, "first v1.00.001"), second = Reply(0x29, "second v1.00.002");
            var received = new List<string>();
            // Every DataReceived payload is recorded as hex so the test can find the frame that
            // did not answer the command.
            IDT_Device.setCallback((type, state, data, card, emv, rc, ident) =>
            {
                if (state == DeviceState.DataReceived && data != null) lock (received) received.Add(Common.getHexStringFromBytes(data));
            });
            Reader("92", (cmd, sub) =>
            {
                if (cmd == 0x12) return new List<byte[]> { Reply(0x12, "9876543210") };
                var joined = new List<byte>(first);
                joined.AddRange(second);
                // Both reply frames go out in a single write.
                return new List<byte[]> { joined.ToArray() };
            }, port =>
            {
                string version = "";
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.device_getFirmwareVersion(ref version, ""));
                // each frame of the joined write arrives whole and on its own; the SDK hands them on as
                // separate tasks, so either may answer the command and the other reaches the callback
                Assert.Contains(version, new[] { "first v1.00.001", "second v1.00.002" });
                // The frame that did not answer is looked up in the hex form the callback stored.
                // The test waits up to 20 × 100 ms = 2 s for it.
                string other = Common.getHexStringFromBytes(version.StartsWith("first") ? second : first);
                for (int i = 0; i < 20 && !received.Contains(other); i++) Thread.Sleep(100);
                lock (received) Assert.Contains(other, received);
            });
            // Clears the callback so later tests in this process don't add to this list.
            IDT_Device.setCallback(null);
        }

        [Fact]
        public void SegmentedResponseIsJoinedBeforeItAnswers()
        {
            const string full = "VP3300 USB NEO v1.01.090 build 0123456789abcdef";
            Reader("93", (cmd, sub) =>
            {
                if (cmd == 0x12) return new List<byte[]> { Reply(0x12, "9876543210") };
                // the answer in two segments: status 63 (more follows), then the last with status 00
                return new List<byte[]> { Common.grsiP2Command(cmd, 0x63, Encoding.ASCII.GetBytes(full.Substring(0, 40)), true),
                    Common.grsiP2Command(cmd, 0x00, Encoding.ASCII.GetBytes(full.Substring(40)), true) };
            }, port =>
            {
                string version = "";
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.device_getFirmwareVersion(ref version, ""));
                // Passes only if the 40-character first segment and the rest are joined in order.
                Assert.Equal(full, version);
            });
        }

        [Fact]
        public void EncryptionControlReadsBackAsItWasSet()
        {
            byte control = 0xFF;
            Reader("94", (cmd, sub) =>
            {
                if (cmd != 0xC7) return new List<byte[]> { Reply(cmd, cmd == 0x12 ? "9876543210" : "VP3300 USB NEO v1.01.090") };
                // Subcommand 0x36 stores the request's first data byte, byte 14 after the header.
                // Subcommand 0x37 returns that byte as the reply's only data byte, and other
                // subcommands get an empty success reply.
                if (sub == 0x36) control = request[14];
                return new List<byte[]> { Common.grsiP2Command(cmd, 0x00, sub == 0x37 ? new[] { control } : new byte[0], true) };
            }, port =>
            {
                // Both flags start opposite to the expected values, so the assertions pass only if
                // the get call overwrote them.
                bool msr = false, icc = true;
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.config_setEncryptionControl(true, false, ""));
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.config_getEncryptionControl(ref msr, ref icc, ""));
                Assert.True(msr, "card-swipe encryption was set");
                Assert.False(icc, "chip encryption was not set");
            });
        }

        [Fact]
        public void KeyLoadReplyWithTheAlternateProtocolByteIsReadAfterItsStatus()
        {
            Reader("95", (cmd, sub) =>
            {
                if (cmd != 0x90) return new List<byte[]> { Reply(cmd, cmd == 0x12 ? "9876543210" : "VP3300 USB NEO v1.01.090") };
                // ViVOtech3: command, subcommand, status, length, then key check value (3), nonce (8), HMAC (32)
                var frame = new List<byte>(Encoding.ASCII.GetBytes("ViVOtech3\0")) { cmd, sub, 0x00, 0x00, 43, 0xA1, 0xB2, 0xC3 };
                frame.AddRange(new byte[40]);
                ushort crc = Common.CalculateCRC(frame.ToArray(), frame.Count);
                // The CRC covers everything before it and is appended high byte first.
                frame.AddRange(new[] { (byte)(crc >> 8), (byte)crc });
                return new List<byte[]> { frame.ToArray() };
            }, port =>
            {
                byte[] kv = null, nonce = null, hmac = null;
                Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.config_setRKLKeys(1, new byte[16], new byte[8], new byte[32], ref kv, ref nonce, ref hmac, ""));
                // Only the check value is compared. It comes out as a1b2c3 only if the SDK reads
                // the data after the status byte and both length bytes.
                Assert.Equal("a1b2c3", Common.getHexStringFromBytes(kv).ToLower());
            });
        }

        [Fact]
        public void ReaderClosingItsIpConnectionEndsTheReadLoop()
        {
            using (var reader = new StandIn("-tcp:47651"))
            {
                // Waits up to 5 s for the reader's log to show "listening" on port 47651.
                for (int i = 0; i < 50 && !reader.Log.ToString().Contains("listening"); i++) Thread.Sleep(100); // the stand-in listens once its pty is linked
                Assert.True(IDT_Device.SharedController.ip_connectToSocket("127.0.0.1:47651", false, 1, IDT_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG));
                // Unplugging ends the reader process, which drops the SDK's socket.
                reader.Unplug();
                Thread.Sleep(1000);
                // This process's CPU time is sampled over 3 s, after a 1 s grace period. A read
                // loop spinning on the closed socket would use close to the full 3000 ms of one
                // core, so under 1500 ms shows the loop stopped.
                var before = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(3000);
                double busyMs = (System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - before).TotalMilliseconds;
                Profile.closeAllDevices();
                Assert.True(busyMs < 1500, "CPU time over 3 s after the reader hung up: " + busyMs + " ms");
            }
        }
    }

    internal static class ByteArrayExtensions
    {
        /// <summary>
        /// Copies length bytes from start into a new array. Array.Copy throws if the range runs
        /// past the end of a.
        /// </summary>
        public static byte[] Subarray(this byte[] a, int start, int length)
        {
            var r = new byte[length];
            Array.Copy(a, start, r, 0, length);
            return r;
        }
    }
}
