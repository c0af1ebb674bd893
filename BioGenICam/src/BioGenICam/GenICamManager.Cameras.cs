using System;
using System.Runtime.InteropServices;
using System.Threading;
using NativeInterop;

namespace BioGenICam
{
    public partial class GenICamManager
    {
        /// <summary>
        /// Starts the camera controller and builds the list of its cameras.
        /// </summary>
        public GenICamManager()
        {
            Native.CV_InitCameraController0();
            Initialize();
        }

        /// <summary>
        /// Asks the controller for its cameras again: devices and cameraInfoList follow its order.
        /// </summary>
        public virtual unsafe void RefreshCameraList()
        {
            int count = Native.CV_GetDeviceCount();
            if (devices != null)
                Marshal.FreeHGlobal((IntPtr)devices);
            devices = (NativeDevice*)Marshal.AllocHGlobal(sizeof(NativeDevice) * Math.Max(count, 1));
            Native.CV_GetDevices(devices, count);
            cameraInfoList = new CameraInfoList();
            for (int i = 0; i < count; i++)
                cameraInfoList.Add(new CameraInfo((CameraModels)devices[i].Model, new string(devices[i].SerialNumber)));
        }

        public virtual CameraInfoList GetCameraListInfo([MarshalAs(UnmanagedType.U1)] bool refresh)
        {
            if (refresh || cameraInfoList == null)
                RefreshCameraList();
            return cameraInfoList;
        }

        /// <summary>
        /// Opens the listed camera at index; null for an index out of the list or a camera that is
        /// already open.
        /// </summary>
        public virtual unsafe GenICamera CreateCamera(int index)
        {
            if (index < 0 || index >= cameraInfoList.Count)
                return null;
            int handle = Native.CV_OpenCamera(index);
            if (handle < 0)
                return null;
            GenICamera camera = new GenICamera(handle, devices[index], cameraInfoList[index]);
            cameras.Add(camera);
            return camera;
        }

        /// <summary>
        /// Prepares every camera's buffers, then starts one grab thread per camera.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool PrepareToGrab(AcquisitionMode acquisitionMode, int c_ImagesToGrab, BayerCompressors compressorType)
        {
            rtCompressorType = compressorType;
            for (int i = 0; i < cameras.Count; i++)
            {
                if (!cameras[i].PrepareToGrab(acquisitionMode, c_ImagesToGrab, compressorType))
                    return false;
            }
            GrabThreads = new Thread[cameras.Count];
            for (int i = 0; i < cameras.Count; i++)
            {
                GrabThreads[i] = new Thread(cameras[i].GrabImages);
                GrabThreads[i].IsBackground = true;
                GrabThreads[i].Name = "Grab " + cameras[i].CameraInformation;
            }
            // Triggered cameras start waiting before the master camera sends its first trigger
            for (int i = 0; i < cameras.Count; i++)
            {
                if (i != masterCameraIdx)
                    GrabThreads[i].Start();
            }
            if (masterCameraIdx >= 0 && masterCameraIdx < cameras.Count)
                GrabThreads[masterCameraIdx].Start();
            return true;
        }

        /// <summary>
        /// Sets external triggering and its edge: with it, every camera but the master waits for
        /// a trigger, which the master camera's images give.
        /// </summary>
        public virtual void TriggerConfig([MarshalAs(UnmanagedType.U1)] bool externalTrigger, TriggerActivations edgeMode, int masterCameraIdx)
        {
            this.externalTrigger = externalTrigger;
            this.edgeMode = edgeMode;
            this.masterCameraIdx = masterCameraIdx;
            for (int i = 0; i < cameras.Count; i++)
                cameras[i].SetTrigger(externalTrigger && i != masterCameraIdx, edgeMode, externalTrigger && i == masterCameraIdx);
        }
    }
}
