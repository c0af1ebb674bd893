namespace DraleTix;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;

public unsafe partial class Utilities : IDisposable
{  
	/// <summary>
	/// Raw block copy from the C runtime, used for whole scan lines with no bounds checks; the
	/// caller must guarantee both ranges are valid.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
	private static extern void* memcpy(void* dest, void* src, UIntPtr count);

	//*************************************************
	// Function name    : DisposeManaged
	// Description      : 
	// Return type      : void 
	//*************************************************
	private void DisposeManaged()
	{
	}

	//*************************************************
	// Function name    : GetBioDSsignature
	// Description      : 
	// Return type      : static string 
	//*************************************************
	public static string GetBioDSsignature()
	{
		return "Ralralin DS library Vers 3.3";
	}

	//*************************************************
	// Function name    :  GUID_Equals
	// Description      :  
	// Return type      : static bool 
	//*************************************************
	public static bool GUID_Equals(GUID *t, GUID *x)
	{
		// Compares the 16 bytes of a GUID field by field: a 4-byte part, two 2-byte parts, then
		// eight single bytes. Equal only if every part matches.
		return (*(int*)t == *(int*)x)
			&& (*(short*)((byte*)t + 4) == *(short*)((byte*)x + 4))
			&& (*(short*)((byte*)t + 6) == *(short*)((byte*)x + 6))
			&& (*(sbyte*)((byte*)t + 8) == *(sbyte*)((byte*)x + 8))
			&& (*(sbyte*)((byte*)t + 9) == *(sbyte*)((byte*)x + 9))
			&& (*(sbyte*)((byte*)t + 10) == *(sbyte*)((byte*)x + 10))
			&& (*(sbyte*)((byte*)t + 11) == *(sbyte*)((byte*)x + 11))
			&& (*(sbyte*)((byte*)t + 12) == *(sbyte*)((byte*)x + 12))
			&& (*(sbyte*)((byte*)t + 13) == *(sbyte*)((byte*)x + 13))
			&& (*(sbyte*)((byte*)t + 14) == *(sbyte*)((byte*)x + 14))
			&& (*(sbyte*)((byte*)t + 15) == *(sbyte*)((byte*)x + 15));
	}

	//*************************************************
	// Function name    : GetPinDir
	// Description      : 
	// Return type      : static int 
	//*************************************************
	public static int GetPinDir(IBaseFilter *pFilter, IPin **ppPin, PinDirection wantedPinDir)
	{
		// Same as the four-argument overload with 0 as the last argument.
		return GetPinDir(pFilter, ppPin, wantedPinDir, 0);
	}

	//*************************************************
	// Function name    : GetPinDir
	// Description      : finds the index-th pin of the wanted direction
	// Return type      : static int 
	//*************************************************
	public static int GetPinDir(IBaseFilter *pFilter, IPin **ppPin, PinDirection wantedPinDir, int index)
	{
		IEnumPins *pEnum;
		IPin *pPin;
		PinDirection pinDir;

		*ppPin = null;
		int hr = pFilter->EnumPins(&pEnum);
		if (hr < 0)
			return hr;
		while (pEnum->Next(1, &pPin, null) == 0)
		{
			pPin->QueryDirection(&pinDir);
			if (pinDir == wantedPinDir && index-- == 0)
			{
				*ppPin = pPin;
				pEnum->Release();
				return 0;
			}
			pPin->Release();
		}
		pEnum->Release();
		return unchecked((int)0x80004005); // E_FAIL
	}

	//*************************************************
	// Function name    : ReleaseInterface
	// Description      : releases an interface pointer that is set, and zeroes it
	// Return type      : static void 
	//*************************************************
	public static void ReleaseInterface(ref IntPtr pInterface)
	{
		if (pInterface != IntPtr.Zero)
			((IUnknown *)pInterface)->Release();
		pInterface = IntPtr.Zero;
	}

	//*************************************************
	// Function name    : TakeBitmapFrom
	// Description      : the image of a renderer's DIB, which is then freed
	// Return type      : static Bitmap 
	//*************************************************
	public static Bitmap TakeBitmapFrom(byte *dib)
	{
		Bitmap result = GetBitmapFrom((BITMAPINFOHEADER *)dib);
		Marshal.FreeCoTaskMem((IntPtr)dib);
		return result;
	}

	//*************************************************
	// Function name    : TakeBitmapFrom
	// Description      : copies a renderer's DIB into dstBitmap at (x, y), then frees it
	// Return type      : static void 
	//*************************************************
	public static void TakeBitmapFrom(Bitmap dstBitmap, byte *dib, int x, int y)
	{
		SetBitmapFrom(dstBitmap, (BITMAPINFOHEADER *)dib, x, y);
		Marshal.FreeCoTaskMem((IntPtr)dib);
	}

