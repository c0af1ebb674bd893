using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using NativeInterop;

namespace BioGenICam
{
    /// <summary>
    /// One camera opened on the camera controller. Its images go to the part's own CGrabBuffers,
    /// one byte per pixel.
    /// </summary>
    public class GenICamera : IDisposable
    {
        protected int handle;
        protected CameraInfo cameraInformation;
        protected NativeDevice device;
        protected List<CGrabBuffer> buffers = new List<CGrabBuffer>();
        protected AcquisitionMode acquisitionMode;
        protected BayerCompressors compressorType = BayerCompressors.none;
        protected int capturedImCount;
        protected volatile bool stopRequested;
        protected bool writeToFileCancelled = true;
        protected bool writeToAviFileCancelled = true;

        public uint TimeOut = 5000;
        public bool UseExternTrigger4Live;
        public bool UseBaslerColorConverter;
        public int CompressionQuality = 75;
        public string AviAuthorName;

        /// <summary>
        /// Wraps the camera that the controller opened as handle.
        /// </summary>
        public GenICamera(int handle, NativeDevice device, CameraInfo cameraInfo)
        {
            this.handle = handle;
            this.device = device;
            cameraInformation = cameraInfo;
        }

        public CameraInfo CameraInformation => cameraInformation;

        public int WidthMax => device.WidthMax;

        public int HeightMax => device.HeightMax;

        public Rectangle AOI
        {
            get
            {
                Native.CV_GetAOI(handle, out int x, out int y, out int width, out int height);
                return new Rectangle(x, y, width, height);
            }
            set => Native.CV_SetAOI(handle, value.X, value.Y, value.Width, value.Height);
        }

        public int Width => AOI.Width;

        public int Height => AOI.Height;

        /// <summary>
        /// Sets an area of the given size, placed at the given position of the sensor.
        /// </summary>
        public void AOI_Set(Size size, AOI_Positions position)
        {
            int width = Math.Min(size.Width, WidthMax), height = Math.Min(size.Height, HeightMax);
            int right = WidthMax - width, bottom = HeightMax - height;
            switch (position)
            {
                case AOI_Positions.TopRight: AOI = new Rectangle(right, 0, width, height); break;
                case AOI_Positions.BottomLeft: AOI = new Rectangle(0, bottom, width, height); break;
                case AOI_Positions.BottomRight: AOI = new Rectangle(right, bottom, width, height); break;
                case AOI_Positions.Center: AOI = new Rectangle(right / 2, bottom / 2, width, height); break;
                default: AOI = new Rectangle(0, 0, width, height); break;
            }
        }

        /// <summary>
        /// Exposure time in µs.
        /// </summary>
        public float Exposure
        {
            get => Native.CV_GetExposure(handle);
            set => Native.CV_SetExposure(handle, value);
        }

        /// <summary>
        /// The longest exposure, in µs, that fits the period of that frame rate.
        /// </summary>
        public float ComputeMaxExposure(float frameRate)
        {
            return 1e6f / frameRate;
        }

        public float FrameRate
        {
            set => Native.CV_SetFrameRate(handle, value);
        }

        public float FrameRateMax => device.FrameRateMax;

        public bool FrameRateEnable
        {
            set => Native.CV_SetFrameRateEnable(handle, value);
        }

        public float ResultingFrameRate => Native.CV_GetResultingFrameRate(handle);

        /// <summary>
        /// triggered: each image waits for a trigger edge; triggerOut: this camera's images
        /// trigger the triggered cameras (the master camera).
        /// </summary>
        public void SetTrigger(bool triggered, TriggerActivations edgeMode, bool triggerOut)
        {
            Native.CV_SetTrigger(handle, triggered, (int)edgeMode, triggerOut);
        }

        public int BuffersCount => buffers.Count;

        public int CapturedImCount => capturedImCount;

        public CGrabBuffer GetBuffer(int index) => buffers[index];

        /// <summary>
        /// Allocates one buffer of the current size for each image to grab (a ring of them in
        /// Continuous mode, one in SingleFrame mode).
        /// </summary>
        public bool PrepareToGrab(AcquisitionMode acquisitionMode, int imagesToGrab, BayerCompressors compressorType)
        {
            this.acquisitionMode = acquisitionMode;
            this.compressorType = compressorType;
            int count = acquisitionMode == AcquisitionMode.SingleFrame ? 1 : imagesToGrab;
            ClearCamera(true);
            for (int i = 0; i < count; i++)
            {
                CGrabBuffer buffer = new CGrabBuffer((ulong)(Width * Height));
                if (buffer.GetBufferIntPtr() == IntPtr.Zero)
                    return false;
                buffers.Add(buffer);
            }
            capturedImCount = 0;
            stopRequested = false;
            return count > 0;
        }

        /// <summary>
        /// The grab thread's body: fills the buffers in turn until they are full (around the ring,
        /// until stopped, in Continuous mode) or StopGrabImages is called. It holds the buffers
        /// while it runs, so that Dispose waits for it.
        /// </summary>
        public void GrabImages()
        {
            lock (buffers)
            {
                Native.CV_StartGrab(handle);
                while (!stopRequested && (acquisitionMode == AcquisitionMode.Continuous || capturedImCount < buffers.Count))
                {
                    if (Native.CV_GrabFrame(handle, buffers[capturedImCount % buffers.Count].GetBufferIntPtr(), TimeOut))
                        capturedImCount++;
                }
                Native.CV_StopGrab(handle);
            }
        }

        public void StopGrabImages()
        {
            stopRequested = true;
        }

        /// <summary>
        /// Frees the buffers from index fromIdx on.
        /// </summary>
        public void RemoveUnusedBuffers(int fromIdx)
        {
            for (int i = buffers.Count - 1; i >= fromIdx && i >= 0; i--)
            {
                buffers[i].Dispose();
                buffers.RemoveAt(i);
            }
        }

        /// <summary>
        /// Frees the capture buffers; with onlyCaptureBuffers false, the images grabbed are
        /// forgotten too.
        /// </summary>
        public void ClearCamera(bool onlyCaptureBuffers)
        {
            RemoveUnusedBuffers(0);
            if (!onlyCaptureBuffers)
                capturedImCount = 0;
        }

        /// <summary>
        /// No file is written here, so a cancel is done at once.
        /// </summary>
        public void CancelWriteToFile()
        {
            writeToFileCancelled = true;
        }

        public bool WriteToFileCancelled => writeToFileCancelled;

        public void CancelWriteToAviFile()
        {
            writeToAviFileCancelled = true;
        }

        public bool WriteToAviFileCancelled => writeToAviFileCancelled;

        public void ApplySettings(CameraSettings settings)
        {
            AOI = settings.AOI;
            Exposure = settings.Exposure;
        }

        public void UpdateSettingsTo(CameraSettings settings)
        {
            settings.AOI = AOI;
            settings.Exposure = Exposure;
        }

        public CameraSettings GetCameraSettings()
        {
            CameraSettings settings = new CameraSettings(cameraInformation);
            UpdateSettingsTo(settings);
            return settings;
        }

        public void Dispose()
        {
            StopGrabImages();
            lock (buffers)
            {
                ClearCamera(false);
                Native.CV_CloseCamera(handle);
            }
            GC.SuppressFinalize(this);
        }
    }
}
