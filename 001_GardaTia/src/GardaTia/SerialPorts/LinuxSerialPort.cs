/*
 * ISerialPort for Linux tty devices (serial ports, USB serial, pseudo-terminals) through libc:
 * open(O_RDWR|O_NOCTTY|O_NONBLOCK) and back to blocking, raw termios with the baud rate and line
 * settings, DTR/RTS by ioctl (errors ignored: a pty has no modem lines). Read waits in 100 ms
 * poll() slices until it has MinimumBytesToRead bytes (at least one); it returns 0 only when the
 * other side hung up, and throws once Close() was called. Write after a hang-up does nothing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using GardaTia.SerialPorts.Abstractions;

namespace GardaTia.SerialPorts.LinuxSerialPort
{
    /// <summary>
    /// Settings are plain properties that only Open reads. Changing BaudRate, DataBits, Parity,
    /// StopBits, Handshake, DtrEnable or RtsEnable on an open port has no effect until the port is
    /// closed and opened again. ReadTimeout and MinimumBytesToRead are read on each Read call, and
    /// EnableDrain on each Flush.
    /// </summary>
    public class LinuxSerialPort : ISerialPort
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const int O_NONBLOCK = 0x800;
        private const int F_GETFL = 3;
        private const int F_SETFL = 4;
        private const int TCSANOW = 0;
        private const short POLLIN = 0x1;
        private const short POLLOUT = 0x4;
        private const short POLLERR = 0x8;
        private const short POLLHUP = 0x10;
        private const short POLLNVAL = 0x20;
        private const int EINTR = 4;
        private const int EIO = 5;
        private const int EAGAIN = 11;
        // termios flags (c_iflag at offset 0, c_cflag at offset 8)
        private const uint IXON = 0x400;
        private const uint IXOFF = 0x1000;
        private const uint CSIZE = 0x30;
        private const uint CS5 = 0x0;
        private const uint CS6 = 0x10;
        private const uint CS7 = 0x20;
        private const uint CS8 = 0x30;
        private const uint CSTOPB = 0x40;
        private const uint CREAD = 0x80;
        private const uint PARENB = 0x100;
        private const uint PARODD = 0x200;
        private const uint CLOCAL = 0x800;
        private const uint CMSPAR = 0x40000000;
        private const uint CRTSCTS = 0x80000000;
        /// <summary>
        /// These ioctl requests set (BIS) or clear (BIC) the modem-line bits passed by reference,
        /// here TIOCM_DTR or TIOCM_RTS.
        /// </summary>
        private const uint TIOCMBIS = 0x5416;
        private const uint TIOCMBIC = 0x5417;
        private const int TIOCM_DTR = 0x2;
        private const int TIOCM_RTS = 0x4;

        /// <summary>
        /// Sequential layout lets the array marshal as struct pollfd: the descriptor, the requested
        /// events, then the events poll reports back in revents.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        /// <summary>
        /// SetLastError makes errno available through Marshal.GetLastWin32Error. Every error path
        /// here reads it right after the failing call, before another libc call can overwrite it.
        /// </summary>
        [DllImport("libc", EntryPoint = "open", SetLastError = true)]
        private static extern int sys_open([MarshalAs(UnmanagedType.LPStr)] string path, int flags);
        [DllImport("libc", EntryPoint = "close", SetLastError = true)]
        private static extern int sys_close(int fd);
        /// <summary>
        /// read and write return ssize_t, hence IntPtr. Callers widen it with ToInt64 to tell -1
        /// apart from byte counts.
        /// </summary>
        [DllImport("libc", EntryPoint = "read", SetLastError = true)]
        private static extern IntPtr sys_read(int fd, [Out] byte[] buf, UIntPtr count);
        [DllImport("libc", EntryPoint = "write", SetLastError = true)]
        private static extern IntPtr sys_write(int fd, [In] byte[] buf, UIntPtr count);
        [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
        private static extern int sys_poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);
        [DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
        private static extern int sys_fcntl(int fd, int cmd, int arg);
        [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
        private static extern int sys_ioctl(int fd, UIntPtr request, ref int arg);
        /// <summary>
        /// The termios struct travels as a raw byte buffer. Open edits only its two flag words in
        /// place and never interprets the rest.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, [In, Out] byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int optionalActions, [In] byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern void cfmakeraw([In, Out] byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int cfsetispeed([In, Out] byte[] termios, uint speed);
        [DllImport("libc", SetLastError = true)]
        private static extern int cfsetospeed([In, Out] byte[] termios, uint speed);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcdrain(int fd);

        private readonly string path;
        /// <summary>
        /// fd is -1 whenever the port is not open. Read, Write and Flush copy it into a local
        /// first, so each call uses one descriptor value throughout, even if Close runs meanwhile.
        /// </summary>
        private int fd = -1;
        /// <summary>
        /// These are volatile so that a Close or hang-up recorded on one thread is noticed by a
        /// Read or Write running on another.
        /// </summary>
        private volatile bool closed;
        private volatile bool hungUp;
        private Stream stream;

        /// <summary>
        /// Defaults are 9600 baud, 8 data bits, no parity, one stop bit and no handshake. DTR and
        /// RTS stay false and ReadTimeout stays 0, so an unconfigured Read waits without limit.
        /// Nothing is opened until Open.
        /// </summary>
        public LinuxSerialPort(string portName)
        {
            path = portName;
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            MinimumBytesToRead = 1;
        }

        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake Handshake { get; set; }
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }
        /// <summary>Milliseconds Read waits for data; 0 or less waits until data or hang-up.</summary>
        public int ReadTimeout { get; set; }
        /// <summary>Read returns once it has this many bytes (at least one), or on hang-up.</summary>
        public int MinimumBytesToRead { get; set; }
        /// <summary>When set, Flush waits until the written bytes have been sent (tcdrain).</summary>
        public bool EnableDrain { get; set; }

        /// <summary>
        /// Checking closed alone is not enough, because the constructor leaves it false while fd is
        /// still -1.
        /// </summary>
        public bool IsOpen { get => fd >= 0 && !closed; }

        public Stream BaseStream
        {
            get
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException("The port " + path + " is not open.");
                }
                // Open makes a new stream object each time. A stream fetched before Close still
                // points at this port, and its Read and Write throw ObjectDisposedException while
                // the port is closed.
                return stream;
            }
        }

        public void Open()
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("The port " + path + " is already open.");
            }
            // The rate is converted before anything is opened, so an unsupported rate throws with
            // no descriptor left to close.
            uint speed = speedOf(BaudRate);
            // O_NOCTTY keeps the tty from becoming the process's controlling terminal. O_NONBLOCK
            // lets open return without waiting for the carrier line; it is cleared just below so
            // that read and write block.
            int f = sys_open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (f < 0)
            {
                throw new IOException("Could not open " + path + ": errno " + Marshal.GetLastWin32Error());
            }
            // If F_GETFL fails, the descriptor stays non-blocking. Read and Write then get EAGAIN
            // and retry, and Write first waits for POLLOUT.
            int flags = sys_fcntl(f, F_GETFL, 0);
            if (flags >= 0)
            {
                sys_fcntl(f, F_SETFL, flags & ~O_NONBLOCK);
            }

            byte[] termios = new byte[256];
            // tcgetattr fails on anything that is not a terminal, such as a regular file. errno is
            // captured before sys_close can change it.
            if (tcgetattr(f, termios) != 0)
            {
                int err = Marshal.GetLastWin32Error();
                sys_close(f);
                throw new IOException(path + " is not a terminal: errno " + err);
            }
            cfmakeraw(termios);
            // On Linux the speed is kept in c_cflag. So the speeds go in before cflag is read out
            // at offset 8, and writing cflag back keeps them.
            cfsetispeed(termios, speed);
            cfsetospeed(termios, speed);

            uint iflag = BitConverter.ToUInt32(termios, 0) & ~(IXON | IXOFF);
            // The mask clears every framing bit this method may set, so nothing from an earlier
            // setting survives. For example, a line left at 7E2 loses CSIZE, PARENB and CSTOPB
            // before 8N1 is built.
            uint cflag = BitConverter.ToUInt32(termios, 8) & ~(CSIZE | CSTOPB | PARENB | PARODD | CMSPAR | CRTSCTS);
            // CREAD enables the receiver. CLOCAL ignores the modem control lines, so reads work
            // without carrier detect.
            cflag |= CREAD | CLOCAL;
            // Any count other than 5, 6 or 7, including 0 or 9, falls back to 8 data bits.
            switch (DataBits)
            {
                case 5: cflag |= CS5; break;
                case 6: cflag |= CS6; break;
                case 7: cflag |= CS7; break;
                default: cflag |= CS8; break;
            }
            // termios has no 1.5 stop bits, so OnePointFive is sent as two. None and One leave
            // CSTOPB clear.
            if (StopBits == StopBits.Two || StopBits == StopBits.OnePointFive)
            {
                cflag |= CSTOPB;
            }
            // Parity.None matches no case and keeps PARENB cleared. CMSPAR fixes the parity bit:
            // with PARODD it is always 1 (Mark), without it always 0 (Space).
            switch (Parity)
            {
                case Parity.Odd: cflag |= PARENB | PARODD; break;
                case Parity.Even: cflag |= PARENB; break;
                case Parity.Mark: cflag |= PARENB | PARODD | CMSPAR; break;
                case Parity.Space: cflag |= PARENB | CMSPAR; break;
            }
            // RequestToSendXOnXOff passes both tests, so it turns on hardware and software flow
            // control together.
            if (Handshake == Handshake.RequestToSend || Handshake == Handshake.RequestToSendXOnXOff)
            {
                cflag |= CRTSCTS;
            }
            if (Handshake == Handshake.XOnXOff || Handshake == Handshake.RequestToSendXOnXOff)
            {
                iflag |= IXON | IXOFF;
            }
            // BitConverter uses the machine byte order, the same order tcgetattr wrote, so the
            // words return exactly where they were read.
            Array.Copy(BitConverter.GetBytes(iflag), 0, termios, 0, 4);
            Array.Copy(BitConverter.GetBytes(cflag), 0, termios, 8, 4);
            // TCSANOW applies the settings at once, without waiting for pending output to drain.
            if (tcsetattr(f, TCSANOW, termios) != 0)
            {
                int err = Marshal.GetLastWin32Error();
                sys_close(f);
                throw new IOException("Could not set the line settings of " + path + ": errno " + err);
            }

            // Both lines are set explicitly on every Open, so a false value lowers a line that was
            // left raised.
            int dtr = TIOCM_DTR;
            sys_ioctl(f, new UIntPtr(DtrEnable ? TIOCMBIS : TIOCMBIC), ref dtr);
            int rts = TIOCM_RTS;
            sys_ioctl(f, new UIntPtr(RtsEnable ? TIOCMBIS : TIOCMBIC), ref rts);

            // fd is published last, so IsOpen stays false until every setting is in place. Any
            // failure above leaves fd at -1.
            hungUp = false;
            closed = false;
            fd = f;
            stream = new LinuxSerialStream(this);
        }

        public void Close()
        {
            // closed is set before the descriptor is closed. A Read waiting in poll therefore
            // throws ObjectDisposedException once its current 100 ms slice ends, or at once on
            // POLLNVAL. Calling Close twice, or before Open, only sets closed.
            closed = true;
            int f = fd;
            fd = -1;
            if (f >= 0)
            {
                sys_close(f);
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // A count of 0 or less returns 0 without touching the port, even when the port is
            // closed.
            if (count <= 0)
            {
                return 0;
            }
            // The target is clamped to 1..count. MinimumBytesToRead 0 with count 10 gives 1;
            // MinimumBytesToRead 8 with count 4 gives 4, so Read can always finish.
            int wanted = Math.Min(Math.Max(MinimumBytesToRead, 1), count);
            // The deadline is used only when ReadTimeout is above 0, and only after a poll slice
            // with no data. With ReadTimeout 250 on a silent line, the third empty slice, about
            // 300 ms in, ends the wait.
            DateTime deadline = DateTime.Now.AddMilliseconds(ReadTimeout);
            int total = 0;
            PollFd[] pfd = new PollFd[1];
            while (true)
            {
                int f = fd;
                if (closed || f < 0)
                {
                    throw new ObjectDisposedException("LinuxSerialPort", "The port " + path + " is closed.");
                }
                pfd[0].fd = f;
                pfd[0].events = POLLIN;
                pfd[0].revents = 0;
                // Short slices instead of one long wait mean both Close and the deadline are
                // checked regularly.
                int r = sys_poll(pfd, new UIntPtr(1), 100);
                if (r < 0)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (err == EINTR)
                    {
                        continue;
                    }
                    throw new IOException("poll on " + path + " failed: errno " + err);
                }
                if (r == 0)
                {
                    if (ReadTimeout > 0 && DateTime.Now >= deadline)
                    {
                        // Bytes already gathered count as a result. With wanted 8 and 3 bytes
                        // received before the deadline, Read returns 3 instead of throwing.
                        if (total > 0)
                        {
                            return total;
                        }
                        throw new TimeoutException("No data from " + path + " within " + ReadTimeout + " ms.");
                    }
                    continue;
                }
                // POLLNVAL means the descriptor was closed while being polled.
                if (closed || (pfd[0].revents & POLLNVAL) != 0)
                {
                    throw new ObjectDisposedException("LinuxSerialPort", "The port " + path + " is closed.");
                }
                // POLLIN is checked before POLLHUP, so bytes still buffered at a hang-up are
                // delivered first.
                if ((pfd[0].revents & POLLIN) != 0)
                {
                    // At most the space left, count - total, is read into a fresh array, which is
                    // then copied to offset + total in the caller's buffer.
                    byte[] temp = new byte[count - total];
                    long n = sys_read(f, temp, new UIntPtr((uint)temp.Length)).ToInt64();
                    if (n > 0)
                    {
                        Array.Copy(temp, 0, buffer, offset + total, (int)n);
                        total += (int)n;
                        // Read returns as soon as wanted is reached, which may be fewer bytes than
                        // count.
                        if (total >= wanted)
                        {
                            return total;
                        }
                        continue;
                    }
                    if (n < 0)
                    {
                        int err = Marshal.GetLastWin32Error();
                        // EAGAIN appears only if the descriptor was left non-blocking, and EINTR
                        // after a signal. Both simply poll again.
                        if (err == EINTR || err == EAGAIN)
                        {
                            continue;
                        }
                        // EIO falls through to the hang-up handling, just as read returning 0
                        // does; any other errno throws.
                        if (err != EIO)
                        {
                            throw new IOException("read on " + path + " failed: errno " + err);
                        }
                    }
                    // read() == 0 or EIO: the other side is gone
                    hungUp = true;
                    // Partial data is still returned. The next Read then finds the hang-up again
                    // and returns 0.
                    return total;
                }
                // An error or hang-up with nothing to read ends the call with what was gathered so
                // far.
                if ((pfd[0].revents & (POLLHUP | POLLERR)) != 0)
                {
                    hungUp = true;
                    return total;
                }
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            int f = fd;
            // A closed port throws. A count of 0 skips the loop.
            if (closed || f < 0)
            {
                throw new ObjectDisposedException("LinuxSerialPort", "The port " + path + " is closed.");
            }
            int written = 0;
            while (written < count && !hungUp)
            {
                // write takes the array from its start, so each pass copies the unwritten tail to
                // a fresh array. A short write of 3 of 10 bytes leads to a second call with the
                // remaining 7.
                byte[] temp = new byte[count - written];
                Array.Copy(buffer, offset + written, temp, 0, temp.Length);
                long n = sys_write(f, temp, new UIntPtr((uint)temp.Length)).ToInt64();
                if (n >= 0)
                {
                    written += (int)n;
                    continue;
                }
                int err = Marshal.GetLastWin32Error();
                if (err == EINTR)
                {
                    continue;
                }
                if (err == EAGAIN)
                {
                    // Waits up to 100 ms for room in the output buffer, then retries whatever poll
                    // reported.
                    PollFd[] pfd = new PollFd[] { new PollFd { fd = f, events = POLLOUT } };
                    sys_poll(pfd, new UIntPtr(1), 100);
                    continue;
                }
                // On EIO the unsent bytes are dropped without an exception, and later Writes skip
                // the loop.
                if (err == EIO)
                {
                    hungUp = true;
                    return;
                }
                throw new IOException("write on " + path + " failed: errno " + err);
            }
        }

        public void Flush()
        {
            int f = fd;
            // Without EnableDrain, Flush returns at once even though written bytes may still be
            // queued in the driver.
            if (EnableDrain && f >= 0 && !closed && !hungUp)
            {
                tcdrain(f);
            }
        }

        /// <summary>
        /// Maps a baud rate to the termios speed code used by cfsetispeed and cfsetospeed. Only the
        /// listed rates are accepted; 14400, for example, makes Open throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static uint speedOf(int baud)
        {
            switch (baud)
            {
                case 0: return 0x0;
                case 50: return 0x1;
                case 75: return 0x2;
                case 110: return 0x3;
                case 134: return 0x4;
                case 150: return 0x5;
                case 200: return 0x6;
                case 300: return 0x7;
                case 600: return 0x8;
                case 1200: return 0x9;
                case 1800: return 0xA;
                case 2400: return 0xB;
                case 4800: return 0xC;
                case 9600: return 0xD;
                case 19200: return 0xE;
                case 38400: return 0xF;
                case 57600: return 0x1001;
                case 115200: return 0x1002;
                case 230400: return 0x1003;
                case 460800: return 0x1004;
                case 500000: return 0x1005;
                case 576000: return 0x1006;
                case 921600: return 0x1007;
                case 1000000: return 0x1008;
                case 1152000: return 0x1009;
                case 1500000: return 0x100A;
                case 2000000: return 0x100B;
                case 2500000: return 0x100C;
                case 3000000: return 0x100D;
                case 3500000: return 0x100E;
                case 4000000: return 0x100F;
            }
            throw new ArgumentOutOfRangeException("BaudRate", baud, "Baud rate not supported by termios.");
        }

        /// <summary>The port as a Stream (BaseStream); closing the stream closes the port.</summary>
        private class LinuxSerialStream : Stream
        {
            private readonly LinuxSerialPort port;

            public LinuxSerialStream(LinuxSerialPort port)
            {
                this.port = port;
            }

            public override bool CanRead { get => true; }
            public override bool CanWrite { get => true; }
            /// <summary>
            /// A serial line has no length or position, so Length, Position, Seek and SetLength all
            /// throw NotSupportedException.
            /// </summary>
            public override bool CanSeek { get => false; }
            /// <summary>
            /// CanTimeout is true because ReadTimeout maps onto the port's own property, and
            /// port.Read throws TimeoutException when it expires.
            /// </summary>
            public override bool CanTimeout { get => true; }
            public override int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return port.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                port.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                port.Flush();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Dispose() and Stream.Close both arrive here with disposing true.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    port.Close();
                }
                base.Dispose(disposing);
            }
        }
    }
}
