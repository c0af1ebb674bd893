/*
 * Holds a camera capture graph on top of DSGraph. Every constructor runs Initialize, which resets
 * the state, builds the graph builder and, when asked, a renderer; an exception during
 * construction disposes the base object. Camera options live in currentSettings, which SetSettings
 * pushes to the device property by property and then overwrites with the caller's values. Frames
 * come from the base renderer or, failing that, from the sync sample grabber sized by the AOI.
 * Disposal frees the native zoom table and then the native resources.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DraleTix
{
    public partial class VideoCaptureGraph : DSGraph
    {
        /// <summary>
        /// Stays null until a grabber is attached; most members here check for null before use.
        /// </summary>
        private SyncSampleGrabber syncGrabber;

        private string devicePath;

        private string compressorName;

        /// <summary>
        /// Sets the width and height of the fallback bitmap built in GetCurrentImage.
        /// </summary>
        private Size aoiSize;

        private bool aoiUsed;

        private bool imageFormatUsed;

        private bool usePixelClockMax;

        /// <summary>
        /// Initialize sets this to 50; the FrameRate setter only stores a new value.
        /// </summary>
        private double frameRate;

        private int imageFormatId;

        private bool supportAOI;

        private bool supportFrameRate;

        private bool isDV;

        private int settingValue1;

        private int settingValue2;

        private int settingValue3;

        private int settingValue4;

        private int settingValue5;

        private int settingValue6;

        private int settingValue7;

        private int settingValue8;

        /// <summary>
        /// Start and end snapshots of frame counters; the count properties report end minus start,
        /// so each count is 0 until the pair differs.
        /// </summary>
        private int droppedFramesStart;

        private int notDroppedFramesStart;

        private int droppedFramesEnd;

        private int notDroppedFramesEnd;

        /// <summary>
        /// Native array of zoomFactorCount doubles, released through NativeModule.Delete in
        /// ReleaseResources; null after Initialize.
        /// </summary>
        private unsafe double* zoomFactors;

        private int zoomFactorCount;

        private BinningFactor binningFactor;

        private DirectShowCameraSettings currentSettings;

        /// <summary>
        /// Raw interface pointers for the graph's filters and helpers; each starts null and is set
        /// elsewhere.
        /// </summary>
        protected unsafe IBaseFilter* pCaptureFilter = null;

        protected unsafe IBaseFilter* pInfinitePinTeeFilter = null;

        protected unsafe IBaseFilter* pMuxFilter = null;

        protected unsafe IAMGraphStreams* pAMGraphStreams = null;

        protected unsafe IAMPushSource* pAMPushSource = null;

        protected unsafe IBaseFilter* pSGFilter = null;

        protected unsafe IBaseFilter* pColorConverter = null;

        protected unsafe IBaseFilter* pFileWriterFilter = null;

        protected string aviFileName = null;

        /// <summary>
        /// Initialize restores the defaults of these fields: interleaved true, capture not started,
        /// quality 75.
        /// </summary>
        protected bool interleavedDevice = true;

        protected bool captureStarted = false;

        protected bool DVDevice = false;

        protected int quality = 75;

        /// <summary>
        /// Shared by every constructor. It returns the fields to their starting values, stores the
        /// window handle, and records each build step's result in buildError, where a negative
        /// value means failure. A failed build step does not throw, so the constructors still
        /// finish and callers must check buildError.
        /// </summary>
        private unsafe void Initialize(IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool createRenderer)
        {
            this.pCaptureFilter = null;
            this.pInfinitePinTeeFilter = null;
            this.pMuxFilter = null;
            this.pAMGraphStreams = null;
            this.pAMPushSource = null;
            this.itsContainer = null;
            this.syncGrabber = null;
            this.pSGFilter = null;
            this.pFileWriterFilter = null;
            this.interleavedDevice = true;
            this.captureStarted = false;
            this.aviFileName = null;
            this.compressorName = null;
            this.frameRate = 50d;
            this.quality = 75;
            this.currentSettings = new DirectShowCameraSettings();
            this.usePixelClockMax = false;
            this.supportFrameRate = false;
            this.supportAOI = false;
            this.isDV = false;
            this.imageFormatUsed = false;
            this.aoiUsed = false;
            this.imageFormatId = 0;
            this.zoomFactors = null;
            this.zoomFactorCount = 0;
            // Keeps the window handle as the native pointer type used by the rest of the graph.
            this.theHWND = (HWND__*)hwnd.ToPointer();
            this.buildError = this.InitGraphBuilder();
            // The renderer is attempted only when the graph builder succeeded; for example, a
            // negative result from InitGraphBuilder skips CreateRenderer and stays in buildError.
            if ((this.buildError >= 0) && createRenderer)
            {
                this.buildError = this.CreateRenderer(hwnd);
            }
        }

        /// <summary>
        /// Returns 0 every time; DefaultResultB does the same.
        /// </summary>
        private int DefaultResultA()
        {
            int t = 0;
            return t;
        }

        private int DefaultResultB()
        {
            int t = 0;
            return t;
        }

        /// <summary>
        /// Linear search for an exact match of t in the zoom table. Gets the count first when the
        /// table is still null. For the table {1.0, 2.0, 4.0}, t = 2.0 returns 1, while t = 3.0 and
        /// t = 1.0 both return 0, so a miss looks the same as a match at the first entry.
        /// Comparison is exact equality, so a rounded value such as 2.0000001 does not match.
        /// </summary>
        private unsafe int GetZoomFactorIndex(double t)
        {
            if ((this.zoomFactors == null))
            {
                this.GetZoomFactorCount(out this.zoomFactorCount);
            }
            for (int i = 0; (i < this.zoomFactorCount); i += 1)
            {
                if ((this.zoomFactors[i] == t))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reading container.Handle creates the window handle if the control has none yet. Only an
        /// exception reaches the disposal in finally; a negative buildError does not.
        /// </summary>
        public VideoCaptureGraph(Control container, [MarshalAs(UnmanagedType.U1)] bool UseVMR9, int id) : base(UseVMR9, id)
        {
            bool initialized = false;
            try
            {
                IntPtr t = container.Handle;
                this.Initialize(t, true);
                // Set after Initialize because Initialize clears itsContainer to null; swapping
                // the two lines would lose the container.
                this.itsContainer = container;
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Same as the first constructor, except the caller chooses whether Initialize creates a
        /// renderer.
        /// </summary>
        public VideoCaptureGraph(Control container, [MarshalAs(UnmanagedType.U1)] bool UseVMR9, int id, [MarshalAs(UnmanagedType.U1)] bool createRenderer) : base(UseVMR9, id)
        {
            bool initialized = false;
            try
            {
                IntPtr t = container.Handle;
                this.Initialize(t, createRenderer);
                this.itsContainer = container;
                initialized = true;
            }
            finally
            {
                if (initialized == false)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Takes a bare window handle, so itsContainer stays null until PrepareRendering sets it.
        /// </summary>
        public VideoCaptureGraph(IntPtr hwndApp, [MarshalAs(UnmanagedType.U1)] bool UseVMR9, int id) : base(UseVMR9, id)
        {
            bool initialized = false;
            try
            {
                this.Initialize(hwndApp, true);
                initialized = true;
            }
            finally
            {
                if (initialized == false)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Frees the managed side's native zoom table before handing over to
        /// ReleaseNativeResources.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            if ((this.zoomFactors != null))
            {
                NativeModule.Delete((void*) this.zoomFactors);
            }
            this.ReleaseNativeResources();
        }

        /// <summary>
        /// Does nothing when no grabber is attached.
        /// </summary>
        public void SetCallback(CallbackModes mode)
        {
            if ((this.syncGrabber != null))
            {
                this.syncGrabber.SetCallbackMode(mode);
            }
        }

        /// <summary>
        /// Passes a limit of 2000 to the grabber wait and returns true only when the wait reports
        /// 0.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool WaitForGrabbersSynchronised()
        {
            bool t = (SyncSampleGrabber.WaitSynchronised(2000u) == 0);
            return t;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool AreGrabbersSynchronised()
        {
            bool t = SyncSampleGrabber.IsSynchronised();
            return t;
        }

        /// <summary>
        /// Turns the callback off before disposing the grabber, then drops the reference, so a
        /// second call does nothing, GetLastImage returns false and GetCurrentImage has only the
        /// base image to fall back on.
        /// </summary>
        public void ClearSyncFilterResources()
        {
            if ((this.syncGrabber != null))
            {
                this.syncGrabber.SetCallbackMode(CallbackModes.None);
                IDisposable t = (this.syncGrabber as IDisposable);
                if ((t != null))
                {
                    t.Dispose();
                }
                this.syncGrabber = null;
            }
        }

        /// <summary>
        /// Requires an attached grabber; with syncGrabber null this throws NullReferenceException.
        /// </summary>
        public void RequestLastImage(Bitmap lastImage)
        {
            this.syncGrabber.RequestLastImage(lastImage);
        }

        /// <summary>
        /// Returns false when no grabber is attached; otherwise the grabber fills lastImage, told
        /// whether the current settings mirror up-down.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetLastImage(Bitmap lastImage)
        {
            bool t;
            if ((this.syncGrabber != null))
            {
                t = this.syncGrabber.GetLastImage(lastImage, this.currentSettings.UpDownMirror);
            }
            else
            {
                t = false;
            }
            return t;
        }

        /// <summary>
        /// Fits to the container only if Render returned a non-negative result; the container is
        /// stored even when the fit fails, and the last step's result is returned.
        /// </summary>
        public virtual int PrepareRendering(Control container)
        {
            int t = this.Render();
            if ((t >= 0))
            {
                t = this.FitToContainer(container);
                this.itsContainer = container;
            }
            int x = t;
            return x;
        }

        /// <summary>
        /// Tries the base renderer first, then falls back to a 24-bit RGB bitmap of aoiSize filled
        /// by the grabber. A bitmap the grabber could not fill is disposed and null returned; a
        /// returned bitmap belongs to the caller. AOI_Size must be set first, since a zero width or
        /// height makes the Bitmap constructor throw.
        /// </summary>
        public override Bitmap GetCurrentImage()
        {
            Bitmap t = null;
            t = base.GetCurrentImage();
            if ((t == null))
            {
                if ((this.syncGrabber != null))
                {
                    t = new Bitmap(this.aoiSize.Width, this.aoiSize.Height, PixelFormat.Format24bppRgb);
                    if (!this.syncGrabber.GetCurrentImage(t, this.currentSettings.UpDownMirror, false))
                    {
                        t.Dispose();
                        t = null;
                    }
                }
            }
            return t;
        }

        public DirectShowCameraSettings CameraSettings
        {
            get
            {
                DirectShowCameraSettings t = this.currentSettings;
                return t;
            }
        }

        /// <summary>
        /// Applies each option only when the device reports support, using the flags already in
        /// currentSettings, except the two focus options, which are gated by the incoming settings'
        /// own flags. The property setters run before CopyFrom, so they see the old settings, and
        /// CopyFrom then records every incoming value, including those of unsupported options.
        /// </summary>
        public void SetSettings(DirectShowCameraSettings cameraSettings)
        {
            if (this.currentSettings.supportAutoExposure)
            {
                this.ExposureAuto = cameraSettings.exposureAutoMode;
            }
            if (this.currentSettings.supportExposure)
            {
                this.Exposure = cameraSettings.exposure;
            }
            if (this.currentSettings.supportGainAuto)
            {
                // Copies four gain entries, so both arrays in each settings object need at least
                // four elements.
                for (int t = 0; (t < 4); t++)
                {
                    this.currentSettings.HwGain[t] = cameraSettings.HwGain[t];
                    this.currentSettings.HwGainFactor[t] = cameraSettings.HwGainFactor[t];
                }
            }
            // Either the native or the VPA gain-auto flag is enough to set the gain mode.
            if ((this.currentSettings.supportGainAuto | this.currentSettings.supportVPA_GainAuto))
            {
                this.GainAutoMode = cameraSettings.gainAutoMode;
            }
            if (this.currentSettings.supportGainBoost)
            {
                this.GainBoostEnabled = cameraSettings.gainBoostEnabled;
            }
            if ((this.currentSettings.supportWhiteBalanceAuto | this.currentSettings.supportVPA_WhiteBalanceAuto))
            {
                this.WhiteBalanceMode = cameraSettings.whiteBalanceAutoMode;
            }
            // Flip support comes from the SupportFlip properties rather than from currentSettings.
            if (this.SupportFlipVertical)
            {
                this.FlipVertical = cameraSettings.UpDownMirror;
            }
            if (this.SupportFlipHorizontal)
            {
                this.FlipHorizontal = cameraSettings.LeftRightMirror;
            }
            if (cameraSettings.supportAutoFocus)
            {
                this.AutoFocus = cameraSettings.AutoFocusEnabled;
            }
            if (cameraSettings.supportManualFocus)
            {
                this.Focus = cameraSettings.Focus;
            }
            if (this.currentSettings.supportAntiFlicker)
            {
                this.AntiFlickerEnabled = cameraSettings.AntiFlickerEnabled;
            }
            if (this.currentSettings.supportBacklightCompensation)
            {
                this.BacklightCompensationEnabled = cameraSettings.BacklightCompensationEnabled;
            }
            if (this.currentSettings.supportNoiseReduction)
            {
                this.NoiseReductionEnabled = cameraSettings.NoiseReductionEnabled;
            }
            if (this.currentSettings.supportWideDynamicRange)
            {
                this.WideDynamicRangeEnabled = cameraSettings.WideDynamicRangeEnabled;
            }
            if (this.currentSettings.supportZoom)
            {
                this.ZoomFactor = cameraSettings.ZoomFactor;
            }
            if (this.currentSettings.supportSharpness)
            {
                this.Sharpness = cameraSettings.Sharpness;
            }
            if (this.currentSettings.supportContrast)
            {
                this.Contrast = cameraSettings.Contrast;
            }
            this.currentSettings.CopyFrom(cameraSettings);
        }

        public string DeviceName
        {
            get
            {
                string t = this.currentSettings.deviceName;
                return t;
            }
        }

        public bool IsDV
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.isDV;
                return t;
            }
        }

        /// <summary>
        /// Only stores the factor; nothing here sends it to the device.
        /// </summary>
        public BinningFactor BinningFactorValue
        {
            get
            {
                BinningFactor t = this.binningFactor;
                return t;
            }
            set
            {
                this.binningFactor = value;
            }
        }

        public bool SupportAOI
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.supportAOI;
                return t;
            }
        }

        public bool SupportFrameRate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.supportFrameRate;
                return t;
            }
        }

        public bool SupportAutoExposure
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportAutoExposure;
                return t;
            }
        }

        public bool SupportExposure
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportExposure;
                return t;
            }
        }

        /// <summary>
        /// True when either the native or the VPA gain-auto flag is set.
        /// </summary>
        public bool SupportGainAuto
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = (this.currentSettings.supportGainAuto || this.currentSettings.supportVPA_GainAuto);
                return t;
            }
        }

        public bool SupportGainBoost
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportGainBoost;
                return t;
            }
        }

        public bool SupportWhiteBalanceAuto
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = (this.currentSettings.supportWhiteBalanceAuto || this.currentSettings.supportVPA_WhiteBalanceAuto);
                return t;
            }
        }

        /// <summary>
        /// The setter only stores the size; GetCurrentImage reads it when it falls back to the
        /// grabber.
        /// </summary>
        public Size AOI_Size
        {
            get
            {
                Size t = this.aoiSize;
                return t;
            }
            set
            {
                this.aoiSize = value;
            }
        }

        public bool AOI_Used
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.aoiUsed;
                return t;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.aoiUsed = value;
            }
        }

        public bool ImageFormat_Used
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.imageFormatUsed;
                return t;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.imageFormatUsed = value;
            }
        }

        public int ImageFormatID
        {
            get
            {
                int t = this.imageFormatId;
                return t;
            }
            set
            {
                this.imageFormatId = value;
            }
        }

        public bool UsePixelClockMax
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.usePixelClockMax;
                return t;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.usePixelClockMax = value;
            }
        }

        public double FrameRate
        {
            get
            {
                double t = this.frameRate;
                return t;
            }
            set
            {
                this.frameRate = value;
            }
        }

        public string CompressorName
        {
            get
            {
                string t = this.compressorName;
                return t;
            }
            set
            {
                this.compressorName = value;
            }
        }

        public int Quality
        {
            get
            {
                int t = this.quality;
                return t;
            }
            set
            {
                this.quality = value;
            }
        }

        public bool SupportAutoFocus
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportAutoFocus;
                return t;
            }
        }

        public bool SupportManualFocus
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportManualFocus;
                return t;
            }
        }

        public bool SupportZoom
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportZoom;
                return t;
            }
        }

        public bool SupportContrast
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportContrast;
                return t;
            }
        }

        public bool SupportSharpness
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportSharpness;
                return t;
            }
        }

        public bool SupportBacklightCompensation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportBacklightCompensation;
                return t;
            }
        }

        public bool SupportWideDynamicRange
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportWideDynamicRange;
                return t;
            }
        }

        public bool WideDynamicRangeEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                return;
            }
        }

        public bool SupportNoiseReduction
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportNoiseReduction;
                return t;
            }
        }

        public bool SupportAntiFlicker
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool t = this.currentSettings.supportAntiFlicker;
                return t;
            }
        }

        /// <summary>
        /// For example, a start of 10 and an end of 25 gives 15.
        /// </summary>
        public int DroppedFramesCount
        {
            get
            {
                int t = this.droppedFramesEnd - this.droppedFramesStart;
                return t;
            }
        }

        public int NotDroppedFramesCount
        {
            get
            {
                int t = this.notDroppedFramesEnd - this.notDroppedFramesStart;
                return t;
            }
        }

        /// <summary>
        /// With t true, ReleaseResources frees the zoom table and native resources, and
        /// base.Dispose(true) runs in finally even if the release throws. With t false only the
        /// native resources are released before base.Dispose(false).
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t)
            {
                try
                {
                    this.ReleaseResources();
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
                    this.ReleaseNativeResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
