// Camera stand-in: plays the serial camera board that Form1 talks to, on a pseudo-terminal.
// Usage: mono Camera.exe LINK PICTURE [PICTURE ...]
// LINK is linked to the terminal, to be opened as the serial port. Each packet that comes in
// (0xAA, a count N, then N bytes) is printed in hex on a line of its own, and each 0x0A packet
// is answered with one 80x60 frame made from the pictures in turn: for each pair of pixels,
// Cb, Y0, Cr, Y1, the inverse of Form1.setYUV.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace ZalreRia.Stubs
{
    static class Camera
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100;

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int symlink(string target, string linkPath);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        static void Main(string[] args)
        {
            byte[][] frames = new byte[args.Length - 1][];
            for (int i = 1; i < args.Length; i++)
                frames[i - 1] = makeFrame(args[i]);

            int master = posix_openpt(O_RDWR | O_NOCTTY);
            grantpt(master);
            unlockpt(master);
            string slave = Marshal.PtrToStringAnsi(ptsname(master));
            // Reading the master fails with EIO while no one holds the slave side open.
            open(slave, O_RDWR | O_NOCTTY);
            File.Delete(args[0]);
            symlink(slave, args[0]);

            int sent = 0;
            for (int start = next(master); start >= 0; start = next(master))
            {
                if (start != 0xAA)
                    continue;
                byte[] packet = new byte[2 + next(master)];
                packet[0] = 0xAA;
                packet[1] = (byte)(packet.Length - 2);
                for (int i = 2; i < packet.Length; i++)
                    packet[i] = (byte)next(master);
                Console.WriteLine(BitConverter.ToString(packet).Replace('-', ' '));
                if (packet.Length > 2 && packet[2] == 0x0A)
                    send(master, frames[sent++ % frames.Length]);
            }
        }

        // Returns the next byte from the terminal, or -1 when it is gone.
        static int next(int fd)
        {
            byte[] one = new byte[1];
            return (long)read(fd, one, (IntPtr)1) == 1 ? one[0] : -1;
        }

        static void send(int fd, byte[] frame)
        {
            for (int done = 0, n; done < frame.Length; done += n)
            {
                byte[] rest = new byte[frame.Length - done];
                Array.Copy(frame, done, rest, 0, rest.Length);
                n = (int)write(fd, rest, (IntPtr)rest.Length);
                if (n <= 0)
                    return;
            }
        }

        static byte[] makeFrame(string path)
        {
            byte[] frame = new byte[9600];
            using (Image picture = Image.FromFile(path))
            using (Bitmap bmp = new Bitmap(picture, 80, 60))
                for (int y = 0; y < 60; y++)
                    for (int x = 0; x < 80; x += 2)
                    {
                        Color a = bmp.GetPixel(x, y), b = bmp.GetPixel(x + 1, y);
                        int i = (y * 80 + x) * 2;
                        frame[i] = clip(128 + (-0.148 * (a.R + b.R) - 0.291 * (a.G + b.G) + 0.439 * (a.B + b.B)) / 2);
                        frame[i + 1] = luma(a);
                        frame[i + 2] = clip(128 + (0.439 * (a.R + b.R) - 0.368 * (a.G + b.G) - 0.071 * (a.B + b.B)) / 2);
                        frame[i + 3] = luma(b);
                    }
            return frame;
        }

        static byte luma(Color c)
        {
            return clip(16 + 0.257 * c.R + 0.504 * c.G + 0.098 * c.B);
        }

        static byte clip(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
