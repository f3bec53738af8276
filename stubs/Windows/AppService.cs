// Stand-in for the Windows Runtime namespace Windows.ApplicationModel.AppService: an app-service
// connection to the UI app (the host, stubs/UiHost) over TCP on 127.0.0.1.
//
// Setting: VALRIREX_APPSERVICE_PORT, the host's TCP port on 127.0.0.1 (default 47811). Each
// AppServiceConnection is one TCP connection; the host tells the channels apart by AppServiceName.
//
// Wire format. Integers are little-endian; a string is written as .NET's BinaryWriter writes it
// (7-bit encoded byte count, then UTF-8).
//   frame     = int32 length of the rest | byte kind | int32 id | body
//   kind 0  Open       client -> host, id 0, body = ValueSet {"AppServiceName": string,
//                      "PackageFamilyName": string}
//   kind 3  OpenReply  host -> client, id 0, body = int32 AppServiceConnectionStatus
//                      (0 Success, 1 AppUnavailable, 2 AppServiceUnavailable)
//   kind 1  Request    either side; id chosen by the sender, body = ValueSet
//   kind 2  Response   either side; id of the request, body = int32 AppServiceResponseStatus
//                      (0 Success, 1 Failure) | ValueSet
//   ValueSet  = int32 count | count x (string key | value)
//   value     = byte tag | data. Tags: 0 null (no data), 1 bool, 2 char (UTF-16 unit as
//               BinaryWriter writes it), 3 sbyte, 4 byte, 5 int16, 6 uint16, 7 int32, 8 uint32,
//               9 int64, 10 uint64, 11 float32, 12 float64, 13 string (byte 0 = null, or byte 1
//               then the string), 14 Guid (16 bytes of Guid.ToByteArray), 15 DateTime (int64 of
//               DateTime.ToBinary), 16 a plain object (no data).
//               Tag 0x80 | t: a one-dimensional array of element tag t (1..15):
//               int32 length | the elements' data.
//   An enum value travels as its underlying integer. The reader gives back exactly these CLR
//   types (int stays int, byte[] stays byte[], string[] stays string[]).
// Every request is answered by exactly one Response: the one SendResponseAsync sends, or, once
// the RequestReceived handlers have returned and every deferral is completed, an empty ValueSet
// with status Success. When the socket closes, pending sends end with status Failure and
// ServiceClosed is raised.
using global::System;
using global::System.Collections.Concurrent;
using global::System.IO;
using global::System.Net;
using global::System.Net.Sockets;
using global::System.Threading;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppUnavailable,
        AppServiceUnavailable
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure
    }

    public sealed class AppServiceClosedEventArgs
    {
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(AppServiceResponseStatus status, ValueSet message)
        {
            Status = status;
            Message = message;
        }

        public AppServiceResponseStatus Status { get; }

        public ValueSet Message { get; }
    }

    public sealed class AppServiceRequest
    {
        private readonly AppServiceConnection connection;
        private readonly int id;
        private int responded;

        internal AppServiceRequest(AppServiceConnection connection, int id, ValueSet message)
        {
            this.connection = connection;
            this.id = id;
            Message = message;
        }

        public ValueSet Message { get; }

        /// <summary>
        /// Only the first response is sent; a later one gives Failure.
        /// </summary>
        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
            => Task.FromResult(Respond(message)).AsAsyncOperation();

        internal AppServiceResponseStatus Respond(ValueSet message)
        {
            var frame = AppServiceConnection.Frame(AppServiceConnection.Response, id, w =>
            {
                w.Write((int)AppServiceResponseStatus.Success);
                ValueSetCodec.Write(w, message);
            });
            if (Interlocked.Exchange(ref responded, 1) != 0 || !connection.Write(frame))
                return AppServiceResponseStatus.Failure;
            return AppServiceResponseStatus.Success;
        }
    }

    public sealed class AppServiceDeferral
    {
        private readonly AppServiceRequestReceivedEventArgs args;
        private int completed;

        internal AppServiceDeferral(AppServiceRequestReceivedEventArgs args)
        {
            this.args = args;
        }

        public void Complete()
        {
            if (Interlocked.Exchange(ref completed, 1) == 0)
                args.Release();
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        // One for the handlers' run, one for each deferral taken.
        private int holds = 1;

        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral()
        {
            Interlocked.Increment(ref holds);
            return new AppServiceDeferral(this);
        }

        /// <summary>
        /// When the last hold goes, a request that got no response is answered with an empty one.
        /// </summary>
        internal void Release()
        {
            if (Interlocked.Decrement(ref holds) == 0)
                Request.Respond(new ValueSet());
        }
    }

    public sealed class AppServiceConnection : IDisposable
    {
        internal const byte Open = 0, Request = 1, Response = 2, OpenReply = 3;

        private readonly object writeLock = new object();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<AppServiceResponse>> pending =
            new ConcurrentDictionary<int, TaskCompletionSource<AppServiceResponse>>();
        private TcpClient client;
        private NetworkStream stream;
        private int lastId;
        private int closed;

        public string AppServiceName { get; set; }

        public string PackageFamilyName { get; set; }

        /// <summary>
        /// Raised on a thread-pool thread for each request the peer sends.
        /// </summary>
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        private static int Port
            => int.TryParse(Environment.GetEnvironmentVariable("VALRIREX_APPSERVICE_PORT"), out var port) ? port : 47811;

        /// <summary>
        /// Gives AppUnavailable when no host listens or the host does not answer the Open frame.
        /// </summary>
        public IAsyncOperation<AppServiceConnectionStatus> OpenAsync() => Task.Run(() =>
        {
            var tcp = new TcpClient { NoDelay = true };
            try
            {
                tcp.Connect(IPAddress.Loopback, Port);
                var s = tcp.GetStream();
                var hello = new ValueSet { { "AppServiceName", AppServiceName }, { "PackageFamilyName", PackageFamilyName } };
                var open = Frame(Open, 0, w => ValueSetCodec.Write(w, hello));
                s.Write(open, 0, open.Length);
                var reply = ReadFrame(s, out var kind, out _);
                var status = reply != null && kind == OpenReply
                    ? (AppServiceConnectionStatus)reply.ReadInt32()
                    : AppServiceConnectionStatus.AppUnavailable;
                if (status == AppServiceConnectionStatus.Success)
                    Start(tcp);
                else
                    tcp.Close();
                return status;
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                tcp.Close();
                return AppServiceConnectionStatus.AppUnavailable;
            }
        }).AsAsyncOperation();

        /// <summary>
        /// The host's side, for stubs/UiHost and the tests (the Windows Runtime hands the host its
        /// connection on activation instead): waits for one client on the listener, takes its
        /// Open frame, hooks requestReceived before any request can arrive and answers Success.
        /// </summary>
        public static AppServiceConnection Accept(TcpListener listener,
            TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> requestReceived)
        {
            var tcp = listener.AcceptTcpClient();
            tcp.NoDelay = true;
            var s = tcp.GetStream();
            var hello = ValueSetCodec.Read(ReadFrame(s, out _, out _));
            var connection = new AppServiceConnection
            {
                AppServiceName = hello["AppServiceName"] as string,
                PackageFamilyName = hello["PackageFamilyName"] as string,
            };
            connection.RequestReceived += requestReceived;
            var reply = Frame(OpenReply, 0, w => w.Write((int)AppServiceConnectionStatus.Success));
            s.Write(reply, 0, reply.Length);
            connection.Start(tcp);
            return connection;
        }

        /// <summary>
        /// Throws at once when a value cannot travel. On a closed connection the response has
        /// status Failure.
        /// </summary>
        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var id = Interlocked.Increment(ref lastId);
            var frame = Frame(Request, id, w => ValueSetCodec.Write(w, message));
            var op = new TaskCompletionSource<AppServiceResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = op;
            if (Volatile.Read(ref closed) != 0 || !Write(frame))
            {
                pending.TryRemove(id, out _);
                op.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Failure, null));
            }
            return op.Task.AsAsyncOperation();
        }

        private void Start(TcpClient tcp)
        {
            client = tcp;
            stream = tcp.GetStream();
            new Thread(ReadLoop) { IsBackground = true, Name = "AppService " + AppServiceName }.Start();
        }

        private void ReadLoop()
        {
            try
            {
                BinaryReader body;
                while ((body = ReadFrame(stream, out var kind, out var id)) != null)
                {
                    if (kind == Request)
                        Receive(new AppServiceRequest(this, id, ValueSetCodec.Read(body)));
                    else if (kind == Response && pending.TryRemove(id, out var op))
                    {
                        var status = (AppServiceResponseStatus)body.ReadInt32();
                        op.TrySetResult(new AppServiceResponse(status, ValueSetCodec.Read(body)));
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    Console.Error.WriteLine($"AppService {AppServiceName}: {e}");
            }
            Close();
        }

        private void Receive(AppServiceRequest request)
        {
            var args = new AppServiceRequestReceivedEventArgs(request);
            Task.Run(() =>
            {
                try
                {
                    RequestReceived?.Invoke(this, args);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"AppService {AppServiceName}: {e}");
                }
                finally
                {
                    args.Release();
                }
            });
        }

        /// <summary>
        /// Closes the connection, as the UI app does when it goes; the peer's ServiceClosed is
        /// raised.
        /// </summary>
        public void Dispose()
        {
            if (client != null)
                Close();
        }

        private void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
                return;
            client.Close();
            foreach (var id in pending.Keys)
            {
                if (pending.TryRemove(id, out var op))
                    op.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Failure, null));
            }
            ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs());
        }

        internal bool Write(byte[] frame)
        {
            if (stream == null)
                return false;
            try
            {
                lock (writeLock)
                    stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        internal static byte[] Frame(byte kind, int id, Action<BinaryWriter> body)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(0);
                w.Write(kind);
                w.Write(id);
                body(w);
                ms.Position = 0;
                w.Write((int)ms.Length - 4);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Null at the end of the stream; otherwise a reader over the frame's body.
        /// </summary>
        private static BinaryReader ReadFrame(Stream s, out byte kind, out int id)
        {
            kind = 0;
            id = 0;
            var head = ReadFully(s, 4);
            if (head == null)
                return null;
            var rest = ReadFully(s, BitConverter.ToInt32(head, 0));
            if (rest == null)
                return null;
            var reader = new BinaryReader(new MemoryStream(rest));
            kind = reader.ReadByte();
            id = reader.ReadInt32();
            return reader;
        }

        private static byte[] ReadFully(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = s.Read(buffer, read, count - read)) == 0)
                    return null;
            }
            return buffer;
        }
    }

    /// <summary>
    /// The typed ValueSet encoding described at the top of this file.
    /// </summary>
    internal static class ValueSetCodec
    {
        private static readonly Type[] Types =
        {
            null, typeof(bool), typeof(char), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort),
            typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double),
            typeof(string), typeof(Guid), typeof(DateTime), typeof(object)
        };
        private const byte PlainObject = 16, ArrayFlag = 0x80;

        public static void Write(BinaryWriter w, ValueSet set)
        {
            w.Write(set?.Count ?? 0);
            if (set == null)
                return;
            foreach (var item in set)
            {
                w.Write(item.Key);
                WriteValue(w, item.Value);
            }
        }

        public static ValueSet Read(BinaryReader r)
        {
            var set = new ValueSet();
            for (int count = r.ReadInt32(); count > 0; count--)
                set.Add(r.ReadString(), ReadValue(r));
            return set;
        }

        private static byte TagOf(Type type)
        {
            var tag = Array.IndexOf(Types, type.IsEnum ? Enum.GetUnderlyingType(type) : type);
            if (tag <= 0)
                throw new ArgumentException($"A value of type {type} cannot travel in a ValueSet.");
            return (byte)tag;
        }

        private static void WriteValue(BinaryWriter w, object value)
        {
            if (value == null)
            {
                w.Write((byte)0);
                return;
            }
            var type = value.GetType();
            if (!type.IsArray)
            {
                var tag = TagOf(type);
                w.Write(tag);
                WriteScalar(w, tag, value);
                return;
            }
            var elementTag = TagOf(type.GetElementType());
            if (elementTag == PlainObject || type.GetArrayRank() != 1)
                throw new ArgumentException($"A value of type {type} cannot travel in a ValueSet.");
            var array = (Array)value;
            w.Write((byte)(ArrayFlag | elementTag));
            w.Write(array.Length);
            if (value is byte[] bytes)
                w.Write(bytes);
            else
                foreach (var element in array)
                    WriteScalar(w, elementTag, element);
        }

        private static object ReadValue(BinaryReader r)
        {
            var tag = r.ReadByte();
            if ((tag & ArrayFlag) == 0)
                return tag == 0 ? null : ReadScalar(r, tag);
            var elementTag = (byte)(tag & ~ArrayFlag);
            var length = r.ReadInt32();
            if (Types[elementTag] == typeof(byte))
                return r.ReadBytes(length);
            var array = Array.CreateInstance(Types[elementTag], length);
            for (var i = 0; i < length; i++)
                array.SetValue(ReadScalar(r, elementTag), i);
            return array;
        }

        private static void WriteScalar(BinaryWriter w, byte tag, object value)
        {
            switch (tag)
            {
                case 1: w.Write((bool)value); break;
                case 2: w.Write((char)value); break;
                case 3: w.Write(Convert.ToSByte(value)); break;
                case 4: w.Write(Convert.ToByte(value)); break;
                case 5: w.Write(Convert.ToInt16(value)); break;
                case 6: w.Write(Convert.ToUInt16(value)); break;
                case 7: w.Write(Convert.ToInt32(value)); break;
                case 8: w.Write(Convert.ToUInt32(value)); break;
                case 9: w.Write(Convert.ToInt64(value)); break;
                case 10: w.Write(Convert.ToUInt64(value)); break;
                case 11: w.Write((float)value); break;
                case 12: w.Write((double)value); break;
                case 13:
                    w.Write(value != null);
                    if (value != null)
                        w.Write((string)value);
                    break;
                case 14: w.Write(((Guid)value).ToByteArray()); break;
                case 15: w.Write(((DateTime)value).ToBinary()); break;
            }
        }

        private static object ReadScalar(BinaryReader r, byte tag)
        {
            switch (tag)
            {
                case 1: return r.ReadBoolean();
                case 2: return r.ReadChar();
                case 3: return r.ReadSByte();
                case 4: return r.ReadByte();
                case 5: return r.ReadInt16();
                case 6: return r.ReadUInt16();
                case 7: return r.ReadInt32();
                case 8: return r.ReadUInt32();
                case 9: return r.ReadInt64();
                case 10: return r.ReadUInt64();
                case 11: return r.ReadSingle();
                case 12: return r.ReadDouble();
                case 13: return r.ReadBoolean() ? r.ReadString() : null;
                case 14: return new Guid(r.ReadBytes(16));
                case 15: return DateTime.FromBinary(r.ReadInt64());
                case PlainObject: return new object();
                default: throw new InvalidDataException($"Unknown ValueSet tag {tag}.");
            }
        }
    }
}
