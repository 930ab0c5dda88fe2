using System;
using System.Threading.Tasks;
using Windows.Media.Ocr;
using Windows.Graphics.Imaging;
using Windows.Storage;
using System.IO;
using Windows.Storage.Streams;

class OCRModule
{
    [STAThread]
    private static void Main(string[] args)
    {
        // Check parameters
        if (args.Length == 0)
            return;

        // Execute OCR.
        Task<string> textTask = LoadImageAndOcr(args[0]);
        // Result blocks until the whole chain finishes; a console app has no synchronization
        // context, so continuations run on the thread pool.
        Console.WriteLine(textTask.Result);
        return;
    }

    /// <summary>
    /// Detects and performs OCR on the SoftwareBitmap.
    /// </summary>
    /// <param name="bitmap">A SoftwareBitmap that will be processed for OCR</param>
    /// <returns>OCRResult object</returns>
    private static async Task<OcrResult> detect(SoftwareBitmap bitmap)
    {
        // Always use TryCreateFromUserProfileLanguages in this case to correctly read the text.
        OcrEngine ocrEngine = OcrEngine.TryCreateFromUserProfileLanguages();
        // It is null when no language of the user profile has OCR support installed.
        if (ocrEngine == null)
            throw new InvalidOperationException("No OCR language of the user profile is installed");

        // Recognize text from image
        return await MyWaitUtil<OcrResult>.GetResultWithWaiting(ocrEngine.RecognizeAsync(bitmap));
    }

    /// <param name="path">Specify a file path that contains a text to OCR</param>
    /// <returns>Result text</returns>
    private static async Task<string> LoadImageAndOcr(string path)
    {
        // Load image as Stream
        StorageFile inputFile = await MyWaitUtil<StorageFile>.GetResultWithWaiting(StorageFile.GetFileFromPathAsync(Path.GetFullPath(path)));
        // Declared outside the using block so the bitmap outlives the stream.
        SoftwareBitmap softwareBitmap;
        // Decoding has to finish inside this block, because the decoder reads from the stream
        // being disposed.
        using (IRandomAccessStream stream = await MyWaitUtil<IRandomAccessStream>.GetResultWithWaiting(inputFile.OpenAsync(FileAccessMode.Read)))
        {
            // Create the decoder from the stream
            BitmapDecoder decoder = await MyWaitUtil<BitmapDecoder>.GetResultWithWaiting(BitmapDecoder.CreateAsync(stream));

            // Get the SoftwareBitmap representation of the file
            softwareBitmap = await MyWaitUtil<SoftwareBitmap>.GetResultWithWaiting(decoder.GetSoftwareBitmapAsync());
        }

        // Detect and perform OCR from SoftwareBitmap.
        OcrResult ocrResult = await detect(softwareBitmap);

        // Output result text
        return ocrResult.Text;
    }
}

// MyWaitUtil
public static class MyWaitUtil<T>
{
    public static async Task<T> GetResultWithWaiting(Windows.Foundation.IAsyncOperation<T> task)
    {
        // Polls the status every millisecond until the operation completes, instead of awaiting it
        // directly; while it is still Started the loop keeps going.
        while (task.Status != Windows.Foundation.AsyncStatus.Completed)
        {
            if (task.Status == Windows.Foundation.AsyncStatus.Error || task.Status == Windows.Foundation.AsyncStatus.Canceled)
            {
                // This goes to standard output, the same stream the recognized text is written to.
                Console.WriteLine("Error or Canceled");
                // Rethrows the operation's own error, so the caller sees the real cause.
                throw task.ErrorCode ?? new OperationCanceledException();
            }

            // Wait for 1ms
            await Task.Delay(1);
        }

        // Completed
        return task.GetResults();
    }
}
