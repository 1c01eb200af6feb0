// Stand-in for the radio receiver, which is a device that is not available here. It opens a
// pseudo-terminal, whose slave side .NET's SerialPort opens like a real port, and speaks the
// receiver's side of the protocol on the master side. Frames are built and checked here, not with
// the plug-in's classes, so that a framing fault in either shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ReceiverStub
{
    public enum MessageType : byte
    {
        Ack = 1, ClearBuffer, GetConfiguration, InquireStatus, SetMode, BroadcastCommand, ConfirmLogin,
        LoginRequest, HandsetKeyPress, HandsetKeepAlive, HandsetPoweredOff,
    }

    public enum HardwareButton : byte
    {
        CentreLogo, BlueCircle, OrangeSquare, PurpleTriangle, RedStar, YellowHexagon, GreenDiamond,
    }

    /// <summary>
    /// A frame as received: its type, sequence number and 16 parameters.
    /// </summary>
    public sealed class Frame
    {
        public Frame(byte[] bytes)
        {
            Type = (MessageType)bytes[2];
            Number = (ushort)((bytes[3] << 8) | bytes[4]);
            Parameters = bytes.Skip(5).Take(16).ToArray();
        }

        public MessageType Type { get; }
        public ushort Number { get; }
        public byte[] Parameters { get; }

        public override string ToString()
        {
            return string.Format("{0} #{1} [{2}]", Type, Number, string.Join(" ", Parameters));
        }
    }

    public sealed class Receiver : IDisposable
    {
        private const int FrameLength = 22;
        private const byte Success = 0, ChecksumFailed = 1;
        private const int EIO = 5;
        private readonly int master;
        private readonly object writePadlock = new object();
        private readonly List<Frame> received = new List<Frame>();
        private readonly Dictionary<uint, byte[]> handsets = new Dictionary<uint, byte[]>(); // battery, packet number
        private readonly HashSet<(MessageType, ushort)> handled = new HashSet<(MessageType, ushort)>();
        private readonly Thread reader;
        private volatile bool running = true;
        private byte mode;
        private ushort lastNumber; // of the last frame this receiver started; 0 after a ClearBuffer

        public Receiver()
        {
            // O_RDWR | O_NOCTTY | O_NONBLOCK: reads return at once when there is nothing to read.
            master = posix_openpt(0x2 | 0x100 | 0x800);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new InvalidOperationException("No pseudo-terminal: error " + Marshal.GetLastPInvokeError());
            }
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            reader = new Thread(ReadFrames) { IsBackground = true, Name = "Receiver" };
            reader.Start();
        }

        public event Action<Frame> FrameReceived;

        /// <summary>
        /// The path that a serial port opens.
        /// </summary>
        public string PortName { get; }

        public uint NetworkId { get; set; } = 0x0A0B0C;
        public uint Channel { get; set; } = 5;

        /// <summary>
        /// False leaves every frame from the plug-in unanswered.
        /// </summary>
        public bool Acknowledge { get; set; } = true;


        /// <summary>
        /// Whether a serial port has the slave side open; reads on the master fail while none has.
        /// </summary>
        public bool PortOpen { get; private set; }

        public Frame[] Received
        {
            get { lock (received) { return received.ToArray(); } }
        }

        public static byte[] BuildFrame(MessageType type, ushort number, params byte[] parameters)
        {
            var frame = new byte[FrameLength];
            frame[0] = 1;
            frame[2] = (byte)type;
            frame[3] = (byte)(number >> 8);
            frame[4] = (byte)number;
            parameters.CopyTo(frame, 5);
            frame[21] = 2;
            frame[1] = Checksum(frame);
            return frame;
        }

        public Frame Login(uint uid, byte battery)
        {
            lock (handsets)
            {
                handsets[uid] = new byte[] { battery, 0 };
            }
            return SendNumbered(MessageType.LoginRequest, Uid(uid).Append(battery).ToArray());
        }

        public Frame Key(uint uid, HardwareButton button)
        {
            return SendNumbered(MessageType.HandsetKeyPress, HandsetParameters(uid).Append((byte)button).ToArray());
        }

        /// <summary>
        /// A keep-alive takes no frame number of its own: it carries the last one used.
        /// </summary>
        public Frame Alive(uint uid)
        {
            var frame = BuildFrame(MessageType.HandsetKeepAlive, lastNumber, HandsetParameters(uid));
            Send(frame);
            return new Frame(frame);
        }

        public Frame Off(uint uid)
        {
            return SendNumbered(MessageType.HandsetPoweredOff, Uid(uid));
        }

        public Frame SendNumbered(MessageType type, params byte[] parameters)
        {
            var frame = BuildFrame(type, ++lastNumber, parameters);
            Send(frame);
            return new Frame(frame);
        }

        public void Send(byte[] bytes)
        {
            lock (writePadlock)
            {
                write(master, bytes, bytes.Length);
            }
        }

        public void Dispose()
        {
            running = false;
            reader.Join();
            close(master);
        }

        private static byte Checksum(byte[] frame)
        {
            var sum = frame.Where((b, i) => i != 1).Sum(b => b);
            return (byte)~(byte)sum;
        }

        private static byte[] Uid(uint uid)
        {
            return new[] { (byte)(uid >> 24), (byte)(uid >> 16), (byte)(uid >> 8), (byte)uid };
        }

        /// <summary>
        /// Uid, battery byte and the handset's next packet number; each handset numbers its packets
        /// from 1.
        /// </summary>
        private byte[] HandsetParameters(uint uid)
        {
            lock (handsets)
            {
                if (!handsets.TryGetValue(uid, out var handset))
                {
                    handsets[uid] = handset = new byte[2];
                }
                handset[1] = (byte)(handset[1] % 255 + 1);
                return Uid(uid).Concat(handset).ToArray();
            }
        }

        private void ReadFrames()
        {
            var buffer = new byte[256];
            var pending = new List<byte>();
            while (running)
            {
                // Nothing to read, or the slave side is closed (between the plug-in's probe and its
                // real open): wait and read again.
                var count = (int)read(master, buffer, buffer.Length);
                PortOpen = count > 0 || Marshal.GetLastPInvokeError() != EIO;
                if (!PortOpen)
                {
                    // A plug-in that opens the port anew numbers its frames from 0 again.
                    handled.Clear();
                }
                if (count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                pending.AddRange(buffer.Take(count));
                while (pending.Count >= FrameLength)
                {
                    if (pending[0] != 1)
                    {
                        pending.RemoveAt(0);
                        continue;
                    }
                    var frame = pending.Take(FrameLength).ToArray();
                    pending.RemoveRange(0, FrameLength);
                    Handle(frame);
                }
            }
        }

        private void Handle(byte[] bytes)
        {
            var frame = new Frame(bytes);
            if (bytes[1] != Checksum(bytes))
            {
                Send(BuildFrame(MessageType.Ack, frame.Number, ChecksumFailed));
                return;
            }
            // A frame that the plug-in sends again, because it missed the ack, is acknowledged again
            // but not acted on twice.
            var repeat = !handled.Add((frame.Type, frame.Number));
            if (frame.Type == MessageType.ClearBuffer && !repeat)
            {
                lastNumber = 0;
            }
            if (frame.Type == MessageType.SetMode && !repeat)
            {
                // The handsets number their packets from 1 again when the mode changes.
                mode = frame.Parameters[0];
                lock (handsets)
                {
                    foreach (var handset in handsets.Values)
                    {
                        handset[1] = 0;
                    }
                }
            }
            lock (received)
            {
                received.Add(frame);
            }
            FrameReceived?.Invoke(frame);
            if (Acknowledge && frame.Type != MessageType.Ack)
            {
                var parameters = frame.Type == MessageType.InquireStatus
                    ? new byte[] { Success }.Concat(Uid(NetworkId).Skip(1)).Append(mode).Concat(Uid(Channel).Skip(1)).Append((byte)0).ToArray()
                    : new[] { Success };
                Send(BuildFrame(MessageType.Ack, frame.Number, parameters));
            }
        }

        [DllImport("libc.so.6", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc.so.6")]
        private static extern int grantpt(int fd);

        [DllImport("libc.so.6")]
        private static extern int unlockpt(int fd);

        [DllImport("libc.so.6")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc.so.6", SetLastError = true)]
        private static extern nint read(int fd, byte[] buffer, nint count);

        [DllImport("libc.so.6")]
        private static extern nint write(int fd, byte[] buffer, nint count);

        [DllImport("libc.so.6")]
        private static extern int close(int fd);
    }
}
