namespace DraleTix;

using System.Drawing.Imaging;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


// This is a wrapper for the Video Mixing Renderer 7 filter.
//
// This derives from DSFilter base class which defines a protected pointer to the
// DS filter.
//
public unsafe partial class VMR7 : DSFilter
{
	private IQualProp *pIQualProp;
	private IVMRFilterConfig *pIVMRFilterConfig;
	private IVMRMixerControl *pIVMRMixerControl;

	//*************************************************
	// Function name    : DraleTix.VMR7.DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
		ReleaseUnmanaged();
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.Dispose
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
	// Function name    : DraleTix.VMR7.HasDeinterlaceCapabilities
	// Description      : 
	// Return type      : virtual bool 
	//*************************************************
	public override bool HasDeinterlaceCapabilities()
	{
		// The VMR7 wrapper always reports deinterlace support.
		return true;
	}

	private const int E_FAIL = unchecked((int)0x80004005);
	private const uint VMRMode_Windowless = 2;
	private const uint VMRBITMAP_DISABLE = 1, VMRBITMAP_HDC = 2;

	private IVMRWindowlessControl *pIVMRWindowlessControl;
	private IVMRMixerBitmap *pIVMRMixerBitmap;
	private IVMRDeinterlaceControl *pIVMRDeinterlaceControl;

	// MixerPref bits in the order of VMRMixerPrefs; VMR7 has no non-square mixing and no
	// anisotropic, pyramidal, gaussian or reserved filtering preferences
	private static uint[] mixingPrefsTable = { 0x1, 0x2, 0x4, 0, 0x10, 0x20, 0, 0, 0, 0,
		0x100, 0x1000, 0x200, 0x400, 0x800, 0xE000, 0x10000, 0x20000, 0xC0000 };

