namespace DraleTix;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;


// This is the base class for all DSFilter and derived filter.
public unsafe partial class DSFilter : IDisposable
{
	private const int E_FAIL = unchecked((int)0x80004005);

	/// <summary>
	/// The most video streams a renderer mixes.
	/// </summary>
	public const int MaxStreams = 16;

	/// <summary>
	/// Raw COM pointer to the wrapped filter. The base class only stores it and adds no reference.
	/// </summary>
	protected IBaseFilter* pIBaseFilter;

	protected char* filterName;

	//*************************************************
	// Function name    : DraleTix.DSFilter.DSFilter
	// Description      : 
	// Return type      : _constructor() 
	// Argument         : IBaseFilter *anIBaseFilter
	//*************************************************
	public DSFilter(IBaseFilter *anIBaseFilter)
	{
		pIBaseFilter = anIBaseFilter;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.DSFilter
	// Description      : 
	// Return type      : _constructor() 
	//*************************************************
	public DSFilter()
	{
		pIBaseFilter = null;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
		ReleaseUnmanaged();
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.Dispose
	// Description      : 
	// Return type      : virtual void 
	// Argument         : bool
	//*************************************************
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			DisposeManaged();
		}
		else
		{
			ReleaseUnmanaged();
		}
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetFilter
	// Description      : 
	// Return type      : virtual IBaseFilter 
	//*************************************************
	public virtual IBaseFilter *GetFilter()
	{
		return pIBaseFilter;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetFilterName
	// Description      : 
	// Return type      : virtual char 
	//*************************************************
	public virtual char *GetFilterName()
	{
		return filterName;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.FitToContainer
	// Description      : 
	// Return type      : virtual int 
	// Argument         : Control container
	//*************************************************
	public virtual int FitToContainer(Control container)
	{
		return 0;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetVideoSize
	// Description      : 
	// Return type      : virtual Size 
	//*************************************************
	public virtual System.Drawing.Size GetVideoSize()
	{
		return System.Drawing.Size.Empty;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetVideoPosition
	// Description      : 
	// Return type      : virtual int 
	// Argument         : ref Rectangle srcRect
	// Argument         : ref Rectangle dstRect
	//*************************************************
	public virtual int SetVideoPosition(ref System.Drawing.Rectangle srcRect, ref System.Drawing.Rectangle dstRect)
	{
		return 0;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetFullCurrentImage
	// Description      : 
	// Return type      : virtual Bitmap 
	//*************************************************
	public virtual System.Drawing.Bitmap GetFullCurrentImage()
	{
		return null;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetCurrentImage
	// Description      : 
	// Return type      : virtual int 
	// Argument         : Bitmap dstBitmap
	// Argument         : int x
	// Argument         : int y
	//*************************************************
	public virtual int GetCurrentImage(System.Drawing.Bitmap dstBitmap, int x, int y)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetCurrentImage
	// Description      : 
	// Return type      : virtual Bitmap 
	//*************************************************
	public virtual System.Drawing.Bitmap GetCurrentImage()
	{
		return null;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.RepaintVideo
	// Description      : 
	// Return type      : virtual int 
	// Argument         : HWND__* hwnd
	// Argument         : HDC__* hdc
	//*************************************************
	public virtual int RepaintVideo(HWND__* hwnd, HDC__* hdc)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.ConvertVMRToStdMixerPref
	// Description      : 
	// Return type      : static uint 
	// Argument         : uint dwMixerPrefs
	// Argument         : uint *VMRMixingPrefs
	//*************************************************
	public static uint ConvertVMRToStdMixerPref(uint dwMixerPrefs, uint* VMRMixingPrefs)
	{
		// Maps renderer mixing flags to standard bits: bit i of the result is set when
		// dwMixerPrefs shares any bit with VMRMixingPrefs[i]. The table must hold at least 19
		// entries. Example: if table[2]=0x40 and dwMixerPrefs has 0x40, the result gets 4.
		int index = 0;
		uint result = 0;
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.NoDecimation;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.DecimateOutput;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.ARAdjustXorY;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.NonSquareMixing;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.BiLinearFiltering;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.PointFiltering;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.AnisotropicFiltering;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.PyramidalQuadFiltering;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.GaussianQuadFiltering;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.FilteringReserved;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.RenderTargetRGB;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.RenderTargetYUV;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.RenderTargetYUV420;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.RenderTargetYUV422;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.RenderTargetYUV444;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.RenderTargetReserved;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.DynamicSwitchToBOB;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.DynamicDecimateBy2;
		}
		if ((dwMixerPrefs & VMRMixingPrefs[index++]) != 0)
		{
			result |= (uint)VMRMixerPrefs.DynamicReserved;
		}

		return result;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.ConvertStdToVMRMixerPref
	// Description      : 
	// Return type      : virtual int 
	// Argument         : uint stdMixerFlags
	// Argument         : uint *VMRMixingPrefs
	//*************************************************
	public virtual int ConvertStdToVMRMixerPref(uint stdMixerFlags, uint* VMRMixingPrefs)
	{
		// Inverse of ConvertVMRToStdMixerPref: ORs table entry i for each set bit i of
		// stdMixerFlags. The table must cover the highest set bit, e.g. flags 0x5 read entries 0
		// and 2.
		uint copyOfStdMixerFlags;
		int bitIndex;
		uint vmrPrefs = 0;
		copyOfStdMixerFlags = stdMixerFlags;
		bitIndex = 0;
		while (copyOfStdMixerFlags != 0)
		{
			if ((copyOfStdMixerFlags & 1) != 0)
			{
				vmrPrefs |= VMRMixingPrefs[bitIndex];
			}
			copyOfStdMixerFlags >>= 1;
			bitIndex++;
		}
		return (int)vmrPrefs;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetMixingPrefs
	// Description      : 
	// Return type      : virtual int 
	// Argument         : out uint stdMixerFlags
	//*************************************************
	public virtual int GetMixingPrefs(out uint stdMixerFlags)
	{
		stdMixerFlags = 0;
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetMixingPrefs
	// Description      : 
	// Return type      : virtual int 
	// Argument         : uint stdMixerFlags
	//*************************************************
	public virtual int SetMixingPrefs(uint stdMixerFlags)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetAlpha
	// Description      : 
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : float alpha
	//*************************************************
	public virtual int SetAlpha(int streamNum, float alpha)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetZOrder
	// Description      : 
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : out int order
	//*************************************************
	public virtual int GetZOrder(int streamNum, out int order)
	{
		order = 0;
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetZOrder
	// Description      : 
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : int order
	//*************************************************
	public virtual int SetZOrder(int streamNum, int order)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.GetOuputRect
	// Description      : 
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public virtual int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetOuputRect
	// Description      : 
	// Return type      : virtual int 
	// Argument         : int streamNum
	// Argument         : NormRect aNormRect
	//*************************************************
	public virtual int SetOuputRect(int streamNum, NormRect aNormRect)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.HasDeinterlaceCapabilities
	// Description      : 
	// Return type      : virtual bool 
	//*************************************************
	public virtual bool HasDeinterlaceCapabilities()
	{
		return false;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetDSDeinterlaceMode
	// Description      : 
	// Return type      : virtual int 
	// Argument         : VIDEOINFOHEADER2* pVideoInfoHearder2
	//*************************************************
	public virtual int SetDSDeinterlaceMode(VIDEOINFOHEADER2* pVideoInfoHearder2)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.PrepareToBlend
	// Description      : 
	// Return type      : virtual int 
	// Argument         : IntPtr hdc
	// Argument         : IntPtr hBitmap
	// Argument         : bool blend
	// Argument         : float alpha
	// Argument         : int x
	// Argument         : int y
	//*************************************************
	public virtual int PrepareToBlend(IntPtr hdc, IntPtr hBitmap, [MarshalAs(UnmanagedType.U1)] bool blend, float alpha, int x, int y)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.PrepareToBlend
	// Description      : 
	// Return type      : virtual int 
	// Argument         : IntPtr hdc
	// Argument         : bool blend
	// Argument         : float alpha
	// Argument         : int x
	// Argument         : int y
	// Argument         : HDC__* memDC
	// Argument         : HBITMAP__* memBM
	//*************************************************
	public virtual int PrepareToBlend(IntPtr hdc, [MarshalAs(UnmanagedType.U1)] bool blend, 
		float alpha, int x, int y, HDC__* memDC, HBITMAP__* memBM)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.SetNumberOfStreams
	// Description      : 
	// Return type      : virtual int 
	// Argument         : int nbStreams
	//*************************************************
	public virtual int SetNumberOfStreams(int nbStreams)
	{
		return E_FAIL;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.ReleaseUnmanaged
	// Description      : the base added no reference to the filter: it only forgets it
	// Return type      : void 
	//*************************************************
	private void ReleaseUnmanaged()
	{
		pIBaseFilter = null;
	}

	//*************************************************
	// Function name    : DraleTix.DSFilter.Dispose
	// Description      : 
	// Return type      : void 
	//*************************************************
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
