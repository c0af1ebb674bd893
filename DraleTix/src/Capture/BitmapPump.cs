/*
 * Copies 24-bit RGB pixels from a native frame buffer into a System.Drawing bitmap, optionally
 * flipping them vertically, and manages a shared set of native event handles for shutdown. The
 * instance pointers refer to native frame objects, and a copy needs Frame to be set. The static
 * count, handle array and stop event are used together by the two wait methods: when every handle
 * is signaled, they set the stop event, close all handles and reset the count. Disposal ends in
 * FreeResources on both paths.
 */
namespace Capture
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;

	using System.Drawing.Imaging;

	internal partial class BitmapPump : IDisposable
	{
		unsafe public FrameSurface * Surface;
		unsafe public FrameContext * Context;
		unsafe public FrameHandle * Frame;
		public Boolean Running;

		public static Int32 HandleCount;
		public static Int32 Generation;
		unsafe public static void * StopEvent;
		unsafe public static void ** EventHandles;

		unsafe static BitmapPump ()
		{
			HandleCount = 0;
			Generation = 0;
			StopEvent = null;
			EventHandles = null;
		}

		private void Destroy ()
		{
			FreeResources ();
		}

		public void Release ()
		{
			FreeResources ();
		}

		unsafe public FrameSurface * GetSurface ()
		{
			FrameSurface * surface = Surface;
			return surface;
		}

		unsafe public void UpdateFrameSize (Bitmap bitmap)
		{
			if (Frame != null)
			{
				NativeModule.ResizeFrame (Frame, bitmap.Width, bitmap.Height);
			}
		}

		/// <summary>
		/// Despite the name, data flows from the frame's primary or secondary buffer into the
		/// bitmap. It returns false without locking the bitmap when Frame or the chosen buffer is
		/// null. Otherwise it locks the whole bitmap as 24bpp, copies height rows of width * 3
		/// bytes, and returns true.
		/// </summary>
		unsafe public Boolean CopyBitmapToFrame (Bitmap bitmap, Boolean flip, Boolean primary)
		{
			BitmapData data = null;

			if (Frame == null)
			{
				return false;
			}

			Byte * buffer;
			if (primary)
			{
				buffer = NativeModule.GetPrimaryBuffer (Frame);
			}
			else
			{
				buffer = NativeModule.GetSecondaryBuffer (Frame);
			}

			Byte * sp = buffer;
			if (sp == null)
			{
				return false;
			}

			Int32 width = bitmap.Width;
			Int32 height = bitmap.Height;
			Rectangle rect = new Rectangle (0, 0, width, height);
			data = bitmap.LockBits (rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			if (data != null)
			{
				IntPtr scan = data.Scan0;
				Byte * dp = (Byte *) scan.ToPointer ();
				if (flip)
				{
					Int32 st = width * 3;
					// Each source row is width * 3 bytes, each bitmap row data.Stride bytes, padded
					// to four. dp starts past the last row and steps back one row per pass, so
					// source row 0 lands in the bottom row. For width 3 and height 2: st is 9, the
					// stride 12, dp starts at 24, the first row goes to 12 and the second to 0.
					dp += (data.Stride * height);
					Byte * se = sp;
					for (Int32 i = 0; i < height; ++ i)
					{
						dp -= data.Stride;
						NativeModule.memcpy (dp, se, (UInt32) st);
						se += st;
					}
				}
				else
				{
					for (Int32 i = 0; i < height; ++ i)
					{
						// Source rows are packed at width * 3 bytes while bitmap rows advance by
						// Stride, so row i stays row i and any padding is left untouched.
						NativeModule.memcpy (dp + i * data.Stride, sp + i * width * 3, (UInt32) (width * 3));
					}
				}
			}

			bitmap.UnlockBits (data);
			return true;
		}

		public Boolean CopyBitmap (Bitmap bitmap, Boolean flip)
		{
			Boolean result = CopyBitmapToFrame (bitmap, flip, true);
			return result;
		}

		public static Int32 NextFrameIndex ()
		{
			// Reads HandleCount without changing it, so a count of 2 gives 3.
			Int32 index = HandleCount + 1;
			return index;
		}

		unsafe public static Boolean TrySignalAndClose ()
		{
			// With wait-all set and a zero timeout, this only polls, and 0 means every handle was
			// signaled at once.
			UInt32 result = NativeModule.WaitForMultipleObjects ((UInt32) HandleCount, EventHandles, 1, 0);
			if (result == 0)
			{
				NativeModule.SetEvent (StopEvent);
				for (Int32 i = 0; i < HandleCount; ++ i)
				{
					// Entries are pointer-sized handles, and each slot is zeroed after its handle
					// is closed.
					NativeModule.CloseHandle (EventHandles [i]);
					EventHandles [i] = null;
				}
				HandleCount = 0;
				return true;
			}
			return false;
		}

		unsafe public static UInt32 WaitAndClose (UInt32 timeout)
		{
			UInt32 result = NativeModule.WaitForMultipleObjects ((UInt32) HandleCount, EventHandles, 1, timeout);
			if (result == 0)
			{
				NativeModule.SetEvent (StopEvent);
				for (Int32 i = 0; i < HandleCount; ++ i)
				{
					NativeModule.CloseHandle (EventHandles [i]);
					EventHandles [i] = null;
				}
				HandleCount = 0;
				return 0;
			}
			// 258 is WAIT_TIMEOUT and is passed through. For WAIT_FAILED the Win32 error code is
			// returned instead, and any other wait result becomes 0xffffffff.
			if (result == 258)
			{
				return 258;
			}
			if (result == 0xffffffff)
			{
				return NativeModule.GetLastError ();
			}
			return 0xffffffff;
		}

		/// <summary>
		/// Both branches reach FreeResources, because Destroy only forwards to it.
		/// </summary>
		protected virtual void Dispose ([MarshalAs (UnmanagedType.U1)] Boolean disposing)
		{
			if (disposing)
			{
				Destroy ();
			}
			else
			{
				FreeResources ();
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
	}
}
