// Stand-in for the Windows Runtime types that src/OCRModule.cs calls, which Linux lacks.
// Each operation runs on a Task; text recognition is handed on to the tesseract command
// of Debian's tesseract-ocr package.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public interface IAsyncOperation<T>
    {
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        T GetResults();
    }

    // Runs its work on a Task and reports that Task's state.
    internal class AsyncOperation<T> : IAsyncOperation<T>
    {
        private readonly Task<T> task;

        public AsyncOperation(Func<T> work)
        {
            task = Task.Run(work);
        }

        public AsyncStatus Status
        {
            get
            {
                switch (task.Status)
                {
                    case TaskStatus.RanToCompletion: return AsyncStatus.Completed;
                    case TaskStatus.Faulted: return AsyncStatus.Error;
                    case TaskStatus.Canceled: return AsyncStatus.Canceled;
                    default: return AsyncStatus.Started;
                }
            }
        }

        public Exception ErrorCode
        {
            get { return task.Exception?.InnerException; }
        }

        public T GetResults()
        {
            // This blocks until the task ends and raises a failure wrapped in an
            // AggregateException, unlike Windows, where calling GetResults before the operation
            // has completed fails.
            return task.Result;
        }
    }
}

namespace Windows.Storage.Streams
{
    /// <summary>
    /// This declares no stream members, unlike the Windows interface, which provides reading,
    /// writing, seeking and size.
    /// </summary>
    public interface IRandomAccessStream : IDisposable
    {
    }

    internal class FileRandomAccessStream : FileStream, IRandomAccessStream
    {
        public FileRandomAccessStream(string path) : base(path, FileMode.Open, FileAccess.Read)
        {
        }
    }
}

namespace Windows.Storage
{
    public enum FileAccessMode { Read }

    public class StorageFile
    {
        private readonly string path;

        private StorageFile(string path)
        {
            this.path = path;
        }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return new AsyncOperation<StorageFile>(() => File.Exists(path) ? new StorageFile(path) : throw new FileNotFoundException(path));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode mode)
        {
            return new AsyncOperation<IRandomAccessStream>(() => new FileRandomAccessStream(path));
        }
    }
}

namespace Windows.Graphics.Imaging
{
    // Holds the encoded image; tesseract decodes it.
    public class SoftwareBitmap
    {
        internal readonly byte[] Bytes;

        internal SoftwareBitmap(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    public class BitmapDecoder
    {
        private readonly byte[] bytes;

        private BitmapDecoder(byte[] bytes)
        {
            this.bytes = bytes;
        }

        // Reads the whole stream here, while the caller still holds it open.
        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            return new AsyncOperation<BitmapDecoder>(() =>
            {
                MemoryStream memory = new MemoryStream();
                ((Stream)stream).CopyTo(memory);
                return new BitmapDecoder(memory.ToArray());
            });
        }

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            return new AsyncOperation<SoftwareBitmap>(() => new SoftwareBitmap(bytes));
        }
    }
}

namespace Windows.Media.Ocr
{
    public class OcrResult
    {
        public string Text { get; internal set; }
    }

    public class OcrEngine
    {
        public static OcrEngine TryCreateFromUserProfileLanguages()
        {
            // This always gives an engine, even when tesseract is not installed, unlike Windows,
            // which returns null when no user profile language supports recognition.
            return new OcrEngine();
        }

        public IAsyncOperation<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
        {
            return new AsyncOperation<OcrResult>(() =>
            {
                ProcessStartInfo info = new ProcessStartInfo("tesseract", "stdin stdout")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (Process tesseract = Process.Start(info))
                {
                    Task<string> errors = tesseract.StandardError.ReadToEndAsync();
                    Task<string> output = tesseract.StandardOutput.ReadToEndAsync();
                    tesseract.StandardInput.BaseStream.Write(bitmap.Bytes);
                    tesseract.StandardInput.Close();
                    tesseract.WaitForExit();
                    if (tesseract.ExitCode != 0)
                        throw new InvalidOperationException(errors.Result);
                    return new OcrResult { Text = output.Result.TrimEnd('\f').TrimEnd('\n') };
                }
            });
        }
    }
}
