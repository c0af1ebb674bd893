/*
 * Declares the enumerations, callback delegates and fixed-size structs that the camera code
 * shares. Several enums set explicit values, so a member's integer is not always its position in
 * the list.
 */
using System;
using System.Runtime.InteropServices;

namespace BioGenICam
{
    public enum AOI_Positions
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }

    public enum AcquisitionMode
    {
        SingleFrame,
        MultiFrame,
        Continuous
    }

    /// <summary>
    /// none is -1, so Bic0 through B264 get 0 to 4 and the compressors start at zero.
    /// </summary>
    public enum BayerCompressors
    {
        none = -1,
        Bic0,
        Bic1,
        Bic2,
        Bic3,
        B264
    }

    /// <summary>
    /// Size = 24 fixes the struct at 24 bytes even though its only field is a 4-byte int. Its
    /// content is reachable only as raw memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [CLSCompliant(false)]
    public struct Blob
    {
        private int p;
    }

    /// <summary>
    /// Size = 64 makes the struct 64 bytes, although its single long field fills only 8 of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    [CLSCompliant(false)]
    public struct BlobsFinder
    {
        private long p;
    }

    /// <summary>
    /// Each RGB name reuses the value of a BGR name. For example, BG2RGB and RG2BGR are both 48, so
    /// converting such a value back to a name can give either one.
    /// </summary>
    public enum CV_Bayer
    {
        BG2BGR = 46,
        GB2BGR = 47,
        RG2BGR = 48,
        GR2BGR = 49,
        BG2RGB = 48,
        GB2RGB = 49,
        RG2RGB = 46,
        GR2RGB = 47
    }

    /// <summary>
    /// The first group counts from 0 to 7. Explicit values restart numbering at 1001, 1003, 1006
    /// and 1010. For example, ui124xle_c is 1002 and ui359x_c is 1015.
    /// </summary>
    public enum CameraModels
    {
        unknown,
        scA640_120gc,
        piA640_210gc,
        acA640_100gc,
        acA645_100gc,
        acA2000_50gc,
        acA640_120gc,
        AviCamera,
        ui122xle_c = 1001,
        ui124xle_c,
        ui522x_c = 1003,
        ui524x_c,
        ui525x_c,
        ui324x_c = 1006,
        ui325x_c,
        ui336x_c,
        ui337x_c,
        ui306x_c = 1010,
        ui314x_c,
        ui326x_c,
        ui3013xc,
        ui1050xs,
        ui359x_c
    }

    public enum CaptureModes
    {
        /// <summary>
        /// -1 marks no capture, so SingleFrame is 0.
        /// </summary>
        None = -1,
        SingleFrame,
        Continuous,
        Live
    }

    public enum Component
    {
        RED,
        GREEN,
        BLUE,
        MONO
    }

    /// <summary>
    /// Returns the compressor name for a video index and passes its quality back through the out
    /// parameter.
    /// </summary>
    public delegate string CompressorNameProviderDlg(int videoNum, out int quality);

    public delegate BayerCompressors CompressorTypeProviderDlg(int videoNum, out int quality);

    public delegate CameraSettings CreateCameraSettingsFromDlg(System.Xml.XmlReader reader);

    /// <summary>
    /// Size = 8 makes the struct 8 bytes, although its single int field takes only 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [CLSCompliant(false)]
    public struct CvSize
    {
        private int p;
    }

    public enum EncoderPreset
    {
        Default,
        HQ,
        LowLatencyHP,
        HP,
        LowLatencyHQ,
        Lossless
    }

    public enum GainAutoModes
    {
        Off,
        Once,
        Continous
    }

    public delegate void ImageCapturedDlg(int imageIdx);

    public enum NvCodec
    {
        H264,
        HEVC
    }

    public enum PixelFormatGenICam
    {
        Mono8,
        Mono8Signed,
        Mono10,
        Mono10Packed,
        Mono12,
        Mono12Packed,
        Mono16,
        Mono16Signed,
        BayerGR8,
        BayerRG8,
        BayerGB8,
        BayerBG8,
        BayerGR10,
        BayerRG10,
        BayerGB10,
        BayerBG10,
        BayerGR12,
        BayerRG12,
        BayerGB12,
        BayerBG12,
        RGB8Packed,
        BGR8Packed,
        RGBA8Packed,
        BGRA8Packed,
        RGB10Packed,
        BGR10Packed,
        RGB12Packed,
        BGR12Packed,
        RGB10V1Packed,
        RGB10V2Packed,
        YUV411Packed,
        YUV422Packed,
        YUV444Packed,
        RGB8Planar,
        RGB10Planar,
        RGB12Planar,
        RGB16Planar,
        YUV422_YUYV_Packed,
        BayerGB12Packed,
        BayerGR12Packed,
        BayerRG12Packed,
        BayerBG12Packed,
        BayerGR16,
        BayerRG16,
        BayerGB16,
        BayerBG16,
        RGB12V1Packed
    }

    public enum PrepareContinousGrabSteps
    {
        Begin,
        Alloc,
        End
    }
}
