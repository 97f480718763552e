// Stand-in for a card reader (ViVOtech2 frames over a pseudo-terminal or TCP), used to run the SDK here; not part of the product.
// Usage: mono DeviceStandIn.exe -link:<path> [-tcp:<port>] [-fw:] [-serial:] [-hw:] [-bl:] [-rt1050:] [-syslog:<folder>]
//        [-pin:<digits>] [-pincancel] [-nocert] [-card:<hex TLV>] [-state:<file>]. -nocert: a symmetric-key reader, without a PKI certificate. -card is the card a customer taps after a
//        contactless transaction starts (02 40, VP8800's 02 05) or presents for an EMV one (60 10). SIGINT/SIGTERM close the pty (the SDK sees an unplug) and remove the link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace DeviceStandIn
{
    // One connection to the SDK: the pty (Sock == null) or a TCP client.
    class Link
    {
        public string Name;
        public Socket Sock;
        public List<byte> Buf = new List<byte>();
    }

    static partial class Program
    {
        static readonly byte[] Header = Encoding.ASCII.GetBytes("ViVOtech2\0");
        static string fw = "VP3300 USB NEO v1.01.090", serial = "1234567890", hw = "VP3300 HW Rev A", bl = "V3.10.003", rt1050 = "RT1050 v1.00.000", usbMode = "HID", mac = "020000003300";
        static string linkPath, syslogDir, statePath, pin = "1234", card;
        static bool pinCancel, inBoot, noCert;
        static int tcpPort, ksnCounter, rtType;
        static readonly List<byte> image = new List<byte>(), rtImage = new List<byte>();
        static readonly object ptyLock = new object(), handleLock = new object(), stateLock = new object();
        static int masterFd = -1, slaveFd = -1;
        static volatile bool stopping;
        static readonly Link pty = new Link { Name = "pty" };

        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint n, int timeout);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int unlink(string path);

        static int Main(string[] args)
        {
            foreach (string a in args)
            {
                int c = a.IndexOf(':');
                string name = (c < 0 ? a : a.Substring(0, c)).TrimStart('-').ToLower(), v = c < 0 ? "" : a.Substring(c + 1);
                switch (name)
                {
                    case "link": linkPath = v; break;
                    case "tcp": tcpPort = int.Parse(v); break;
                    case "fw": fw = v; break;
                    case "serial": serial = v; break;
                    case "hw": hw = v; break;
                    case "bl": bl = v; break;
                    case "rt1050": rt1050 = v; break;
                    case "syslog": syslogDir = v; break;
                    case "pin": pin = v; break;
                    case "pincancel": pinCancel = true; break;
                    case "nocert": noCert = true; break;
                    case "card": card = v; break;
                    case "state": statePath = v; break;
                    default: Console.Error.WriteLine("unknown option " + a); return 2;
                }
            }
            if (linkPath == null && tcpPort == 0)
            {
                Console.Error.WriteLine("usage: DeviceStandIn -link:<path> [-tcp:<port>] [-fw:] [-serial:] [-hw:] [-bl:] [-rt1050:] [-syslog:<folder>] [-pin:] [-pincancel] [-nocert] [-card:<hex TLV>] [-state:<file>]");
                return 2;
            }
            LoadState();
            if (linkPath != null)
            {
                OpenPty();
                new Thread(PtyLoop) { IsBackground = true }.Start();
            }
            if (tcpPort != 0)
            {
                new Thread(TcpLoop) { IsBackground = true }.Start();
                new Thread(WakeLoop) { IsBackground = true }.Start();
            }
            Log("ready: fw \"" + fw + "\", serial " + serial);
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            stopping = true;
            Log("stopping: unplug");
            if (linkPath != null)
                ClosePty();
            return 0;
        }

        static void Log(string s) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);

        // A new pty in raw mode; this program keeps the slave open too, so the SDK can close and reopen it freely.
        static void OpenPty()
        {
            int m = posix_openpt(O_RDWR | O_NOCTTY);
            if (m < 0 || grantpt(m) != 0 || unlockpt(m) != 0)
                throw new IOException("posix_openpt failed, errno " + Marshal.GetLastWin32Error());
            string slave = Marshal.PtrToStringAnsi(ptsname(m));
            int s = open(slave, O_RDWR | O_NOCTTY);
            byte[] t = new byte[256];
            if (s < 0 || tcgetattr(s, t) != 0)
                throw new IOException("cannot open " + slave + ", errno " + Marshal.GetLastWin32Error());
            cfmakeraw(t);
            tcsetattr(s, 0, t);
            unlink(linkPath);
            if (symlink(slave, linkPath) != 0)
                throw new IOException("cannot link " + linkPath + ", errno " + Marshal.GetLastWin32Error());
            lock (ptyLock)
            {
                masterFd = m;
                slaveFd = s;
                pty.Buf.Clear();
            }
            Log("pty " + slave + " linked at " + linkPath);
        }

        static void ClosePty()
        {
            lock (ptyLock)
            {
                unlink(linkPath);
                if (masterFd >= 0)
                    close(masterFd);
                if (slaveFd >= 0)
                    close(slaveFd);
                masterFd = slaveFd = -1;
            }
            Log("pty closed, " + linkPath + " removed");
        }

        static void PtyLoop()
        {
            byte[] buf = new byte[4096];
            PollFd[] p = new PollFd[1];
            while (!stopping)
            {
                int n = 0;
                lock (ptyLock)
                {
                    if (masterFd >= 0)
                    {
                        p[0] = new PollFd { fd = masterFd, events = POLLIN };
                        if (poll(p, 1, 0) > 0 && (p[0].revents & POLLIN) != 0)
                            n = (int)read(masterFd, buf, (IntPtr)buf.Length);
                    }
                }
                if (n > 0)
                    Feed(pty, buf, n);
                else
                    Thread.Sleep(20);
            }
        }

        static void TcpLoop()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, tcpPort);
            listener.Start();
            Log("listening on 127.0.0.1:" + tcpPort);
            while (!stopping)
            {
                Socket s = listener.AcceptSocket();
                s.NoDelay = true;
                Link l = new Link { Name = "tcp " + s.RemoteEndPoint, Sock = s };
                Log(l.Name + " connected");
                new Thread(() => TcpClientLoop(l)) { IsBackground = true }.Start();
            }
        }

        // Wake-on-LAN packets (6 x FF, then a MAC 16 times) on 127.0.0.1:9; binding port 9 needs root.
        static void WakeLoop()
        {
            UdpClient udp;
            try
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9));
            }
            catch (SocketException e)
            {
                Log("no wake listener on 127.0.0.1:9: " + e.Message);
                return;
            }
            IPEndPoint from = null;
            while (!stopping)
            {
                byte[] p = udp.Receive(ref from);
                string target = p.Length == 102 && p.Take(6).All(b => b == 0xFF) ? Hex(p.Skip(6).Take(6).ToArray()) : null;
                Log(target == null ? "wake: not a magic packet" : "wake: magic packet for " + target + (target == mac.ToLower() ? ", this reader wakes" : ""));
            }
        }

        static void TcpClientLoop(Link l)
        {
            byte[] buf = new byte[4096];
            try
            {
                int n;
                while ((n = l.Sock.Receive(buf)) > 0)
                    Feed(l, buf, n);
            }
            catch (Exception)
            {
            }
            Log(l.Name + " closed");
            l.Sock.Close();
        }

        // Collects bytes and hands each whole frame to Handle (frames may come split or joined).
        static void Feed(Link l, byte[] b, int n)
        {
            l.Buf.AddRange(b.Take(n));
            while (true)
            {
                if (l.Buf.Count > 0 && l.Buf[0] == 0x02) // NGA frame (RevA RKI): 02, body length LE 2, body, LRC, SUM, 03
                {
                    if (l.Buf.Count < 3 || l.Buf.Count < 6 + (l.Buf[1] | l.Buf[2] << 8))
                        return;
                    byte[] body = l.Buf.Skip(3).Take(l.Buf[1] | l.Buf[2] << 8).ToArray();
                    l.Buf.RemoveRange(0, body.Length + 6);
                    lock (handleLock)
                        HandleNga(l, body);
                    continue;
                }
                int h = IndexOfHeader(l.Buf);
                int skip = h < 0 ? Math.Max(0, l.Buf.Count - Header.Length + 1) : h;
                if (skip > 0)
                {
                    Log(l.Name + " <- skipped " + Hex(l.Buf.Take(skip).ToArray()));
                    l.Buf.RemoveRange(0, skip);
                }
                if (h < 0 || l.Buf.Count < 14 || l.Buf.Count < 16 + (l.Buf[12] << 8 | l.Buf[13]))
                    return;
                int total = 16 + (l.Buf[12] << 8 | l.Buf[13]);
                byte[] f = l.Buf.Take(total).ToArray();
                l.Buf.RemoveRange(0, total);
                lock (handleLock)
                    Handle(l, f);
            }
        }

        static int IndexOfHeader(List<byte> buf)
        {
            for (int i = 0; i + Header.Length <= buf.Count; i++)
            {
                int j = 0;
                while (j < Header.Length && buf[i + j] == Header[j])
                    j++;
                if (j == Header.Length)
                    return i;
            }
            return -1;
        }

        // One response frame per write, CRC high byte first, after a short pause.
        static void Send(Link l, byte cmd, byte status, byte[] data)
        {
            data = data ?? new byte[0];
            List<byte> f = new List<byte>(Header) { cmd, status, (byte)(data.Length >> 8), (byte)data.Length };
            f.AddRange(data);
            ushort crc = Crc(f.ToArray(), f.Count);
            f.Add((byte)(crc >> 8));
            f.Add((byte)crc);
            Write(l, f.ToArray());
        }

        // Writes one whole frame to the link, after a short pause.
        static void Write(Link l, byte[] frame)
        {
            Thread.Sleep(100);
            Log(l.Name + " -> " + Hex(frame));
            if (l.Sock != null)
            {
                try
                {
                    l.Sock.Send(frame);
                }
                catch (Exception e)
                {
                    Log(l.Name + " write failed: " + e.Message);
                }
                return;
            }
            lock (ptyLock)
            {
                for (int done = 0, w; masterFd >= 0 && done < frame.Length; done += w)
                {
                    byte[] rest = frame.Skip(done).ToArray();
                    w = (int)write(masterFd, rest, (IntPtr)rest.Length);
                    if (w <= 0)
                    {
                        Log("pty write failed, errno " + Marshal.GetLastWin32Error());
                        break;
                    }
                }
            }
        }

        // Reboot: the pty goes away (unplug), then a new one appears at the same link; a TCP client is dropped.
        static void Reboot(Link l)
        {
            Thread.Sleep(500); // let the SDK read the answer first: closing the master drops unread input
            if (l.Sock != null)
            {
                Log(l.Name + " reboot: closing the connection");
                l.Sock.Close();
                return;
            }
            Log("reboot: unplug, back in 2 s");
            ClosePty();
            Thread.Sleep(2000);
            if (!stopping)
                OpenPty();
        }

        // CRC-16/CCITT-FALSE: poly 0x1021, init 0xFFFF.
        static ushort Crc(byte[] d, int n)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < n; i++)
            {
                crc ^= d[i] << 8;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
            }
            return (ushort)crc;
        }

        static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "").ToLower();

        static byte[] Bytes(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);
    }
}
