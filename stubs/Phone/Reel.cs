// Stand-in for the Bluetooth peer: the cable reel (reached over SPP) and the inclinometer probe on
// its cable. The reel answers the bytes the app sends, one command per byte, whitespace ignored:
//   V -> reel firmware line, I -> probe info frame, B -> battery voltage line, t -> one reading frame.
// Whoever plays the user lowers, pulls and turns the probe through Probe; Reel holds the reel's own
// answers. ReelLink is the byte pipe a connected BluetoothSocket exposes as its two streams.
using System.Globalization;
using System.Text;
using System.Threading.Channels;

namespace StandIn
{
    /// <summary>The cable reel: what it answers to V, I, B and t.</summary>
    public static class Reel
    {
        public static string Firmware { get; set; } = "REEL 2.07";
        /// <summary>The reel's battery voltage, answered to B as e.g. "12.64\r\n".</summary>
        public static double BatteryVoltage { get; set; } = 12.64;
        /// <summary>When set, answered to B as is, in place of the voltage line (a reply that does not parse, say).</summary>
        public static string? BatteryReply { get; set; }

        public static void Reset()
        {
            Firmware = "REEL 2.07";
            BatteryVoltage = 12.64;
            BatteryReply = null;
        }

        /// <summary>Handles bytes received from the phone; each reply goes back through send.</summary>
        internal static void Receive(ReadOnlySpan<byte> data, Action<string> send)
        {
            foreach (var b in data)
            {
                switch ((char)b)
                {
                    case 'V': send(Firmware + "\r\n"); break;
                    case 'I': send(Frame(Probe.System, Probe.Firmware, Probe.Serial, Probe.CalibrationDate, Probe.GaugeLength)); break;
                    case 'B':
                        if (!PhoneSettings.ReelSilentToBattery)
                            send(BatteryReply ?? BatteryVoltage.ToString("0.00", CultureInfo.InvariantCulture) + "\r\n");
                        break;
                    case 't':
                        var (a, bb) = Probe.Read();
                        send(Frame(Signed(a), Signed(bb)));
                        break;
                }
            }
        }

        static string Signed(int v) => v.ToString("+0;-0", CultureInfo.InvariantCulture);
        static string Frame(params string[] fields) => "\x02" + string.Join('\x1E', fields) + "\x03\x04";
    }

    /// <summary>
    /// The probe: its depth in the borehole, its face (0 or 180) and the borehole's profile. A reading
    /// is the profile at the current depth (face 180: minus the face-0 value plus Offset180); while the
    /// probe is being pulled it swings by hundreds of digits.
    /// </summary>
    public static class Probe
    {
        static readonly object s_lock = new();
        static double s_from, s_to;
        static DateTime s_pullStart, s_pullEnd;
        static int s_face;

        public static string System { get; set; } = "INCL-2D";
        public static string Firmware { get; set; } = "1.14";
        public static string Serial { get; set; } = "PRB-1042";
        public static string CalibrationDate { get; set; } = "2024-03-18";
        public static string GaugeLength { get; set; } = "0.5";

        /// <summary>The borehole: face-0 reading (A, B) in the probe's native digits at a depth.</summary>
        public static Func<double, (int A, int B)> Profile { get; set; } = DefaultProfile;
        /// <summary>What a face-180 reading adds to minus the face-0 one (the probe's bias; checksums show it).</summary>
        public static (int A, int B) Offset180 { get; set; } = (14, -9);

        public static (int A, int B) DefaultProfile(double depth) =>
            ((int)Math.Round(800 + 25 * depth + 150 * Math.Sin(depth / 3)),
             (int)Math.Round(-300 - 10 * depth + 80 * Math.Cos(depth / 4)));

        public static double Depth
        {
            get
            {
                lock (s_lock)
                {
                    var now = DateTime.UtcNow;
                    if (now >= s_pullEnd) return s_to;
                    return s_from + (s_to - s_from) * (now - s_pullStart).TotalMilliseconds / (s_pullEnd - s_pullStart).TotalMilliseconds;
                }
            }
        }

        public static bool IsMoving { get { lock (s_lock) return DateTime.UtcNow < s_pullEnd; } }

        public static int Face
        {
            get { lock (s_lock) return s_face; }
            set
            {
                if (value is not (0 or 180)) throw new ArgumentOutOfRangeException(nameof(value), "face is 0 or 180");
                lock (s_lock) s_face = value;
                PhoneLog.Add("probe", $"face {value}");
            }
        }

        /// <summary>Puts the probe at a depth, still.</summary>
        public static void LowerTo(double depth)
        {
            lock (s_lock) { s_from = s_to = depth; s_pullEnd = DateTime.MinValue; }
            PhoneLog.Add("probe", $"at {depth.ToString(CultureInfo.InvariantCulture)} m");
        }

