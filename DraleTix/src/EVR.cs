namespace DraleTix;

using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Runtime.InteropServices;


// This is a wrapper for the Enhanced Video Renderer filter.
//
// This derives from DSFilter base class which defines a protected pointer to the
// DS filter.
//
public unsafe partial class EVR : DSFilter
{
	private IMFGetService *pIMFGetService;
	private IMFVideoMixerControl *pIMFVideoMixerControl;

	//*************************************************
	// Function name    : DraleTix.EVR.DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
		ReleaseUnmanaged();
	}

	//*************************************************
	// Function name    : DraleTix.EVR.Dispose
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

	private const int E_FAIL = unchecked((int)0x80004005);
	private const uint MFVideoAlphaBitmap_SrcRect = 0x4, MFVideoAlphaBitmap_DestRect = 0x8, MFVideoAlphaBitmap_Alpha = 0x20;

	private IEVRFilterConfig *pIEVRFilterConfig;
	private IMFVideoDisplayControl *pIMFVideoDisplayControl;
	private IMFVideoMixerBitmap *pIMFVideoMixerBitmap;

	//*************************************************
	// Function name    : DraleTix.EVR.EVR
	// Description      : creates the renderer, adds it to the graph, and makes it a mixer of
	//                    MaxStreams streams shown in hwnd
	// Return type      : _constructor() 
	// Argument         : IGraphBuilder *pGraph
	// Argument         : HWND__ *hwnd
	//*************************************************
	public EVR(IGraphBuilder *pGraph, HWND__ *hwnd)
	{
		IBaseFilter *filter;
		IEVRFilterConfig *filterConfig;
		IMFGetService *getService;
		IMFVideoDisplayControl *displayControl;
		IMFVideoMixerControl *mixerControl;
		IMFVideoMixerBitmap *mixerBitmap;
		GUID renderService = GUID.From(Uuids.MR_VIDEO_RENDER_SERVICE);
		GUID mixerService = GUID.From(Uuids.MR_VIDEO_MIXER_SERVICE);

		if (NativeModule.CoCreateInstance(Uuids.CLSID_EnhancedVideoRenderer, IntPtr.Zero, 1, &filter) < 0)
			return;
		pIBaseFilter = filter;
		filterName = (char *)Marshal.StringToHGlobalUni("Enhanced Video Renderer");
		pGraph->AddFilter(filter, "Enhanced Video Renderer");

		filter->QueryInterface(&filterConfig);
		pIEVRFilterConfig = filterConfig;
		pIEVRFilterConfig->SetNumberOfStreams(MaxStreams);
		filter->QueryInterface(&getService);
		pIMFGetService = getService;
		pIMFGetService->GetService(&renderService, &displayControl);
		pIMFVideoDisplayControl = displayControl;
		pIMFGetService->GetService(&mixerService, &mixerControl);
		pIMFVideoMixerControl = mixerControl;
		pIMFGetService->GetService(&mixerService, &mixerBitmap);
		pIMFVideoMixerBitmap = mixerBitmap;
		pIMFVideoDisplayControl->SetVideoWindow((IntPtr)hwnd);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.ReleaseUnmanaged
	// Description      : releases each interface once
	// Return type      : void 
	//*************************************************
	private void ReleaseUnmanaged()
	{
		if (pIMFVideoMixerBitmap != null) { pIMFVideoMixerBitmap->Release(); pIMFVideoMixerBitmap = null; }
		if (pIMFVideoMixerControl != null) { pIMFVideoMixerControl->Release(); pIMFVideoMixerControl = null; }
		if (pIMFVideoDisplayControl != null) { pIMFVideoDisplayControl->Release(); pIMFVideoDisplayControl = null; }
		if (pIMFGetService != null) { pIMFGetService->Release(); pIMFGetService = null; }
		if (pIEVRFilterConfig != null) { pIEVRFilterConfig->Release(); pIEVRFilterConfig = null; }
		if (pIBaseFilter != null) { pIBaseFilter->Release(); pIBaseFilter = null; }
		if (filterName != null) { Marshal.FreeHGlobal((IntPtr)filterName); filterName = null; }
	}

	//*************************************************
	// Function name    : DraleTix.EVR.SetNumberOfStreams
	// Description      : sets how many streams the mixer mixes
	// Return type      : virtual int 
	// Argument         : int nbStreams
	//*************************************************
	public override int SetNumberOfStreams(int nbStreams)
	{
		return pIEVRFilterConfig->SetNumberOfStreams((uint)nbStreams);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.GetZOrder
	// Description      : reads the z-order of a stream
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : out int order
	//*************************************************
	public override int GetZOrder(int streamNum, out int order)
	{
		uint z = 0;
		int result = pIMFVideoMixerControl->GetStreamZOrder((uint)streamNum, &z);
		order = (int)z;
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.EVR.SetZOrder
	// Description      : sets the z-order of a stream
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : int order
	//*************************************************
	public override int SetZOrder(int streamNum, int order)
	{
		return pIMFVideoMixerControl->SetStreamZOrder((uint)streamNum, (uint)order);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.GetOuputRect
	// Description      : reads where a stream stands in the output, normalized
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public override int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		int result = pIMFVideoMixerControl->GetStreamOutputRect((uint)streamNum, &rect);
		if (result >= 0)
			NormRect.Copy(aNormRect, &rect);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.EVR.SetOuputRect
	// Description      : places a stream in the output, normalized
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public override int SetOuputRect(int streamNum, NormRect aNormRect)
	{
		MFVideoNormalizedRect rect;
		NormRect.Copy(&rect, aNormRect);
		return pIMFVideoMixerControl->SetStreamOutputRect((uint)streamNum, &rect);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.GetVideoSize
	// Description      : the native size of the video, or Size.Empty
	// Return type      : virtual Size 
	//*************************************************
	public override Size GetVideoSize()
	{
		int width, height;
		if (pIMFVideoDisplayControl->GetNativeVideoSize(&width, &height) < 0)
			return Size.Empty;
		return new Size(width, height);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.SetVideoPosition
	// Description      : EVR takes the source rectangle normalized to the video size
	// Return type      : virtual int 
	// Argument         : ref Rectangle srcRect
	// Argument         : ref Rectangle dstRect
	//*************************************************
	public override int SetVideoPosition(ref Rectangle srcRect, ref Rectangle dstRect)
	{
		MFVideoNormalizedRect source;
		RECT destination;
		Size size = GetVideoSize();
		if (size.IsEmpty)
			return E_FAIL;
		dsRect.Copy(&source, ref srcRect);
		source.left /= size.Width;
		source.right /= size.Width;
		source.top /= size.Height;
		source.bottom /= size.Height;
		dsRect.Copy(&destination, ref dstRect);
		return pIMFVideoDisplayControl->SetVideoPosition(&source, &destination);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.FitToContainer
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
	// Function name    : DraleTix.EVR.GetCurrentImage
	// Description      : a copy of the current image, or null
	// Return type      : virtual Bitmap 
	//*************************************************
	public override Bitmap GetCurrentImage()
	{
		byte *dib;
		if (pIMFVideoDisplayControl->GetCurrentImage(&dib) < 0)
			return null;
		return Utilities.TakeBitmapFrom(dib);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.GetCurrentImage
	// Description      : copies the current image into dstBitmap at x, y
	// Return type      : virtual int 
	// Argument         : Bitmap dstBitmap
	// Argument         : int x
	// Argument         : int y
	//*************************************************
	public override int GetCurrentImage(Bitmap dstBitmap, int x, int y)
	{
		byte *dib;
		int result = pIMFVideoDisplayControl->GetCurrentImage(&dib);
		if (result < 0)
			return result;
		Utilities.TakeBitmapFrom(dstBitmap, dib, x, y);
		return result;
	}

	//*************************************************
	// Function name    : DraleTix.EVR.GetFullCurrentImage
	// Description      : the current image at the native video size
	// Return type      : virtual Bitmap 
	//*************************************************
	public override Bitmap GetFullCurrentImage()
	{
		return GetCurrentImage();
	}

	//*************************************************
	// Function name    : DraleTix.EVR.RepaintVideo
	// Description      : EVR paints into the window it was given
	// Return type      : virtual int 
	// Argument         : HWND__ *hwnd
	// Argument         : HDC__ *hdc
	//*************************************************
	public override int RepaintVideo(HWND__ *hwnd, HDC__ *hdc)
	{
		return pIMFVideoDisplayControl->RepaintVideo();
	}

	//*************************************************
	// Function name    : DraleTix.EVR.PrepareToBlend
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
		if (!blend)
			return pIMFVideoMixerBitmap->ClearAlphaBitmap();
		MFVideoAlphaBitmap parms = new MFVideoAlphaBitmap();
		parms.GetBitmapFromDC = 1;
		parms.hdc = hdc;
		parms.dwFlags = MFVideoAlphaBitmap_SrcRect | MFVideoAlphaBitmap_DestRect | MFVideoAlphaBitmap_Alpha;
		parms.rcSrc.right = x;
		parms.rcSrc.bottom = y;
		parms.nrcDest.right = 1f;
		parms.nrcDest.bottom = 1f;
		parms.fAlpha = alpha;
		return pIMFVideoMixerBitmap->SetAlphaBitmap(&parms);
	}

	//*************************************************
	// Function name    : DraleTix.EVR.PrepareToBlend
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
}
