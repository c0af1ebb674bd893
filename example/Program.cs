using System;
using Ralralin.EmbeddedRsrc;
using Ralralin.MathLib1;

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
        new LinearSystem(3).ressystem(new double[] { 0, 2, 1, 1, 1, 1, 2, 1, 3 }, new double[] { 7, 6, 13 }, x);
        Console.WriteLine($"MathLib1: solution of the 3x3 system: {string.Join(", ", x)}");
        var filter = new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kLowPass, 2, 100, sampleRate: 1000));
        filter.MakeFilter();
        Console.WriteLine($"MathLib1: Butterworth x coefficients {string.Join(", ", filter.X_Coeffs)}, y coefficients {string.Join(", ", filter.Y_Coeffs)}, gain {filter.Gain:F4}");
    }
}
