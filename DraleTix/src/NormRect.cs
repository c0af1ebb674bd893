/*
 * Holds a normalized rectangle as four managed floats and copies it to or from a native
 * MFVideoNormalizedRect by byte offset.
 */
namespace DraleTix;

/// <summary>Normalised rectangle wrapper</summary>
public unsafe class NormRect
{
    public float top;
    public float left;
    public float bottom;
    public float right;
    /// <summary>
    /// Arguments come top, left, bottom, right, matching this class's field order rather than the
    /// native left, top, right, bottom order.
    /// </summary>
    public void Set(float theTop, float theLeft, float theBottom, float theRight)
    {
        top = theTop;
        left = theLeft;
        bottom = theBottom;
        right = theRight;
    }
    /// <summary>
    /// Offsets follow the native layout: left 0, top 4, right 8, bottom 12, each a 4-byte float.
    /// </summary>
    public static void Copy(MFVideoNormalizedRect* dstRECT, NormRect srcRect)
    {
        *(float*)((byte*)dstRECT + 4) = srcRect.top;
        *(float*)((byte*)dstRECT) = srcRect.left;
        *(float*)((byte*)dstRECT + 12) = srcRect.bottom;
        *(float*)((byte*)dstRECT + 8) = srcRect.right;
    }
    public static void Copy(NormRect dstRect, float top, float left, float bottom, float right)
    {
        dstRect.top = top;
        dstRect.left = left;
        dstRect.bottom = bottom;
        dstRect.right = right;
    }
    public static void Copy(NormRect dstRect, MFVideoNormalizedRect* srcRECT)
    {
        dstRect.top = *(float*)((byte*)srcRECT + 4);
        dstRect.left = *(float*)srcRECT;
        dstRect.bottom = *(float*)((byte*)srcRECT + 12);
        dstRect.right = *(float*)((byte*)srcRECT + 8);
    }
}