	//*************************************************
	// Function name    : SaveGraphFile
	// Description      : writes the graph to the file
	// Return type      : static int 
	//*************************************************
	public static int SaveGraphFile(IGraphBuilder *pGraph, char *wszPath)
	{
		IPersistStream *pPersist;
		int hr = pGraph->QueryInterface(&pPersist);
		if (hr < 0)
			return hr;
		using (System.IO.FileStream stream = System.IO.File.Create(new string(wszPath)))
			hr = pPersist->Save(stream, true);
		pPersist->Release();
		return hr;
	}

	// The media-seeking time-format GUIDs, in the order of TimeFormat
	private static readonly Guid[] timeFormatGuids = { Uuids.TIME_FORMAT_NONE, Uuids.TIME_FORMAT_FRAME,
		Uuids.TIME_FORMAT_SAMPLE, Uuids.TIME_FORMAT_FIELD, Uuids.TIME_FORMAT_BYTE, Uuids.TIME_FORMAT_MEDIA_TIME };

	//*************************************************
	// Function name    : GetTimeFormatW
	// Description      : the time format of the media seeking interface
	// Return type      : static TimeFormat 
	//*************************************************
	public static TimeFormat GetTimeFormatW(IntPtr pMediaSeeking)
	{
		GUID format;
		if (((IMediaSeeking *)pMediaSeeking)->GetTimeFormat(&format) >= 0)
			for (int i = 0; i < timeFormatGuids.Length; i++)
			{
				GUID candidate = GUID.From(timeFormatGuids[i]);
				if (GUID_Equals(&format, &candidate))
					return (TimeFormat)i;
			}
		return TimeFormat.None;
	}

	//*************************************************
	// Function name    : SetTimeFormat
	// Description      : sets the time format of the media seeking interface
	// Return type      : static int 
	//*************************************************
	public static int SetTimeFormat(TimeFormat format, IntPtr pMediaSeeking)
	{
		GUID guid = GUID.From(timeFormatGuids[(int)format]);
		return ((IMediaSeeking *)pMediaSeeking)->SetTimeFormat(&guid);
	}

	//*************************************************
	// Function name    : GetBitmapFrom
	// Description      : 
	// Return type      : static Bitmap 
	//*************************************************
	public static Bitmap GetBitmapFrom(BITMAPINFOHEADER *pDib)
	{
		// Copies a bottom-up 32-bit DIB into a new top-down 32bpp bitmap of the same size.
		byte *actualLignPixelPtr;
		int lignByteWidth;
		System.Drawing.Imaging.BitmapData dstLock;
		dstLock = null;
		
		Bitmap dstBitmap = null;
		int k;
		byte *pixelPtr;
		byte *rgbQuadrPtr;
		System.Drawing.Rectangle rect;
		rect = new System.Drawing.Rectangle();

		dstBitmap = new Bitmap(pDib->biWidth, pDib->biHeight, PixelFormat.Format32bppRgb);
		rect.X = 0;
		rect.Y = 0;
		rect.Width = pDib->biWidth;
		rect.Height = pDib->biHeight;
		dstLock = dstBitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
		actualLignPixelPtr = (byte *)dstLock.Scan0.ToPointer();
		// Pixel data is taken to start right after the 40-byte header, so the DIB must carry no
		// colour table or bitfield masks.
		rgbQuadrPtr = (byte *)pDib + 40;
		pixelPtr = rgbQuadrPtr;
		// The copy width is the bitmap stride. For 32bpp the stride is width*4, matching a DIB
		// row, e.g. 640 pixels give 2560 bytes per row.
		lignByteWidth = dstLock.Stride;
		// Starts one row past the last destination row, because DIB rows are stored bottom-up;
		// each step first moves up a row and then copies.
		actualLignPixelPtr = actualLignPixelPtr + pDib->biHeight * lignByteWidth;
		k = 0;
		while (k < rect.Height)
		{
			// Moves up before copying, so the first source row lands in the last bitmap row and
			// the image is not upside down.
			actualLignPixelPtr = actualLignPixelPtr - lignByteWidth;
			memcpy(actualLignPixelPtr, pixelPtr, (UIntPtr)(uint)lignByteWidth);
			pixelPtr = pixelPtr + lignByteWidth;
			k++;
		}
		dstBitmap.UnlockBits(dstLock);
		return dstBitmap;
	}

