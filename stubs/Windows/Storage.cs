// Stand-in for the Windows Runtime namespaces Windows.Storage (the app's local folder),
// Windows.Storage.Streams (an in-memory stream and byte buffers) and Windows.Graphics.Imaging
// (decode, scale, crop and re-encode one image, done with System.Drawing), and for
// System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.
//
// Setting: VALRIREX_LOCALFOLDER, the app's local folder (default $HOME/.local/share/ValriRex);
// it is created when missing.
using global::System;
using global::System.Drawing;
using global::System.IO;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private ApplicationData()
        {
            var path = Environment.GetEnvironmentVariable("VALRIREX_LOCALFOLDER");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ValriRex");
            Directory.CreateDirectory(path);
            LocalFolder = new StorageFolder(path);
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Windows.Storage.Streams
{
    public enum InputStreamOptions
    {
        None
    }

    public interface IBuffer
    {
        uint Capacity { get; }

        uint Length { get; set; }
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; }
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        internal readonly MemoryStream Memory = new MemoryStream();

        public ulong Size => (ulong)Memory.Length;

        public void Seek(ulong position) => Memory.Position = (long)position;

        /// <summary>
        /// Reads up to count bytes from the current position into a buffer made by AsBuffer.
        /// </summary>
        public IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            var target = (ArrayBuffer)buffer;
            target.Length = (uint)Memory.Read(target.Bytes, 0, (int)Math.Min(count, target.Capacity));
            return Task.FromResult(buffer).AsAsyncOperation();
        }

        public void Dispose() => Memory.Dispose();
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        internal readonly byte[] Bytes;

        internal ArrayBuffer(byte[] bytes)
        {
            Bytes = bytes;
            Length = (uint)bytes.Length;
        }

        public uint Capacity => (uint)Bytes.Length;

        public uint Length { get; set; }
    }
}

namespace Windows.Graphics.Imaging
{
    public struct BitmapBounds
    {
        public uint X;
        public uint Y;
        public uint Width;
        public uint Height;
    }

    public sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }

        public uint ScaledHeight { get; set; }

        public BitmapBounds Bounds { get; set; }
    }

    public sealed class BitmapDecoder
    {
        internal readonly Image Image;

        private BitmapDecoder(Image image)
        {
            Image = image;
        }

        /// <summary>
        /// Reads an image from an InMemoryRandomAccessStream's current position.
        /// </summary>
        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
            => Task.FromResult(new BitmapDecoder(Image.FromStream(((InMemoryRandomAccessStream)stream).Memory))).AsAsyncOperation();

        public uint PixelWidth => (uint)Image.Width;

        public uint PixelHeight => (uint)Image.Height;
    }

    public sealed class BitmapEncoder
    {
        private readonly InMemoryRandomAccessStream stream;
        private readonly BitmapDecoder decoder;

        private BitmapEncoder(InMemoryRandomAccessStream stream, BitmapDecoder decoder)
        {
            this.stream = stream;
            this.decoder = decoder;
        }

        public static IAsyncOperation<BitmapEncoder> CreateForTranscodingAsync(IRandomAccessStream stream, BitmapDecoder decoder)
            => Task.FromResult(new BitmapEncoder((InMemoryRandomAccessStream)stream, decoder)).AsAsyncOperation();

        public BitmapTransform BitmapTransform { get; } = new BitmapTransform();

        /// <summary>
        /// Scales the image to ScaledWidth x ScaledHeight, keeps the Bounds part of it and writes
        /// it to the stream in the source's format; the stream is left at its end.
        /// </summary>
        public IAsyncAction FlushAsync()
        {
            var bounds = BitmapTransform.Bounds;
            using (var bitmap = new Bitmap((int)bounds.Width, (int)bounds.Height))
            {
                using (var graphics = global::System.Drawing.Graphics.FromImage(bitmap))
                    graphics.DrawImage(decoder.Image, -(int)bounds.X, -(int)bounds.Y, (int)BitmapTransform.ScaledWidth, (int)BitmapTransform.ScaledHeight);
                stream.Memory.SetLength(0);
                bitmap.Save(stream.Memory, decoder.Image.RawFormat);
            }
            return new TaskAsyncAction(Task.CompletedTask);
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new ArrayBuffer(source);
    }
}
