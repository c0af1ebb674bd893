/*
 * Holds the unmanaged COM interface pointers for turning images into an AVI, plus a window handle
 * for notifications, a wait flag and a smart render engine flag. The pointers are pTL,
 * pTLGroupObj, pTLGroup, pRender, and the media control, seeking and event interfaces. The
 * constructor zeroes every pointer and sets both boolean states it controls to false. Dispose or
 * the finalizer releases the pointers through CloseInterfaces, which runs the same way on either
 * path.
 */
using System;
using System.Windows.Forms;

namespace DraleTix
{
    public partial class ImagesToAvi : IDisposable
    {
        protected IntPtr pTL = IntPtr.Zero;

        protected IntPtr pTLGroupObj = IntPtr.Zero;

        protected IntPtr pTLGroup = IntPtr.Zero;

        protected IntPtr pRender = IntPtr.Zero;

        // Control
        protected IntPtr pMediaController = IntPtr.Zero;
        
    
          // 3. Media Control and Seeking  
        protected IntPtr pMediaSeeking = IntPtr.Zero;


        protected IntPtr pMediaEvent = IntPtr.Zero;

        protected int theHWND;
        protected bool end;

        protected bool useSmartRenderEngine;

        protected bool waitCompletion;

        public static uint IdImagesToAvi = 111;

        public ImagesToAvi(IntPtr hwndApp, bool waitMode) 
        {
            //Init

            pTL = IntPtr.Zero;
            pTLGroupObj = IntPtr.Zero;
            pTLGroup = IntPtr.Zero;
            pRender = IntPtr.Zero;

            pMediaController = IntPtr.Zero;
            pMediaEvent = IntPtr.Zero;
            pMediaSeeking = IntPtr.Zero;
            // Starts with the smart render engine flag off.
            useSmartRenderEngine = false;

            // Window handle stored as an int, 0 when hwndApp is IntPtr.Zero.
            if (hwndApp != IntPtr.Zero)
                theHWND = (int) hwndApp.ToInt64();
            else 
                theHWND = 0;

            waitCompletion = waitMode;

           end = false;
        }

        // Finalize
        ~ImagesToAvi()
        {
            // Passing false still reaches CloseInterfaces, so set pointers are released even if
            // Dispose was never called.
            Dispose(false);
        }

        private void Destroy()
        {
            CloseInterfaces();
        }

        /// <summary>
        /// Releases the interface pointers that are set, and zeroes them.
        /// </summary>
        private void CloseInterfaces()
        {
            Utilities.ReleaseInterface(ref pTL);
            Utilities.ReleaseInterface(ref pTLGroupObj);
            Utilities.ReleaseInterface(ref pTLGroup);
            Utilities.ReleaseInterface(ref pRender);
            Utilities.ReleaseInterface(ref pMediaController);
            Utilities.ReleaseInterface(ref pMediaSeeking);
            Utilities.ReleaseInterface(ref pMediaEvent);
        }

    #region Methods

        public bool Ended()
        {
            return end;
        }

        // Interface and Destructors

        protected virtual  void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                CloseInterfaces();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Called after the release so the finalizer does not run a second release pass over
            // the pointers.
            GC.SuppressFinalize(this);
        }

        #endregion Methods

    }
}
