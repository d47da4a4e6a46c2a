// Stand-in for the Sentech StApiDotNET SDK that 009's GigeCamSentech calls, with simulated GigE
// cameras in place of the hardware. Only the members 009 calls.
//
// The cameras come from the environment variable SENTECH_SIMULATED_CAMERAS: entries separated by
// ';', each "address,width,height,pixelformat" with pixelformat Mono8, BGR8 or BayerRG8, e.g.
// "127.0.0.11,64,48,Mono8;127.0.0.12,40,30,BayerRG8". GevDeviceIPAddress reads back the address.
//
// After AcquisitionStart on a device whose data stream has started, the camera makes a frame every
// SENTECH_SIMULATED_FRAME_MS milliseconds (default 20) on its own thread, with frame ids 1, 2, ...,
// and calls the stream's callbacks with a new-buffer event. Each frame's pixels follow from its
// frame id f and position (x, y):
//   Mono8:    (3f + x + 2y) % 256
//   BGR8:     channel c (0 = B, 1 = G, 2 = R) = (3f + x + 2y + 60c) % 256
//   BayerRG8: the BGR8 scene taken per 2x2 cell, (3f + 2(x/2) + 4(y/2) + 60c) % 256, sampled in
//             the RG pattern (R at even row and column, B at odd row and column, G elsewhere).
// The pixel-format converter turns BayerRG8 into BGR8 (each 2x2 cell gives its R, G and B to all
// four pixels, so the cell's scene comes back exactly), copies BGR8 and Mono8, swaps RGB8 to BGR8
// and turns BGR8 into Mono8 (BT.601 luma).
//
// SENTECH_SIMULATED_LOST_FRAME=n loses each camera after its frame n: the device then reports
// IsDeviceLost, makes no more frames and, once EventNotification is On and the event thread is
// started, calls the callbacks registered on its EventDeviceLost node on that thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Sentech.GenApiDotNET;

namespace Sentech.StApiDotNET
{
    public enum eStPixelFormatNamingConvention
    {
        Mono8 = 0x01080001,
        Mono10 = 0x01100003,
        Mono10Packed = 0x010C0004,
        Mono12 = 0x01100005,
        Mono12Packed = 0x010C0006,
        BayerRG8 = 0x01080009,
        BayerGB10 = 0x0110000E,
        BayerGB10Packed = 0x010C0028,
        BayerGB12 = 0x01100012,
        BayerGB12Packed = 0x010C002C,
        RGB8 = 0x02180014,
        BGR8 = 0x02180015,
        BGR16 = 0x02300033,
    }

    public enum eStCallbackType
    {
        TL_DataStreamNewBuffer,
        TL_DeviceLost,
    }

    public delegate void CallbackEventHandler(IStCallbackParamBase paramBase, object[] param);

    public interface IStCallbackParamBase
    {
        eStCallbackType CallbackType { get; }
    }

    public interface IStCallbackParamGenTLEventNewBuffer : IStCallbackParamBase
    {
        CStDataStream GetIStDataStream();
    }

    public interface IStDevice
    {
        bool IsDeviceLost { get; }
    }

    public interface IStImage
    {
        eStPixelFormatNamingConvention ImagePixelFormat { get; }
        uint ImageWidth { get; }
        uint ImageHeight { get; }
        byte[] GetByteArray();
    }

    public interface IStPixelFormatInfo
    {
        bool IsColor { get; }
    }

    public interface IStPort
    {
        INodeMap GetINodeMap();
    }

    public interface IStDeviceInfo
    {
        string DisplayName { get; }
    }

    public interface IStStreamBufferInfo
    {
        bool IsImagePresent { get; }
        ulong FrameID { get; }
    }

    /// <summary>A port of a device or stream: gives its node map.</summary>
    internal sealed class Port : IStPort
    {
        private readonly INodeMap nodeMap;
        public Port(INodeMap nodeMap) { this.nodeMap = nodeMap; }
        public INodeMap GetINodeMap() => nodeMap;
    }

    public sealed class CStApiAutoInit : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>The transport layer: hands out the simulated cameras.</summary>
    public sealed class CStSystem : IDisposable
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<string> Taken = new HashSet<string>();

        /// <summary>Opens the first configured camera that no device holds; throws when none is left.</summary>
        public CStDevice CreateFirstStDevice()
        {
            lock (Gate)
            {
                var camera = SimulatedCamera.Configured().FirstOrDefault(c => !Taken.Contains(c.Address))
                    ?? throw new InvalidOperationException("No camera is available");
                Taken.Add(camera.Address);
                return new CStDevice(camera);
            }
        }

        internal static void Release(string address)
        {
            lock (Gate) Taken.Remove(address);
        }