	//*************************************************
	// Function name    : SetBitmapFrom
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void SetBitmapFrom(Bitmap dstBitmap, BITMAPINFOHEADER *pDib, int x, int y)
	{
		// Writes a bottom-up 32-bit DIB into an existing bitmap at (x, y). The rectangle from x, y
		// and the DIB size must fit inside the bitmap, or LockBits throws.
		BitmapData dstLock = null;
		byte *dstPixelData;
		int k;
		byte *pixelPtr, pRgbQuadrData;
		System.Drawing.Rectangle rect;
		rect = new System.Drawing.Rectangle();
		
		rect.X = x;
		rect.Y = y;
		rect.Width = pDib->biWidth;
		rect.Height = pDib->biHeight;

		dstLock = dstBitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
		dstPixelData = (byte *)dstLock.Scan0.ToPointer();
		pixelPtr = (byte *)pDib;
		pRgbQuadrData = pixelPtr + 40;
		// The destination steps by the bitmap's full row stride, which may be wider than the DIB
		// row; each copy takes one DIB row of biWidth 32-bit pixels.
		dstPixelData = dstPixelData + pDib->biHeight * dstLock.Stride;
		k = 0;
		while (k < rect.Height)
		{
			dstPixelData = dstPixelData - dstLock.Stride;
			memcpy(dstPixelData, pRgbQuadrData, (UIntPtr)(uint)(pDib->biWidth * 4));
			pRgbQuadrData = pRgbQuadrData + pDib->biWidth * 4;
			k++;
		}
		dstBitmap.UnlockBits(dstLock);
	}

	#region XML management procedure

	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, double value)
	{
		writer.WriteStartElement(elementName);
		writer.WriteValue(value);
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, float value)
	{
		writer.WriteStartElement(elementName);
		writer.WriteValue(value);
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, int value)
	{
		writer.WriteStartElement(elementName);
		writer.WriteValue(value);
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, bool value)
	{
		writer.WriteStartElement(elementName);
		writer.WriteValue(value);
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, int[] value)
	{
		// A null or empty array writes nothing at all, so a reader has to treat a missing element
		// as empty.
		if ((value == null) || (value.Length == 0))
		{
			return;
		}
		writer.WriteStartElement(elementName);
		writer.WriteValue(value);
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, System.Drawing.Rectangle value)
	{
		writer.WriteStartElement(elementName);
		int left = value.Left;
		int top = value.Top;
		int width = value.Width;
		int height = value.Height;
		// Written as "left; top; width; height", e.g. "10; 20; 640; 480"; ReadElementRectangle
		// splits this on ';'.
		writer.WriteString(Convert.ToString(left) + "; " + Convert.ToString(top) + "; " + Convert.ToString(width) + "; " + Convert.ToString(height));
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : WriteElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void WriteElement(XmlWriter writer, string elementName, string value)
	{
		// A null string writes no element, but an empty string writes an empty element.
		if (value == null)
		{
			return;
		}
		writer.WriteStartElement(elementName);
		writer.WriteValue(value);
		writer.WriteEndElement();
	}
	//*************************************************
	// Function name    : ReadElementRectangle
	// Description      : 
	// Return type      : static System.Drawing.Rectangle 
	//*************************************************
	public static System.Drawing.Rectangle ReadElementRectangle(XmlReader reader)
	{
		string str = null;
		char[] chrTab;
		chrTab = null;
		string[] strTab;
		strTab = null;
		str = reader.ReadElementContentAsString();
		// str <=> "left; top; width; height"
		chrTab = new char[1];
		chrTab[0] = ';';
		strTab = str.Split(chrTab);
		return new System.Drawing.Rectangle(Convert.ToInt32(strTab[0]), Convert.ToInt32(strTab[1]), Convert.ToInt32(strTab[2]), Convert.ToInt32(strTab[3]));
	}
	//*************************************************
	// Function name    : ReadElementIntTab
	// Description      : 
	// Return type      : static int[] 
	//*************************************************
	public static int[] ReadElementIntTab(XmlReader reader)
	{
		// Parses the whitespace-separated list that WriteElement(int[]) writes.
		return (int[])reader.ReadElementContentAs(typeof(int[]), null);
	}
	//*************************************************
	// Function name    : SkipElement
	// Description      : 
	// Return type      : static void 
	//*************************************************
	public static void SkipElement(XmlReader reader)
	{
		// Moves past the current element, including its children and comments, stopping at its
		// matching end tag or at an empty element with the same name. An error of the reader, as in
		// truncated XML, reaches the caller.
		string str = null;
		try
		{
			// A nested child with the same name as the current element can end the loop early.
			str = reader.Name;
			// Skip any comments and find the end node of the current element
			while ( !(reader.Name.Equals(str)) 
				|| ((reader.NodeType != XmlNodeType.EndElement) 
					&& ((reader.NodeType != XmlNodeType.Element) 
						|| (!reader.IsEmptyElement)) ) )
			{
				reader.Read();
			}
			// This final read moves past the end node, so the reader is left on the following
			// node.
			reader.Read();
		}
		catch (Exception)
		{
			throw;
		}
	}
	#endregion

	//*************************************************
	// Function name    : Dispose
	// Description      : 
	// Return type      : virtual void 
	// Argument         : bool disposing
	//*************************************************
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			DisposeManaged();
		}
	}

	//*************************************************
	// Function name    : Dispose
	// Description      : 
	// Return type      : void 
	//*************************************************
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);

	}
}
