using System;
using Ralralin.EmbeddedRsrc;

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
    }
}
