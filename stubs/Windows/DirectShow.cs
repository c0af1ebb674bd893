// Stand-in for DirectShow's filter graph, its still-image source filter, the VMR7, VMR9 and EVR
// video renderers, the running object table and the video capture device enumerator. A renderer
// and a media framework are not rebuilt here: the graph holds its filters and lists them when
// saved, a source shows one still image (any format System.Drawing reads) as a one-frame video,
// and a renderer keeps what it is told and shows the frame of its first stream (VMR7 and VMR9 offer
// one deinterlace mode for an interlaced video). The capture devices come from the file that
// DRALETIX_VIDEO_DEVICES names, one a line: "name" or "name;DV".
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace DraleTix
{
    /// <summary>
    /// A reference-counted object reached through interface pointers: each pointer is the same
    /// block, holding this object's handle.
    /// </summary>
    public abstract unsafe class ComObject
    {
        public const int S_OK = 0, S_FALSE = 1;
        public const int E_FAIL = unchecked((int)0x80004005), E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_INVALIDARG = unchecked((int)0x80070057), VFW_E_NOT_FOUND = unchecked((int)0x80040216);

        private readonly Type[] interfaces;
        private readonly GCHandle handle;
        private readonly IntPtr block;
        private int refCount;

        protected ComObject(params Type[] interfaces)
        {
            this.interfaces = interfaces;
            handle = GCHandle.Alloc(this);
            block = Marshal.AllocHGlobal(IntPtr.Size);
            *(IntPtr*)block = GCHandle.ToIntPtr(handle);
        }

        public static ComObject Of(IntPtr target) => (ComObject)GCHandle.FromIntPtr(target).Target;

        public static ComObject Of(void* pointer) => Of(*(IntPtr*)pointer);

        /// <summary>A new reference to this object as interface T</summary>
        public T* As<T>() where T : unmanaged
        {
            refCount++;
            return (T*)block;
        }

        public int QueryInterface<T>(T** ppv) where T : unmanaged
        {
            *ppv = Array.IndexOf(interfaces, typeof(T)) >= 0 ? As<T>() : null;
            return *ppv != null ? S_OK : E_NOINTERFACE;
        }

        public uint AddRef() => (uint)++refCount;

        public uint Release()
        {
            if (--refCount == 0)
            {
                FinalRelease();
                Marshal.FreeHGlobal(block);
                handle.Free();
            }
            return (uint)refCount;
        }

        protected virtual void FinalRelease() { }
    }

    public unsafe class FilterGraph : ComObject
    {
        private readonly List<KeyValuePair<string, Filter>> filters = new List<KeyValuePair<string, Filter>>();
        private GUID timeFormat = GUID.From(Uuids.TIME_FORMAT_MEDIA_TIME);
        public IntPtr NotifyWindow;
        public int NotifyMessage;

        public FilterGraph() : base(typeof(IUnknown), typeof(IGraphBuilder), typeof(IMediaControl), typeof(IMediaSeeking),
            typeof(IMediaEventEx), typeof(IVideoFrameStep), typeof(IPersistStream)) { }

        public int AddFilter(IBaseFilter* pFilter, string name)
        {
            Filter filter = (Filter)Of(pFilter);
            filter.AddRef();
            filters.Add(new KeyValuePair<string, Filter>(name, filter));
            return S_OK;
        }

        public int AddSourceFilter(string fileName, string filterName, IBaseFilter** ppFilter)
        {
            *ppFilter = null;
            Bitmap frame;
            try { frame = new Bitmap(fileName); }
            catch (Exception) { return VFW_E_NOT_FOUND; }
            IBaseFilter* source = new SourceFilter(frame).As<IBaseFilter>();
            AddFilter(source, filterName);
            *ppFilter = source;
            return S_OK;
        }

        /// <summary>Connects the output pin to the first free input pin of a filter in the graph</summary>
        public int Render(IPin* ppinOut)
        {
            // DirectShow's Render adds the decoders and the renderer it needs and negotiates a
            // media type. This stub adds no filter and checks no media type: it links only to a
            // filter already in the graph and returns VFW_E_NOT_FOUND when none has a free input
            // pin.
            Pin output = (Pin)Of(ppinOut);
            foreach (KeyValuePair<string, Filter> entry in filters)
                foreach (Pin input in entry.Value.Pins)
                    if (input.Direction == PinDirection.PINDIR_INPUT && input.Connected == null)
                    {
                        input.Connected = output;
                        output.Connected = input;
                        return S_OK;
                    }
            return VFW_E_NOT_FOUND;
        }

        public int GetTimeFormat(GUID* pFormat)
        {
            *pFormat = timeFormat;
            return S_OK;
        }

        public int SetTimeFormat(GUID* pFormat)
        {
            // This stub stores any GUID, whereas DirectShow's IMediaSeeking refuses a time format
            // the graph does not support.
            timeFormat = *pFormat;
            return S_OK;
        }

        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            NotifyWindow = hwnd;
            NotifyMessage = lMsg;
            return S_OK;
        }

        /// <summary>Writes one line per filter: its name, then its kind</summary>
        public int Save(Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            foreach (KeyValuePair<string, Filter> entry in filters)
                writer.WriteLine(entry.Key + "\t" + entry.Value.GetType().Name);
            writer.Flush();
            return S_OK;
        }

        protected override void FinalRelease()
        {
            foreach (KeyValuePair<string, Filter> entry in filters)
                entry.Value.Release();
            filters.Clear();
        }
    }

    public unsafe abstract class Filter : ComObject
    {
        public readonly List<Pin> Pins = new List<Pin>();

        protected Filter(params Type[] interfaces) : base(interfaces) { }

        public int EnumPins(IEnumPins** ppEnum)
        {
            *ppEnum = new PinEnumerator(Pins).As<IEnumPins>();
            return S_OK;
        }
    }

    public unsafe class Pin : ComObject
    {
        public readonly Filter Owner;
        public readonly PinDirection Direction;
        public Pin Connected;

        public Pin(Filter owner, PinDirection direction) : base(typeof(IPin))
        {
            Owner = owner;
            Direction = direction;
            AddRef();
        }

        public int QueryDirection(PinDirection* pPinDir)
        {
            *pPinDir = Direction;
            return S_OK;
        }
    }

    public unsafe class PinEnumerator : ComObject
    {
        private readonly List<Pin> pins;
        private int next;

        public PinEnumerator(List<Pin> pins) : base(typeof(IEnumPins)) { this.pins = pins; }

        public int Next(uint cPins, IPin** ppPins, uint* pcFetched)
        {
            uint fetched = 0;
            while (fetched < cPins && next < pins.Count)
                ppPins[fetched++] = pins[next++].As<IPin>();
            if (pcFetched != null)
                *pcFetched = fetched;
            return fetched == cPins ? S_OK : S_FALSE;
        }
    }

    /// <summary>A still image as a one-frame video, on one output pin</summary>
    public class SourceFilter : Filter
    {
        public readonly Bitmap Frame;

        public SourceFilter(Bitmap frame) : base(typeof(IBaseFilter))
        {
            Frame = frame;
            Pins.Add(new Pin(this, PinDirection.PINDIR_OUTPUT));
        }
    }

    public enum RendererKind { VMR7, VMR9, EVR }

    /// <summary>
    /// The VMR7, VMR9 and EVR renderers: one input pin per stream; they keep the mixing settings
    /// they are given and show the frame connected to their first stream.
    /// </summary>
    public unsafe class VideoRenderer : Filter
    {
        public const int MaxStreams = 16;
        public readonly float[] Alpha = new float[MaxStreams];
        public readonly uint[] ZOrder = new uint[MaxStreams];
        public readonly MFVideoNormalizedRect[] OutputRect = new MFVideoNormalizedRect[MaxStreams];
        public readonly GUID[] DeinterlaceMode = new GUID[MaxStreams];
        public uint MixingPrefs, RenderingMode;
        public IntPtr ClippingWindow;
        public Rectangle SourceRect, DestinationRect;
        public Bitmap AlphaBitmap;
        public float AlphaBitmapAlpha;

        public VideoRenderer(RendererKind kind) : base(Interfaces(kind))
        {
            SetNumberOfStreams(1);
        }

        private static Type[] Interfaces(RendererKind kind)
        {
            switch (kind)
            {
                case RendererKind.VMR7: return new[] { typeof(IBaseFilter), typeof(IQualProp), typeof(IVMRFilterConfig), typeof(IVMRMixerControl), typeof(IVMRWindowlessControl), typeof(IVMRMixerBitmap), typeof(IVMRDeinterlaceControl) };
                case RendererKind.VMR9: return new[] { typeof(IBaseFilter), typeof(IQualProp), typeof(IVMRFilterConfig9), typeof(IVMRMixerControl9), typeof(IVMRWindowlessControl9), typeof(IVMRMixerBitmap9), typeof(IVMRDeinterlaceControl9) };
                default: return new[] { typeof(IBaseFilter), typeof(IMFGetService), typeof(IEVRFilterConfig), typeof(IMFVideoMixerControl), typeof(IMFVideoDisplayControl), typeof(IMFVideoMixerBitmap) };
            }
        }

        public static VideoRenderer FromFilter(IBaseFilter* filter) => (VideoRenderer)Of(filter);

        /// <summary>The frame of the first stream, or null</summary>
        public Bitmap Frame => Pins.Count > 0 && Pins[0].Connected != null ? ((SourceFilter)Pins[0].Connected.Owner).Frame : null;

        public int SetNumberOfStreams(uint count)
        {
            if (count < 1 || count > MaxStreams || Pins.Exists(p => p.Connected != null))
                return E_FAIL;
            Pins.Clear();
            for (int i = 0; i < count; i++)
            {
                Pins.Add(new Pin(this, PinDirection.PINDIR_INPUT));
                Alpha[i] = 1f;
                ZOrder[i] = (uint)i;
                OutputRect[i] = new MFVideoNormalizedRect { right = 1f, bottom = 1f };
            }
            return S_OK;
        }

        public int SetRenderingMode(uint mode)
        {
            // Any mode is kept at any time here, whereas the VMR refuses a rendering-mode change
            // once its pins are connected.
            RenderingMode = mode;
            return S_OK;
        }

        private bool IsStream(uint id) => id < Pins.Count;

        public int SetAlpha(uint id, float alpha)
        {
            if (!IsStream(id) || alpha < 0f || alpha > 1f) return E_INVALIDARG;
            Alpha[id] = alpha;
            return S_OK;
        }

        public int SetZOrder(uint id, uint z)
        {
            if (!IsStream(id)) return E_INVALIDARG;
            ZOrder[id] = z;
            return S_OK;
        }

        public int GetZOrder(uint id, uint* z)
        {
            if (!IsStream(id)) return E_INVALIDARG;
            *z = ZOrder[id];
            return S_OK;
        }

        public int SetOutputRect(uint id, MFVideoNormalizedRect* rect)
        {
            if (!IsStream(id)) return E_INVALIDARG;
            OutputRect[id] = *rect;
            return S_OK;
        }

        public int GetOutputRect(uint id, MFVideoNormalizedRect* rect)
        {
            if (!IsStream(id)) return E_INVALIDARG;
            *rect = OutputRect[id];
            return S_OK;
        }

        public int SetMixingPrefs(uint prefs)
        {
            MixingPrefs = prefs;
            return S_OK;
        }

        public int GetMixingPrefs(uint* prefs)
        {
            *prefs = MixingPrefs;
            return S_OK;
        }

        /// <summary>The one deinterlace mode of the VMR7 and VMR9 stand-ins</summary>
        public static readonly Guid BobDeinterlaceMode = new Guid("5b1c3e70-2f6d-4a8e-9c41-7d2e0f6a1b93");

        /// <summary>One mode for an interlaced video, none for a progressive one; modes, when given, holds *count GUIDs</summary>
        public int GetNumberOfDeinterlaceModes(bool interlaced, uint* count, GUID* modes)
        {
            if (modes != null && interlaced && *count > 0)
                *modes = GUID.From(BobDeinterlaceMode);
            *count = interlaced ? 1u : 0u;
            return S_OK;
        }

        /// <summary>Stream 0xFFFFFFFF sets the mode of every stream</summary>
        public int SetDeinterlaceMode(uint id, GUID* mode)
        {
            if (id != 0xFFFFFFFF && !IsStream(id)) return E_INVALIDARG;
            for (int i = 0; i < Pins.Count; i++)
                if (id == 0xFFFFFFFF || id == i) DeinterlaceMode[i] = *mode;
            return S_OK;
        }

        public int SetVideoClippingWindow(IntPtr hwnd)
        {
            ClippingWindow = hwnd;
            return S_OK;
        }

        public int SetVideoPosition(RECT* source, RECT* destination)
        {
            if (source != null) SourceRect = Rectangle.FromLTRB(source->left, source->top, source->right, source->bottom);
            if (destination != null) DestinationRect = Rectangle.FromLTRB(destination->left, destination->top, destination->right, destination->bottom);
            return S_OK;
        }

        public int SetVideoPosition(MFVideoNormalizedRect* source, RECT* destination)
        {
            Size size = Frame != null ? Frame.Size : Size.Empty;
            if (source != null) SourceRect = Rectangle.FromLTRB((int)(source->left * size.Width), (int)(source->top * size.Height), (int)(source->right * size.Width), (int)(source->bottom * size.Height));
            return SetVideoPosition((RECT*)null, destination);
        }

        public int GetNativeVideoSize(int* width, int* height, int* arWidth, int* arHeight)
        {
            Bitmap frame = Frame;
            if (frame == null) return E_FAIL;
            *width = frame.Width;
            *height = frame.Height;
            if (arWidth != null) *arWidth = frame.Width;
            if (arHeight != null) *arHeight = frame.Height;
            return S_OK;
        }

        /// <summary>A BITMAPINFOHEADER followed by bottom-up 32-bit rows, freed with CoTaskMemFree</summary>
        public int GetCurrentImage(byte** dib)
        {
            Bitmap frame = Frame;
            if (frame == null) return E_FAIL;
            int w = frame.Width, h = frame.Height;
            byte* p = (byte*)Marshal.AllocCoTaskMem(40 + w * h * 4);
            BITMAPINFOHEADER* header = (BITMAPINFOHEADER*)p;
            *header = new BITMAPINFOHEADER { biSize = 40, biWidth = w, biHeight = h, biPlanes = 1, biBitCount = 32, biSizeImage = w * h * 4 };
            BitmapData data = frame.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            for (int y = 0; y < h; y++)
                Buffer.MemoryCopy((byte*)data.Scan0 + (h - 1 - y) * data.Stride, p + 40 + y * w * 4, w * 4, w * 4);
            frame.UnlockBits(data);
            *dib = p;
            return S_OK;
        }

        /// <summary>Paints the frame into the DC, on the destination rectangle or the whole window</summary>
        public int RepaintVideo(IntPtr hwnd, IntPtr hdc)
        {
            Bitmap frame = Frame;
            if (frame == null) return E_FAIL;
            IntPtr window = hwnd != IntPtr.Zero ? hwnd : ClippingWindow;
            IntPtr dc = hdc != IntPtr.Zero ? hdc : NativeModule.GetDC(window);
            Rectangle destination = DestinationRect;
            if (destination.IsEmpty)
                destination = System.Windows.Forms.Control.FromHandle(window).ClientRectangle;
            NativeModule.GraphicsOf(dc).DrawImage(frame, destination);
            NativeModule.GraphicsOf(dc).Flush();
            if (hdc == IntPtr.Zero) NativeModule.ReleaseDC(window, dc);
            return S_OK;
        }

        /// <summary>Copies the bitmap selected into the given DC, with its alpha; no DC drops the overlay</summary>
        public int SetAlphaBitmap(IntPtr hdc, float alpha)
        {
            if (hdc == IntPtr.Zero)
            {
                AlphaBitmap = null;
                return S_OK;
            }
            // Only the DC's bitmap and the alpha are kept. The VMR's alpha-bitmap settings also
            // carry source and destination rectangles and a colour key, which this stub has no
            // place for.
            Bitmap selected = NativeModule.BitmapOf(hdc);
            if (selected == null) return E_INVALIDARG;
            AlphaBitmap = (Bitmap)selected.Clone();
            AlphaBitmapAlpha = alpha;
            return S_OK;
        }
    }

    public unsafe class RunningObjectTable : ComObject
    {
        public static readonly RunningObjectTable Instance = new RunningObjectTable();
        private readonly Dictionary<uint, string> entries = new Dictionary<uint, string>();
        private uint lastCookie;

        private RunningObjectTable() : base(typeof(IRunningObjectTable)) { AddRef(); }

        public bool IsRunning(string name) => entries.ContainsValue(name);

        public int Register(IUnknown* obj, string name, uint* cookie)
        {
            // The obj argument is ignored and only the name is kept, so this table can tell
            // whether a name is registered but holds no object. The system running object table
            // instead maps each registration to the object given.
            entries[*cookie = ++lastCookie] = name;
            return S_OK;
        }

        public int Revoke(uint cookie) => entries.Remove(cookie) ? S_OK : E_INVALIDARG;
    }

    public unsafe class DeviceEnumerator : ComObject
    {
        public DeviceEnumerator() : base(typeof(ICreateDevEnum)) { }

        /// <summary>S_FALSE, and no enumerator, when the category has no device</summary>
        public int CreateClassEnumerator(GUID* category, IEnumMoniker** ppEnum)
        {
            *ppEnum = null;
            string file = Environment.GetEnvironmentVariable("DRALETIX_VIDEO_DEVICES");
            GUID video = GUID.From(Uuids.CLSID_VideoInputDeviceCategory);
            // Only the video input category is listed here, and any other category gives S_FALSE.
            // The system enumerator lists the devices of whatever category is asked for.
            if (string.IsNullOrEmpty(file) || !File.Exists(file) || !DSGraph.GUID_Equals(category, &video))
                return S_FALSE;
            List<DeviceMoniker> devices = new List<DeviceMoniker>();
            foreach (string line in File.ReadAllLines(file))
                if (line.Trim().Length > 0)
                {
                    string[] parts = line.Split(';');
                    devices.Add(new DeviceMoniker(parts[0].Trim(), parts.Length > 1 && parts[1].Trim() == "DV"));
                }
            if (devices.Count == 0)
                return S_FALSE;
            *ppEnum = new MonikerEnumerator(devices).As<IEnumMoniker>();
            return S_OK;
        }
    }

    public unsafe class MonikerEnumerator : ComObject
    {
        private readonly List<DeviceMoniker> devices;
        private int next;

        public MonikerEnumerator(List<DeviceMoniker> devices) : base(typeof(IEnumMoniker)) { this.devices = devices; }

        public int Next(uint celt, IMoniker** rgelt, uint* fetched)
        {
            uint n = 0;
            while (n < celt && next < devices.Count)
                rgelt[n++] = devices[next++].As<IMoniker>();
            if (fetched != null)
                *fetched = n;
            return n == celt ? S_OK : S_FALSE;
        }
    }

    /// <summary>A capture device's moniker, and its property bag: FriendlyName, and DV ("1" or "0")</summary>
    public class DeviceMoniker : ComObject
    {
        private readonly string name;
        private readonly bool dv;

        public DeviceMoniker(string name, bool dv) : base(typeof(IMoniker), typeof(IPropertyBag))
        {
            this.name = name;
            this.dv = dv;
        }

        public int Read(string property, out string value)
        {
            value = property == "FriendlyName" ? name : property == "DV" ? (dv ? "1" : "0") : null;
            return value != null ? S_OK : E_INVALIDARG;
        }
    }
}
