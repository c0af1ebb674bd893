/*
 * Holds a list of GenICamera objects and drives them as one group. Most setters store the value
 * and then push it to every camera. Read-only aggregates combine the cameras by minimum or by the
 * first camera. Settings move both ways between the cameras and a CameraSettingsList:
 * ApplySettings pushes them out and UpdateSettings collects them back. A single counter,
 * nbWriteFilesInProgress, is shared by the plain-file and AVI end callbacks, and the matching end
 * event fires when it reaches zero. Initialize must run before any member that touches cameras or
 * mutex, and DisposeGC disposes the cameras before terminating the native controller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using NativeInterop;


namespace BioGenICam
{
    public partial class GenICamManager : IDisposable
    {
        public delegate void FrameRateEventHandler(object sender, FrameRateEventArgs frameRateEventArgs);

        public event FrameRateEventHandler FrameRateChanged;

        public delegate void EndWriteFilesEventHandler(object sender, EndWriteFilesEventArgs ewfEventsArgs);

        /// <summary>
        /// Native device pointer, which Initialize sets to null.
        /// </summary>
        protected unsafe NativeDevice* devices;

        protected Mutex mutex;

        protected CameraSettingsList cameraSettingsList;

        protected CameraInfoList cameraInfoList;

        protected List<GenICamera> cameras;

        protected bool useBaCoCo;

        protected bool useExternTrigger4Live;

        protected uint timeOut;

        protected BayerCompressors rtCompressorType;

        /// <summary>
        /// ImagesGrabbed indexes this array by camera position, so it must hold at least
        /// cameras.Count threads.
        /// </summary>
        private Thread[] GrabThreads;

        private Thread[] GrabThreadsPlayed;

        /// <summary>
        /// The count of this manager's file writes still running. Initialize resets it to zero, and
        /// each end-of-file callback decrements it.
        /// </summary>
        private long nbWriteFilesInProgress;

        private NativeCallbackHandle cbc_AviFileEndedInstance;

        private NativeCallbackHandle cbc_FileEndedInstance;

        /// <summary>
        /// Passed unchanged to EndWriteFiles when the shared write counter drops to zero.
        /// </summary>
        private EndWriteFilesEventArgs endWriteFilesEventArgs;

        private EndWriteFilesEventArgs endWriteFilesEventArgs_Avi;

        private bool externalTrigger;

        private TriggerActivations edgeMode;

        /// <summary>
        /// Initialize sets this to -1, and UpdateSettings copies it into the settings list.
        /// </summary>
        private int masterCameraIdx;

        /// <summary>
        /// Defaults to 75 in Initialize. The CompressionQuality setter keeps it and copies it to
        /// each camera.
        /// </summary>
        private int compressionQuality;

        /// <summary>
        /// Defaults to 100 in Initialize. Only the FrameRate setter changes it, and UpdateSettings
        /// saves it.
        /// </summary>
        private float frameRate;

        /// <summary>
        /// Write-only, and the value is not stored. Each camera present now receives it, but a
        /// camera created later does not.
        /// </summary>
        public string AviAuthorName
        {
            set
            {
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].AviAuthorName = value;
                }
            }
        }

        public int CompressionQuality
        {
            get => compressionQuality;
            set
            {
                compressionQuality = value;
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].CompressionQuality = value;
                }
            }
        }

        public CameraSettingsList CamerasSettings
        {
            get => cameraSettingsList;
            set => cameraSettingsList = value;
        }

        /// <summary>
        /// Write-only. It is kept in useBaCoCo for UpdateSettings, and also pushed to every current
        /// camera.
        /// </summary>
        public bool UseBaslerColorConverter
        {
            set
            {
                useBaCoCo = value;
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].UseBaslerColorConverter = value;
                }
            }
        }

        public List<GenICamera> Cameras => cameras;

        public CameraInfoList CameraInformationsList => cameraInfoList;

        /// <summary>
        /// The value is pushed to the cameras first and stored afterwards. CheckFrameRate's
        /// non-programmable path never calls this setter, so the stored value stays as it was.
        /// </summary>
        public float FrameRate
        {
            get => frameRate;
            set
            {
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].FrameRate = value;
                }
                frameRate = value;
            }
        }

        /// <summary>
        /// The lowest FrameRateMax among the cameras. For example, cameras at 120 and 100 give 100.
        /// With no cameras the result is float.MaxValue.
        /// </summary>
        public float FrameRateMax
        {
            get
            {
                float max = float.MaxValue;
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    float frameRateMax = cameras[i].FrameRateMax;
                    if (frameRateMax < max)
                    {
                        max = frameRateMax;
                    }
                }
                return max;
            }
        }

        public bool FrameRateEnable
        {
            set
            {
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].FrameRateEnable = value;
                }
            }
        }

        /// <summary>
        /// Reads only the first camera and returns -1 when there are none.
        /// </summary>
        public float ResultingFrameRate
        {
            get
            {
                if (cameras.Count > 0)
                {
                    return cameras[0].ResultingFrameRate;
                }
                return -1f;
            }
        }

        /// <summary>
        /// The smallest CapturedImCount over all cameras, scanning down from the last one. For
        /// example, counts 50, 48 and 52 give 48. It needs at least one camera, because an empty
        /// list makes cameras[-1] throw ArgumentOutOfRangeException.
        /// </summary>
        public int CapturedImCount
        {
            get
            {
                int last = cameras.Count - 1;
                int min = cameras[last].CapturedImCount;
                int i = last - 1;
                if (i >= 0)
                {
                    do
                    {
                        int count = cameras[i].CapturedImCount;
                        if (count < min)
                        {
                            min = count;
                        }
                        i--;
                    }
                    while (i >= 0);
                }
                return min;
            }
        }

        public uint TimeOut
        {
            get => timeOut;
            set
            {
                timeOut = value;
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].TimeOut = value;
                }
            }
        }

        public bool ExternalTrigger => externalTrigger;

        public TriggerActivations EdgeMode => edgeMode;

        public int MasterCameraIdx => masterCameraIdx;

        public bool UseExternTrigger4Live
        {
            get => useExternTrigger4Live;
            set
            {
                useExternTrigger4Live = value;
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    cameras[i].UseExternTrigger4Live = value;
                }
            }
        }

        public BayerCompressors RTCompressorType => rtCompressorType;

        public event EndWriteFilesEventHandler EndWriteFiles;

        public event EndWriteFilesEventHandler EndWriteAviFiles;

        /// <summary>
        /// Sets the defaults. It builds the camera list before the trigger and compression defaults
        /// are assigned, and resets the write counter.
        /// </summary>
        protected virtual unsafe void Initialize()
        {
            useBaCoCo = false;
            frameRate = 100f;
            mutex = new Mutex();
            devices = null;
            masterCameraIdx = -1;
            cameraSettingsList = null;
            cameras = new List<GenICamera>();
            RefreshCameraList();
            externalTrigger = false;
            edgeMode = TriggerActivations.RisingEdge;
            masterCameraIdx = -1;
            useExternTrigger4Live = false;
            rtCompressorType = BayerCompressors.none;
            compressionQuality = 75;
            nbWriteFilesInProgress = 0L;
        }

        /// <summary>
        /// Called once per finished plain file. It shares nbWriteFilesInProgress with
        /// CccbAviFileEnded, so the count covers both kinds of write, and whichever callback brings
        /// it to zero raises its own event.
        /// </summary>
        private void CccbFileEnded(string fileName)
        {
            endWriteFilesEventArgs.FileNames.Contains(fileName);
            // The decrement returns the new count, so exactly one of two callbacks finishing at the
            // same moment sees zero.
            if (Interlocked.Decrement(ref nbWriteFilesInProgress) == 0)
            {
                this.EndWriteFiles?.Invoke(this, endWriteFilesEventArgs);
            }
        }

        private void CccbAviFileEnded(string fileName)
        {
            endWriteFilesEventArgs_Avi.FileNames.Contains(fileName);
            if (Interlocked.Decrement(ref nbWriteFilesInProgress) == 0)
            {
                this.EndWriteAviFiles?.Invoke(this, endWriteFilesEventArgs_Avi);
            }
        }

        /// <summary>
        /// Disposes each camera before shutting down the native controller, then frees the mutex.
        /// Null entries are skipped.
        /// </summary>
        private void DisposeGC()
        {
            // Cameras are disposed in reverse order. This happens before the native controller is
            // terminated below.
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                cameras[i]?.Dispose();
            }
            mutex.Dispose();
            Native.CV_TerminateCameraController0(disposeCtrlCppObject: true);
        }

        public static void ApplicationStart()
        {
        }

        public static void ApplicationEnd()
        {
        }

        /// <summary>
        /// Passes the flag straight to each camera's ClearCamera, in list order.
        /// </summary>
        public virtual void FreeBuffers([MarshalAs(UnmanagedType.U1)] bool onlyCaptureBuffers)
        {
            int count = cameras.Count;
            for (int i = 0; i < count; i++)
            {
                cameras[i].ClearCamera(onlyCaptureBuffers);
            }
        }

        /// <summary>
        /// Returns null when a camera with equal CameraInformation already exists, or when the
        /// same-model fallback also fails. Otherwise it creates the camera at the index found in a
        /// fresh info list.
        /// </summary>
        public virtual GenICamera CreateCamera(CameraInfo cameraInfo, [MarshalAs(UnmanagedType.U1)] bool allowSameModel)
        {
            CameraInfoList cameraListInfo = GetCameraListInfo(false);
            int index = cameraListInfo.FindMatch(cameraInfo);
            // Falls back to the same model only when no exact match exists. If allowSameModel is
            // false and there is no match, index stays negative and is still passed to
            // CreateCamera(int).
            if (index < 0 && allowSameModel)
            {
                index = cameraListInfo.FindSameModel(cameraInfo);
                if (index < 0)
                {
                    return null;
                }
            }
            int count = cameras.Count;
            int i;
            // A linear scan that ends with i == count only when no existing camera has equal
            // CameraInformation.
            for (i = 0; i < count && !cameras[i].CameraInformation.Equals(cameraInfo); i++)
            {
            }
            if (i == count)
            {
                return CreateCamera(index);
            }
            return null;
        }

        /// <summary>
        /// Picks the first entry in the info list that no existing camera matches. For example, if
        /// the list is A, B, C and the cameras hold A and C, it picks index 1 (B). With no cameras
        /// yet it picks index 0, and when every entry is already used it returns null. A null list
        /// is replaced by a fresh one.
        /// </summary>
        public virtual GenICamera CreateNextCamera(CameraInfoList cameraInfoList)
        {
            if (cameraInfoList == null)
            {
                cameraInfoList = GetCameraListInfo(false);
            }
            int count = cameraInfoList.Count;
            int createdCount = cameras.Count;
            int index;
            if (createdCount != 0)
            {
                index = -1;
                // The loop stops at the first index not yet in cameras, because index turns
                // non-negative there.
                for (int i = 0; i < count && index < 0; i++)
                {
                    int j;
                    for (j = 0; j < createdCount && !cameras[j].CameraInformation.Equals(cameraInfoList[i]); j++)
                    {
                    }
                    if (j == createdCount)
                    {
                        index = i;
                    }
                }
                if (index < 0)
                {
                    return null;
                }
            }
            else
            {
                index = 0;
            }
            return CreateCamera(index);
        }

        /// <summary>
        /// Returns false unless both cameras are in the list. It swaps their entries in the
        /// settings list and the info list, then swaps their positions in cameras, so index-based
        /// settings follow the physical camera.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ExchangeCameras(GenICamera camera1, GenICamera camera2)
        {
            int idx1 = cameras.IndexOf(camera1);
            int idx2 = cameras.IndexOf(camera2);
            if (idx1 >= 0 && idx2 >= 0)
            {
                CameraInfo cameraInfo1 = camera1.CameraInformation;
                CameraInfo cameraInfo2 = camera2.CameraInformation;
                cameraSettingsList.Exchange(cameraInfo1, cameraInfo2);
                cameraInfoList.Exchange(cameraInfo1, cameraInfo2);
                cameras[idx1] = camera2;
                cameras[idx2] = camera1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rounds each camera's maximum down to a multiple of pixelMult and keeps the smallest
        /// width and height. It then applies that size to every camera and returns it. For example,
        /// WidthMax 659 and 640 with pixelMult 4 give 656 and 640, so the width is 640. A pixelMult
        /// of 0 throws DivideByZeroException, and with no cameras both sides stay int.MaxValue.
        /// </summary>
        public virtual Size AOI_Egalize(AOI_Positions position, int pixelMult)
        {
            int count = cameras.Count;
            int width = int.MaxValue;
            int height = int.MaxValue;
            for (int i = 0; i < count; i++)
            {
                int cameraWidth = cameras[i].WidthMax / pixelMult * pixelMult;
                if (cameraWidth < width)
                {
                    width = cameraWidth;
                }
                int cameraHeight = cameras[i].HeightMax / pixelMult * pixelMult;
                if (cameraHeight < height)
                {
                    height = cameraHeight;
                }
            }
            Size size = new Size(width, height);
            for (int j = 0; j < count; j++)
            {
                cameras[j].AOI_Set(size, position);
            }
            return size;
        }

        public virtual void AOI_Set(Size size, AOI_Positions position)
        {
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                cameras[i].AOI_Set(size, position);
            }
        }

        /// <summary>
        /// Lowers the exposure of any camera whose exposure exceeds what the given frame rate
        /// allows, and returns how many cameras were lowered.
        /// </summary>
        public virtual int CheckExposure(float frameRate)
        {
            int lowered = 0;
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                float maxExposure = cameras[i].ComputeMaxExposure(frameRate);
                if (cameras[i].Exposure > maxExposure)
                {
                    cameras[i].Exposure = maxExposure;
                    lowered++;
                }
            }
            return lowered;
        }

        /// <summary>
        /// Lets derived types raise FrameRateChanged, since an event can only be invoked inside its
        /// declaring class.
        /// </summary>
        protected void raise_FrameRateChanged(object sender, FrameRateEventArgs e)
        {
            this.FrameRateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// If the request exceeds FrameRateMax, one of two things happens. When
        /// allowNonProgrammableFrameRate is false, the rate is clamped to the max. When it is true,
        /// frame-rate control is switched off and the cameras' ResultingFrameRate is returned.
        /// Either way FrameRateChanged reports the new value. For example, with a max of 100 and a
        /// request of 120 without permission, the event carries 100, exposures are capped for 100,
        /// and 100 is returned.
        /// </summary>
        public virtual float CheckFrameRate(float frameRate, [MarshalAs(UnmanagedType.U1)] bool allowNonProgrammableFrameRate)
        {
            float frameRateMax = FrameRateMax;
            bool frameRateEnabled = true;
            if (frameRate > frameRateMax)
            {
                if (!allowNonProgrammableFrameRate)
                {
                    FrameRateEnable = true;
                    frameRate = frameRateMax;
                }
                else
                {
                    CheckExposure(frameRate);
                    frameRateEnabled = false;
                    FrameRateEnable = false;
                    frameRate = ResultingFrameRate;
                }
                FrameRateEventArgs frameRateEventArgs = new FrameRateEventArgs(frameRate);
                this.FrameRateChanged?.Invoke(this, frameRateEventArgs);
            }
            else
            {
                FrameRateEnable = true;
            }
            // Skipped only on the non-programmable path, which leaves frame-rate control off and
            // the stored FrameRate unchanged.
            if (frameRateEnabled)
            {
                FrameRateEnable = true;
                CheckExposure(frameRate);
                FrameRate = frameRate;
            }
            return frameRate;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool PrepareToGrab(AcquisitionMode acquisitionMode, int c_ImagesToGrab)
        {
            return PrepareToGrab(acquisitionMode, c_ImagesToGrab, BayerCompressors.none);
        }

        /// <summary>
        /// Returns an estimate in MiB. Without a compressor, each camera counts Width*Height bytes
        /// per requested image. With a compressor, the first camera's BuffersCount is used as the
        /// image count for every camera, and Bic0 or Bic1 add 0.7 byte per pixel per requested
        /// image. For example, two 640x480 cameras and 100 images without compression give
        /// 61,440,000 bytes.
        /// </summary>
        public virtual int EstimateMemoryRequirement(int nbImToCapture, BayerCompressors compressorType)
        {
            long bytes = 0L;
            long imagesCount;
            if (compressorType == BayerCompressors.none)
            {
                imagesCount = nbImToCapture;
            }
            else
            {
                imagesCount = cameras[0].BuffersCount;
            }
            for (int i = 0; i < cameras.Count; i++)
            {
                // The product is computed in long because imagesCount is long. Width*Height alone is int.
                bytes = cameras[i].Width * cameras[i].Height * imagesCount + bytes;
            }
            if (compressorType == BayerCompressors.Bic0 || compressorType == BayerCompressors.Bic1)
            {
                for (int j = 0; j < cameras.Count; j++)
                {
                    bytes = (long)((double)cameras[j].Width * cameras[j].Height * nbImToCapture * 0.7 + bytes);
                }
            }
            // Adds 5%, divides by 1,048,576 and adds 1, so the result always rounds up. The
            // 61,440,000-byte example becomes 64,512,000, then 61, then 62.
            return (int)(((long)(bytes * 1.05) >> 20) + 1);
        }

        /// <summary>
        /// The summed pixel count of one image from every camera, not a per-camera value.
        /// </summary>
        public int SizeOfOneImageByCam
        {
            get
            {
                int size = 0;
                for (int i = 0; i < cameras.Count; i++)
                {
                    size += cameras[i].Width * cameras[i].Height;
                }
                return size;
            }
        }

        public virtual void StopGrabImages()
        {
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                cameras[i].StopGrabImages();
            }
        }

        /// <summary>
        /// True only when every grab thread is exactly Aborted or Stopped, and true when there are
        /// no cameras.
        /// </summary>
        public bool ImagesGrabbed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int count = cameras.Count;
                for (int i = 0; i < count; i++)
                {
                    switch (GrabThreads[i].ThreadState)
                    {
                        case System.Threading.ThreadState.Aborted:
                        case System.Threading.ThreadState.Stopped:
                            continue;
                    }
                    return false;
                }
                return true;
            }
        }

        public virtual void RemoveUnusedBuffers(int fromIdx)
        {
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                cameras[i].RemoveUnusedBuffers(fromIdx);
            }
        }

        /// <summary>
        /// Asks each camera to cancel. With waitCancelled it polls every 100 ms until every camera
        /// reports WriteToFileCancelled, with no time limit.
        /// </summary>
        public virtual void CancelWriteToFiles([MarshalAs(UnmanagedType.U1)] bool waitCancelled)
        {
            for (int i = 0; i < cameras.Count; i++)
            {
                cameras[i].CancelWriteToFile();
            }
            int count = cameras.Count;
            // Starting at count lets the wait loop run at least once whenever there is a camera.
            int pending = count;
            if (!waitCancelled)
            {
                return;
            }
            while (pending > 0)
            {
                pending = count;
                for (int j = 0; j < count; j++)
                {
                    if (cameras[j].WriteToFileCancelled)
                    {
                        pending--;
                    }
                }
                if (pending > 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Same as CancelWriteToFiles, but for AVI writes and the WriteToAviFileCancelled flag.
        /// </summary>
        public virtual void CancelWriteToAviFiles([MarshalAs(UnmanagedType.U1)] bool waitCancelled)
        {
            for (int i = 0; i < cameras.Count; i++)
            {
                cameras[i].CancelWriteToAviFile();
            }
            int count = cameras.Count;
            int pending = count;
            if (!waitCancelled)
            {
                return;
            }
            while (pending > 0)
            {
                pending = count;
                for (int j = 0; j < count; j++)
                {
                    if (cameras[j].WriteToAviFileCancelled)
                    {
                        pending--;
                    }
                }
                if (pending > 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Does nothing when no settings list has been set.
        /// </summary>
        public void SaveNewSettings(BinaryWriter writer)
        {
            cameraSettingsList?.Save(writer);
        }

        public void SaveNewSettings(string fileName)
        {
            cameraSettingsList?.Save(fileName);
        }

        /// <summary>
        /// Does nothing if either argument is null or no entry matches the camera's
        /// CameraInformation.
        /// </summary>
        public void ApplySettings(GenICamera camera)
        {
            if (cameraSettingsList != null && camera != null)
            {
                int index = cameraSettingsList.FindMatch(camera.CameraInformation);
                if (index >= 0)
                {
                    camera.ApplySettings(cameraSettingsList[index]);
                }
            }
        }

        /// <summary>
        /// A null argument keeps the current list. Per-camera settings go first, then the list-wide
        /// values go through this class's setters, so the values those setters push override each
        /// camera's settings. rtCompressorType is stored without reaching the cameras.
        /// </summary>
        public void ApplySettings(CameraSettingsList cameraSettingsList)
        {
            if (cameraSettingsList != null)
            {
                this.cameraSettingsList = cameraSettingsList;
            }
            if (this.cameraSettingsList != null)
            {
                for (int i = 0; i < cameras.Count; i++)
                {
                    int index = this.cameraSettingsList.FindMatch(cameras[i].CameraInformation);
                    if (index >= 0)
                    {
                        cameras[i].ApplySettings(this.cameraSettingsList[index]);
                    }
                }
                UseExternTrigger4Live = this.cameraSettingsList.UseExternTrigger4Live;
                UseBaslerColorConverter = this.cameraSettingsList.UseBaslerColorConverter;
                FrameRate = this.cameraSettingsList.FrameRate;
                TriggerConfig(this.cameraSettingsList.ExternalTrigger, this.cameraSettingsList.EdgeMode, this.cameraSettingsList.MasterCameraIdx);
                rtCompressorType = this.cameraSettingsList.RTCompressorType;
            }
        }

        /// <summary>
        /// Fills the given list, or a new one when null, and returns that same instance. Matching
        /// entries are updated in place, cameras with no entry are appended, and the manager-wide
        /// fields are then copied in.
        /// </summary>
        public CameraSettingsList UpdateSettings(CameraSettingsList cameraSettingsList)
        {
            if (cameraSettingsList == null)
            {
                cameraSettingsList = new CameraSettingsList();
            }
            for (int i = 0; i < cameras.Count; i++)
            {
                int index = cameraSettingsList.FindMatch(cameras[i].CameraInformation);
                if (index >= 0)
                {
                    cameras[i].UpdateSettingsTo(cameraSettingsList[index]);
                }
                else
                {
                    cameraSettingsList.Add(cameras[i].GetCameraSettings());
                }
            }
            cameraSettingsList.FrameRate = frameRate;
            cameraSettingsList.ExternalTrigger = externalTrigger;
            cameraSettingsList.EdgeMode = edgeMode;
            cameraSettingsList.MasterCameraIdx = masterCameraIdx;
            cameraSettingsList.UseExternTrigger4Live = useExternTrigger4Live;
            cameraSettingsList.UseBaslerColorConverter = useBaCoCo;
            cameraSettingsList.RTCompressorType = rtCompressorType;
            return cameraSettingsList;
        }

        /// <summary>
        /// Lets derived types raise EndWriteFiles with their own arguments.
        /// </summary>
        protected void raise_EndWriteFiles(object sender, EndWriteFilesEventArgs e)
        {
            this.EndWriteFiles?.Invoke(sender, e);
        }

        protected void raise_EndWriteAviFiles(object sender, EndWriteFilesEventArgs e)
        {
            this.EndWriteAviFiles?.Invoke(sender, e);
        }

        /// <summary>
        /// Both branches run DisposeGC, so the flag does not change what is released.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeGC();
            }
            else
            {
                DisposeGC();
            }
        }

        /// <summary>
        /// SuppressFinalize follows the full dispose, so the finalizer does not run DisposeGC a
        /// second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
