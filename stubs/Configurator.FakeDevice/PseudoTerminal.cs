/*
 * Part of the stand-in for the H6H2 controller: a Linux pseudo-terminal whose slave is linked to
 * a path, so that the program opens that path as its serial port.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Configurator.FakeDevice
{
    public sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const int TCSANOW = 0;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, ulong count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private readonly int _master;
        private readonly int _slave;

        /// <summary>
        /// Opens a pseudo-terminal in raw mode and links its slave to path
        /// </summary>
        public PseudoTerminal(string path)
        {
            Path = path;
            _master = Check(posix_openpt(O_RDWR | O_NOCTTY), "posix_openpt");
            Check(grantpt(_master), "grantpt");
            Check(unlockpt(_master), "unlockpt");
            SlaveName = Marshal.PtrToStringAnsi(ptsname(_master));
            // the held slave keeps the master alive while the program closes and reopens the port
            _slave = Check(open(SlaveName, O_RDWR | O_NOCTTY), "open slave");
            var termios = new byte[256];
            Check(tcgetattr(_slave, termios), "tcgetattr");
            cfmakeraw(termios);
            Check(tcsetattr(_slave, TCSANOW, termios), "tcsetattr");
            File.Delete(path);
            File.CreateSymbolicLink(path, SlaveName);
        }

        public string Path { get; }
        public string SlaveName { get; }

        /// <summary>
        /// Waits up to timeoutMilliseconds for data, returns the count read (0: none)
        /// </summary>
        public int Read(byte[] buffer, int timeoutMilliseconds)
        {
            var fds = new[] { new PollFd { Fd = _master, Events = POLLIN } };
            if (poll(fds, 1, timeoutMilliseconds) <= 0 || (fds[0].Revents & POLLIN) == 0)
            {
                return 0;
            }

            return Math.Max(0, (int)read(_master, buffer, buffer.Length));
        }

        public void Write(byte[] data)
        {
            write(_master, data, data.Length);
        }

        public void Dispose()
        {
            File.Delete(Path);
            close(_slave);
            close(_master);
        }

        private static int Check(int result, string call)
        {
            if (result < 0)
            {
                throw new IOException($"{call} failed with errno {Marshal.GetLastWin32Error()}");
            }

            return result;
        }
    }
}
