// Stand-in for the Win32 functions that DraleTix calls through NativeModule (user32, gdi32, ole32) and
// for the GUIDs of uuids.h. GDI draws for real on System.Drawing: a window DC draws on the window
// through Control.CreateGraphics, a memory DC on the bitmap selected into it; pens, brushes, fonts
// and bitmaps are handles. CoCreateInstance makes the stand-in objects of DirectShow.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DraleTix
{
    public static class Uuids
    {
        public static readonly Guid CLSID_FilterGraph = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid CLSID_VideoMixingRenderer = new Guid("b87beb7b-8d29-423f-ae4d-6582c10175ac");
        public static readonly Guid CLSID_VideoMixingRenderer9 = new Guid("51b4abf3-748f-4e3b-a276-c828330e926a");
        public static readonly Guid CLSID_EnhancedVideoRenderer = new Guid("fa10746c-9b63-4b6c-bc49-fc300ea5f256");
        public static readonly Guid CLSID_SystemDeviceEnum = new Guid("62be5d10-60eb-11d0-bd3b-00a0c911ce86");
        public static readonly Guid CLSID_VideoInputDeviceCategory = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
        public static readonly Guid MR_VIDEO_RENDER_SERVICE = new Guid("1092a86c-ab1a-459a-a336-831fbc4d11ff");
        public static readonly Guid MR_VIDEO_MIXER_SERVICE = new Guid("073cd2fc-6cf4-40b7-8859-e89552c841f8");
        public static readonly Guid TIME_FORMAT_NONE = Guid.Empty;
        public static readonly Guid TIME_FORMAT_FRAME = new Guid("7b785570-8c82-11cf-bc0c-00aa00ac74f6");
        public static readonly Guid TIME_FORMAT_BYTE = new Guid("7b785571-8c82-11cf-bc0c-00aa00ac74f6");
        public static readonly Guid TIME_FORMAT_SAMPLE = new Guid("7b785572-8c82-11cf-bc0c-00aa00ac74f6");
        public static readonly Guid TIME_FORMAT_FIELD = new Guid("7b785573-8c82-11cf-bc0c-00aa00ac74f6");
        public static readonly Guid TIME_FORMAT_MEDIA_TIME = new Guid("7b785574-8c82-11cf-bc0c-00aa00ac74f6");
    }

    public static unsafe class NativeModule
    {
        private class DC
        {
            public Graphics Graphics;
            public Control Window;
            public Bitmap Bitmap;
            public Pen Pen = new Pen(Color.Black, 1);
            public Brush Brush = Brushes.White;
            public Font Font = SystemFonts.DefaultFont;
            public Point Position;
            public int ArcDirection = AD_COUNTERCLOCKWISE;
            public uint BkColor = 0xFFFFFF, TextColor = 0;
            public IntPtr SelectedBitmap, SelectedPen, SelectedBrush, SelectedFont;
        }

        public const int AD_COUNTERCLOCKWISE = 1, AD_CLOCKWISE = 2;

        private static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        private static long lastHandle = 0x1000;

        private static IntPtr NewHandle(object o)
        {
            lock (objects)
            {
                IntPtr h = new IntPtr(lastHandle += 4);
                objects[h] = o;
                return h;
            }
        }

        private static object Get(IntPtr h)
        {
            lock (objects)
                return objects.TryGetValue(h, out object o) ? o : null;
        }

        private static Color FromColorRef(uint c) => Color.FromArgb((int)(c & 0xFF), (int)((c >> 8) & 0xFF), (int)((c >> 16) & 0xFF));

        internal static Graphics GraphicsOf(IntPtr hdc) => ((DC)Get(hdc)).Graphics;

        internal static Bitmap BitmapOf(IntPtr hdc) => (Get(hdc) as DC)?.Bitmap;

        public static IntPtr GetDC(IntPtr hWnd)
        {
            Control window = Control.FromHandle(hWnd);
            return NewHandle(new DC { Window = window, Graphics = window != null ? window.CreateGraphics() : Graphics.FromHwnd(hWnd) });
        }

        public static HDC__* GetDC(HWND__* hWnd) => (HDC__*)GetDC((IntPtr)hWnd);

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            DC dc = Get(hDC) as DC;
            if (dc == null) return 0;
            dc.Graphics.Dispose();
            lock (objects) objects.Remove(hDC);
            return 1;
        }

        public static int ReleaseDC(HWND__* hWnd, HDC__* hDC) => ReleaseDC((IntPtr)hWnd, (IntPtr)hDC);

        /// <summary>A memory DC, with the 1x1 bitmap that Windows selects into a new one</summary>
        public static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
            // Windows gives a new memory DC a 1x1 monochrome bitmap; this one is a colour bitmap.
            DC dc = new DC { Bitmap = new Bitmap(1, 1) };
            dc.Graphics = Graphics.FromImage(dc.Bitmap);
            return NewHandle(dc);
        }

        public static bool DeleteDC(IntPtr hdc)
        {
            DC dc = Get(hdc) as DC;
            if (dc == null) return false;
            dc.Graphics.Dispose();
            lock (objects) return objects.Remove(hdc);
        }

        /// <summary>
        /// The hdc is ignored and the bitmap is always 32-bit RGB, whereas Windows matches the DC's
        /// format, which for a fresh memory DC is monochrome.
        /// </summary>
        public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy) => NewHandle(new Bitmap(cx, cy, System.Drawing.Imaging.PixelFormat.Format32bppRgb));

        /// <summary>
        /// iStyle is ignored, so every pen draws solid lines.
        /// </summary>
        public static IntPtr CreatePen(int iStyle, int cWidth, uint color) => NewHandle(new Pen(FromColorRef(color), cWidth));

        public static IntPtr CreateSolidBrush(uint color) => NewHandle(new SolidBrush(FromColorRef(color)));

        public static IntPtr CreateFontW(int cHeight, int cWidth, int cEscapement, int cOrientation, int cWeight, uint bItalic,
            uint bUnderline, uint bStrikeOut, uint iCharSet, uint iOutPrecision, uint iClipPrecision, uint iQuality,
            uint iPitchAndFamily, IntPtr pszFaceName)
        {
            // Windows maps any weight, but here it is only bold (700 and above) or regular; width,
            // escapement, orientation, charset, precision, quality and pitch are ignored, and a
            // negative and a positive height both give the same pixel size.
            FontStyle style = (cWeight >= 700 ? FontStyle.Bold : 0) | (bItalic != 0 ? FontStyle.Italic : 0)
                | (bUnderline != 0 ? FontStyle.Underline : 0) | (bStrikeOut != 0 ? FontStyle.Strikeout : 0);
            return NewHandle(new Font(Marshal.PtrToStringUni(pszFaceName), Math.Abs(cHeight), style, GraphicsUnit.Pixel));
        }

        /// <summary>Selects a bitmap, pen, brush or font into the DC and returns the one it replaces</summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr h)
        {
            DC dc = (DC)Get(hdc);
            object o = Get(h);
            // Windows returns the DC's default stock object on the first selection; here it is
            // IntPtr.Zero. Windows also rejects a bitmap on a window DC, but here any DC accepts
            // one.
            IntPtr previous = IntPtr.Zero;
            if (o is Bitmap bitmap)
            {
                previous = dc.SelectedBitmap;
                dc.Graphics.Dispose();
                dc.Bitmap = bitmap;
                dc.Graphics = Graphics.FromImage(bitmap);
                dc.SelectedBitmap = h;
            }
            else if (o is Pen pen) { previous = dc.SelectedPen; dc.Pen = pen; dc.SelectedPen = h; }
            else if (o is Brush brush) { previous = dc.SelectedBrush; dc.Brush = brush; dc.SelectedBrush = h; }
            else if (o is Font font) { previous = dc.SelectedFont; dc.Font = font; dc.SelectedFont = h; }
            return previous;
        }

        /// <summary>Drops the handle; a DC that still has the object selected keeps drawing with it</summary>
        public static bool DeleteObject(IntPtr ho)
        {
            lock (objects) return objects.Remove(ho);
        }

        public static bool MoveToEx(IntPtr hdc, int x, int y, IntPtr lppt)
        {
            DC dc = (DC)Get(hdc);
            if (lppt != IntPtr.Zero) *(Point*)lppt = dc.Position;
            dc.Position = new Point(x, y);
            return true;
        }

        public static bool LineTo(IntPtr hdc, int x, int y)
        {
            DC dc = (DC)Get(hdc);
            // Unlike GDI's LineTo, which leaves out the last pixel, DrawLine includes the end
            // point.
            dc.Graphics.DrawLine(dc.Pen, dc.Position, new Point(x, y));
            dc.Graphics.Flush();
            dc.Position = new Point(x, y);
            return true;
        }

        public static int SetArcDirection(IntPtr hdc, int dir)
        {
            DC dc = (DC)Get(hdc);
            int previous = dc.ArcDirection;
            dc.ArcDirection = dir;
            return previous;
        }

        // Start angle and sweep, in System.Drawing's clockwise degrees, from GDI's radial points
        private static void ArcAngles(DC dc, int left, int top, int right, int bottom, int xs, int ys, int xe, int ye, out float start, out float sweep)
        {
            float cx = (left + right) / 2f, cy = (top + bottom) / 2f;
            start = (float)(Math.Atan2(ys - cy, xs - cx) * 180 / Math.PI);
            float end = (float)(Math.Atan2(ye - cy, xe - cx) * 180 / Math.PI);
            float clockwise = ((end - start) % 360 + 360) % 360;
            if (clockwise == 0) clockwise = 360;
            sweep = dc.ArcDirection == AD_CLOCKWISE ? clockwise : clockwise - 360;
            if (sweep == 0) sweep = -360;
        }

        public static bool Arc(IntPtr hdc, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4)
        {
            DC dc = (DC)Get(hdc);
            ArcAngles(dc, x1, y1, x2, y2, x3, y3, x4, y4, out float start, out float sweep);
            dc.Graphics.DrawArc(dc.Pen, Rectangle.FromLTRB(x1, y1, x2, y2), start, sweep);
            dc.Graphics.Flush();
            return true;
        }

        public static bool Pie(IntPtr hdc, int left, int top, int right, int bottom, int xr1, int yr1, int xr2, int yr2)
        {
            DC dc = (DC)Get(hdc);
            ArcAngles(dc, left, top, right, bottom, xr1, yr1, xr2, yr2, out float start, out float sweep);
            Rectangle r = Rectangle.FromLTRB(left, top, right, bottom);
            dc.Graphics.FillPie(dc.Brush, r, start, sweep);
            dc.Graphics.DrawPie(dc.Pen, r, start, sweep);
            dc.Graphics.Flush();
            return true;
        }

        public static uint SetBkColor(IntPtr hdc, uint color)
        {
            DC dc = (DC)Get(hdc);
            uint previous = dc.BkColor;
            dc.BkColor = color;
            return previous;
        }

        public static uint SetTextColor(IntPtr hdc, uint color)
        {
            DC dc = (DC)Get(hdc);
            uint previous = dc.TextColor;
            dc.TextColor = color;
            return previous;
        }

        /// <summary>Draws the text in the selected font and text colour on an opaque background</summary>
        public static bool TextOutW(IntPtr hdc, int x, int y, IntPtr lpString, int c)
        {
            DC dc = (DC)Get(hdc);
            string text = Marshal.PtrToStringUni(lpString, c);
            SizeF size = dc.Graphics.MeasureString(text, dc.Font);
            using (SolidBrush back = new SolidBrush(FromColorRef(dc.BkColor)))
                dc.Graphics.FillRectangle(back, x, y, size.Width, size.Height);
            using (SolidBrush fore = new SolidBrush(FromColorRef(dc.TextColor)))
                dc.Graphics.DrawString(text, dc.Font, fore, x, y);
            dc.Graphics.Flush();
            return true;
        }

        /// <summary>Makes the stand-in object of the class, as interface T</summary>
        public static int CoCreateInstance<T>(Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, T** ppv) where T : unmanaged
        {
            // pUnkOuter and dwClsContext are ignored; an unlisted class gives REGDB_E_CLASSNOTREG,
            // as on Windows.
            ComObject o =
                rclsid == Uuids.CLSID_FilterGraph ? new FilterGraph() :
                rclsid == Uuids.CLSID_VideoMixingRenderer ? new VideoRenderer(RendererKind.VMR7) :
                rclsid == Uuids.CLSID_VideoMixingRenderer9 ? new VideoRenderer(RendererKind.VMR9) :
                rclsid == Uuids.CLSID_EnhancedVideoRenderer ? new VideoRenderer(RendererKind.EVR) :
                rclsid == Uuids.CLSID_SystemDeviceEnum ? (ComObject)new DeviceEnumerator() : null;
            *ppv = null;
            return o == null ? unchecked((int)0x80040154) : o.QueryInterface(ppv); // REGDB_E_CLASSNOTREG
        }

        public static int GetRunningObjectTable(uint reserved, IRunningObjectTable** pprot) => RunningObjectTable.Instance.QueryInterface(pprot);
    }
}
