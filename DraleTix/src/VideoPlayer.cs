/*
 * Plays one or more media files in a DirectShow filter graph and composes them in the mixing
 * renderer held by the DSGraph base. Each constructor builds the graph, creates the renderer for a
 * window, and takes the control, seeking, event and frame-step interfaces, in that order. A
 * failing step stops the chain and leaves its HRESULT in buildError. Sources are then added one
 * per renderer stream and counted in srcCount. The layout methods edit videoRect, one normalized
 * rectangle per stream, and push it to pVMRFilter. An offscreen GDI DC from GetOverlayDC is the
 * drawing target for the overlay methods and for PrepareToBlend.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DraleTix
{
    public partial class VideoPlayer : DSGraph
    {
        #region Members

        /// <summary>
        /// HRESULT returned by the pass-through methods when there is no renderer filter wrapper.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);

        public static uint mWM_PAINT = 15;
        /// <summary>
        /// Message id, WM_USER plus 13, that CreateInterfaces asks the graph to post to theHWND for
        /// its events.
        /// </summary>
        public static uint mWM_GRAPHNOTIFY = 0x0400 + 13;
        public static uint mEC_REPAINT = 5;
        public static uint mEC_COMPLETE = 1; // possible value of the first parametre of WM_GRAPHNOTIFY message

        protected IntPtr pVideoFrameStep = IntPtr.Zero;
        protected IntPtr pMediaSeeking = IntPtr.Zero;
        protected IntPtr[] pMediaSeekingTab = null;
        protected IntPtr pMediaEvent = IntPtr.Zero;

        protected IntPtr pDeinterlaceFilter = IntPtr.Zero;

        protected int srcCount = 0; // how many video sources were added. This variable is used in automatic compositon

        protected int timeFormat = 0;

        /// <summary>
        /// One rectangle per renderer stream, in the normalized surface coordinates used by
        /// SetOuputRect. Layout methods edit these in place and then send them, so each later call
        /// starts from the last stored values.
        /// </summary>
        protected NormRect[] videoRect;

        protected double[] startTimes = null, stopTimes = null; // used to loop synchronously the playing
        protected IntPtr memDC = IntPtr.Zero;
        protected IntPtr memBM = IntPtr.Zero;

        protected IntPtr szFile;

        protected double startTime = 0;
        protected double stopTime = 0;

        /// <summary>
        /// Set through SyncPlayersCounter, which has no getter.
        /// </summary>
        protected DraleTix.SyncCounter syncPlayersCounter;

        #endregion Members

        #region Constructors and finalize
        public unsafe VideoPlayer(System.Windows.Forms.Control container, IntPtr hwndApp, bool UseVMR9, int id): base(UseVMR9, id)
        {
            // success is set true even on the early returns. A failing HRESULT is left in
            // buildError for the caller, and only an exception reaching the finally block disposes
            // the base graph.
            bool success = false;
            try
            {
                CommonInit();

                itsContainer = container;
                // Order matters: the renderer needs the graph, and CreateInterfaces queries the
                // graph for its interfaces.
                buildError = InitGraphBuilder();                
                if (buildError < 0)
                {
                    success = true;
                    return;
                }

                IntPtr hWnd = container.Handle;                
                // The renderer draws in the container's window, while graph events go to hwndApp
                // when one is given.
                buildError = CreateRenderer(hWnd);

                if (buildError < 0)
                {
                    success = true;
                    return;
                }
                itsContainer = container;

                if (hwndApp != IntPtr.Zero) theHWND = (HWND__*)hwndApp; else theHWND = (HWND__*)IntPtr.Zero;
                // Its result, including a failed frame-step query, becomes buildError.
                buildError = CreateInterfaces();

                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }

            }
        }

        public unsafe VideoPlayer(System.Windows.Forms.Control container, bool UseVMR9, int id) : base(UseVMR9, id)
        {
            bool success = false;

            try
            {            
                CommonInit();

                itsContainer = container;
                buildError = InitGraphBuilder();
                if (buildError < 0)
                {
                    success = true;
                    return;
                }

                IntPtr hWnd = container.Handle;
                buildError = CreateRenderer(hWnd);

                if (buildError < 0)
                {
                    success = true;
                    return;
                }
                itsContainer = container;
                // In this constructor, graph events go to the container's own window.
                theHWND = (HWND__*)itsContainer.Handle;

                buildError = CreateInterfaces();

                success = true;

            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        public unsafe VideoPlayer(IntPtr hwndApp, bool UseVMR9, int id) :  base(UseVMR9, id)
        {
            bool success = false;

            try
            {
                CommonInit();

                buildError = InitGraphBuilder();
                if (buildError < 0)
                {
                    success = true;
                    return;
                }

                // With no container, both the renderer and event notification use hwndApp.
                buildError = CreateRenderer(hwndApp);

                if (buildError < 0)
                {
                    success = true;
                    return;
                }

                theHWND = (HWND__*)hwndApp;
                buildError = CreateInterfaces();

                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }

        }

        private void Destroy()
        {
            CloseInterfaces();
            // Only the explicit Dispose path reaches these deletes; memDC and memBM come from
            // GetOverlayDC.
            NativeModule.DeleteDC(memDC);
            NativeModule.DeleteObject(memBM);
        }

        /// <summary>
        /// Starting values: no source, no interface, and one full-surface rectangle for each
        /// stream the renderer mixes.
        /// </summary>
        private void CommonInit()
        {
            srcCount = 0;
            timeFormat = 0;
            startTime = 0;
            stopTime = 0;
            memDC = IntPtr.Zero;
            memBM = IntPtr.Zero;
            // Sized to the renderer's stream limit, so every possible source has a slot.
            videoRect = new NormRect[DSFilter.MaxStreams];
            for (int i = 0; i < videoRect.Length; i++)
            {
                videoRect[i] = new NormRect();
                // Each rectangle starts as the whole surface, (0,0) to (1,1).
                videoRect[i].Set(0f, 0f, 1f, 1f);
            }
        }

        /// <summary>
        /// Creates the filter graph, registered in the running object table when
        /// RegisterGraphsInROT is set.
        /// </summary>
        private unsafe int InitGraphBuilder()
        {
            IGraphBuilder* graph;
            // On failure pGraph is left unset and the HRESULT is returned to become buildError.
            int hr = NativeModule.CoCreateInstance(Uuids.CLSID_FilterGraph, IntPtr.Zero, 1, &graph);
            if (hr < 0)
                return hr;
            pGraph = graph;

            // Registration lets an external graph viewer attach to the running graph; its failure
            // does not change the returned result.
            if (RegisterGraphsInROT)
            {
                IRunningObjectTable* pROT;
                IUnknown* pUnknown;
                uint id;
                if (NativeModule.GetRunningObjectTable(0, &pROT) >= 0)
                {
                    // The table registers an IUnknown, so one is queried here and released once
                    // the registration call returns.
                    pGraph->QueryInterface(&pUnknown);
                    // The name holds the graph pointer and the process id as eight-digit hex, so
                    // graphs of one process get distinct entries.
                    string name = String.Format("FilterGraph {0:x8} pid {1:x8}", (long)pGraph, System.Diagnostics.Process.GetCurrentProcess().Id);
                    if (pROT->Register(0, pUnknown, name, &id) >= 0)
                        registeredGraphId = id;
                    pUnknown->Release();
                    pROT->Release();
                }
            }
            return hr;
        }

        /// <summary>
        /// Takes the media control, seeking, event and frame-step interfaces of the graph, and
        /// sends graph events to theHWND.
        /// </summary>
        private unsafe int CreateInterfaces()
        {
            IMediaControl* control;
            IMediaSeeking* seeking;
            IMediaEventEx* mediaEvent;
            IVideoFrameStep* frameStep;

            // Each query stops the method at the first failure; the interfaces taken before it
            // stay set.
            int hr = pGraph->QueryInterface(&control);
            if (hr < 0)
                return hr;
            pMediaController = control;
            hr = pGraph->QueryInterface(&seeking);
            if (hr < 0)
                return hr;
            pMediaSeeking = (IntPtr)seeking;
            hr = pGraph->QueryInterface(&mediaEvent);
            if (hr < 0)
                return hr;
            pMediaEvent = (IntPtr)mediaEvent;
            // Graph events are posted to theHWND as mWM_GRAPHNOTIFY with a zero instance value.
            hr = mediaEvent->SetNotifyWindow((IntPtr)theHWND, (int)mWM_GRAPHNOTIFY, IntPtr.Zero);
            if (hr < 0)
                return hr;
            // Frame stepping is queried last and its result is the one returned. A graph without
            // it makes buildError negative even though the other interfaces are set.
            hr = pGraph->QueryInterface(&frameStep);
            if (hr >= 0)
                pVideoFrameStep = (IntPtr)frameStep;
            return hr;
        }

        /// <summary>
        /// Releases the interfaces that CreateInterfaces took, once.
        /// </summary>
        private unsafe void CloseInterfaces()
        {
            // Notification is switched off before the release so the graph stops posting messages
            // to the window.
            if (pMediaEvent != IntPtr.Zero)
            {
                ((IMediaEventEx*)pMediaEvent)->SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
                ((IMediaEventEx*)pMediaEvent)->Release();
                pMediaEvent = IntPtr.Zero;
            }
            if (pMediaSeeking != IntPtr.Zero)
            {
                ((IMediaSeeking*)pMediaSeeking)->Release();
                pMediaSeeking = IntPtr.Zero;
            }
            if (pVideoFrameStep != IntPtr.Zero)
            {
                ((IVideoFrameStep*)pVideoFrameStep)->Release();
                pVideoFrameStep = IntPtr.Zero;
            }
        }
        #endregion Constructors and finalize

        #region Properties

        public DraleTix.SyncCounter SyncPlayersCounter
        {
            set { syncPlayersCounter = value; }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Each file goes through AddSrcFileName, whose results are not checked here. EgaliseAlpha
        /// then spreads opacity over the srcCount sources that did render.
        /// </summary>
        public virtual int AddSrcFileNames ( StringCollection srcFileNames)
        {
            int i;
            int hr = -1;

            for (i = 0; i < srcFileNames.Count; i++)
            {
                AddSrcFileName(srcFileNames[i]);
            }

            EgaliseAlpha();

            return hr;
        }

        /// <summary>
        /// Adds the file's source filter and renders it into the renderer's next stream; only a
        /// source that was rendered counts in srcCount.
        /// </summary>
        public virtual unsafe int AddSrcFileName(string srcFileName)
        {
            IBaseFilter* pSource;
            IPin* pPin;

            // The file name doubles as the filter's name in the graph.
            int hr = pGraph->AddSourceFilter(srcFileName, srcFileName, &pSource);
            if (hr < 0)
                return hr;

            // Takes the source's first output pin and lets the graph build the chain from it to
            // the renderer.
            hr = Utilities.GetPinDir(pSource, &pPin, PinDirection.PINDIR_OUTPUT, 0);
            if (hr >= 0)
            {
                hr = pGraph->Render(pPin);
                pPin->Release();
            }
            // The graph keeps the filter it added, so the local references are dropped whether or
            // not rendering worked.
            pSource->Release();

            // Counting only rendered sources keeps stream numbers 0 to srcCount-1 in step with the
            // layout methods.
            if (hr >= 0)
                srcCount++;
            return hr;
        }

        // This method tells the mixer how many streams to expect.
        public int SetNumberOfStreams( Int32 nbStreams )
        {
            int hr;
 
            // Every pass-through to pVMRFilter returns E_FAIL without calling it when there is no
            // renderer filter wrapper.
            if( pVMRFilter == null )
                return E_FAIL;

            hr = pVMRFilter.SetNumberOfStreams( nbStreams );

            return hr;
        }

        public int EgaliseAlpha()
        {
            int i;
            int hr = E_FAIL;

            float val;

            if( pVMRFilter == null )
                return hr;

            // Example: three rendered sources give each stream alpha 1/3, about 0.333. With none,
            // the loop does not run and E_FAIL is returned.
            if (srcCount > 0) // to avoid divide by 0
                val = 1f / srcCount;

            else
                val = 1;

            // Egalise the alpha on all sources
            for (i = 0; i < srcCount; i++)
            {
                // Only the last call's result is returned.
                hr = pVMRFilter.SetAlpha (i, val);
            }

            return  hr;

        }
        // This method specifies an alpha value for a video stream.
        // Parameters: dwStreamID - Identifier of the stream. 
        // Alpha value. The alpha value ranges [0...1f], where 0 is completely transparent and 1f is completely opaque.	

        public int SetAlpha(int streamNum,  float alpha )
        {
            int hr;
 
            if( pVMRFilter == null )
                return E_FAIL;
 
            hr = pVMRFilter.SetAlpha( streamNum, alpha );

            return  hr;
        
        }

        // This method returns the relative Z order of a video stream.
        // Parameters: dwStreamID - Identifier of the video stream.
        // Return values: Zero or a positive value if successful.

        public int GetZOrder(int streamNum, out int order ) 
        {
            int hr;
 
            if( pVMRFilter == null )
            {
                order = 0;
                return E_FAIL;
            }
 
            hr = pVMRFilter.GetZOrder( streamNum, out order );

            return hr;
        }

        public int SetZOrder(int streamNum, int order ) 
        {
            int hr;

            if( pVMRFilter == null )
                return E_FAIL;
 
            hr = pVMRFilter.SetZOrder( streamNum, order);

            return hr;
        }

        // This method returns the destination rectangle of a video stream.
        // Parameters: dwStreamID - Identifier of the stream.
        public int GetOuputRect(int streamNum, [Out] NormRect aNormRect)
        {
            int hr;

            if( pVMRFilter == null )
                return E_FAIL;
 
            hr = pVMRFilter.GetOuputRect( streamNum, aNormRect );

            return hr;
        }

        // This method specifies the destination rectangle for a video stream.
        // The destination rectangle defines where the video is positioned within the output surface.
        // The video is stretched or shrunkto fit the destination rectangle.
        // Coordinates are normalized: (0,0) is the top-left corner of the output surface and (1,1) is the bottom-right corner.
        public int SetOuputRect (int streamNum, NormRect aNormRect)
        {
            int hr;

            if( pVMRFilter == null )
                return E_FAIL;
 
            hr = pVMRFilter.SetOuputRect( streamNum,  aNormRect );

            return hr;
        }

        public int PlaceAutomatically(uint mode, uint param)
        {
            int i;
            int hr = E_FAIL;

            float top, left, bottom, right;

            // Divide splits the surface: each rectangle keeps the full video size but is shifted
            // so that half of it falls outside. For two vertical streams, stream 0 spans y -0.5 to
            // 0.5 and shows its lower half in the top half of the surface; stream 1 shows its
            // upper half in the bottom half. Counts other than 2, 3 or 4 leave the rectangles
            // unchanged.
            if ((mode & MIXER_MODE.Divide) != 0)
            {
                if (srcCount == 2)
                {
                    // Here param carries the Vertical flag; in PIP mode it is instead the index of
                    // the main stream.
                    if ((param & MIXER_MODE.Vertical) != 0)
                    {
                        videoRect[0].Set(0, -0.5f, 1f, 0.5f);
                        videoRect[1].Set(0, 0.5f, 1f, 1.5f);
                    }
                    else
                    {
                        videoRect[0].Set(-0.5f, 0, 0.5f, 1f);
                        videoRect[1].Set(0.5f, 0, 1.5f, 1f);
                    }
                }
                else if (srcCount == 3)
                {
                    // Three streams: one takes a half of the surface and the other two each take a
                    // quarter.
                    if ((param & MIXER_MODE.Vertical) != 0)
                    {
                        videoRect[0].Set(0, -0.5f, 1f, 0.5f);
                        videoRect[1].Set(0.5f, 0.5f, 1.5f, 1.5f);
                        videoRect[2].Set(-0.5f, 0.5f, 0.5f, 1.5f);

                    }
                    else
                    {
                        videoRect[0].Set(-0.5f, 0f, 0.5f, 1f);
                        videoRect[1].Set(0.5f, -0.5f, 1.5f, 0.5f);
                        videoRect[2].Set(0.5f, 0.5f, 1.5f, 1.5f);
                    }

                }
                else if (srcCount == 4)
                {
                    // Four streams take one quadrant each, in reading order.
                    videoRect[0].Set(-0.5f, -0.5f, 0.5f, 0.5f);
                    videoRect[1].Set(0.5f, -0.5f, 1.5f, 0.5f);
                    videoRect[2].Set(-0.5f, 0.5f, 0.5f, 1.5f);
                    videoRect[3].Set(0.5f, 0.5f, 1.5f, 1.5f);
                }
                // Scale the images to fit the composition area                   
                if ((mode & MIXER_MODE.Scale) != 0)
                {
                    FitIntoCompositionArea();
                }

            }
            else if ((mode & MIXER_MODE.PIP) != 0)
            {
                // The stream at index param fills the surface, and the others become 0.3 by 0.3
                // insets near the corners.
                videoRect[param].Set(0f, 0f, 1f, 1f);

                for (i = 0; i < srcCount; i++)
                {
                    // Odd indexes go to the left column and even ones to the right; indexes below
                    // 2 go to the top row. With param 0 and four streams, stream 1 is top-left, 2
                    // bottom-right and 3 bottom-left. From five streams on, insets share corners:
                    // stream 4 lands on stream 2.
                    if (i != param)
                    {
                        // Calculate right and bottom
                        if (i%2!=0)
                        {
                            right = 0.35f; // Reduce the size
                            left = 0.05f;
                        }
                        else
                        {
                            right = 0.95f;
                            left = 0.65f; 
                        }
                        if (i < 2)
                        {
                            top = 0.05f;
                            bottom = 0.35f;
                        }
                        else
                        {
                            top = 0.65f;
                            bottom = 0.95f;
                        }                     


                        videoRect[i].Set(left, top, right, bottom);
                    }

                }

                if ((mode & MIXER_MODE.Mix) != 0)
                {
                    // Mix makes the main stream opaque and in front (z order 1), and the insets
                    // 75% opaque behind it (z order 0).
                    hr = 0;
                    for (i = 0; (i < srcCount) && (hr == 0); i++)
                    {
                        if (i == param)
                        {
                            hr = SetAlpha(i, 1f);
                            hr = SetZOrder(i, 1);
                        }
                        else
                        {
                            hr = SetAlpha(i, 0.75f);
                            hr = SetZOrder(i, 0);
                        }
                    }
                }

            }
            // set output rectangles
            hr = 0;
            // Rectangles are sent for streams 0 to srcCount-1, stopping at the first nonzero
            // result; with no sources nothing is sent and 0 is returned.
            for (i = 0; (i < srcCount) && (hr == 0); i++)
            {
                hr = SetOuputRect(i, videoRect[i]);
            }

            return hr;
        }

        // alternative way to view side by side
        public int PlaceAutomatically2(uint mode, uint param)
        {
            int i;
            int hr = E_FAIL;

            float top, left, bottom, right;

            // Same layouts as PlaceAutomatically, shifted by one stream with stream 0 set aside.
            // Three sources split streams 1 and 2 the way two sources split 0 and 1, and so on up
            // to five.
            if ((mode & MIXER_MODE.Divide) != 0)
            {
                if (srcCount == 3)
                {
                    if ((param & MIXER_MODE.Vertical) != 0)
                    {
                        videoRect[1].Set(0, -0.5f, 1f, 0.5f);
                        videoRect[2].Set(0, 0.5f, 1f, 1.5f);
                    }
                    else
                    {
                        videoRect[1].Set(-0.5f, 0, 0.5f, 1f);
                        videoRect[2].Set(0.5f, 0, 1.5f, 1f);
                    }
                }
                else if (srcCount == 4)
                {
                    if ((param & MIXER_MODE.Vertical) != 0)
                    {
                        videoRect[1].Set(0, -0.5f, 1f, 0.5f);
                        videoRect[2].Set(0.5f, 0.5f, 1.5f, 1.5f);
                        videoRect[3].Set(-0.5f, 0.5f, 0.5f, 1.5f);

                    }
                    else
                    {
                        videoRect[1].Set(-0.5f, 0f, 0.5f, 1f);

                        videoRect[2].Set(0.5f, -0.5f, 1.5f, 0.5f);
                        videoRect[3].Set(0.5f, 0.5f, 1.5f, 1.5f);
                    }

                }
                else if (srcCount == 5)
                {
                    videoRect[1].Set(-0.5f, -0.5f, 0.5f, 0.5f);
                    videoRect[2].Set(0.5f, -0.5f, 1.5f, 0.5f);
                    videoRect[3].Set(-0.5f, 0.5f, 0.5f, 1.5f);
                    videoRect[4].Set(0.5f, 0.5f, 1.5f, 1.5f);
                }
                // Scale the images to fit the composition area                   
                if ((mode & MIXER_MODE.Scale) != 0)
                {
                    FitIntoCompositionArea();
                }

            }
            else if ((mode & MIXER_MODE.PIP) != 0)
            {
                videoRect[param].Set(0f, 0f, 1f, 1f);

                // Insets start at stream 1, so stream 0 is never placed as an inset.
                for (i = 1; i < srcCount; i++)
                {
                    if (i != param)
                    {
                        // Calculate right and bottom
                        if (i % 2 != 0)
                        {
                            right = 0.35f; // Reduce the size
                            left = 0.05f;
                        }
                        else
                        {
                            right = 0.95f;
                            left = 0.65f;
                        }
                        if (i < 2)
                        {
                            top = 0.05f;
                            bottom = 0.35f;
                        }
                        else
                        {
                            top = 0.65f;
                            bottom = 0.95f;
                        }


                        videoRect[i].Set(left, top, right, bottom);
                    }

                }

                if ((mode & MIXER_MODE.Mix) != 0)
                {
                    hr = 0;
                    for (i = 1; (i < srcCount) && (hr == 0); i++)
                    {
                        if (i == param)
                        {
                            hr = SetAlpha(i, 1f);
                            hr = SetZOrder(i, 1);
                        }
                        else
                        {
                            hr = SetAlpha(i, 0.75f);
                            hr = SetZOrder(i, 0);
                        }
                    }
                }

            }
            // set output rectangles
            videoRect[0].Set(0, -0.5f, 1f, 0.5f);
            hr = 0;
            // Output rectangles go to streams 1 to srcCount-1 only, stopping at the first nonzero
            // result.
            for (i = 1; (i < srcCount) && (hr == 0); i++)
            {
                hr = SetOuputRect(i, videoRect[i]);
            }

            return hr;
        }

        /// <summary>
        /// Clamps each coordinate of the first srcCount rectangles into [0,1] in place without
        /// sending them, so callers apply them afterwards. Each coordinate is clamped on its own,
        /// so a rectangle whose left exceeds its right, as MirrorH leaves it, stays reversed.
        /// </summary>
        public void FitIntoCompositionArea()
        {
            int i;
            // Scale the images to fit the composition area

            for (i = 0; i < srcCount; i++)
            {
                if (videoRect[i].top < 0)
                    videoRect[i].top = 0;
                else if (videoRect[i].top > 1)
                    videoRect[i].top = 1;

                if (videoRect[i].left < 0)
                    videoRect[i].left = 0;
                else if (videoRect[i].left > 1)
                    videoRect[i].left = 1;

                if (videoRect[i].bottom < 0)
                    videoRect[i].bottom = 0;
                else if (videoRect[i].bottom > 1)
                    videoRect[i].bottom = 1;

                if (videoRect[i].right < 0)
                    videoRect[i].right = 0;
                else if (videoRect[i].right > 1)
                    videoRect[i].right = 1;
            }

        }
        public int AutoScale(int streamNum)
        {
            NormRect currentRect = null;
            // currentRect refers to the stored rectangle, so the clamping changes videoRect itself
            // before it is sent.
            currentRect= videoRect[streamNum];
            int hr = E_FAIL;

            if (currentRect.top < 0)
                currentRect.top = 0;
            else if (currentRect.top > 1)
                currentRect.top = 1;

            if (currentRect.left < 0)
                currentRect.left = 0;
            else if (currentRect.left > 1)
                currentRect.left = 1;

            if (currentRect.bottom < 0)
                currentRect.bottom = 0;
            else if (currentRect.bottom > 1)
                currentRect.bottom = 1;

            if (currentRect.right < 0)
                currentRect.right = 0;
            else if (currentRect.right > 1)
                currentRect.right = 1;

            hr = SetOuputRect(streamNum, currentRect);

            return hr;
        }

        public int AutoScale()
        {
            int i;
            int hr = E_FAIL;

            hr = 0;
            // Stops at the first stream whose update returns nonzero; with no sources, 0 is
            // returned.
            for (i = 0; (i < srcCount) && (hr == 0); i++)
            {
                hr = AutoScale(i);
            }

            return hr;
        }

        public int ScaleMax(int streamNum)
        {
            // The stored rectangle is reset as well, so later layout calls start from the full
            // surface.
            videoRect[streamNum].Set(0f, 0f, 1f, 1f);
            return SetOuputRect(streamNum, videoRect[streamNum]);
        }
        public int MirrorH(int streamNum)
        {
            int hr;

            NormRect currentRect = null;
            currentRect = videoRect[streamNum];
            // Swaps left and right in the stored rectangle, so a second call restores it; later
            // layout calls start from the swapped values.
            float tmp = currentRect.right;
            currentRect.right = currentRect.left;
            currentRect.left = tmp;

            hr = SetOuputRect(streamNum, currentRect);
            return hr;
        }

        public int MirrorV(int streamNum)
        {
            int hr;

            NormRect currentRect = null;
            currentRect = videoRect[streamNum];
            // Same swap for top and bottom, undone by a second call.
            float tmp = currentRect.bottom;
            currentRect.bottom = currentRect.top;
            currentRect.top = tmp;

            hr = SetOuputRect(streamNum, currentRect);

            return hr;
        }

        // Blending management

        public void DrawLine(Color color, Point pt1, Point pt2)
        {
            // GDI colors pack red in the low byte, then green, then blue (0x00BBGGRR), and alpha
            // is dropped. Drawing targets memDC, so GetOverlayDC must have run first.
            IntPtr pen = NativeModule.CreatePen(0, 2, (uint)color.R | ((uint)color.G << 8) | ((uint)color.B << 16));
            IntPtr oldPen = NativeModule.SelectObject(memDC, pen);
            NativeModule.MoveToEx(memDC, pt1.X, pt1.Y, IntPtr.Zero);
            NativeModule.LineTo(memDC, pt2.X, pt2.Y);

            // The previous pen is selected again, so the pen is no longer in memDC when deleted.
            NativeModule.SelectObject(memDC, oldPen);
            NativeModule.DeleteObject(pen);
        }

        public void DrawArc(Color color, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
            IntPtr pen = NativeModule.CreatePen(0, 2, (uint)color.R | ((uint)color.G << 8) | ((uint)color.B << 16));
            IntPtr oldPen = NativeModule.SelectObject(memDC, pen);

            // The arc direction set here stays on memDC after the call.
            if (sweepAnle < 0)
                NativeModule.SetArcDirection(memDC, 2); // anti clockwise
            else
                NativeModule.SetArcDirection(memDC, 1); // clock wise

            // Start and end points lie on the bounding box's ellipse at the given angles in
            // radians, counted from three o'clock with y flipped for screen coordinates. Example:
            // x=0, y=0, width=100, height=50 and startAngle 0 give (100,25); an end angle of π/2
            // gives (50,0).
            NativeModule.Arc(memDC, x, y, x + width, y + height, 
                x + (int) ((1 + Math.Cos(startAngle))*width/2), y + (int) ((1 - Math.Sin(startAngle))*height/2), 
                x + (int) ((1 + Math.Cos(startAngle + sweepAnle))*width/2), y + (int) ((1 - Math.Sin(startAngle + sweepAnle))*height/2));

            NativeModule.SelectObject(memDC, oldPen);
            NativeModule.DeleteObject(pen);
        }
        public void FillPie(Color color, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
            IntPtr brush = NativeModule.CreateSolidBrush(   
                (uint)color.R | ((uint)color.G << 8) | ((uint)color.B << 16)) ;
            IntPtr oldBrush = NativeModule.SelectObject(memDC, brush);  

            if (sweepAnle < 0)
                NativeModule.SetArcDirection(memDC, 2); // anti clockwise
                else
                NativeModule.SetArcDirection(memDC, 1); // clock wise

            // Same point calculation as DrawArc; the wedge is filled with the brush and outlined
            // with whatever pen memDC holds.
            NativeModule.Pie(memDC, x, y, x + width, y + height,
                    x + (int) ((1 + Math.Cos(startAngle))*width/2), y + (int) ((1 - Math.Sin(startAngle))*height/2),
                    x + (int) ((1 + Math.Cos(startAngle + sweepAnle)) * width / 2), y + (int) ((1 - Math.Sin(startAngle + sweepAnle)) * height / 2));

            NativeModule.SelectObject(memDC, oldBrush);
            NativeModule.DeleteObject(brush);
        }

        public void DrawString(String text, Font font, Color color, float x, float y)
        {
            // A GDI font is built for each call and deleted only after the previous font is back
            // in memDC.
            IntPtr thisFont = CreateThisFont(font);
            IntPtr oldFont = NativeModule.SelectObject(memDC, thisFont);
            // The text background color is set to black, color value 0.
            NativeModule.SetBkColor(memDC, 0);
            NativeModule.SetTextColor(memDC, (uint)color.R | ((uint)color.G << 8) | ((uint)color.B << 16));
            IntPtr thisText = Marshal.StringToHGlobalUni(text);
            // Length counts UTF-16 units, which matches the wide string just allocated.
            NativeModule.TextOutW(memDC, (int)x, (int)y, thisText, text.Length);
            Marshal.FreeHGlobal(thisText);
            NativeModule.SelectObject(memDC, oldFont);
            NativeModule.DeleteObject(thisFont);
         }

        public void DrawString(String text, IntPtr font, Color color, float x, float y)
        {
            // The caller's font stays selected in memDC after this call; the caller keeps
            // ownership and must keep the font alive while it is selected.
            NativeModule.SelectObject(memDC,  font);
            NativeModule.SetBkColor(memDC, 0);
            NativeModule.SetTextColor(memDC, (uint)color.R | ((uint)color.G << 8) | ((uint)color.B << 16));
            IntPtr thisText = Marshal.StringToHGlobalUni(text);
            NativeModule.TextOutW(memDC, (int)x, (int)y, thisText, text.Length);
            Marshal.FreeHGlobal(thisText);
            
        }

        public IntPtr CreateThisFont (Font font)
        {
            IntPtr thisFont;
            IntPtr thisName = Marshal.StringToHGlobalUni(font.Name);
            // Uses the Font's Height value as the height. The caller owns the returned font and
            // must delete it, as DrawString(Font) does.
            thisFont = NativeModule.CreateFontW(font.Height, 0, 0, 0,
            1000, (uint)(font.Italic?1:0), (uint)(font.Underline?1:0), (uint)(font.Strikeout?1:0),
            1, 8, 1, 5, 0, thisName);
            // The face name buffer is only read during CreateFontW.
            Marshal.FreeHGlobal(thisName);
            return thisFont;
        }

        /// <summary>
        /// Builds an offscreen DC and bitmap matching the window. Each call frees the earlier memDC
        /// and memBM before it replaces them.
        /// </summary>
        public IntPtr GetOverlayDC(IntPtr hWnd, int width, int height)
        {
            IntPtr hDC;

            // The previous DC and bitmap are freed first, the DC before the bitmap; on the first
            // call both are zero handles.
            NativeModule.DeleteDC(memDC);
            NativeModule.DeleteObject(memBM);
            hDC = NativeModule.GetDC(hWnd);
            // The compatible DC and bitmap take the window DC's format. The window DC is released
            // right away, since only these copies are kept.
            memDC = NativeModule.CreateCompatibleDC(hDC);
            memBM = NativeModule.CreateCompatibleBitmap(hDC, width, height);
            NativeModule.ReleaseDC(hWnd, hDC);
            // The returned DC stays owned by the player and is freed by the next call or by
            // Dispose; callers draw into it but do not delete it.
            NativeModule.SelectObject(memDC, memBM);
            return memDC;
        }

        // this function adds needed blending parameters to
        // consume by pVMRFilter in PrepareToBlend
        public int PrepareToBlend(IntPtr hdc,  IntPtr hBitmap, bool blend, float alpha, int dim_x, int dim_y)
        {
            int hr;
           
            if (pVMRFilter == null)
                return E_FAIL;

            hr = pVMRFilter.PrepareToBlend(hdc,  hBitmap, blend, alpha, dim_x, dim_y);

            return hr;
        }
        // this function uses memDevContext in PrepareToBlend
        public unsafe int PrepareToBlend(IntPtr hdc,   bool blend, float alpha, int dim_x, int dim_y)
        {
            int hr;

            if (pVMRFilter == null)
                return E_FAIL;
            // Passes the overlay built by GetOverlayDC and drawn by the Draw methods.
            hr = pVMRFilter.PrepareToBlend(hdc, blend, alpha, dim_x, dim_y, (HDC__*)memDC, (HBITMAP__*)memBM);

            return hr;
        }

        #endregion Methods

        #region Timing and GetCurrentPosition
        public int GetTimeFormatW()
        {
            // Both timing calls use pMediaSeeking, which CreateInterfaces sets and CloseInterfaces
            // zeroes.
            return (int)Utilities.GetTimeFormatW(pMediaSeeking );
        }

        public int SetTimeFormat(TimeFormat format)
        {
            return Utilities.SetTimeFormat(format, pMediaSeeking);
        }

        public double StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public double[] StartTimes
        {
            get { return startTimes;}
            set { startTimes =  value;}
        }

        public double[] StopTimes
        {
            get { return stopTimes; }
            set { stopTimes = value; }
        }

        public double StopTime
        {
            get { return stopTime; }
        }

        #endregion Timing and GetCurrentPosition

        #region Interface and Destructors

        protected override void Dispose(bool disposing)
        {
            // The try/finally makes the base graph release run even if Destroy throws. The
            // finalizer path skips Destroy, so memDC and memBM are freed only by an explicit
            // Dispose.
            if (disposing)
            {
                try
                {
                    Destroy();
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
                    CloseInterfaces();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        #endregion Interface and Destructors

    }
}
