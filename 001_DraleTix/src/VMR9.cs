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
		return;
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.HasDeinterlaceCapabilities
	// Description      : 
	// Return type      : virtual bool 
	//*************************************************
	public override bool HasDeinterlaceCapabilities()
	{
		// The VMR9 wrapper always reports deinterlace support.
		bool result = true;
		return result;
	}

	private const int E_FAIL = unchecked((int)0x80004005);
	private const uint VMR9Mode_Windowless = 2;
	private const uint VMR9AlphaBitmap_Disable = 1, VMR9AlphaBitmap_hDC = 2;

	private IVMRWindowlessControl9 *pIVMRWindowlessControl9;
	private IVMRMixerBitmap9 *pIVMRMixerBitmap9;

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

		if (Module1.CoCreateInstance(Uuids.CLSID_VideoMixingRenderer9, IntPtr.Zero, 1, &filter) < 0)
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
		pIVMRWindowlessControl9->SetVideoClippingWindow((IntPtr)hwnd);
	}

	//*************************************************
	// Function name    : DraleTix.VMR9.ReleaseUnmanaged
	// Description      : releases each interface once
	// Return type      : void 
	//*************************************************
	private void ReleaseUnmanaged()
	{
		if (pIVMRMixerBitmap9 != null) { pIVMRMixerBitmap9->Release(); pIVMRMixerBitmap9 = null; }
		if (pIVMRWindowlessControl9 != null) { pIVMRWindowlessControl9->Release(); pIVMRWindowlessControl9 = null; }
		if (pIVMRMixerControl9 != null) { pIVMRMixerControl9->Release(); pIVMRMixerControl9 = null; }
		if (pIVMRFilterConfig9 != null) { pIVMRFilterConfig9->Release(); pIVMRFilterConfig9 = null; }
		if (pIQualProp != null) { pIQualProp->Release(); pIQualProp = null; }
		if (pIBaseFilter != null) { pIBaseFilter->Release(); pIBaseFilter = null; }
		if (filterName != null) { Marshal.FreeHGlobal((IntPtr)filterName); filterName = null; }
	}

	public override int SetNumberOfStreams(int nbStreams)
	{
		return pIVMRFilterConfig9->SetNumberOfStreams((uint)nbStreams);
	}

	public override int SetAlpha(int streamNum, float alpha)
	{
		return pIVMRMixerControl9->SetAlpha((uint)streamNum, alpha);
	}

	public override int GetZOrder(int streamNum, out int order)
	{
		uint z = 0;
		int result = pIVMRMixerControl9->GetZOrder((uint)streamNum, &z);
		order = (int)z;
		return result;
	}

	public override int SetZOrder(int streamNum, int order)
	{
		return pIVMRMixerControl9->SetZOrder((uint)streamNum, (uint)order);
	}

	public override int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		int result = pIVMRMixerControl9->GetOutputRect((uint)streamNum, &rect);
		if (result >= 0)
			NormRect.Copy(aNormRect, &rect);
		return result;
	}

	public override int SetOuputRect(int streamNum, NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		NormRect.Copy(&rect, aNormRect);
		return pIVMRMixerControl9->SetOutputRect((uint)streamNum, &rect);
	}

	public override int GetMixingPrefs(out uint stdMixerFlags)
	{
		uint prefs = 0;
		int result = pIVMRMixerControl9->GetMixingPrefs(&prefs);
		fixed (uint *table = mixingPrefsTable)
			stdMixerFlags = ConvertVMRToStdMixerPref(prefs, table);
		return result;
	}

	public override int SetMixingPrefs(uint stdMixerFlags)
	{
		fixed (uint *table = mixingPrefsTable)
			return pIVMRMixerControl9->SetMixingPrefs((uint)ConvertStdToVMRMixerPref(stdMixerFlags, table));
	}

	public override Size GetVideoSize()
	{
		int width, height, arWidth, arHeight;
		if (pIVMRWindowlessControl9->GetNativeVideoSize(&width, &height, &arWidth, &arHeight) < 0)
			return Size.Empty;
		return new Size(width, height);
	}

	public override int SetVideoPosition(ref Rectangle srcRect, ref Rectangle dstRect)
	{
		RECT source, destination;
		dsRect.Copy(&source, ref srcRect);
		dsRect.Copy(&destination, ref dstRect);
		return pIVMRWindowlessControl9->SetVideoPosition(&source, &destination);
	}

	// The whole video into the container's client area
	public override int FitToContainer(Control container)
	{
		Rectangle source = new Rectangle(Point.Empty, GetVideoSize());
		Rectangle destination = container.ClientRectangle;
		return SetVideoPosition(ref source, ref destination);
	}

	public override Bitmap GetCurrentImage()
	{
		byte *dib;
		if (pIVMRWindowlessControl9->GetCurrentImage(&dib) < 0)
			return null;
		return Utilities.TakeBitmapFrom(dib);
	}

	public override int GetCurrentImage(Bitmap dstBitmap, int x, int y)
	{
		byte *dib;
		int result = pIVMRWindowlessControl9->GetCurrentImage(&dib);
		if (result < 0)
			return result;
		Utilities.TakeBitmapFrom(dstBitmap, dib, x, y);
		return result;
	}

	// The current image at the native video size
	public override Bitmap GetFullCurrentImage()
	{
		return GetCurrentImage();
	}

	public override int RepaintVideo(HWND__ *hwnd, HDC__ *hdc)
	{
		return pIVMRWindowlessControl9->RepaintVideo((IntPtr)hwnd, (IntPtr)hdc);
	}

	// hdc is a memory DC holding hBitmap, an x by y overlay laid over the whole output with alpha;
	// blend false takes the overlay away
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

	public override int PrepareToBlend(IntPtr hdc, bool blend, float alpha, int x, int y, HDC__ *memDC, HBITMAP__ *memBM)
	{
		return PrepareToBlend((IntPtr)memDC, (IntPtr)memBM, blend, alpha, x, y);
	}
}
