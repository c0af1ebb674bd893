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
		return;
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.HasDeinterlaceCapabilities
	// Description      : 
	// Return type      : virtual bool 
	//*************************************************
	public override bool HasDeinterlaceCapabilities()
	{
		// The VMR7 wrapper always reports deinterlace support.
		bool result = true;
		return result;
	}

	private const int E_FAIL = unchecked((int)0x80004005);
	private const uint VMRMode_Windowless = 2;
	private const uint VMRBITMAP_DISABLE = 1, VMRBITMAP_HDC = 2;

	private IVMRWindowlessControl *pIVMRWindowlessControl;
	private IVMRMixerBitmap *pIVMRMixerBitmap;

	// MixerPref bits in the order of VMRMixerPrefs; VMR7 has no aspect-ratio, non-square or
	// anisotropic, pyramidal and gaussian filtering preferences
	private static uint[] mixingPrefsTable = { 0x1, 0x2, 0, 0, 0x8, 0x10, 0, 0, 0, 0xE0,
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

		if (Module1.CoCreateInstance(Uuids.CLSID_VideoMixingRenderer, IntPtr.Zero, 1, &filter) < 0)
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
		pIVMRWindowlessControl->SetVideoClippingWindow((IntPtr)hwnd);
	}

	//*************************************************
	// Function name    : DraleTix.VMR7.ReleaseUnmanaged
	// Description      : releases each interface once
	// Return type      : void 
	//*************************************************
	private void ReleaseUnmanaged()
	{
		if (pIVMRMixerBitmap != null) { pIVMRMixerBitmap->Release(); pIVMRMixerBitmap = null; }
		if (pIVMRWindowlessControl != null) { pIVMRWindowlessControl->Release(); pIVMRWindowlessControl = null; }
		if (pIVMRMixerControl != null) { pIVMRMixerControl->Release(); pIVMRMixerControl = null; }
		if (pIVMRFilterConfig != null) { pIVMRFilterConfig->Release(); pIVMRFilterConfig = null; }
		if (pIQualProp != null) { pIQualProp->Release(); pIQualProp = null; }
		if (pIBaseFilter != null) { pIBaseFilter->Release(); pIBaseFilter = null; }
		if (filterName != null) { Marshal.FreeHGlobal((IntPtr)filterName); filterName = null; }
	}

	public override int SetNumberOfStreams(int nbStreams)
	{
		return pIVMRFilterConfig->SetNumberOfStreams((uint)nbStreams);
	}

	public override int SetAlpha(int streamNum, float alpha)
	{
		return pIVMRMixerControl->SetAlpha((uint)streamNum, alpha);
	}

	public override int GetZOrder(int streamNum, out int order)
	{
		uint z = 0;
		int result = pIVMRMixerControl->GetZOrder((uint)streamNum, &z);
		order = (int)z;
		return result;
	}

	public override int SetZOrder(int streamNum, int order)
	{
		return pIVMRMixerControl->SetZOrder((uint)streamNum, (uint)order);
	}

	public override int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		int result = pIVMRMixerControl->GetOutputRect((uint)streamNum, &rect);
		if (result >= 0)
			NormRect.Copy(aNormRect, &rect);
		return result;
	}

	public override int SetOuputRect(int streamNum, NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		NormRect.Copy(&rect, aNormRect);
		return pIVMRMixerControl->SetOutputRect((uint)streamNum, &rect);
	}

	public override int GetMixingPrefs(out uint stdMixerFlags)
	{
		uint prefs = 0;
		int result = pIVMRMixerControl->GetMixingPrefs(&prefs);
		fixed (uint *table = mixingPrefsTable)
			stdMixerFlags = ConvertVMRToStdMixerPref(prefs, table);
		return result;
	}

	public override int SetMixingPrefs(uint stdMixerFlags)
	{
		fixed (uint *table = mixingPrefsTable)
			return pIVMRMixerControl->SetMixingPrefs((uint)ConvertStdToVMRMixerPref(stdMixerFlags, table));
	}

	public override Size GetVideoSize()
	{
		int width, height, arWidth, arHeight;
		if (pIVMRWindowlessControl->GetNativeVideoSize(&width, &height, &arWidth, &arHeight) < 0)
			return Size.Empty;
		return new Size(width, height);
	}

	public override int SetVideoPosition(ref Rectangle srcRect, ref Rectangle dstRect)
	{
		RECT source, destination;
		dsRect.Copy(&source, ref srcRect);
		dsRect.Copy(&destination, ref dstRect);
		return pIVMRWindowlessControl->SetVideoPosition(&source, &destination);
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
		if (pIVMRWindowlessControl->GetCurrentImage(&dib) < 0)
			return null;
		return Utilities.TakeBitmapFrom(dib);
	}

	public override int GetCurrentImage(Bitmap dstBitmap, int x, int y)
	{
		byte *dib;
		int result = pIVMRWindowlessControl->GetCurrentImage(&dib);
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
		return pIVMRWindowlessControl->RepaintVideo((IntPtr)hwnd, (IntPtr)hdc);
	}

	// hdc is a memory DC holding hBitmap, an x by y overlay laid over the whole output with alpha;
	// blend false takes the overlay away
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

	public override int PrepareToBlend(IntPtr hdc, bool blend, float alpha, int x, int y, HDC__ *memDC, HBITMAP__ *memBM)
	{
		return PrepareToBlend((IntPtr)memDC, (IntPtr)memBM, blend, alpha, x, y);
	}
}
