using System.Drawing;

namespace DraleTix;

public unsafe class dsRect
{
  public int top;

  public int left;

  public int bottom;

  public int right;

  /// <summary>
  /// Writes pixel coordinates as floats into the normalized rect's left, top, right, bottom slots
  /// without scaling them to the 0..1 range.
  /// </summary>
  public static void Copy(MFVideoNormalizedRect* dstRECT, ref Rectangle srcRect)
  {
    *(float*)dstRECT = srcRect.Left;
    *(float*)((byte*)dstRECT + 4) = srcRect.Top;
    *(float*)((byte*)dstRECT + 8) = srcRect.Right;
    *(float*)((byte*)dstRECT + 12) = srcRect.Bottom;
  }

  public static void Copy(ref Rectangle dstRECT, RECT* srcRect)
  {
    dstRECT.X = *(int*)srcRect;
    dstRECT.Y = *(int*)((byte*)srcRect + 4);
    // RECT right and bottom are exclusive, like Rectangle's: left 0, right 640 gives width 640.
    dstRECT.Width = *(int*)((byte*)srcRect + 8) - *(int*)srcRect;
    dstRECT.Height = *(int*)((byte*)srcRect + 12) - *(int*)((byte*)srcRect + 4);
  }

  /// <summary>
  /// Rectangle.Right and Bottom are exclusive, like RECT's, so they are copied as they are.
  /// </summary>
  public static void Copy(RECT* dstRECT, ref Rectangle srcRect)
  {
    *(int*)dstRECT = srcRect.Left;
    *(int*)((byte*)dstRECT + 4) = srcRect.Top;
    *(int*)((byte*)dstRECT + 8) = srcRect.Right;
    *(int*)((byte*)dstRECT + 12) = srcRect.Bottom;
  }

  public static void Copy(ref Rectangle dstRECT, dsRect srcRect)
  {
    dstRECT.X = srcRect.left;
    dstRECT.Y = srcRect.top;
    // A dsRect's right and bottom are inclusive (see DSGraph.GetVideoSize), hence the +1.
    dstRECT.Width = srcRect.right - srcRect.left + 1;
    dstRECT.Height = srcRect.bottom - srcRect.top + 1;
  }

  public static void Copy(dsRect dstRECT, ref Rectangle srcRect)
  {
    dstRECT.left = srcRect.Left;
    dstRECT.top = srcRect.Top;
    // Inclusive, as the reverse overload reads them.
    dstRECT.right = srcRect.Right - 1;
    dstRECT.bottom = srcRect.Bottom - 1;
  }

  /// <summary>
  /// RECT layout is left, top, right, bottom at offsets 0, 4, 8, 12; the write order here does not
  /// matter. The RECT's right and bottom are exclusive, the dsRect's inclusive.
  /// </summary>
  public static void Copy(RECT* dstRECT, dsRect srcRect)
  {
    *(int*)((byte*)dstRECT + 4) = srcRect.top;
    *(int*)dstRECT = srcRect.left;
    *(int*)((byte*)dstRECT + 12) = srcRect.bottom + 1;
    *(int*)((byte*)dstRECT + 8) = srcRect.right + 1;
  }

  public static void Copy(dsRect dstRect, int top, int left, int bottom, int right)
  {
    dstRect.top = top;
    dstRect.left = left;
    dstRect.bottom = bottom;
    dstRect.right = right;
  }

  public static void Copy(dsRect dstRect, RECT* srcRECT)
  {
    dstRect.top = *(int*)((byte*)srcRECT + 4);
    dstRect.left = *(int*)srcRECT;
    dstRect.bottom = *(int*)((byte*)srcRECT + 12) - 1;
    dstRect.right = *(int*)((byte*)srcRECT + 8) - 1;
  }
}