        public void Dispose() { }
    }

    /// <summary>Holds devices; disposing the array disposes them, which makes them available again.</summary>
    public sealed class CStDeviceArray : IDisposable
    {
        private readonly List<CStDevice> devices = new List<CStDevice>();

        public void Register(CStDevice device) => devices.Add(device);

        public uint GetSize() => (uint)devices.Count;

        public void Dispose()
        {
            foreach (var device in devices) device.Dispose();
            devices.Clear();
        }
    }

    internal sealed class SimulatedCamera
    {
        public string Address { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public eStPixelFormatNamingConvention PixelFormat { get; private set; }

        public static IEnumerable<SimulatedCamera> Configured()
        {
            var setting = Environment.GetEnvironmentVariable("SENTECH_SIMULATED_CAMERAS") ?? "";
            foreach (var entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(',');
                yield return new SimulatedCamera
                {
                    Address = parts[0].Trim(),
                    Width = int.Parse(parts[1]),
                    Height = int.Parse(parts[2]),
                    PixelFormat = (eStPixelFormatNamingConvention)Enum.Parse(typeof(eStPixelFormatNamingConvention), parts[3].Trim()),
                };
            }
        }

        public static int FrameIntervalMs =>
            int.TryParse(Environment.GetEnvironmentVariable("SENTECH_SIMULATED_FRAME_MS"), out var ms) && ms > 0 ? ms : 20;

        /// <summary>The frame after which the camera is lost; 0 when it is never lost.</summary>
        public static long LostFrame =>
            long.TryParse(Environment.GetEnvironmentVariable("SENTECH_SIMULATED_LOST_FRAME"), out var frame) && frame > 0 ? frame : 0;

        /// <summary>The pixels of frame frameId, in this camera's pixel format (see the file header).</summary>
        public byte[] MakeFrame(long frameId)
        {
            switch (PixelFormat)
            {
                case eStPixelFormatNamingConvention.Mono8:
                    return Pixels(1, (x, y, c) => 3 * frameId + x + 2 * y);
                case eStPixelFormatNamingConvention.BGR8:
                    return Pixels(3, (x, y, c) => 3 * frameId + x + 2 * y + 60 * c);
                case eStPixelFormatNamingConvention.BayerRG8:
                    return Pixels(1, (x, y, c) =>
                    {
                        var channel = y % 2 == 0 ? (x % 2 == 0 ? 2 : 1) : (x % 2 == 0 ? 1 : 0);
                        return 3 * frameId + 2 * (x / 2) + 4 * (y / 2) + 60 * channel;
                    });
                default:
                    throw new NotSupportedException("No simulation for " + PixelFormat);
            }
        }

        private byte[] Pixels(int channels, Func<int, int, int, long> value)
        {
            var bytes = new byte[Width * Height * channels];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    for (int c = 0; c < channels; c++)
                        bytes[(y * Width + x) * channels + c] = (byte)(value(x, y, c) % 256);
            return bytes;
        }
    }

    public sealed class CStDevice : IStDevice, IStDeviceInfo, IDisposable
    {
        private readonly SimulatedCamera camera;
        private readonly NodeMap localNodeMap;
        private readonly NodeMap remoteNodeMap;
        private CStDataStream dataStream;
        private Thread acquisition;
        private volatile bool acquiring;
        private bool disposed;
        private readonly object eventGate = new object();
        private Thread events;
        private bool eventsRunning;
        private bool lost;

        internal CStDevice(SimulatedCamera camera)
        {
            this.camera = camera;
            var address = (long)BitConverter.ToUInt32(IPAddress.Parse(camera.Address).GetAddressBytes().Reverse().ToArray(), 0);
            var onOff = new Dictionary<string, long> { { "Off", 0 }, { "On", 1 } };
            localNodeMap = new NodeMap(
                new IntegerNode("GevDeviceIPAddress", address, false, value => new IPAddress(BitConverter.GetBytes((uint)value).Reverse().ToArray()).ToString()),
                new Node("EventDeviceLost"),
                new EnumNode("EventSelector", new Dictionary<string, long> { { "DeviceLost", 0 } }, "DeviceLost"),
                new EnumNode("EventNotification", onOff, "Off"));
            var formats = Enum.GetValues(typeof(eStPixelFormatNamingConvention)).Cast<eStPixelFormatNamingConvention>().ToDictionary(f => f.ToString(), f => (long)f);
            remoteNodeMap = new NodeMap(
                new IntegerNode("Width", camera.Width, false),
                new IntegerNode("Height", camera.Height, false),
                new EnumNode("PixelFormat", formats, camera.PixelFormat.ToString(), false),
                new CommandNode("TriggerSoftware", Deliver));
        }

        public string DisplayName => "Simulated GigE camera " + camera.Address;

        public bool IsDeviceLost { get { lock (eventGate) return lost; } }

        public IStDeviceInfo GetIStDeviceInfo() => this;

        public IStPort GetLocalIStPort() => new Port(localNodeMap);

        public IStPort GetRemoteIStPort() => new Port(remoteNodeMap);

        public CStDataStream CreateStDataStream(uint index) => dataStream = new CStDataStream();

        /// <summary>Starts the thread that waits for the device to be lost and then reports it.</summary>
        public void StartEventAcquisitionThread()
        {
            lock (eventGate)
            {
                if (eventsRunning) return;
                eventsRunning = true;
            }
            events = new Thread(() =>
            {
                lock (eventGate)
                {
                    while (eventsRunning && !lost) Monitor.Wait(eventGate);
                    if (!eventsRunning || localNodeMap.GetNode<IEnum>("EventNotification").StringValue != "On") return;
                }
                localNodeMap.GetNode<Node>("EventDeviceLost").Fire();
            }) { IsBackground = true, Name = "Simulated camera events " + camera.Address };
            events.Start();
        }

        public void StopEventAcquisitionThread()
        {
            lock (eventGate)
            {
                eventsRunning = false;
                Monitor.PulseAll(eventGate);
            }
            if (events != null && events != Thread.CurrentThread)
                events.Join();
            events = null;
        }

        /// <summary>Makes one frame, unless the device is lost; loses it after frame LostFrame.</summary>
        private void Deliver()
        {
            if (IsDeviceLost || dataStream == null) return;
            var id = dataStream.Deliver(camera);
            if (id == 0) return;
            lock (eventGate)
            {
                lost = id == SimulatedCamera.LostFrame;
                Monitor.PulseAll(eventGate);
            }
        }

        /// <summary>Starts making frames on the camera's own thread.</summary>
        public void AcquisitionStart()
        {
            if (acquiring) return;
            acquiring = true;
            acquisition = new Thread(() =>
            {
                while (acquiring)
                {
                    Deliver();
                    Thread.Sleep(SimulatedCamera.FrameIntervalMs);
                }
            }) { IsBackground = true, Name = "Simulated camera " + camera.Address };
            acquisition.Start();
        }

        public void AcquisitionStop()
        {
            acquiring = false;
            if (acquisition != null && acquisition != Thread.CurrentThread)
                acquisition.Join();
            acquisition = null;
        }

        public void Dispose()
        {
            if (disposed) return;
            AcquisitionStop();
            StopEventAcquisitionThread();
            CStSystem.Release(camera.Address);
            disposed = true;
        }
    }

    public sealed class CStDataStream : IDisposable, IStCallbackParamGenTLEventNewBuffer
    {
        private readonly ConcurrentQueue<CStStreamBuffer> buffers = new ConcurrentQueue<CStStreamBuffer>();
        private readonly Dictionary<IntPtr, CallbackEventHandler> callbacks = new Dictionary<IntPtr, CallbackEventHandler>();
        private readonly NodeMap nodeMap = new NodeMap();
        private int nextCallbackId;
        private long frameId;
        private long remaining = -1;
        private volatile bool started;

        public eStCallbackType CallbackType => eStCallbackType.TL_DataStreamNewBuffer;

        public CStDataStream GetIStDataStream() => this;

        public IStPort GetIStPort() => new Port(nodeMap);

        public IntPtr RegisterCallbackMethod(CallbackEventHandler callback)
        {
            lock (callbacks)
            {
                var id = new IntPtr(++nextCallbackId);
                callbacks.Add(id, callback);
                return id;
            }
        }

        public void DeregisterCallbackMethod(IntPtr id)
        {
            lock (callbacks) callbacks.Remove(id);
        }

        public void StartAcquisition() => StartAcquisition(ulong.MaxValue);

        /// <summary>Accepts count frames from the camera, then stops.</summary>
        public void StartAcquisition(ulong count)
        {
            remaining = count == ulong.MaxValue ? -1 : (long)count;
            started = true;
        }

        public void StopAcquisition()
        {
            started = false;
            while (buffers.TryDequeue(out _)) { }
        }

        /// <summary>Takes the oldest delivered buffer; throws when none is waiting.</summary>
        public CStStreamBuffer RetrieveBuffer(uint timeoutMs) =>
            buffers.TryDequeue(out var buffer) ? buffer : throw new TimeoutException("No buffer");

        /// <summary>Delivers a frame when the stream accepts one; returns its id, or 0 when it did not.</summary>
        internal long Deliver(SimulatedCamera camera)
        {
            if (!started || remaining == 0) return 0;
            if (remaining > 0) remaining--;
            var id = Interlocked.Increment(ref frameId);
            buffers.Enqueue(new CStStreamBuffer((ulong)id, new StImage(camera.PixelFormat, camera.Width, camera.Height, camera.MakeFrame(id))));
            CallbackEventHandler[] handlers;
            lock (callbacks) handlers = callbacks.Values.ToArray();
            foreach (var handler in handlers)
                handler(this, null);
            return id;
        }

        public void Dispose() => StopAcquisition();
    }

    public sealed class CStStreamBuffer : IDisposable, IStStreamBufferInfo
    {
        private readonly IStImage image;

        internal CStStreamBuffer(ulong frameId, IStImage image)
        {
            FrameID = frameId;
            this.image = image;
        }

        public bool IsImagePresent => image != null;

        public ulong FrameID { get; }

        public IStStreamBufferInfo GetIStStreamBufferInfo() => this;

        public IStImage GetIStImage() => image;

        public void Dispose() { }
    }

    internal sealed class StImage : IStImage
    {
        private readonly byte[] bytes;

        public StImage(eStPixelFormatNamingConvention format, int width, int height, byte[] bytes)
        {
            ImagePixelFormat = format;
            ImageWidth = (uint)width;
            ImageHeight = (uint)height;
            this.bytes = bytes;
        }

        public eStPixelFormatNamingConvention ImagePixelFormat { get; }
        public uint ImageWidth { get; }
        public uint ImageHeight { get; }
        public byte[] GetByteArray() => bytes;
    }

    public sealed class CStImageBuffer : IDisposable
    {
        internal IStImage Image { get; set; }

        public IStImage GetIStImage() => Image;

        public void Dispose() { }
    }

    public static class CStApiDotNet
    {
        public static IStPixelFormatInfo GetIStPixelFormatInfo(eStPixelFormatNamingConvention format) => new PixelFormatInfo(format);

        public static CStImageBuffer CreateStImageBuffer() => new CStImageBuffer();

        private sealed class PixelFormatInfo : IStPixelFormatInfo
        {
            private readonly eStPixelFormatNamingConvention format;
            public PixelFormatInfo(eStPixelFormatNamingConvention format) { this.format = format; }
            public bool IsColor => !format.ToString().StartsWith("Mono", StringComparison.Ordinal);
        }
    }

    public sealed class CStPixelFormatConverter
    {
        public eStPixelFormatNamingConvention DestinationPixelFormat { get; set; } = eStPixelFormatNamingConvention.BGR8;

        public void Convert(IStImage source, CStImageBuffer destination)
        {
            int width = (int)source.ImageWidth, height = (int)source.ImageHeight;
            var input = source.GetByteArray();
            byte[] output;
            switch ((source.ImagePixelFormat, DestinationPixelFormat))
            {
                case (eStPixelFormatNamingConvention.Mono8, eStPixelFormatNamingConvention.Mono8):
                case (eStPixelFormatNamingConvention.BGR8, eStPixelFormatNamingConvention.BGR8):
                    output = (byte[])input.Clone();
                    break;
                case (eStPixelFormatNamingConvention.RGB8, eStPixelFormatNamingConvention.BGR8):
                    output = new byte[input.Length];
                    for (int i = 0; i < input.Length; i += 3)
                    {
                        output[i] = input[i + 2];
                        output[i + 1] = input[i + 1];
                        output[i + 2] = input[i];
                    }
                    break;
                case (eStPixelFormatNamingConvention.BGR8, eStPixelFormatNamingConvention.Mono8):
                    output = new byte[width * height];
                    for (int i = 0; i < output.Length; i++)
                        output[i] = (byte)Math.Round(0.114 * input[i * 3] + 0.587 * input[i * 3 + 1] + 0.299 * input[i * 3 + 2]);
                    break;
                case (eStPixelFormatNamingConvention.BayerRG8, eStPixelFormatNamingConvention.BGR8):
                    output = new byte[width * height * 3];
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                        {
                            int cellX = x & ~1, cellY = y & ~1;
                            byte At(int dx, int dy) => input[Math.Min(cellY + dy, height - 1) * width + Math.Min(cellX + dx, width - 1)];
                            var o = (y * width + x) * 3;
                            output[o] = At(1, 1);
                            output[o + 1] = (byte)((At(1, 0) + At(0, 1) + 1) / 2);
                            output[o + 2] = At(0, 0);
                        }
                    break;
                default:
                    throw new NotSupportedException($"No conversion from {source.ImagePixelFormat} to {DestinationPixelFormat}");
            }
            destination.Image = new StImage(DestinationPixelFormat, width, height, output);
        }
    }
}
