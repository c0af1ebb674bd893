/*
 * Mixer preference values in which each member holds a single distinct bit, so several can be
 * combined with bitwise OR into one mask.
 */
using System.Diagnostics.CodeAnalysis;

namespace DraleTix
{
    public enum VMRMixerPrefs
    {
        NoDecimation = 1,
        /// <summary>
        /// Takes 2 implicitly from NoDecimation's 1, the only member without an explicit value.
        /// </summary>
        DecimateOutput,
        ARAdjustXorY = 4,
        NonSquareMixing = 8,
        BiLinearFiltering = 16,
        PointFiltering = 32,
        AnisotropicFiltering = 64,
        PyramidalQuadFiltering = 128,
        GaussianQuadFiltering = 256,
        FilteringReserved = 512,
        RenderTargetRGB = 1024,
        RenderTargetYUV = 2048,
        RenderTargetYUV420 = 4096,
        RenderTargetYUV422 = 8192,
        RenderTargetYUV444 = 16384,
        RenderTargetReserved = 32768,
        DynamicSwitchToBOB = 65536,
        DynamicDecimateBy2 = 131072,
        DynamicReserved = 262144
    }
}