        /// <summary>Pulls the probe to a depth over a time (default 2 s); it moves meanwhile, then is still there.</summary>
        public static Task Pull(double toDepth, TimeSpan? duration = null)
        {
            var d = duration ?? TimeSpan.FromSeconds(2);
            var from = Depth;
            lock (s_lock) { s_from = from; s_to = toDepth; s_pullStart = DateTime.UtcNow; s_pullEnd = s_pullStart + d; }
            PhoneLog.Add("probe", $"pulling {from.ToString(CultureInfo.InvariantCulture)} -> {toDepth.ToString(CultureInfo.InvariantCulture)} m");
            return Task.Delay(d);
        }

        /// <summary>Takes the probe out and puts it back turned: face 0 becomes 180 and back.</summary>
        public static void Turn() => Face = Face == 0 ? 180 : 0;

        /// <summary>The reading the probe gives now (never 0).</summary>
        public static (int A, int B) Read()
        {
            var (a, b) = Profile(Depth);
            if (Face == 180) { a = -a + Offset180.A; b = -b + Offset180.B; }
            if (IsMoving)
            {
                a += Swing();
                b += Swing();
            }
            return (a == 0 ? 1 : a, b == 0 ? 1 : b);
        }

        static int Swing() => Random.Shared.Next(300, 700) * (Random.Shared.Next(2) == 0 ? -1 : 1);

        public static void Reset()
        {
            lock (s_lock) { s_from = s_to = 0; s_pullEnd = DateTime.MinValue; s_face = 0; }
            System = "INCL-2D"; Firmware = "1.14"; Serial = "PRB-1042"; CalibrationDate = "2024-03-18"; GaugeLength = "0.5";
            Profile = DefaultProfile;
            Offset180 = (14, -9);
        }
    }

    /// <summary>The bytes between a connected socket and the reel: Input is what the phone reads, Output what it writes.</summary>
    internal sealed class ReelLink
    {
        static readonly List<ReelLink> s_open = new();
        readonly Channel<byte[]> _fromReel = Channel.CreateUnbounded<byte[]>();

        public ReelLink()
        {
            Input = new LinkInput(this);
            Output = new LinkOutput(this);
        }

        public Stream Input { get; }
        public Stream Output { get; }
        public bool IsOpen { get; private set; }
        bool _closed;

        string _peer = "";

        public void Open(string peer)
        {
            _peer = peer;
            IsOpen = !_closed;
            lock (s_open) s_open.Add(this);
        }

        /// <summary>The app's process ended: every socket it had open is closed.</summary>
        public static void CloseAll()
        {
            ReelLink[] open;
            lock (s_open) open = s_open.ToArray();
            foreach (var link in open) link.Close();
        }

        public void Close()
        {
            lock (s_open) s_open.Remove(this);
            if (IsOpen) PhoneLog.Add("bluetooth", "disconnected from " + _peer);
            _closed = true;
            IsOpen = false;
            _fromReel.Writer.TryComplete();
        }

        void Write(ReadOnlySpan<byte> data)
        {
            if (!IsOpen) throw new IOException("socket closed");
            Reel.Receive(data, reply => _fromReel.Writer.TryWrite(Encoding.ASCII.GetBytes(reply)));
        }

        sealed class LinkOutput(ReelLink link) : Stream
        {
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => link.IsOpen;
            public override void Write(byte[] buffer, int offset, int count) => link.Write(buffer.AsSpan(offset, count));
            public override void Write(ReadOnlySpan<byte> buffer) => link.Write(buffer);
            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken ct) { Write(buffer, offset, count); return Task.CompletedTask; }
            public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default) { link.Write(buffer.Span); return ValueTask.CompletedTask; }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            protected override void Dispose(bool disposing) { if (disposing) link.Close(); base.Dispose(disposing); }
        }

        /// <summary>Reads what the reel sent; blocks until something arrives; throws IOException once the socket closed.</summary>
        sealed class LinkInput(ReelLink link) : Stream
        {
            readonly SemaphoreSlim _one = new(1, 1);
            byte[]? _pending;
            int _pendingAt;

            public override bool CanRead => link.IsOpen;
            public override bool CanSeek => false;
            public override bool CanWrite => false;

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
            {
                await _one.WaitAsync(ct);
                try
                {
                    if (link._closed) throw new IOException("socket closed");
                    if (_pending is null)
                    {
                        try { _pending = await link._fromReel.Reader.ReadAsync(ct); _pendingAt = 0; }
                        catch (ChannelClosedException) { throw new IOException("socket closed"); }
                    }
                    int n = 0;
                    while (_pending is not null && n < buffer.Length)
                    {
                        int take = Math.Min(buffer.Length - n, _pending.Length - _pendingAt);
                        _pending.AsMemory(_pendingAt, take).CopyTo(buffer[n..]);
                        n += take;
                        _pendingAt += take;
                        if (_pendingAt == _pending.Length) { _pending = null; if (link._fromReel.Reader.TryRead(out var next)) { _pending = next; _pendingAt = 0; } }
                    }
                    return n;
                }
                finally { _one.Release(); }
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) => ReadAsync(buffer.AsMemory(offset, count), ct).AsTask();
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            protected override void Dispose(bool disposing) { if (disposing) link.Close(); base.Dispose(disposing); }
        }
    }
}
