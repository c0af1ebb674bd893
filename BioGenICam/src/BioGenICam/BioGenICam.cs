/*
 * Declares fixed-size interop structs, a delegate that maps a video number to a file name, and
 * enums for camera trigger, rate-control, spot and white-balance settings; none of them holds
 * behavior or shared state.
 */
using System;
using System.Runtime.InteropServices;

namespace BioGenICam
{
    /// <summary>
    /// Size pins the marshalled struct at 8 bytes although its only field needs 2.
    /// </summary>
    [System.Runtime.CompilerServices.NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [System.CLSCompliant(false)]
    public struct SegmentH
    {
        private short m;

    }

    /// <summary>
    /// Likewise 112 bytes are reserved around 8 declared ones, leaving an opaque block.
    /// </summary>
    [System.Runtime.CompilerServices.NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 112)]
    [System.CLSCompliant(false)]
    public struct Shape
    {
        private long m;

    }

    public enum RGBcomp
    {
        RedComp = 0,
        GreenComp = 1,
        BlueComp = 2,
    }

    public enum RateControlMode
    {
        CONSTQP = 0,
        VBR = 1,
        CBR = 2,
        /// <summary>
        /// From here the values are single bits (4, 8, 16, 32), not consecutive numbers.
        /// </summary>
        VBR_MINQP = 4,
        _2_PASS_QUALITY = 8,
        _2_PASS_FRAMESIZE_CAP = 16,
        _2_PASS_VBR = 32,
    }

    public enum SpotModes
    {
        Off = 0,
        /// <summary>
        /// Each value n pairs with the divisor 2 to the n, e.g. _1over8 is 3 because 8 is 2 cubed.
        /// </summary>
        _1over2 = 1,
        _1over4 = 2,
        _1over8 = 3,
        _1over16 = 4,
    }

    public delegate string TemporaryAviFileNameProviderDlg(int videoNum);

    public enum TriggerActivations
    {
        RisingEdge = 0,
        FallingEdge = 1,
        AnyEdge = 2,
        LevelHigh = 3,
        LevelLow = 4,
    }

    public enum TriggerSources
    {
        Software = 0,
        Line1 = 1,
        Line2 = 2,
        Line3 = 3,
        Line4 = 4,
        Line5 = 5,
        Line6 = 6,
        Line7 = 7,
        Line8 = 8,
        CC1 = 9,
        CC2 = 10,
        CC3 = 11,
        CC4 = 12,
        ShaftEncoderModuleOut = 13,
        FrequencyConverter = 14,
        Timer1Start = 15,
        Timer1End = 16,
        Counter1Start = 17,
        Counter1End = 18,
        UserOutput1 = 19,
        UserOutput2 = 20,
    }

    public enum WhiteBalanceModes
    {
        Off = 0,
        Once = 1,
        Continous = 2,
    }
}
