// Stand-in for the native GenICam camera controller that BioGenICam's Native class calls. No camera
// can be had here: the cameras come from the file that BIOGENICAM_CAMERAS names, one a line, as
// "model;serial;widthMax;heightMax;frameRateMax" (model is a CameraModels name), and none is made
// up. The controller opens a camera once, keeps its area of interest, exposure (µs), frame rate and
// trigger settings, and delivers Mono8 frames of its current size (a plain pattern stamped with the
// frame number) at the resulting frame rate, or, when triggered, on each frame of the master camera.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace NativeInterop
{
    /// <summary>One camera as the controller lists it</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeDevice
    {
        public int Model;
        public int WidthMax, HeightMax;
        public float FrameRateMax;
        public fixed char SerialNumber[32];
    }

    /// <summary>Keeps a callback delegate alive while the controller holds it</summary>
    public class NativeCallbackHandle
    {
        public readonly Delegate Callback;

        public NativeCallbackHandle(Delegate callback) { Callback = callback; }
    }

    public static unsafe class Native
    {
        private class Camera
        {
            public NativeDevice Device;
            public string Serial;
            public bool Open;
            public int X, Y, Width, Height;
            public float Exposure = 1000f, FrameRate;
            public bool FrameRateEnable = true, Triggered, TriggerOut;
            public int Edge;
            public Stopwatch Clock;
            public long Frames;
            public SemaphoreSlim Triggers = new SemaphoreSlim(0);
        }

        private static readonly List<Camera> cameras = new List<Camera>();

        /// <summary>Reads the camera file; returns the number of cameras</summary>
        public static int CV_InitCameraController0()
        {
            lock (cameras)
            {
                cameras.Clear();
                string file = Environment.GetEnvironmentVariable("BIOGENICAM_CAMERAS");
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    return 0;
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] p = line.Split(';');
                    if (p.Length < 5)
                        continue;
                    Camera c = new Camera { Serial = p[1].Trim() };
                    c.Device.Model = (int)Enum.Parse(typeof(BioGenICam.CameraModels), p[0].Trim());
                    c.Device.WidthMax = c.Width = int.Parse(p[2]);
                    c.Device.HeightMax = c.Height = int.Parse(p[3]);
                    c.Device.FrameRateMax = c.FrameRate = float.Parse(p[4], CultureInfo.InvariantCulture);
                    for (int i = 0; i < c.Serial.Length && i < 31; i++)
                        c.Device.SerialNumber[i] = c.Serial[i];
                    cameras.Add(c);
                }
                return cameras.Count;
            }
        }

        /// <summary>Closes every camera; the controller object goes when disposeCtrlCppObject is set</summary>
        public static void CV_TerminateCameraController0(bool disposeCtrlCppObject)
        {
            lock (cameras)
            {
                foreach (Camera c in cameras)
                    c.Open = false;
                if (disposeCtrlCppObject)
                    cameras.Clear();
            }
        }

        public static int CV_GetDeviceCount() => cameras.Count;

        public static void CV_GetDevices(NativeDevice* devices, int count)
        {
            for (int i = 0; i < count && i < cameras.Count; i++)
                devices[i] = cameras[i].Device;
        }

        /// <summary>The camera's handle, or -1 when it is already open or not listed</summary>
        public static int CV_OpenCamera(int index)
        {
            lock (cameras)
            {
                if (index < 0 || index >= cameras.Count || cameras[index].Open)
                    return -1;
                cameras[index].Open = true;
                return index;
            }
        }

        public static void CV_CloseCamera(int handle) => cameras[handle].Open = false;

        public static void CV_SetAOI(int handle, int x, int y, int width, int height)
        {
            Camera c = cameras[handle];
            c.Width = Math.Min(width, c.Device.WidthMax);
            c.Height = Math.Min(height, c.Device.HeightMax);
            c.X = Math.Max(0, Math.Min(x, c.Device.WidthMax - c.Width));
            c.Y = Math.Max(0, Math.Min(y, c.Device.HeightMax - c.Height));
        }

        public static void CV_GetAOI(int handle, out int x, out int y, out int width, out int height)
        {
            Camera c = cameras[handle];
            x = c.X;
            y = c.Y;
            width = c.Width;
            height = c.Height;
        }

        public static void CV_SetExposure(int handle, float microseconds) => cameras[handle].Exposure = microseconds;

        public static float CV_GetExposure(int handle) => cameras[handle].Exposure;

        public static void CV_SetFrameRate(int handle, float frameRate) => cameras[handle].FrameRate = Math.Min(frameRate, cameras[handle].Device.FrameRateMax);

        public static void CV_SetFrameRateEnable(int handle, bool enable) => cameras[handle].FrameRateEnable = enable;

        /// <summary>The programmed rate when enabled, else as fast as the sensor and the exposure allow</summary>
        public static float CV_GetResultingFrameRate(int handle)
        {
            Camera c = cameras[handle];
            float fastest = Math.Min(c.Device.FrameRateMax, 1e6f / c.Exposure);
            return c.FrameRateEnable ? Math.Min(c.FrameRate, fastest) : fastest;
        }

        /// <summary>triggered: frames wait for a trigger edge; triggerOut: this camera's frames trigger the others</summary>
        public static void CV_SetTrigger(int handle, bool triggered, int edge, bool triggerOut)
        {
            Camera c = cameras[handle];
            c.Triggered = triggered;
            c.Edge = edge;
            c.TriggerOut = triggerOut;
        }

        public static void CV_StartGrab(int handle)
        {
            Camera c = cameras[handle];
            c.Frames = 0;
            while (c.Triggers.CurrentCount > 0)
                c.Triggers.Wait(0);
            c.Clock = Stopwatch.StartNew();
        }

        public static void CV_StopGrab(int handle) => cameras[handle].Clock = null;

        /// <summary>
        /// Waits for the next frame (its time at the resulting rate, or a trigger) and writes it
        /// into buffer; false when none came within timeOut ms
        /// </summary>
        public static bool CV_GrabFrame(int handle, IntPtr buffer, uint timeOut)
        {
            Camera c = cameras[handle];
            if (c.Clock == null)
                return false;
            if (c.Triggered)
            {
                if (!c.Triggers.Wait((int)timeOut))
                    return false;
            }
            else
            {
                double due = (c.Frames + 1) * 1000.0 / CV_GetResultingFrameRate(handle);
                double wait = due - c.Clock.Elapsed.TotalMilliseconds;
                if (wait > timeOut)
                {
                    Thread.Sleep((int)timeOut);
                    return false;
                }
                if (wait > 0)
                    Thread.Sleep((int)Math.Ceiling(wait));
            }
            long frame = ++c.Frames;
            byte* p = (byte*)buffer;
            for (int y = 0; y < c.Height; y++)
                for (int x = 0; x < c.Width; x++)
                    p[y * c.Width + x] = (byte)(x + y + frame);
            if (c.Width * c.Height >= 4)
                *(int*)p = (int)frame;
            if (c.TriggerOut)
                foreach (Camera other in cameras)
                    if (other != c && other.Triggered && other.Clock != null)
                        other.Triggers.Release();
            return true;
        }
    }
}
