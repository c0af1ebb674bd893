// Stand-in for the Windows SDK types that DraleTix uses (windef.h, guiddef.h, wingdi.h, strmif.h,
// evr.h, vmr9.h): handle types, GUID, RECT, the bitmap header and the COM interfaces, as
// unmanaged structs. An interface pointer points at a block holding the handle of the stand-in
// object (stubs/Windows/DirectShow.cs) whose members the struct's methods reach. Only the members
// that DraleTix calls are here, named as Windows names them. These machines have no Windows.
using System;
using System.Runtime.InteropServices;

namespace DraleTix
{
    // Opaque handle types: a pointer to one of them is the handle's value
    public struct HWND__ { }
    public struct HDC__ { }
    public struct HBITMAP__ { }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        public byte Data4_0, Data4_1, Data4_2, Data4_3, Data4_4, Data4_5, Data4_6, Data4_7;

        public static GUID From(Guid g)
        {
            byte[] b = g.ToByteArray();
            fixed (byte* p = b) return *(GUID*)p;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int left, top, right, bottom; }

    [StructLayout(LayoutKind.Sequential)]
    public struct MFVideoNormalizedRect { public float left, top, right, bottom; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public int biSize, biWidth, biHeight;
        public short biPlanes, biBitCount;
        public int biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant;
    }

    // VIDEOINFOHEADER2 (dvdmedia.h), up to its bitmap header
    [StructLayout(LayoutKind.Sequential)]
    public struct VIDEOINFOHEADER2
    {
        public RECT rcSource, rcTarget;
        public uint dwBitRate, dwBitErrorRate;
        public long AvgTimePerFrame;
        public uint dwInterlaceFlags, dwCopyProtectFlags, dwPictAspectRatioX, dwPictAspectRatioY, dwControlFlags, dwReserved2;
        public BITMAPINFOHEADER bmiHeader;
    }

    // VMRFrequency and VMR9Frequency
    [StructLayout(LayoutKind.Sequential)]
    public struct VMRFrequency { public uint dwNumerator, dwDenominator; }

    // VMRVideoDesc: the video that VMR7's deinterlace control is asked about
    [StructLayout(LayoutKind.Sequential)]
    public struct VMRVideoDesc
    {
        public uint dwSize, dwSampleWidth, dwSampleHeight;
        public int SingleFieldPerSample;
        public uint dwFourCC;
        public VMRFrequency InputSampleFreq, OutputFrameFreq;
    }

    // VMR9VideoDesc: the video that VMR9's deinterlace control is asked about; SampleFormat is a
    // VMR9_SampleFormat (2, progressive frame; 3 to 6, interleaved or single fields)
    [StructLayout(LayoutKind.Sequential)]
    public struct VMR9VideoDesc
    {
        public uint dwSize, dwSampleWidth, dwSampleHeight, SampleFormat, dwFourCC;
        public VMRFrequency InputSampleFreq, OutputFrameFreq;
    }

    public enum PinDirection { PINDIR_INPUT, PINDIR_OUTPUT }

    // VMR9AlphaBitmap / VMRALPHABITMAP: the overlay bitmap handed to the mixer
    [StructLayout(LayoutKind.Sequential)]
    public struct VMR9AlphaBitmap
    {
        public uint dwFlags;
        public IntPtr hdc;
        public IntPtr pDDS;
        public RECT rSrc;
        public MFVideoNormalizedRect rDest;
        public float fAlpha;
        public uint clrSrcKey;
        public uint dwFilterMode;
    }

    // MFVideoAlphaBitmap: the overlay bitmap handed to EVR's mixer
    [StructLayout(LayoutKind.Sequential)]
    public struct MFVideoAlphaBitmap
    {
        public int GetBitmapFromDC;
        public IntPtr hdc;
        public uint dwFlags;
        public uint clrSrcKey;
        public RECT rcSrc;
        public MFVideoNormalizedRect nrcDest;
        public float fAlpha;
        public uint dwFilterMode;
    }