	//*************************************************
	// Function name    : DraleTix.VMR7.VMR7
	// Description      : creates the renderer, adds it to the graph, and makes it a windowless
	//                    mixer of MaxStreams streams clipped to hwnd
	// Return type      : _constructor() 
	// Argument         : IGraphBuilder *pGraph
	// Argument         : HWND__ *hwnd
	//*************************************************
	public VMR7(IGraphBuilder *pGraph, HWND__ *hwnd)
	{
		IBaseFilter *filter;
		IQualProp *qualProp;
		IVMRFilterConfig *filterConfig;
		IVMRMixerControl *mixerControl;
		IVMRWindowlessControl *windowlessControl;
		IVMRMixerBitmap *mixerBitmap;
		IVMRDeinterlaceControl *deinterlaceControl;

		if (NativeModule.CoCreateInstance(Uuids.CLSID_VideoMixingRenderer, IntPtr.Zero, 1, &filter) < 0)
			return;
		pIBaseFilter = filter;
		filterName = (char *)Marshal.StringToHGlobalUni("Video Mixing Renderer");
		pGraph->AddFilter(filter, "Video Mixing Renderer");

		filter->QueryInterface(&filterConfig);
		pIVMRFilterConfig = filterConfig;
		pIVMRFilterConfig->SetRenderingMode(VMRMode_Windowless);
		// The mixer, and with it the interfaces below, exists once the number of streams is set
		pIVMRFilterConfig->SetNumberOfStreams(MaxStreams);
		filter->QueryInterface(&qualProp);
		pIQualProp = qualProp;
		filter->QueryInterface(&mixerControl);
		pIVMRMixerControl = mixerControl;
		filter->QueryInterface(&windowlessControl);
		pIVMRWindowlessControl = windowlessControl;
		filter->QueryInterface(&mixerBitmap);
		pIVMRMixerBitmap = mixerBitmap;
		filter->QueryInterface(&deinterlaceControl);
		pIVMRDeinterlaceControl = deinterlaceControl;
		pIVMRWindowlessControl->SetVideoClippingWindow((IntPtr)hwnd);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.ReleaseUnmanaged
	// Description      : releases each interface once
	// Return type      : void 
	//*************************************************
	private void ReleaseUnmanaged()
	{
		if (pIVMRDeinterlaceControl != null) { pIVMRDeinterlaceControl->Release(); pIVMRDeinterlaceControl = null; }
		if (pIVMRMixerBitmap != null) { pIVMRMixerBitmap->Release(); pIVMRMixerBitmap = null; }
		if (pIVMRWindowlessControl != null) { pIVMRWindowlessControl->Release(); pIVMRWindowlessControl = null; }
		if (pIVMRMixerControl != null) { pIVMRMixerControl->Release(); pIVMRMixerControl = null; }
		if (pIVMRFilterConfig != null) { pIVMRFilterConfig->Release(); pIVMRFilterConfig = null; }
		if (pIQualProp != null) { pIQualProp->Release(); pIQualProp = null; }
		if (pIBaseFilter != null) { pIBaseFilter->Release(); pIBaseFilter = null; }
		if (filterName != null) { Marshal.FreeHGlobal((IntPtr)filterName); filterName = null; }
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.SetNumberOfStreams
	// Description      : sets how many streams the mixer mixes
	// Return type      : virtual int 
	// Argument         : int nbStreams
	//*************************************************
	public override int SetNumberOfStreams(int nbStreams)
	{
		return pIVMRFilterConfig->SetNumberOfStreams((uint)nbStreams);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.SetAlpha
	// Description      : sets the alpha of a stream, from 0 to 1
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : float alpha
	//*************************************************
	public override int SetAlpha(int streamNum, float alpha)
	{
		return pIVMRMixerControl->SetAlpha((uint)streamNum, alpha);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.GetZOrder
	// Description      : reads the z-order of a stream
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : out int order
	//*************************************************
	public override int GetZOrder(int streamNum, out int order)
	{
		uint z = 0;
		int result = pIVMRMixerControl->GetZOrder((uint)streamNum, &z);
		order = (int)z;
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.SetZOrder
	// Description      : sets the z-order of a stream
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : int order
	//*************************************************
	public override int SetZOrder(int streamNum, int order)
	{
		return pIVMRMixerControl->SetZOrder((uint)streamNum, (uint)order);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.GetOuputRect
	// Description      : reads where a stream stands in the output, normalized
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public override int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		int result = pIVMRMixerControl->GetOutputRect((uint)streamNum, &rect);
		if (result >= 0)
			NormRect.Copy(aNormRect, &rect);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.SetOuputRect
	// Description      : places a stream in the output, normalized
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public override int SetOuputRect(int streamNum, NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		NormRect.Copy(&rect, aNormRect);
		return pIVMRMixerControl->SetOutputRect((uint)streamNum, &rect);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.GetMixingPrefs
	// Description      : reads the mixer's preferences as VMRMixerPrefs bits
	// Return type      : virtual int 
	// Argument         : out uint stdMixerFlags
	//*************************************************
	public override int GetMixingPrefs(out uint stdMixerFlags)
	{
		uint prefs = 0;
		int result = pIVMRMixerControl->GetMixingPrefs(&prefs);
		fixed (uint *table = mixingPrefsTable)
			stdMixerFlags = ConvertVMRToStdMixerPref(prefs, table);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.SetMixingPrefs
	// Description      : sets the mixer's preferences from VMRMixerPrefs bits
	// Return type      : virtual int 
	// Argument         : uint stdMixerFlags
	//*************************************************
	public override int SetMixingPrefs(uint stdMixerFlags)
	{
		fixed (uint *table = mixingPrefsTable)
			return pIVMRMixerControl->SetMixingPrefs((uint)ConvertStdToVMRMixerPref(stdMixerFlags, table));
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.GetVideoSize
	// Description      : the native size of the video, or Size.Empty
	// Return type      : virtual Size 
	//*************************************************
	public override Size GetVideoSize()
	{
		int width, height, arWidth, arHeight;
		if (pIVMRWindowlessControl->GetNativeVideoSize(&width, &height, &arWidth, &arHeight) < 0)
			return Size.Empty;
		return new Size(width, height);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.SetVideoPosition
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
		return pIVMRWindowlessControl->SetVideoPosition(&source, &destination);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.FitToContainer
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
	// Function name    : DraleTix.VMR7.GetCurrentImage
	// Description      : a copy of the current image, or null
	// Return type      : virtual Bitmap 
	//*************************************************
	public override Bitmap GetCurrentImage()
	{
		byte *dib;
		if (pIVMRWindowlessControl->GetCurrentImage(&dib) < 0)
			return null;
		return Utilities.TakeBitmapFrom(dib);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.GetCurrentImage
	// Description      : copies the current image into dstBitmap at x, y
	// Return type      : virtual int 
	// Argument         : Bitmap dstBitmap
	// Argument         : int x
	// Argument         : int y
	//*************************************************
	public override int GetCurrentImage(Bitmap dstBitmap, int x, int y)
	{
		byte *dib;
		int result = pIVMRWindowlessControl->GetCurrentImage(&dib);
		if (result < 0)
			return result;
		Utilities.TakeBitmapFrom(dstBitmap, dib, x, y);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.GetFullCurrentImage
	// Description      : the current image at the native video size
	// Return type      : virtual Bitmap 
	//*************************************************
	public override Bitmap GetFullCurrentImage()
	{
		return GetCurrentImage();
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.RepaintVideo
	// Description      : repaints the video into hdc of hwnd
	// Return type      : virtual int 
	// Argument         : HWND__ *hwnd
	// Argument         : HDC__ *hdc
	//*************************************************
	public override int RepaintVideo(HWND__ *hwnd, HDC__ *hdc)
	{
		return pIVMRWindowlessControl->RepaintVideo((IntPtr)hwnd, (IntPtr)hdc);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.PrepareToBlend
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
		parms.dwFlags = blend ? VMRBITMAP_HDC : VMRBITMAP_DISABLE;
		parms.hdc = hdc;
		parms.rSrc.right = x;
		parms.rSrc.bottom = y;
		parms.rDest.right = 1f;
		parms.rDest.bottom = 1f;
		parms.fAlpha = alpha;
		return pIVMRMixerBitmap->SetAlphaBitmap(&parms);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.PrepareToBlend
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
	// Function name    : DraleTix.VMR7.SetDSDeinterlaceMode
	// Description      : describes the header's video to the deinterlace control and sets the
	//                    first mode that it offers, its preferred, for every stream; E_FAIL
	//                    when it offers none
	// Return type      : virtual int 
	// Argument         : VIDEOINFOHEADER2 *pVideoInfoHearder2
	//*************************************************
	public override int SetDSDeinterlaceMode(VIDEOINFOHEADER2 *pVideoInfoHearder2)
	{
		VMRVideoDesc desc = new VMRVideoDesc();
		uint interlace = pVideoInfoHearder2->dwInterlaceFlags, count = 0;
		desc.dwSize = (uint)sizeof(VMRVideoDesc);
		desc.dwSampleWidth = (uint)Math.Abs(pVideoInfoHearder2->bmiHeader.biWidth);
		desc.dwSampleHeight = (uint)Math.Abs(pVideoInfoHearder2->bmiHeader.biHeight);
		desc.dwFourCC = (uint)pVideoInfoHearder2->bmiHeader.biCompression;
		// AMINTERLACE_IsInterlaced (1) with AMINTERLACE_1FieldPerSample (2)
		desc.SingleFieldPerSample = (interlace & 3) == 3 ? 1 : 0;
		desc.InputSampleFreq.dwNumerator = 10000000;
		desc.InputSampleFreq.dwDenominator = (uint)pVideoInfoHearder2->AvgTimePerFrame;
		// Each field of an interlaced video becomes a frame
		desc.OutputFrameFreq = desc.InputSampleFreq;
		if ((interlace & 1) != 0)
			desc.OutputFrameFreq.dwNumerator *= 2;

		int result = pIVMRDeinterlaceControl->GetNumberOfDeinterlaceModes(&desc, &count, null);
		if (result < 0 || count == 0)
			return result < 0 ? result : E_FAIL;
		GUID *modes = stackalloc GUID[(int)count];
		result = pIVMRDeinterlaceControl->GetNumberOfDeinterlaceModes(&desc, &count, modes);
		// Stream 0xFFFFFFFF: every stream
		return result < 0 ? result : pIVMRDeinterlaceControl->SetDeinterlaceMode(0xFFFFFFFF, modes);
	}
}
