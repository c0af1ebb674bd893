/*
 * Runs each library once on small fixed input and prints what comes back to the console, all in
 * order on the single STA main thread. The order is embedded cursors and icons, then a linear
 * solve and a filter design, then a form holding the IxlaLix controls. After that comes a DraleTix
 * player over two generated PNG images, in a panel on that same form, and last a BioGenICam
 * manager fed from a generated camera file. The form stays open through the DraleTix block and is
 * closed only after the player is disposed. The files written to the temp folder are left there.
 */
using System;
using Ralralin.EmbeddedRsrc;
using Ralralin.MathLib1;
using System.Drawing;
using System.Windows.Forms;
using IxlaLix;
using System.Collections.Specialized;
using System.IO;
using DraleTix;
using BioGenICam;

// A short tour of the parts: each block calls one part's main job on small input and prints what came back.
static class Program
{
    [STAThread]
    static void Main()
    {
        // Ralralin.EmbeddedRsrc: cursors and icons from the assembly's embedded resources.
        var zoomIn = EmbedUtils.GetCursor(CursorsEmbedded.ZoomIn);
        var clap = EmbedUtils.GetCursor(CursorsEmbedded.ClapOpened);
        var triangle = EmbedUtils.GetIcon(IconsEmbedded.OpenTriangle);
        Console.WriteLine($"EmbeddedRsrc: ZoomIn cursor {zoomIn.Size}, ClapOpened cursor {clap.Size}, OpenTriangle icon {triangle.Size}");

        // Ralralin.MathLib1: a 3x3 linear system, then a 2nd-order Butterworth low-pass at 100 Hz sampled at 1000 Hz.
        var x = new double[3];
        // Read row by row, the nine values give 2y + z = 7, x + y + z = 6 and 2x + y + 3z = 13,
        // whose solution is x = 1, y = 2, z = 3. The solution is printed from the array passed as
        // the third argument.
        new LinearSystem(3).ressystem(new double[] { 0, 2, 1, 1, 1, 1, 2, 1, 3 }, new double[] { 7, 6, 13 }, x);
        Console.WriteLine($"MathLib1: solution of the 3x3 system: {string.Join(", ", x)}");
        // The corner is a tenth of the sampling rate: 100 / 1000 = 0.1.
        var filter = new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kLowPass, 2, 100, sampleRate: 1000));
        filter.MakeFilter();
        Console.WriteLine($"MathLib1: Butterworth x coefficients {string.Join(", ", filter.X_Coeffs)}, y coefficients {string.Join(", ", filter.Y_Coeffs)}, gain {filter.Gain:F4}");

        // IxlaLix: the six controls on one small form, shown for a moment.
        var form = new Form { Width = 360, Height = 200, Text = "IxlaLix" };
        var color = new ColorSelector { Location = new Point(5, 5), Color = Color.Teal };
        var number = new FloatTextBox { Location = new Point(50, 5), Text = "2,5" };
        var fonts = new FontComboBox { Location = new Point(160, 5) };
        var button = new ImagButton { Location = new Point(5, 35), Size = new Size(16, 16), Image = new Bitmap(16, 16) };
        var track = new VideoTrackBar { Location = new Point(5, 60), Width = 300 };
        var track2 = new VideoTrackBar2 { Location = new Point(5, 90), Width = 300 };
        form.Controls.AddRange(new Control[] { color, number, fonts, button, track, track2 });
        form.Show();
        fonts.Populate();
        track.SetCursorRange(0, 100);
        track.CursorValue = 40;
        track2.SetCursorRange(0, 100);
        track2.RightLimitValue = 100;
        track2.CursorValue = 60;
        // DoEvents handles the pending window messages, such as painting, so the controls appear.
        // The Sleep then blocks this thread, so the form stays on screen for 300 ms without
        // further repainting.
        Application.DoEvents();
        System.Threading.Thread.Sleep(300);
        Console.WriteLine($"IxlaLix: colour {color.Color.Name}, number {number.Value}, {fonts.Items.Count} fonts (first {fonts.Text}), button {button.Size}, track bars at {track.CursorValue} and {track2.CursorValue}");

        // DraleTix: a player on two still images, laid out side by side.
        var panel = new Panel { Size = new Size(160, 120) };
        // The panel goes on the form, which is still open, so the player has a window to draw in
        // until form.Close below.
        form.Controls.Add(panel);
        var sources = new StringCollection();
        foreach (var colour in new[] { Color.Orange, Color.Navy })
        {
            // With Color.Orange this gives example-Orange.png in the temp folder. The file is
            // overwritten on each run and not deleted.
            string file = Path.Combine(Path.GetTempPath(), "example-" + colour.Name + ".png");
            using (var image = new Bitmap(64, 48))
            {
                // The Graphics is disposed before Save, so the fill is finished when the bitmap is
                // written.
                using (var g = Graphics.FromImage(image)) g.Clear(colour);
                image.Save(file);
            }
            sources.Add(file);
        }
        // The player is disposed at the end of this block, before form.Close takes away the panel
        // it draws in.
        using (var player = new VideoPlayer(panel, true, 1))
        {
            player.AddSrcFileNames(sources);
            player.PlaceAutomatically(MIXER_MODE.Divide | MIXER_MODE.Scale, 0);
            Console.Write($"DraleTix: video size {player.GetVideoSize()}, stream rectangles");
            for (int i = 0; i < sources.Count; i++)
            {
                // Each stream index gets a new NormRect, which the call fills and the loop prints.
                var rect = new NormRect();
                player.GetOuputRect(i, rect);
                Console.Write($" [{rect.left}, {rect.top}, {rect.right}, {rect.bottom}]");
            }
            Console.WriteLine();
        }
        form.Close();

        // BioGenICam: the cameras of a small camera file (see the README), opened and given a common area.
        string cameraFile = Path.Combine(Path.GetTempPath(), "example-cameras.txt");
        // Each line is model;serial;widthMax;heightMax;frameRateMax, so the first camera is at
        // most 659 by 494 pixels at 100 frames per second. The model must be a CameraModels name,
        // since the controller parses it as that enum.
        File.WriteAllLines(cameraFile, new[] { "acA640_100gc;1001;659;494;100", "acA2000_50gc;2001;2048;1088;50" });
        // The variable is set before the manager is created, because the camera controller reads
        // its camera list from the file this variable names.
        Environment.SetEnvironmentVariable("BIOGENICAM_CAMERAS", cameraFile);
        using (var manager = new GenICamManager())
        {
            // CreateNextCamera returns null once no camera is left, which ends the loop. The
            // cameras made are then read back through manager.Cameras.
            while (manager.CreateNextCamera(null) != null) { }
            foreach (var camera in manager.Cameras)
                Console.WriteLine($"BioGenICam: {camera.CameraInformation} {camera.Width} x {camera.Height}");
            Console.WriteLine($"BioGenICam: common area {manager.AOI_Egalize(AOI_Positions.Center, 8)}");
        }
    }
}