    public unsafe struct IUnknown
    {
        IntPtr target;
        /// <summary>
        /// Picks the interface by the type T instead of an IID, unlike COM's QueryInterface, which
        /// takes a REFIID.
        /// </summary>
        public int QueryInterface<T>(T** ppv) where T : unmanaged => ComObject.Of(target).QueryInterface(ppv);
        public uint AddRef() => ComObject.Of(target).AddRef();
        public uint Release() => ComObject.Of(target).Release();
    }

    public unsafe struct IGraphBuilder
    {
        IntPtr target;
        FilterGraph Graph => (FilterGraph)ComObject.Of(target);
        public int QueryInterface<T>(T** ppv) where T : unmanaged => ComObject.Of(target).QueryInterface(ppv);
        public uint Release() => ComObject.Of(target).Release();
        public int AddFilter(IBaseFilter* pFilter, string pName) => Graph.AddFilter(pFilter, pName);
        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, IBaseFilter** ppFilter) => Graph.AddSourceFilter(lpcwstrFileName, lpcwstrFilterName, ppFilter);
        public int Render(IPin* ppinOut) => Graph.Render(ppinOut);
    }

    public unsafe struct ICaptureGraphBuilder2
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
    }

    public unsafe struct IMediaControl
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
    }

    public unsafe struct IMediaSeeking
    {
        IntPtr target;
        FilterGraph Graph => (FilterGraph)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int GetTimeFormat(GUID* pFormat) => Graph.GetTimeFormat(pFormat);
        public int SetTimeFormat(GUID* pFormat) => Graph.SetTimeFormat(pFormat);
    }

    public unsafe struct IMediaEventEx
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData) => ((FilterGraph)ComObject.Of(target)).SetNotifyWindow(hwnd, lMsg, lInstanceData);
    }

    public unsafe struct IVideoFrameStep
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
    }

    // Stands in for IPersistStream on the graph: Save writes the graph to a stream
    public unsafe struct IPersistStream
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// Takes a .NET Stream in place of an IStream and ignores fClearDirty, which in Windows
        /// clears the object's dirty flag when true.
        /// </summary>
        public int Save(System.IO.Stream pStm, bool fClearDirty) => ((FilterGraph)ComObject.Of(target)).Save(pStm);
    }

    public unsafe struct IBaseFilter
    {
        IntPtr target;
        public int QueryInterface<T>(T** ppv) where T : unmanaged => ComObject.Of(target).QueryInterface(ppv);
        public uint Release() => ComObject.Of(target).Release();
        public int EnumPins(IEnumPins** ppEnum) => ((Filter)ComObject.Of(target)).EnumPins(ppEnum);
    }

    public unsafe struct IEnumPins
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int Next(uint cPins, IPin** ppPins, uint* pcFetched) => ((PinEnumerator)ComObject.Of(target)).Next(cPins, ppPins, pcFetched);
    }

    public unsafe struct IPin
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int QueryDirection(PinDirection* pPinDir) => ((Pin)ComObject.Of(target)).QueryDirection(pPinDir);
    }

    public unsafe struct IQualProp
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
    }

    public unsafe struct IVMRFilterConfig
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int SetNumberOfStreams(uint dwMaxStreams) => ((VideoRenderer)ComObject.Of(target)).SetNumberOfStreams(dwMaxStreams);
        public int SetRenderingMode(uint Mode) => ((VideoRenderer)ComObject.Of(target)).SetRenderingMode(Mode);
    }

    public unsafe struct IVMRFilterConfig9
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int SetNumberOfStreams(uint dwMaxStreams) => ((VideoRenderer)ComObject.Of(target)).SetNumberOfStreams(dwMaxStreams);
        public int SetRenderingMode(uint Mode) => ((VideoRenderer)ComObject.Of(target)).SetRenderingMode(Mode);
    }

    public unsafe struct IVMRMixerControl
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int SetAlpha(uint dwStreamID, float Alpha) => Renderer.SetAlpha(dwStreamID, Alpha);
        public int SetZOrder(uint dwStreamID, uint dwZ) => Renderer.SetZOrder(dwStreamID, dwZ);
        public int GetZOrder(uint dwStreamID, uint* pZ) => Renderer.GetZOrder(dwStreamID, pZ);
        public int SetOutputRect(uint dwStreamID, MFVideoNormalizedRect* pRect) => Renderer.SetOutputRect(dwStreamID, pRect);
        public int GetOutputRect(uint dwStreamID, MFVideoNormalizedRect* pRect) => Renderer.GetOutputRect(dwStreamID, pRect);
        public int SetMixingPrefs(uint dwMixerPrefs) => Renderer.SetMixingPrefs(dwMixerPrefs);
        public int GetMixingPrefs(uint* pdwMixerPrefs) => Renderer.GetMixingPrefs(pdwMixerPrefs);
    }

    public unsafe struct IVMRMixerControl9
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int SetAlpha(uint dwStreamID, float Alpha) => Renderer.SetAlpha(dwStreamID, Alpha);
        public int SetZOrder(uint dwStreamID, uint dwZ) => Renderer.SetZOrder(dwStreamID, dwZ);
        public int GetZOrder(uint dwStreamID, uint* pZ) => Renderer.GetZOrder(dwStreamID, pZ);
        public int SetOutputRect(uint dwStreamID, MFVideoNormalizedRect* pRect) => Renderer.SetOutputRect(dwStreamID, pRect);
        public int GetOutputRect(uint dwStreamID, MFVideoNormalizedRect* pRect) => Renderer.GetOutputRect(dwStreamID, pRect);
        public int SetMixingPrefs(uint dwMixerPrefs) => Renderer.SetMixingPrefs(dwMixerPrefs);
        public int GetMixingPrefs(uint* pdwMixerPrefs) => Renderer.GetMixingPrefs(pdwMixerPrefs);
    }

    // VMR7's deinterlace control: a description is interlaced when it holds single fields or its
    // output rate differs from its input rate
    public unsafe struct IVMRDeinterlaceControl
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// Only the single-field flag and the two rates reach the renderer; dwSize, the sample size
        /// and the FourCC are ignored, unlike Windows, where the offered modes depend on the whole
        /// description.
        /// </summary>
        public int GetNumberOfDeinterlaceModes(VMRVideoDesc* lpVideoDescription, uint* lpdwNumDeinterlaceModes, GUID* lpDeinterlaceModes) =>
            Renderer.GetNumberOfDeinterlaceModes(lpVideoDescription->SingleFieldPerSample != 0
                || (ulong)lpVideoDescription->OutputFrameFreq.dwNumerator * lpVideoDescription->InputSampleFreq.dwDenominator
                != (ulong)lpVideoDescription->InputSampleFreq.dwNumerator * lpVideoDescription->OutputFrameFreq.dwDenominator,
                lpdwNumDeinterlaceModes, lpDeinterlaceModes);
        public int SetDeinterlaceMode(uint dwStreamID, GUID* lpDeinterlaceMode) => Renderer.SetDeinterlaceMode(dwStreamID, lpDeinterlaceMode);
    }

    public unsafe struct IVMRDeinterlaceControl9
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// Only SampleFormat decides here; the other fields are ignored, unlike VMR9, which uses
        /// the whole description.
        /// </summary>
        public int GetNumberOfDeinterlaceModes(VMR9VideoDesc* lpVideoDescription, uint* lpdwNumDeinterlaceModes, GUID* lpDeinterlaceModes) =>
            Renderer.GetNumberOfDeinterlaceModes(lpVideoDescription->SampleFormat != 2, lpdwNumDeinterlaceModes, lpDeinterlaceModes);
        public int SetDeinterlaceMode(uint dwStreamID, GUID* lpDeinterlaceMode) => Renderer.SetDeinterlaceMode(dwStreamID, lpDeinterlaceMode);
    }

    // IVMRWindowlessControl, IVMRWindowlessControl9 and EVR's IMFVideoDisplayControl
    public unsafe struct IVMRWindowlessControl
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int SetVideoClippingWindow(IntPtr hwnd) => Renderer.SetVideoClippingWindow(hwnd);
        public int SetVideoPosition(RECT* lpSRCRect, RECT* lpDSTRect) => Renderer.SetVideoPosition(lpSRCRect, lpDSTRect);
        public int GetNativeVideoSize(int* lpWidth, int* lpHeight, int* lpARWidth, int* lpARHeight) => Renderer.GetNativeVideoSize(lpWidth, lpHeight, lpARWidth, lpARHeight);
        public int GetCurrentImage(byte** lpDib) => Renderer.GetCurrentImage(lpDib);
        public int RepaintVideo(IntPtr hwnd, IntPtr hdc) => Renderer.RepaintVideo(hwnd, hdc);
    }

    public unsafe struct IVMRWindowlessControl9
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int SetVideoClippingWindow(IntPtr hwnd) => Renderer.SetVideoClippingWindow(hwnd);
        public int SetVideoPosition(RECT* lpSRCRect, RECT* lpDSTRect) => Renderer.SetVideoPosition(lpSRCRect, lpDSTRect);
        public int GetNativeVideoSize(int* lpWidth, int* lpHeight, int* lpARWidth, int* lpARHeight) => Renderer.GetNativeVideoSize(lpWidth, lpHeight, lpARWidth, lpARHeight);
        public int GetCurrentImage(byte** lpDib) => Renderer.GetCurrentImage(lpDib);
        public int RepaintVideo(IntPtr hwnd, IntPtr hdc) => Renderer.RepaintVideo(hwnd, hdc);
    }

    public unsafe struct IMFVideoDisplayControl
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int SetVideoWindow(IntPtr hwndVideo) => Renderer.SetVideoClippingWindow(hwndVideo);
        public int SetVideoPosition(MFVideoNormalizedRect* pnrcSource, RECT* prcDest) => Renderer.SetVideoPosition(pnrcSource, prcDest);
        /// <summary>
        /// Takes two ints and never reports the aspect ratio, whereas Windows' GetNativeVideoSize
        /// fills SIZE structures for both the video and its aspect ratio.
        /// </summary>
        public int GetNativeVideoSize(int* lpWidth, int* lpHeight) => Renderer.GetNativeVideoSize(lpWidth, lpHeight, null, null);
        /// <summary>
        /// Only the image pointer; the EVR's GetCurrentImage in Windows also takes a
        /// BITMAPINFOHEADER, the byte count and a time stamp.
        /// </summary>
        public int GetCurrentImage(byte** lpDib) => Renderer.GetCurrentImage(lpDib);
        public int RepaintVideo() => Renderer.RepaintVideo(IntPtr.Zero, IntPtr.Zero);
    }

    public unsafe struct IVMRMixerBitmap
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// Only the DC and alpha reach the renderer; rectangles, colour key, filter mode and pDDS
        /// are ignored, though Windows uses them to place and blend the bitmap.
        /// </summary>
        public int SetAlphaBitmap(VMR9AlphaBitmap* pBmpParms) => ((VideoRenderer)ComObject.Of(target)).SetAlphaBitmap((pBmpParms->dwFlags & 1) != 0 ? IntPtr.Zero : pBmpParms->hdc, pBmpParms->fAlpha);
    }

    public unsafe struct IVMRMixerBitmap9
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int SetAlphaBitmap(VMR9AlphaBitmap* pBmpParms) => ((VideoRenderer)ComObject.Of(target)).SetAlphaBitmap((pBmpParms->dwFlags & 1) != 0 ? IntPtr.Zero : pBmpParms->hdc, pBmpParms->fAlpha);
    }

    public unsafe struct IMFVideoMixerBitmap
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// GetBitmapFromDC, dwFlags, rectangles, colour key and filter mode are ignored; Windows
        /// honours them, and with GetBitmapFromDC false reads a Direct3D surface instead of the DC.
        /// </summary>
        public int SetAlphaBitmap(MFVideoAlphaBitmap* pBmpParms) => ((VideoRenderer)ComObject.Of(target)).SetAlphaBitmap(pBmpParms->hdc, pBmpParms->fAlpha);
        public int ClearAlphaBitmap() => ((VideoRenderer)ComObject.Of(target)).SetAlphaBitmap(IntPtr.Zero, 0f);
    }

    public unsafe struct IMFGetService
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// guidService is ignored and the interface comes from QueryInterface on the same object,
        /// unlike Media Foundation, which looks the service up by its GUID.
        /// </summary>
        public int GetService<T>(GUID* guidService, T** ppvObject) where T : unmanaged => ComObject.Of(target).QueryInterface(ppvObject);
    }

    public unsafe struct IEVRFilterConfig
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int SetNumberOfStreams(uint dwMaxStreams) => ((VideoRenderer)ComObject.Of(target)).SetNumberOfStreams(dwMaxStreams);
    }

    public unsafe struct IMFVideoMixerControl
    {
        IntPtr target;
        VideoRenderer Renderer => (VideoRenderer)ComObject.Of(target);
        public uint Release() => ComObject.Of(target).Release();
        public int SetStreamZOrder(uint dwStreamID, uint dwZ) => Renderer.SetZOrder(dwStreamID, dwZ);
        public int GetStreamZOrder(uint dwStreamID, uint* pdwZ) => Renderer.GetZOrder(dwStreamID, pdwZ);
        public int SetStreamOutputRect(uint dwStreamID, MFVideoNormalizedRect* pnrcOutput) => Renderer.SetOutputRect(dwStreamID, pnrcOutput);
        public int GetStreamOutputRect(uint dwStreamID, MFVideoNormalizedRect* pnrcOutput) => Renderer.GetOutputRect(dwStreamID, pnrcOutput);
    }

    public unsafe struct IRunningObjectTable
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// grfFlags is ignored and the name is a string instead of an IMoniker.
        /// </summary>
        public int Register(uint grfFlags, IUnknown* punkObject, string pmkObjectName, uint* pdwRegister) => ((RunningObjectTable)ComObject.Of(target)).Register(punkObject, pmkObjectName, pdwRegister);
        public int Revoke(uint dwRegister) => ((RunningObjectTable)ComObject.Of(target)).Revoke(dwRegister);
    }

    public unsafe struct ICreateDevEnum
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int CreateClassEnumerator(GUID* clsidDeviceClass, IEnumMoniker** ppEnumMoniker, uint dwFlags) => ((DeviceEnumerator)ComObject.Of(target)).CreateClassEnumerator(clsidDeviceClass, ppEnumMoniker);
    }

    public unsafe struct IEnumMoniker
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        public int Next(uint celt, IMoniker** rgelt, uint* pceltFetched) => ((MonikerEnumerator)ComObject.Of(target)).Next(celt, rgelt, pceltFetched);
    }

    public unsafe struct IMoniker
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// Binds by QueryInterface on the moniker itself, ignoring the bind context and left
        /// moniker, instead of creating a separate storage object.
        /// </summary>
        public int BindToStorage(IntPtr pbc, IntPtr pmkToLeft, IPropertyBag** ppvObj) => ComObject.Of(target).QueryInterface(ppvObj);
    }

    public unsafe struct IPropertyBag
    {
        IntPtr target;
        public uint Release() => ComObject.Of(target).Release();
        /// <summary>
        /// Returns a string through out in place of filling a VARIANT, and takes no IErrorLog.
        /// </summary>
        public int Read(string pszPropName, out string pVar) => ((DeviceMoniker)ComObject.Of(target)).Read(pszPropName, out pVar);
    }
}
