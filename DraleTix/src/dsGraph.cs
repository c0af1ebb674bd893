using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace DraleTix
{
    /// <summary>
    /// Encapsulates DirectShow Graph functions
    /// </summary>
    public partial class DSGraph : IDisposable
    {
        unsafe protected IGraphBuilder* pGraph;          // IGraphBuilder object
        unsafe protected ICaptureGraphBuilder2* pCGBuilder;// ICaptureGraphBuilder2 object
        protected UInt32 registeredGraphId;                // ID of a graph registered in ROT
        unsafe protected IMediaControl* pMediaController; // IMediaControl object
        protected DSFilter pVMRFilter;              // VMR7 or VMR9 renderer filter owned of this DSGraph
        protected Control itsContainer;// container where to fit the output video
        unsafe protected HWND__* theHWND;    // A Hwnd where to fit video
        protected Boolean useVMR9;               // TRUE = VMR9 , FALSE = VMR7
        protected Boolean disposed;              
        protected Int32 Id;
        protected Int32 buildError;

        /// <summary>
        /// Shared by every DSGraph in the process; changing it affects graphs built afterwards.
        /// </summary>
        private static Boolean registerGraphsInROT = false;


        /// <summary>
        /// Constructor
        /// 
        /// The child must implement the code to construct a WDM or VFW graph
        /// It must also set this DirectShow with:
        /// - pGraph to an IGraphBuilder, or an ICaptureGraphBuilder2
        /// - pMediaController to a IMediaControl object or null
        /// </summary>
        /// <param name="UseVMR9">Are we using VMR9?</param>
        /// <param name="id">An integer id unique to this DSGraph</param>
        public unsafe DSGraph([MarshalAs(UnmanagedType.U1)] Boolean UseVMR9, Int32 id)
        {
            useVMR9 = UseVMR9;
            Id = id;

            // All native pointers start at zero so cleanup and null checks can tell which ones a
            // derived class actually set.
            pGraph = null;
            pCGBuilder = null;
            pVMRFilter = null;
            pMediaController = null;  

            // -1 marks a graph whose build has not reported success; derived constructors
            // overwrite it.
            buildError = -1;
            disposed = false;
        }  
                              
        /// <summary>
        ///  Protected Destructor
        /// </summary>
        ~DSGraph()
        {
            // Finalizer path: only unmanaged resources are released, with disposing set to false.
            this.Dispose(false);
        }

        private void Destroy()
        {
            ReleaseResources();
        }

        /// <summary>
        /// Releases the renderer, the media control and the graph builders, and takes the graph
        /// out of the running object table if it was registered there.
        /// </summary>
        unsafe private void ReleaseResources()
        {
            if (pVMRFilter != null)
            {
                pVMRFilter.Dispose();
                pVMRFilter = null;
            }
            if (pMediaController != null)
            {
                pMediaController->Release();
                pMediaController = null;
            }
            if (registeredGraphId != 0)
            {
                IRunningObjectTable* pROT;
                if (NativeModule.GetRunningObjectTable(0, &pROT) >= 0)
                {
                    pROT->Revoke(registeredGraphId);
                    pROT->Release();
                }
                registeredGraphId = 0;
            }
            if (pCGBuilder != null)
            {
                pCGBuilder->Release();
                pCGBuilder = null;
            }
            if (pGraph != null)
            {
                pGraph->Release();
                pGraph = null;
            }
        }

        /// <summary>
        /// Release all the resources this DSGraph has allocated.
        /// </summary>
        public void DisposeDSGraph()
        {
            ReleaseResources();
        } 

        /// <summary>
        /// Indicates if the DSGraph is using VMR9
        /// </summary>
        public Boolean VMR9Used
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return useVMR9; }
        }

        /// <summary>
        /// Returns an error code that was got during construction
        /// </summary>
        /// <returns>The build error code of this DSGraph</returns>
        public virtual Int32 GetBuildError()
        {
            return buildError;
        }

        /// <summary>
        /// Writes the graph to a .grf file for use with the Graph Editor
        /// </summary>
        /// <param name="grfFilePath">Path whose file name is used for the .grf file</param>
        /// <returns>true if the graph was saved</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean SaveGraphFile(String grfFilePath)
        {
            IntPtr hText;
            Boolean ret = false;

            if (pGraph != null)
            {
                // Only the file name is kept; any directory in grfFilePath is dropped, so
                // "C:\dump\cap.avi" saves as "cap.grf" relative to the current directory. The
                // string is allocated in unmanaged memory because the native save call needs a
                // wide character pointer.
                hText = Marshal.StringToHGlobalUni(
                    Path.GetFileNameWithoutExtension(grfFilePath) + ".grf");
                // A non-negative HRESULT counts as success, so S_FALSE style codes also return
                // true.
                ret = Utilities.SaveGraphFile(pGraph, (Char*)hText.ToPointer()) >= 0;
                // Freed in every path that allocated it; the call above runs before the free, so
                // the pointer stays valid for its whole use.
                Marshal.FreeHGlobal(hText);
            }

            return ret;
        }

        /// <summary>
        /// Opens GraphEdit with this graph inside.
        /// The base implementation does nothing; derived graphs may override it for debugging.
        /// </summary>
        public virtual void OpenGraphEdit()
        {

        }

        /// <summary>
        /// Tests if two GUIDs are equal
        /// </summary>
        /// <param name="first">first GUID</param>
        /// <param name="second">second GUID</param>
        /// <returns>true if equal</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public static Boolean GUID_Equals(GUID* first, GUID* second)
        {
            // Compares field by field, all sixteen GUID bytes, with no reliance on memory layout
            // or padding.
            return  ((first->Data1 == second->Data1) &&
                    (first->Data2 == second->Data2) &&
                    (first->Data3 == second->Data3) &&
                    (first->Data4_0 == second->Data4_0) &&
                    (first->Data4_1 == second->Data4_1) &&
                    (first->Data4_2 == second->Data4_2) &&
                    (first->Data4_3 == second->Data4_3) &&
                    (first->Data4_4 == second->Data4_4) &&
                    (first->Data4_5 == second->Data4_5) &&
                    (first->Data4_6 == second->Data4_6) &&
                    (first->Data4_7 == second->Data4_7));
        }

        /// <summary>
        /// Controls whether this graph should be registered in ROT for graphedt.
        /// Default is this graph should not be registered
        /// </summary>
        public static Boolean RegisterGraphsInROT
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {
                return registerGraphsInROT;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                registerGraphsInROT = value;
            }
        }
        
        /// <summary>
        /// Render video within a window
        /// </summary>
        /// <param name="hwndApp">The parent window handle</param>
        /// <returns>Return 0 if success, otherwise a COM error code</returns>
        unsafe public virtual Int32 CreateRenderer(IntPtr hwndApp)
        {
            // A zero window handle yields E_FAIL and leaves any existing renderer untouched.
            if (hwndApp != IntPtr.Zero)
            {
                if (useVMR9)
                {
                    pVMRFilter = new VMR9(pGraph, (HWND__*)hwndApp.ToPointer());
                    return 0;
                }
                else
                {
                    pVMRFilter = new VMR7(pGraph, (HWND__*)hwndApp.ToPointer());
                    return 0;
                }
            }

            return unchecked((Int32)0x80004005L); // E_FAIL;
        }

        /// <summary>
        /// Creates a renderer of the given type within a window
        /// </summary>
        /// <param name="hwndApp">The parent window handle</param>
        /// <param name="rendererType">The type of renderer to create</param>
        /// <returns> An error code</returns>
        unsafe public virtual Int32 CreateRenderer(IntPtr hwndApp, RendererTypes rendererType)
        {
            DSFilter tmpVMRFilter = null;

        
            switch (rendererType)
            {
                case RendererTypes.VMR7:
                    tmpVMRFilter = new VMR7(pGraph, ((HWND__*)hwndApp.ToPointer()));
                    break;
                case RendererTypes.VMR9:
                    tmpVMRFilter = new VMR9(pGraph, ((HWND__*)hwndApp.ToPointer()));
                    break;
                case RendererTypes.EVR:
                    tmpVMRFilter = new EVR(pGraph, ((HWND__*)hwndApp.ToPointer()));
                    break;
            }

            // Assigned even when null, so an unknown renderer type clears any previous renderer
            // before E_FAIL is returned.
            pVMRFilter = tmpVMRFilter;

            if (tmpVMRFilter == null)
                return unchecked((Int32)0x80004005L); // E_FAIL;
            else
                return 0;

        }

        /// <summary>
        /// Gets the current mixing mode
        /// </summary>
        /// <param name="stdMixerFlags">A reference to the mixing flags.</param>
        /// <returns> An error code</returns>
        public Int32 GetMixingPref(out UInt32 stdMixerFlags)
        {
            // With no renderer the out value is still set to 0 so callers always get a defined
            // flag value.
            if (pVMRFilter == null)
            {
                stdMixerFlags = 0;
                return unchecked((Int32)0x80004005L); // E_FAIL;
            }

            

            return pVMRFilter.GetMixingPrefs(out stdMixerFlags);
        }

        /// <summary>
        /// Sets the current mixing mode
        /// </summary>
        /// <param name="stdMixerFlags">The new mixing flags.</param>
        /// <returns> An error code</returns>
        public Int32 SetMixingPref(UInt32 stdMixerFlags)
        {
            if (pVMRFilter == null)
                return unchecked((Int32)0x80004005L); // E_FAIL;

            return pVMRFilter.SetMixingPrefs(stdMixerFlags);
        }


        /// <summary>
        /// Changes the sizes of the video to fit the height and width of the container
        /// </summary>
        /// <param name="container">Container control to fit to</param>
        /// <returns> An error code</returns>
        public virtual Int32 FitToContainer(Control container)
        {
            Int32 hr = unchecked((Int32)0x80004005L); // E_FAIL;

            if (pVMRFilter == null)
                return hr;

            // A null argument falls back to the stored container; if that is also null the call
            // returns E_FAIL without touching the renderer.
            if (container == null)
                container = this.itsContainer;

            if (container != null)
                hr = pVMRFilter.FitToContainer(container);

            return hr;
        }


        /// <summary>
        /// Returns the actual size of the video
        /// </summary>
        /// <returns>The current size of the video</returns>
        public virtual Size GetVideoSize()
        {
            
            // Size.Empty lets callers test for "no renderer" without an error code.
            if (pVMRFilter == null)
                return Size.Empty;

            return pVMRFilter.GetVideoSize();
        }

        /// <summary>
        /// Copies the actual size of the video into a dsRect
        /// </summary>
        /// <param name="sizeRect">A dsRect output parameter that is initialized to the size of the video in the window.</param>
        /// <returns>An error code.</returns>
        public virtual Int32 GetVideoSize([Out] dsRect sizeRect)
        {
            Size videoSize = this.GetVideoSize();

            // The rectangle is inclusive: a 640x480 video gives (0,0)-(479,639), each far edge one
            // less than the size. An empty size gives -1 for both. Argument order is taken as the
            // Copy signature expects.
            dsRect.Copy(sizeRect, 0, 0, videoSize.Height - 1, videoSize.Width - 1 );

            return 0;
        }

        /// <summary>
        /// Sets the source and destination video positions, in video pixel coordinates
        /// </summary>
        /// <param name="srcRect">Source rectangle</param>
        /// <param name="dstRect">Destination Rectangle in the application window area</param>
        /// <returns>An error code.</returns>
        public virtual Int32 SetVideoPosition(ref Rectangle srcRect, ref Rectangle dstRect)
        {
            if (pVMRFilter == null)
                return unchecked((Int32)0x80004005L); // E_FAIL;

            return pVMRFilter.SetVideoPosition(ref srcRect, ref dstRect);

        }

        /// <summary>
        /// Sets the source and destination video positions, in video pixel coordinates
        /// </summary>
        /// <param name="srcRect">Source rectangle</param>
        /// <param name="dstRect">Destination Rectangle in the application window area</param>
        /// <returns>An error code.</returns>
        public virtual Int32 SetVideoPosition(dsRect srcRect, dsRect dstRect)
        {
            if (pVMRFilter == null)
                return unchecked((Int32)0x80004005L); // E_FAIL;

            Rectangle source = new Rectangle();
            Rectangle destination = new Rectangle();

            // dsRect values are converted to Rectangle so both overloads reach the renderer
            // through the same call.
            dsRect.Copy(ref source, srcRect);
            dsRect.Copy(ref destination, dstRect);

            return pVMRFilter.SetVideoPosition(ref source, ref destination);

        }

        /// <summary>
        /// Copies the either the video or the alpha channel to output video
        /// </summary>
        /// <param name="dstBitmap">A bitmap to copy the image into</param>
        /// <param name="x">x stream</param>
        /// <param name="y">y stream</param>
        /// <returns>An error code.</returns>
        public virtual Int32 GetCurrentImage(Bitmap dstBitmap, Int32 x, Int32 y)
        {
            if (pVMRFilter == null)
                return unchecked((Int32)0x80004005L); // E_FAIL;

            return pVMRFilter.GetCurrentImage(dstBitmap, x, y);
        }

        /// <summary>
        /// Function to request a snapshot of the current video image to be copied to
        /// a Bitmap.
        /// The D3DFMT_R8G8B8 type image is returned along with the associated stream
        /// statistics.  Color key hiding is forced such that this image is always in
        /// front of data.
        /// </summary>
        /// <returns>A Bitmap containing a volume of one slice with the image.</returns>
        public virtual Bitmap GetCurrentImage()
        {
            // Returns null rather than throwing when no renderer exists; callers must check.
            if (pVMRFilter == null)
                return null;

            return pVMRFilter.GetCurrentImage();
        }

        public virtual Bitmap GetFullCurrentImage()
        {
            if (pVMRFilter == null)
                return null;

            return pVMRFilter.GetFullCurrentImage();
        }

        /// <summary>
        /// Notification that we have a new picture available in the renderer, and we
        /// can now refresh the display by telling the renderer to repaint.
        /// 
        /// This is required when we call the IVMRWindowlessControl::RepaintVideo method.
        /// </summary>
        /// <returns>An error code.</returns>
        public virtual Int32 Render()
        {
            return 0;
        }

        /// <summary>
        /// Handle the WM_PAINT Windows message
        /// </summary>
        unsafe public virtual void RepaintVideo()
        {
            if (pVMRFilter == null)
                return;

            // The device context is taken from theHWND for this one repaint and released right
            // after, so each call pairs one GetDC with one ReleaseDC.
            HDC__* hdc = NativeModule.GetDC(theHWND);
            pVMRFilter.RepaintVideo(theHWND, hdc);
            NativeModule.ReleaseDC(theHWND, hdc);
        }


        /// <summary>
        /// Handle the WM_PAINT Windows message
        /// </summary>
        /// <param name="aHwnd">A window handle of the window be repainted</param>
        /// <param name="aHdc">A device context of a window be repainted</param>
        unsafe public virtual void RepaintVideo(IntPtr aHwnd, IntPtr aHdc)
        {
            if (pVMRFilter == null)
                return;

            // The caller owns aHwnd and aHdc; nothing is released here, unlike the parameterless
            // overload.
            pVMRFilter.RepaintVideo(
                (HWND__*)aHwnd.ToPointer(), (HDC__*)aHdc.ToPointer());
        }

        /// <summary>
        /// IDisposable pattern
        /// </summary>
        /// <param name="disposing">true when called from Dispose, false when called from the finalizer</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Both branches end in ReleaseResources, so the release must tolerate being reached
            // from the finalizer and from Dispose alike.
            if (disposing)
                Destroy();
            else
                ReleaseResources();
        }

        /// <summary>
        /// Implement the IDisposable pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so resources are not released a
            // second time from that path.
            GC.SuppressFinalize(this);
        }


    }

    /// <summary>
    /// Various universal command constants
    /// </summary>
    public class dsConst
    {
        public static Int32 MC_Preview = 1;
        public static Int32 MC_Run = 2;
        public static Int32 MC_Pause = 3;
        public static Int32 MC_Stop = 4;
        public static Int32 MC_StopWhenReady = 5;
        public static Int32 MC_StartRecording = 6;
        public static Int32 MC_StopRecording = 7;
        public static Int32 MC_RunAndPause = 8;
        public static Int32 MC_StartSyncRecording = 9;
    }


    /// <summary>
    /// Various mixing modes
    /// </summary>
    public class MIXER_MODE
    {
        /// <summary>
        /// Divide, PIP, Mix and Scale are single bits and can be combined with bitwise OR.
        /// </summary>
        public static UInt32 Divide = 0x01;
        public static UInt32 PIP = 0x02;
        public static UInt32 Mix = 0x04;
        public static UInt32 Scale = 0x08;
        /// <summary>
        /// Vertical and Horizontal reuse the values 0x01 and 0x02 of Divide and PIP, so they are
        /// distinct only in the context where they are read, not as combinable flags with them.
        /// </summary>
        public static UInt32 Vertical = 0x01;
        public static UInt32 Horizontal = 0x02;
    }

    /// <summary>
    /// Object to synchronize the state of a whole Graph
    /// </summary>
    public class SyncCounter
    {
        Int32 itsCount;

        /// <summary>
        /// Constructor
        /// </summary>
        public SyncCounter(Int32 count)
        {
            itsCount = count;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SyncCounter()
        {
            itsCount = 0;
        }

        /// <summary>
        /// The ready count
        /// </summary>
        public Int32 Count
        {
            get
            {
                return itsCount;
            }
            set
            {
                itsCount = value;
            }
        }

        /// <summary>
        /// Indicated that the count is finished
        /// </summary>
        public Boolean CountDown
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // True only at exactly zero; a count set negative through Count never reports
                // finished.
                return itsCount == 0;
            }
        }

        public void Decrement()
        {
            // Stops at zero so extra Decrement calls cannot make the count negative.
            if (itsCount > 0)
                itsCount--;
        }
    }

}
