/*
 * Holds the unmanaged COM interface pointers for a compression graph, along with a window handle
 * for notifications and a wait flag. The pointers cover a capture builder, compressor,
 * multiplexer, source, the graph itself, and media control, seeking and event interfaces. The
 * constructor starts every pointer at zero. Dispose or the finalizer then passes each pointer to
 * Utilities.ReleaseInterface through CloseInterfaces. Ended reports the end flag, which the
 * constructor sets to false.
 */
using System;
using System.Windows.Forms;

namespace DraleTix
{
    public partial class Compress2Avi : IDisposable
    {
        // automatically created in Graph builder and plugged to the renderer VMR
        protected IntPtr compressorFilter = IntPtr.Zero;

        // Compressor filter
        protected IntPtr pCompress = IntPtr.Zero;

        // capture builder
        protected IntPtr pCGBuilder = IntPtr.Zero;

        // Global filter graph interface
        protected IntPtr pGraph = IntPtr.Zero;

        // Multiplexer
        protected IntPtr pMultiplex = IntPtr.Zero;

        // Global source stream
        protected IntPtr pSource = IntPtr.Zero;

        // Control
        protected IntPtr pMediaController = IntPtr.Zero;

        // 3. Media Control and Seeking  
        protected IntPtr pMediaSeeking = IntPtr.Zero;

        protected IntPtr pMediaEvent = IntPtr.Zero;

        /// <summary>
        /// Window handle kept as an int; it is 0 when the constructor receives IntPtr.Zero.
        /// </summary>
        protected  int  theHWND;

        protected bool end;
        /// <summary>
        /// Copied from the constructor's waitMode argument.
        /// </summary>
        protected bool waitCompletion;

        public static uint IdCompress2Avi= 112;

        // Constructors
        public Compress2Avi(IntPtr hwndApp, bool waitMode)
        {
            // Zeroing every pointer keeps the rule CloseInterfaces works by: zero means there is
            // nothing to release.
            compressorFilter = IntPtr.Zero;
            pCompress = IntPtr.Zero;
            pCGBuilder = IntPtr.Zero;
            pMultiplex = IntPtr.Zero;
            pGraph = IntPtr.Zero;
            pSource = IntPtr.Zero;
            pMediaController =  IntPtr.Zero;
            pMediaEvent = IntPtr.Zero;
            pMediaSeeking = IntPtr.Zero;

            if (hwndApp != IntPtr.Zero) 
                theHWND = (int) hwndApp.ToInt64();
            else 
                theHWND = 0;

            waitCompletion = waitMode;
            end = false;
        }

        // Finalize
        ~Compress2Avi()
        {
            // With false, Dispose still reaches CloseInterfaces, so pointers left set are released
            // even when Dispose was never called.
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
            Utilities.ReleaseInterface(ref compressorFilter);
            Utilities.ReleaseInterface(ref pCompress);
            Utilities.ReleaseInterface(ref pCGBuilder);
            Utilities.ReleaseInterface(ref pGraph);
            Utilities.ReleaseInterface(ref pMultiplex);
            Utilities.ReleaseInterface(ref pSource);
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

        protected virtual void Dispose(bool disposing)
        {
            // Both branches end in CloseInterfaces; the managed path only passes through Destroy
            // first.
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
            // Suppressing finalization after the release keeps the finalizer from running a second
            // release pass.
            GC.SuppressFinalize(this);
        }

        #endregion Methods

    }
}
