/*
 * Runs a video player library against three small solid-colour PNG images, written to a fresh
 * temporary directory together with a 200x150 panel shown on a real form. Each test builds a
 * player through the Player helper, which checks the build result and adds all three images as
 * sources. Renderer reaches the player's private filter field by reflection, so each test can
 * compare what the player reports with what the renderer actually received. Tests also read back
 * pixels from bitmaps and from the screen. Dispose closes the form and removes the directory along
 * with any file a test saved there.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DraleTix;
using Xunit;
using static Tests.FormsHelper;

namespace Tests
{
    /// <summary>
    /// Marked unsafe because some tests take the address of local structs (RECT, VIDEOINFOHEADER2)
    /// to pass to the conversion and deinterlace calls.
    /// </summary>
    public unsafe class DraleTixTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder, so each test instance has its own directory and cannot read another
        /// test's images or saved files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "draletix-" + Guid.NewGuid().ToString("N"));
        readonly Panel panel = new Panel { Size = new Size(200, 150) };
        readonly Form form;
        readonly StringCollection files = new StringCollection();

        public DraleTixTests()
        {
            Directory.CreateDirectory(dir);
            // Image i is (40+10i)x(30+10i): red 40x30, lime 50x40, blue 60x50. The first source
            // decides the 40x30 video size and the red pixels that later tests expect.
            var colours = new[] { Color.Red, Color.Lime, Color.Blue };
            for (int i = 0; i < 3; i++)
            {
                string file = Path.Combine(dir, "image" + i + ".png");
                using (var b = new Bitmap(40 + 10 * i, 30 + 10 * i))
                {
                    using (var g = Graphics.FromImage(b)) g.Clear(colours[i]);
                    b.Save(file);
                }
                files.Add(file);
            }
            // The form is shown only once the images exist; the panel needs a live window handle
            // because the player and the overlay calls are given it.
            form = Show(panel);
        }

        public void Dispose()
        {
            form.Dispose();
            // The recursive delete also removes files the tests write into the directory, such as
            // the saved graph and the device list.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Looked up again on every use rather than cached, because CreateRenderer swaps the filter
        /// and the EVR checks need the new renderer.
        /// </summary>
        static VideoRenderer Renderer(DSGraph player) => VideoRenderer.FromFilter(Field<DSFilter>(player, "pVMRFilter").GetFilter());

        VideoPlayer Player(bool vmr9)
        {
            var player = new VideoPlayer(panel, vmr9, 1);
            // A non-negative build result counts as success, the same convention the later calls
            // use when a negative return marks a refusal.
            Assert.True(player.GetBuildError() >= 0);
            player.AddSrcFileNames(files);
            return player;
        }

        [Fact]
        public void PlayerMixesSourcesWithEqualAlphaAndRefusesMissingFile()
        {
            using (var player = Player(true))
            {
                var renderer = Renderer(player);
                // Three sources share the mix equally, so each stream's alpha is 1/3.
                Assert.Equal(new[] { 1f / 3, 1f / 3, 1f / 3 }, new[] { renderer.Alpha[0], renderer.Alpha[1], renderer.Alpha[2] });
                // A missing file is refused with a negative result and is not counted, so the
                // source count stays at three.
                Assert.True(player.AddSrcFileName(Path.Combine(dir, "missing.png")) < 0);
                Assert.Equal(3, Field<int>(player, "srcCount"));
            }
        }

        [Fact]
        public void VideoSizeCurrentImageAndRepaintShowTheFirstSource()
        {
            using (var player = Player(true))
            {
                // The reported size is that of the first (red, 40x30) source.
                Assert.Equal(new Size(40, 30), player.GetVideoSize());
                using (var image = player.GetCurrentImage())
                {
                    Assert.Equal(new Size(40, 30), image.Size);
                    Assert.Equal(Color.Red.ToArgb(), image.GetPixel(5, 25).ToArgb());
                }
                var copy = new Bitmap(40, 30, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                // Copying into a bitmap of exactly the image size returns 0 and fills it up to its
                // right edge.
                Assert.Equal(0, player.GetCurrentImage(copy, 0, 0));
                Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(39, 0).ToArgb());
                // Into a wider bitmap: only the DIB's rectangle changes
                var wide = new Bitmap(60, 40, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                Assert.Equal(0, player.GetCurrentImage(wide, 0, 0));
                Assert.Equal(Color.Red.ToArgb(), wide.GetPixel(39, 29).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), wide.GetPixel(50, 29).ToArgb());

                // The whole 40x30 source is mapped onto an 80x60 area at (10,10). On screen,
                // (50,40) falls inside that area and (5,5) falls outside it.
                Rectangle src = new Rectangle(0, 0, 40, 30), dst = new Rectangle(10, 10, 80, 60);
                Assert.Equal(0, player.SetVideoPosition(ref src, ref dst));
                Assert.Equal(dst, Renderer(player).DestinationRect);
                player.RepaintVideo();
                // Pumps messages so the repaint reaches the panel before the screen is captured.
                Application.DoEvents();
                using (var screen = new Bitmap(200, 150))
                {
                    using (var g = Graphics.FromImage(screen))
                        g.CopyFromScreen(panel.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                    Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(50, 40).ToArgb());
                    Assert.NotEqual(Color.Red.ToArgb(), screen.GetPixel(5, 5).ToArgb());
                }
                // With null, the destination is reset to the panel's whole client rectangle.
                Assert.Equal(0, player.FitToContainer(null));
                Assert.Equal(panel.ClientRectangle, Renderer(player).DestinationRect);
            }
        }

        [Fact]
        public void RectangleConversionsKeepTheSize()
        {
            // dsRect stores inclusive edges: right = 10+640-1 = 649 and bottom = 20+480-1 = 499.
            // The native RECT uses exclusive edges, 650 and 500. Both round trips must give back
            // the same 640x480 rectangle.
            Rectangle rect = new Rectangle(10, 20, 640, 480), back = new Rectangle();
            var inclusive = new dsRect();
            dsRect.Copy(inclusive, ref rect);
            Assert.Equal(new[] { 649, 499 }, new[] { inclusive.right, inclusive.bottom });
            dsRect.Copy(ref back, inclusive);
            Assert.Equal(rect, back);
            RECT native;
            dsRect.Copy(&native, inclusive);
            Assert.Equal(new[] { 650, 500 }, new[] { native.right, native.bottom });
            back = new Rectangle();
            dsRect.Copy(ref back, &native);
            Assert.Equal(rect, back);
        }

        [Fact]
        public void LayoutsReachTheMixer()
        {
            using (var player = Player(true))
            {
                var rect = new NormRect();
                // A vertical divide with scaling places stream 1 in the bottom-right quarter of
                // the output.
                Assert.Equal(0, player.PlaceAutomatically(MIXER_MODE.Divide | MIXER_MODE.Scale, MIXER_MODE.Vertical));
                player.GetOuputRect(1, rect);
                Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, new[] { rect.top, rect.left, rect.bottom, rect.right });

                // Picture-in-picture puts stream 2 in a 0.65–0.95 inset, sets stream 1's z-order
                // to 1 and sets stream 0's alpha to 0.75.
                Assert.Equal(0, player.PlaceAutomatically(MIXER_MODE.PIP | MIXER_MODE.Mix, 1));
                player.GetOuputRect(2, rect);
                Assert.Equal(new[] { 0.65f, 0.65f, 0.95f, 0.95f }, new[] { rect.top, rect.left, rect.bottom, rect.right });
                player.GetZOrder(1, out int z);
                Assert.Equal(1, z);
                Assert.Equal(0.75f, Renderer(player).Alpha[0]);

                // Mirroring swaps the left and right edges of the inset. ScaleMax then stretches
                // stream 2 over the whole output.
                player.MirrorH(2);
                player.GetOuputRect(2, rect);
                Assert.Equal(0.95f, rect.left);
                Assert.Equal(0.65f, rect.right);
                player.ScaleMax(2);
                player.GetOuputRect(2, rect);
                Assert.Equal(new[] { 0f, 0f, 1f, 1f }, new[] { rect.top, rect.left, rect.bottom, rect.right });

                // After a plain divide, AutoScale gives stream 0 the top half of the output
                // (bottom 0.5, full width).
                player.PlaceAutomatically(MIXER_MODE.Divide, 0);
                Assert.Equal(0, player.AutoScale());
                player.GetOuputRect(0, rect);
                Assert.Equal(new[] { 0f, 0f, 0.5f, 1f }, new[] { rect.top, rect.left, rect.bottom, rect.right });

                Assert.Equal(0, player.SetZOrder(2, 7));
                player.GetZOrder(2, out z);
                Assert.Equal(7, z);
                // The renderer gets the combined bits, and GetMixingPref returns exactly the flags
                // that were passed in.
                uint flags = (uint)(VMRMixerPrefs.NoDecimation | VMRMixerPrefs.BiLinearFiltering | VMRMixerPrefs.RenderTargetRGB);
                Assert.Equal(0, player.SetMixingPref(flags));
                Assert.Equal(0x1011u, Renderer(player).MixingPrefs);
                player.GetMixingPref(out uint back);
                Assert.Equal(flags, back);
            }
        }

        [Fact]
        public void OverlayDrawingReachesTheRendererAlphaBitmap()
        {
            using (var player = Player(true))
            {
                // The overlay DC is opened at 100x80 before drawing; PrepareToBlend then hands
                // what was drawn to the renderer as its alpha bitmap at alpha 0.5.
                player.GetOverlayDC(panel.Handle, 100, 80);
                player.DrawLine(Color.Red, new Point(0, 5), new Point(99, 5));
                player.FillPie(Color.Blue, 10, 20, 40, 40, 0f, (float)Math.PI);
                player.DrawString("Hi", new Font(FontFamily.GenericSansSerif, 12), Color.White, 60, 40);
                Assert.Equal(0, player.PrepareToBlend(panel.Handle, true, 0.5f, 100, 80));
                var renderer = Renderer(player);
                Assert.Equal(0.5f, renderer.AlphaBitmapAlpha);
                var bitmap = renderer.AlphaBitmap;
                Assert.Equal(new Size(100, 80), bitmap.Size);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 5).ToArgb());
                // The upper half of the pie is filled
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(30, 32).ToArgb());
                // A point below the filled half keeps the black background.
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(30, 50).ToArgb());
                // The whole area right of and below the text origin is scanned for any white
                // pixel, since the exact glyph pixels depend on the font.
                bool text = false;
                for (int x = 60; x < 100 && !text; x++)
                    for (int y = 40; y < 80 && !text; y++)
                        text = bitmap.GetPixel(x, y).ToArgb() == Color.White.ToArgb();
                Assert.True(text);
                // Passing false removes the alpha bitmap from the renderer.
                Assert.Equal(0, player.PrepareToBlend(panel.Handle, false, 0.5f, 100, 80));
                Assert.Null(renderer.AlphaBitmap);
            }
        }

        [Fact]
        public void TimeFormatAndGraphFile()
        {
            string saved = Environment.CurrentDirectory;
            try
            {
                // The graph is saved from a relative path, so the current directory is set to the
                // test folder and always restored afterwards. The graph is expected there as
                // capture.grf: the folder part of the path is dropped and the extension replaced.
                Environment.CurrentDirectory = dir;
                using (var player = Player(true))
                {
                    Assert.Equal(0, player.SetTimeFormat(TimeFormat.Frame));
                    Assert.Equal((int)TimeFormat.Frame, player.GetTimeFormatW());
                    Assert.True(player.SaveGraphFile(Path.Combine("somewhere", "capture.avi")));
                    string graph = File.ReadAllText(Path.Combine(dir, "capture.grf"));
                    Assert.Contains("Video Mixing Renderer 9", graph);
                    Assert.Contains(files[2], graph);
                }
            }
            finally { Environment.CurrentDirectory = saved; }
        }

        [Fact]
        public void Vmr7AndEvrDoWhatTheirRendererOffers()
        {
            // With vmr9 false the player builds on VMR7, and the equal 1/3 alphas still apply.
            using (var player = Player(false))
            {
                Assert.False(player.VMR9Used);
                Assert.Equal(1f / 3, Renderer(player).Alpha[2]);
                var prefs = VMRMixerPrefs.ARAdjustXorY | VMRMixerPrefs.BiLinearFiltering | VMRMixerPrefs.PointFiltering
                    | VMRMixerPrefs.RenderTargetYUV420 | VMRMixerPrefs.DynamicSwitchToBOB;
                // VMR7 has no non-square mixing: that bit is dropped
                Assert.Equal(0, player.SetMixingPref((uint)(prefs | VMRMixerPrefs.NonSquareMixing)));
                Assert.Equal(0x10234u, Renderer(player).MixingPrefs);
                // The read-back flags leave out the non-square bit that VMR7 dropped.
                player.GetMixingPref(out uint back);
                Assert.Equal((uint)prefs, back);

                // Switching to EVR replaces the filter, so the renderer is fetched again.
                Assert.Equal(0, player.CreateRenderer(panel.Handle, RendererTypes.EVR));
                var evr = Renderer(player);
                Assert.Equal(0, player.SetNumberOfStreams(2));
                var rect = new NormRect();
                rect.Set(0.1f, 0.2f, 0.3f, 0.4f);
                // The normalised rectangle passed for stream 1 is stored unchanged in the EVR's
                // output rectangles.
                Assert.Equal(0, player.SetOuputRect(1, rect));
                Assert.Equal(0.4f, evr.OutputRect[1].right);
                // EVR mixes no per-stream alpha, but takes an overlay
                Assert.True(player.SetAlpha(0, 0.5f) < 0);
                player.GetOverlayDC(panel.Handle, 20, 10);
                player.DrawLine(Color.Lime, new Point(0, 5), new Point(19, 5));
                Assert.Equal(0, player.PrepareToBlend(panel.Handle, true, 0.25f, 20, 10));
                Assert.Equal(Color.Lime.ToArgb(), evr.AlphaBitmap.GetPixel(10, 5).ToArgb());
                // The EVR reports an empty video size.
                Assert.Equal(Size.Empty, player.GetVideoSize());
            }
        }

        [Fact]
        public void Vmr7AndVmr9DeinterlaceAnInterlacedVideoOnly()
        {
            // The same checks run for VMR9 and then for VMR7.
            foreach (bool vmr9 in new[] { true, false })
                using (var player = Player(vmr9))
                {
                    var filter = Field<DSFilter>(player, "pVMRFilter");
                    Assert.True(filter.HasDeinterlaceCapabilities());
                    // AvgTimePerFrame is in 100-nanosecond units, so 400000 is 40 ms per frame.
                    // The negative height marks a top-down 720x576 frame.
                    var header = new VIDEOINFOHEADER2 { AvgTimePerFrame = 400000, dwInterlaceFlags = 0x1 | 0x4 };
                    header.bmiHeader.biWidth = 720;
                    header.bmiHeader.biHeight = -576;
                    Assert.Equal(0, filter.SetDSDeinterlaceMode(&header));
                    // Every stream is switched to bob deinterlacing.
                    Assert.All(Renderer(player).DeinterlaceMode, mode => Assert.Equal(GUID.From(VideoRenderer.BobDeinterlaceMode), mode));

                    // Stream 0 is cleared first, so the check after the refusal proves that a
                    // header without interlace flags leaves the mode untouched.
                    Renderer(player).DeinterlaceMode[0] = default;
                    header.dwInterlaceFlags = 0;
                    Assert.True(filter.SetDSDeinterlaceMode(&header) < 0);
                    Assert.Equal(default(GUID), Renderer(player).DeinterlaceMode[0]);
                }
        }

        [Fact]
        public void GraphRegisteredInRotIsRevokedOnDispose()
        {
            // The static switch is turned off again in finally, so graphs built by other tests are
            // not registered.
            DSGraph.RegisterGraphsInROT = true;
            try
            {
                var player = Player(true);
                uint id = Field<uint>(player, "registeredGraphId");
                Assert.NotEqual(0u, id);
                player.Dispose();
                // Revoking the id again fails with E_INVALIDARG, which shows Dispose already
                // revoked it.
                Assert.Equal(ComObject.E_INVALIDARG, RunningObjectTable.Instance.Revoke(id));
            }
            finally { DSGraph.RegisterGraphsInROT = false; }
        }

        [Fact]
        public void VideoInputDevicesComeFromTheDeviceFile()
        {
            string devices = Path.Combine(dir, "devices.txt");
            // The duplicate "Cam" is expected back as "Cam#1", and "Camcorder;DV" as the name
            // "Camcorder" flagged as a DV device.
            File.WriteAllLines(devices, new[] { "Cam", "Cam", "Camcorder;DV" });
            Environment.SetEnvironmentVariable("DRALETIX_VIDEO_DEVICES", devices);
            try
            {
                var names = VideoInputDevices.GetVideoDevices(true);
                Assert.Equal(new[] { "Cam", "Cam#1", "Camcorder" }, new[] { names[0], names[1], names[2] });
                Assert.True(VideoInputDevices.IsDVDevice("Camcorder"));
                Assert.False(VideoInputDevices.IsDVDevice("Cam#1"));
                // Passing false returns the same cached array instead of reading the file again.
                Assert.Same(names, VideoInputDevices.GetVideoDevices(false));
                Assert.Single(VideoInputDevices.GetVideoDevices(true, true));
            }
            finally { Environment.SetEnvironmentVariable("DRALETIX_VIDEO_DEVICES", null); }
        }

        [Fact]
        public void AviWritersConstructAndDispose()
        {
            // Each writer must report not ended right after construction and must dispose cleanly,
            // one with the panel handle and one with a zero handle.
            using (var compress = new Compress2Avi(panel.Handle, false))
                Assert.False(compress.Ended());
            using (var images = new ImagesToAvi(IntPtr.Zero, true))
                Assert.False(images.Ended());
        }
    }
}
