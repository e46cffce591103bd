using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZalreRia.Tests
{
    /// <summary>
    /// Runs Form1 against the camera stand-in from stubs/, which prints each packet it gets.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        static readonly Color grey = Color.FromArgb(128, 128, 128);
        static readonly Color skin = Color.FromArgb(224, 172, 140);

        /// <summary>
        /// A fresh random folder for each test instance, holding each link and its PNG; Dispose
        /// deletes it with everything inside.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly List<string> packets = new List<string>();
        Process camera;
        Form1 form;

        public Form1Tests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WindowStarts()
        {
            using (Process program = Process.Start("mono", "\"" + typeof(Form1).Assembly.Location + "\""))
            {
                // The test passes only if the program is still running after three seconds; one
                // that exits sooner fails, and one that does not is killed first.
                bool exited = program.WaitForExit(3000);
                if (!exited)
                    program.Kill();
                Assert.False(exited);
            }
        }

        [Fact]
        public void OpenSendsBothSetupPackets()
        {
            open(picture());
            Assert.True(waitFor(() => packets.Count >= 2));
            Assert.Equal(new[] { "AA 03 04 D4 00", "AA 06 03 00 00 A0 78 05" }, packets.ToArray());

            // A second OPEN opens the port again and sends both packets again.
            ((Button)form.Controls["button3"]).PerformClick();
            Assert.True(waitFor(() => packets.Count >= 4));
            Assert.Equal(new[] { "AA 03 04 D4 00", "AA 06 03 00 00 A0 78 05" }, packets.GetRange(2, 2).ToArray());
        }

        [Fact]
        public void StartOutlinesSkinAreasInRedAndCountsThem()
        {
            open(picture(new Rectangle(10, 10, 20, 20), new Rectangle(46, 20, 24, 28)));
            Assert.Equal("2", capture());

            Bitmap image = (Bitmap)((PictureBox)form.Controls["pictureBox1"]).Image;
            // One expand and two contracts leave the first area at columns and rows 11 to 28.
            Color edge = image.GetPixel(11, 20);
            // The edge pixel must be some shade of pure red, while (20, 20) lies deep inside and
            // keeps the skin colour within 3 per channel after the YUV round trip.
            Assert.True(edge.R > 0 && edge.G == 0 && edge.B == 0);
            Color inside = image.GetPixel(20, 20);
            Assert.InRange(inside.R, skin.R - 3, skin.R + 3);
            Assert.InRange(inside.G, skin.G - 3, skin.G + 3);
            Assert.InRange(inside.B, skin.B - 3, skin.B + 3);
        }

        [Fact]
        public void StartBeforeOpenWaitsForThePort()
        {
            form = new Form1();
            form.Show();
            ((Button)form.Controls["button1"]).PerformClick();
            // A condition that never holds just pumps messages for 300 ms; with no port open, no
            // frame is counted and textBox1 stays empty.
            waitFor(() => false, 300);
            Assert.Equal("", form.Controls["textBox1"].Text);
        }

        [Fact]
        public void StopEndsCapture()
        {
            open(picture());
            capture();
            Thread.Sleep(300);
            int requests = packets.Count;
            waitFor(() => false, 500);
            Assert.Equal(requests, packets.Count);
        }

        [Fact]
        public void CountFollowsSkinHueAndSize()
        {
            // Expected zero: plain grey, a blue square, a 2x2 square and a 4x40 strip on the left
            // border.
            Assert.Equal("0", captureFrom(picture()));
            Assert.Equal("0", captureFrom(picture(Color.Blue, new Rectangle(10, 10, 40, 40))));
            Assert.Equal("0", captureFrom(picture(new Rectangle(20, 20, 2, 2))));
            Assert.Equal("0", captureFrom(picture(new Rectangle(0, 10, 4, 40))));
            Bitmap hole = picture(new Rectangle(10, 10, 40, 40));
            using (Graphics g = Graphics.FromImage(hole))
                g.FillRectangle(new SolidBrush(grey), 24, 24, 12, 12);
            // A 40x40 skin square with a 12x12 grey hole in its middle must count as 2.
            Assert.Equal("2", captureFrom(hole));
        }

        static Bitmap picture(params Rectangle[] areas)
        {
            return picture(skin, areas);
        }

        // A grey 80x60 picture with the areas filled in the colour.
        static Bitmap picture(Color color, params Rectangle[] areas)
        {
            Bitmap bmp = new Bitmap(80, 60);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(grey);
                foreach (Rectangle area in areas)
                    g.FillRectangle(new SolidBrush(color), area);
            }
            return bmp;
        }

        // Starts the camera stand-in on the picture, then opens its port from a new Form1.
        void open(Bitmap picture)
        {
            close();
            string link = Path.Combine(folder, Path.GetRandomFileName());
            picture.Save(link + ".png", ImageFormat.Png);
            string camerapath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Camera.exe");
            camera = new Process();
            camera.StartInfo = new ProcessStartInfo("mono", "\"" + camerapath + "\" \"" + link + "\" \"" + link + ".png\"");
            camera.StartInfo.UseShellExecute = false;
            camera.StartInfo.RedirectStandardOutput = true;
            camera.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (packets) packets.Add(e.Data); };
            camera.Start();
            camera.BeginOutputReadLine();
            Assert.True(waitFor(() => File.Exists(link)));

            form = new Form1();
            form.Show();
            form.Controls["comTextBox"].Text = link;
            ((Button)form.Controls["button3"]).PerformClick();
        }

        void close()
        {
            if (form != null)
                form.Dispose();
            if (camera != null)
            {
                camera.Kill();
                camera.WaitForExit();
                camera.Dispose();
            }
            lock (packets)
                packets.Clear();
        }

        string captureFrom(Bitmap picture)
        {
            open(picture);
            return capture();
        }

        // Presses START, lets timer1 run until a frame has been counted, then presses STOP.
        string capture()
        {
            Control count = form.Controls["textBox1"];
            ((Button)form.Controls["button1"]).PerformClick();
            // Any text in textBox1 means at least one frame was counted; the wait allows up to ten
            // seconds.
            Assert.True(waitFor(() => count.Text != ""));
            ((Button)form.Controls["button2"]).PerformClick();
            return count.Text;
        }

        // Pumps the window's messages until the condition holds or the time is up.
        static bool waitFor(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                // The test thread owns the form, so timer ticks and handlers run only while
                // messages are pumped here.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
