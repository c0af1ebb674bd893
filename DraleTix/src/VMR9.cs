namespace DraleTix;

using System.Drawing.Imaging;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


// This is a wrapper for the Video Mixing Renderer 9 filter.
//
// This derives from DSFilter base class which defines a protected pointer to the
// DS filter.
//
public unsafe partial class VMR9 : DSFilter
{
	private IQualProp *pIQualProp;
	private IVMRFilterConfig9 *pIVMRFilterConfig9;
	private IVMRMixerControl9 *pIVMRMixerControl9;

	//*************************************************
	// Function name    : DraleTix.VMR9.DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
		ReleaseUnmanaged();
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.Dispose
	// Description      : 
	// Return type      : virtual void 
	// Argument         : bool
	//*************************************************
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				DisposeManaged();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			try
			{
				ReleaseUnmanaged();
			}
			finally
			{
				base.Dispose(false);
			}
		}
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.HasDeinterlaceCapabilities
	// Description      : 
	// Return type      : virtual bool 
	//*************************************************
	public override bool HasDeinterlaceCapabilities()
	{
		// The VMR9 wrapper always reports deinterlace support.
		return true;
	}

	private const int E_FAIL = unchecked((int)0x80004005);
	private const uint VMR9Mode_Windowless = 2;
	private const uint VMR9AlphaBitmap_Disable = 1, VMR9AlphaBitmap_hDC = 2;

	private IVMRWindowlessControl9 *pIVMRWindowlessControl9;
	private IVMRMixerBitmap9 *pIVMRMixerBitmap9;
	private IVMRDeinterlaceControl9 *pIVMRDeinterlaceControl9;

	// MixerPref9 bits in the order of VMRMixerPrefs; VMR9 has no YUV420, YUV422 or YUV444 target
	private static uint[] mixingPrefsTable = { 0x1, 0x2, 0x4, 0x8, 0x10, 0x20, 0x40, 0x80, 0x100, 0xE00,
		0x1000, 0x2000, 0, 0, 0, 0xFC000, 0x100000, 0x200000, 0xC00000 };

	//*************************************************
	// Function name    : DraleTix.VMR9.VMR9
	// Description      : creates the renderer, adds it to the graph, and makes it a windowless
	//                    mixer of MaxStreams streams clipped to hwnd
	// Return type      : _constructor() 
	// Argument         : IGraphBuilder *pGraph
	// Argument         : HWND__ *hwnd
	//*************************************************
	public VMR9(IGraphBuilder *pGraph, HWND__ *hwnd)
	{
		IBaseFilter *filter;
		IQualProp *qualProp;
		IVMRFilterConfig9 *filterConfig;
		IVMRMixerControl9 *mixerControl;
		IVMRWindowlessControl9 *windowlessControl;
		IVMRMixerBitmap9 *mixerBitmap;
		IVMRDeinterlaceControl9 *deinterlaceControl;

		if (NativeModule.CoCreateInstance(Uuids.CLSID_VideoMixingRenderer9, IntPtr.Zero, 1, &filter) < 0)
			return;
		pIBaseFilter = filter;
		filterName = (char *)Marshal.StringToHGlobalUni("Video Mixing Renderer 9");
		pGraph->AddFilter(filter, "Video Mixing Renderer 9");

		filter->QueryInterface(&filterConfig);
		pIVMRFilterConfig9 = filterConfig;
		pIVMRFilterConfig9->SetRenderingMode(VMR9Mode_Windowless);
		// The mixer, and with it the interfaces below, exists once the number of streams is set
		pIVMRFilterConfig9->SetNumberOfStreams(MaxStreams);
		filter->QueryInterface(&qualProp);
		pIQualProp = qualProp;
		filter->QueryInterface(&mixerControl);
		pIVMRMixerControl9 = mixerControl;
		filter->QueryInterface(&windowlessControl);
		pIVMRWindowlessControl9 = windowlessControl;
		filter->QueryInterface(&mixerBitmap);
		pIVMRMixerBitmap9 = mixerBitmap;
		filter->QueryInterface(&deinterlaceControl);
		pIVMRDeinterlaceControl9 = deinterlaceControl;
		pIVMRWindowlessControl9->SetVideoClippingWindow((IntPtr)hwnd);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.ReleaseUnmanaged
	// Description      : releases each interface once
	// Return type      : void 
	//*************************************************
	private void ReleaseUnmanaged()
	{
		if (pIVMRDeinterlaceControl9 != null) { pIVMRDeinterlaceControl9->Release(); pIVMRDeinterlaceControl9 = null; }
		if (pIVMRMixerBitmap9 != null) { pIVMRMixerBitmap9->Release(); pIVMRMixerBitmap9 = null; }
		if (pIVMRWindowlessControl9 != null) { pIVMRWindowlessControl9->Release(); pIVMRWindowlessControl9 = null; }
		if (pIVMRMixerControl9 != null) { pIVMRMixerControl9->Release(); pIVMRMixerControl9 = null; }
		if (pIVMRFilterConfig9 != null) { pIVMRFilterConfig9->Release(); pIVMRFilterConfig9 = null; }
		if (pIQualProp != null) { pIQualProp->Release(); pIQualProp = null; }
		if (pIBaseFilter != null) { pIBaseFilter->Release(); pIBaseFilter = null; }
		if (filterName != null) { Marshal.FreeHGlobal((IntPtr)filterName); filterName = null; }
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetNumberOfStreams
	// Description      : sets how many streams the mixer mixes
	// Return type      : virtual int 
	// Argument         : int nbStreams
	//*************************************************
	public override int SetNumberOfStreams(int nbStreams)
	{
		return pIVMRFilterConfig9->SetNumberOfStreams((uint)nbStreams);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetAlpha
	// Description      : sets the alpha of a stream, from 0 to 1
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : float alpha
	//*************************************************
	public override int SetAlpha(int streamNum, float alpha)
	{
		return pIVMRMixerControl9->SetAlpha((uint)streamNum, alpha);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetZOrder
	// Description      : reads the z-order of a stream
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : out int order
	//*************************************************
	public override int GetZOrder(int streamNum, out int order)
	{
		uint z = 0;
		int result = pIVMRMixerControl9->GetZOrder((uint)streamNum, &z);
		order = (int)z;
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetZOrder
	// Description      : sets the z-order of a stream
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : int order
	//*************************************************
	public override int SetZOrder(int streamNum, int order)
	{
		return pIVMRMixerControl9->SetZOrder((uint)streamNum, (uint)order);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetOuputRect
	// Description      : reads where a stream stands in the output, normalized
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public override int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		int result = pIVMRMixerControl9->GetOutputRect((uint)streamNum, &rect);
		if (result >= 0)
			NormRect.Copy(aNormRect, &rect);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetOuputRect
	// Description      : places a stream in the output, normalized
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public override int SetOuputRect(int streamNum, NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		NormRect.Copy(&rect, aNormRect);
		return pIVMRMixerControl9->SetOutputRect((uint)streamNum, &rect);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetMixingPrefs
	// Description      : reads the mixer's preferences as VMRMixerPrefs bits
	// Return type      : virtual int 
	// Argument         : out uint stdMixerFlags
	//*************************************************
	public override int GetMixingPrefs(out uint stdMixerFlags)
	{
		uint prefs = 0;
		int result = pIVMRMixerControl9->GetMixingPrefs(&prefs);
		fixed (uint *table = mixingPrefsTable)
			stdMixerFlags = ConvertVMRToStdMixerPref(prefs, table);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetMixingPrefs
	// Description      : sets the mixer's preferences from VMRMixerPrefs bits
	// Return type      : virtual int 
	// Argument         : uint stdMixerFlags
	//*************************************************
	public override int SetMixingPrefs(uint stdMixerFlags)
	{
		fixed (uint *table = mixingPrefsTable)
			return pIVMRMixerControl9->SetMixingPrefs((uint)ConvertStdToVMRMixerPref(stdMixerFlags, table));
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetVideoSize
	// Description      : the native size of the video, or Size.Empty
	// Return type      : virtual Size 
	//*************************************************
	public override Size GetVideoSize()
	{
		int width, height, arWidth, arHeight;
		if (pIVMRWindowlessControl9->GetNativeVideoSize(&width, &height, &arWidth, &arHeight) < 0)
			return Size.Empty;
		return new Size(width, height);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetVideoPosition
	// Description      : sets the source rectangle of the video and where it goes in the window
	// Return type      : virtual int 
	// Argument         : ref Rectangle srcRect
	// Argument         : ref Rectangle dstRect
	//*************************************************
	public override int SetVideoPosition(ref Rectangle srcRect, ref Rectangle dstRect)
	{
		RECT source, destination;
		dsRect.Copy(&source, ref srcRect);
		dsRect.Copy(&destination, ref dstRect);
		return pIVMRWindowlessControl9->SetVideoPosition(&source, &destination);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.FitToContainer
	// Description      : the whole video into the container's client area
	// Return type      : virtual int 
	// Argument         : Control container
	//*************************************************
	public override int FitToContainer(Control container)
	{
		Rectangle source = new Rectangle(Point.Empty, GetVideoSize());
		Rectangle destination = container.ClientRectangle;
		return SetVideoPosition(ref source, ref destination);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetCurrentImage
	// Description      : a copy of the current image, or null
	// Return type      : virtual Bitmap 
	//*************************************************
	public override Bitmap GetCurrentImage()
	{
		byte *dib;
		if (pIVMRWindowlessControl9->GetCurrentImage(&dib) < 0)
			return null;
		return Utilities.TakeBitmapFrom(dib);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetCurrentImage
	// Description      : copies the current image into dstBitmap at x, y
	// Return type      : virtual int 
	// Argument         : Bitmap dstBitmap
	// Argument         : int x
	// Argument         : int y
	//*************************************************
	public override int GetCurrentImage(Bitmap dstBitmap, int x, int y)
	{
		byte *dib;
		int result = pIVMRWindowlessControl9->GetCurrentImage(&dib);
		if (result < 0)
			return result;
		Utilities.TakeBitmapFrom(dstBitmap, dib, x, y);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.GetFullCurrentImage
	// Description      : the current image at the native video size
	// Return type      : virtual Bitmap 
	//*************************************************
	public override Bitmap GetFullCurrentImage()
	{
		return GetCurrentImage();
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.RepaintVideo
	// Description      : repaints the video into hdc of hwnd
	// Return type      : virtual int 
	// Argument         : HWND__ *hwnd
	// Argument         : HDC__ *hdc
	//*************************************************
	public override int RepaintVideo(HWND__ *hwnd, HDC__ *hdc)
	{
		return pIVMRWindowlessControl9->RepaintVideo((IntPtr)hwnd, (IntPtr)hdc);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.PrepareToBlend
	// Description      : hdc is a memory DC holding hBitmap, an x by y overlay laid over the
	//                    whole output with alpha; blend false takes the overlay away
	// Return type      : virtual int 
	// Argument         : IntPtr hdc
	// Argument         : IntPtr hBitmap
	// Argument         : bool blend
	// Argument         : float alpha
	// Argument         : int x
	// Argument         : int y
	//*************************************************
	public override int PrepareToBlend(IntPtr hdc, IntPtr hBitmap, bool blend, float alpha, int x, int y)
	{
		VMR9AlphaBitmap parms = new VMR9AlphaBitmap();
		parms.dwFlags = blend ? VMR9AlphaBitmap_hDC : VMR9AlphaBitmap_Disable;
		parms.hdc = hdc;
		parms.rSrc.right = x;
		parms.rSrc.bottom = y;
		parms.rDest.right = 1f;
		parms.rDest.bottom = 1f;
		parms.fAlpha = alpha;
		return pIVMRMixerBitmap9->SetAlphaBitmap(&parms);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.PrepareToBlend
	// Description      : lays the bitmap memBM, selected into the memory DC memDC, over the output
	// Return type      : virtual int 
	// Argument         : IntPtr hdc
	// Argument         : bool blend
	// Argument         : float alpha
	// Argument         : int x
	// Argument         : int y
	// Argument         : HDC__ *memDC
	// Argument         : HBITMAP__ *memBM
	//*************************************************
	public override int PrepareToBlend(IntPtr hdc, bool blend, float alpha, int x, int y, HDC__ *memDC, HBITMAP__ *memBM)
	{
		return PrepareToBlend((IntPtr)memDC, (IntPtr)memBM, blend, alpha, x, y);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.SetDSDeinterlaceMode
	// Description      : describes the header's video to the deinterlace control and sets the
	//                    first mode that it offers, its preferred, for every stream; E_FAIL
	//                    when it offers none
	// Return type      : virtual int 
	// Argument         : VIDEOINFOHEADER2 *pVideoInfoHearder2
	//*************************************************
	public override int SetDSDeinterlaceMode(VIDEOINFOHEADER2 *pVideoInfoHearder2)
	{
		VMR9VideoDesc desc = new VMR9VideoDesc();
		uint interlace = pVideoInfoHearder2->dwInterlaceFlags, count = 0;
		desc.dwSize = (uint)sizeof(VMR9VideoDesc);
		desc.dwSampleWidth = (uint)Math.Abs(pVideoInfoHearder2->bmiHeader.biWidth);
		desc.dwSampleHeight = (uint)Math.Abs(pVideoInfoHearder2->bmiHeader.biHeight);
		desc.dwFourCC = (uint)pVideoInfoHearder2->bmiHeader.biCompression;
		// AMINTERLACE_IsInterlaced (1), _1FieldPerSample (2) and _Field1First (4) give VMR9_SampleProgressiveFrame (2),
		// FieldInterleavedEvenFirst (3) or OddFirst (4), FieldSingleEven (5) or SingleOdd (6)
		desc.SampleFormat = (interlace & 1) == 0 ? 2u : ((interlace & 2) != 0 ? 5u : 3u) + ((interlace & 4) != 0 ? 0u : 1u);
		desc.InputSampleFreq.dwNumerator = 10000000;
		desc.InputSampleFreq.dwDenominator = (uint)pVideoInfoHearder2->AvgTimePerFrame;
		// Each field of an interlaced video becomes a frame
		desc.OutputFrameFreq = desc.InputSampleFreq;
		if ((interlace & 1) != 0)
			desc.OutputFrameFreq.dwNumerator *= 2;

		int result = pIVMRDeinterlaceControl9->GetNumberOfDeinterlaceModes(&desc, &count, null);
		if (result < 0 || count == 0)
			return result < 0 ? result : E_FAIL;
		GUID *modes = stackalloc GUID[(int)count];
		result = pIVMRDeinterlaceControl9->GetNumberOfDeinterlaceModes(&desc, &count, modes);
		// Stream 0xFFFFFFFF: every stream
		return result < 0 ? result : pIVMRDeinterlaceControl9->SetDeinterlaceMode(0xFFFFFFFF, modes);
	}
}
