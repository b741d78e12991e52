// Stand-in for the ZXing.Net.Maui.Controls package, which no registry here serves. A camera is a
// device: the view decodes each picture handed to it with the served ZXing.Net and, while it is
// detecting, raises BarcodesDetected on a camera thread with what it read.
using ZXing;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit/zxing", "ZXing.Net.Maui.Controls")]

namespace ZXing.Net.Maui
{
    public class BarcodeResult
    {
        public BarcodeResult(string value) => Value = value;

        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public static readonly BindableProperty IsDetectingProperty = BindableProperty.Create(nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true);

        public bool IsDetecting { get => (bool)GetValue(IsDetectingProperty); set => SetValue(IsDetectingProperty, value); }

        public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

        /// <summary>
        /// The camera sees a picture (32-bit BGRA pixels, as ZXing.Net's pixel-data writer makes them).
        /// Returns whether a barcode was read and reported.
        /// </summary>
        public async Task<bool> SeeAsync(byte[] bgra32, int width, int height)
        {
            if (!IsDetecting)
                return false;
            var reader = new BarcodeReaderGeneric();
            var result = reader.Decode(new RGBLuminanceSource(bgra32, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result == null)
                return false;
            var args = new BarcodeDetectionEventArgs(new[] { new BarcodeResult(result.Text) });
            await Task.Run(() => BarcodesDetected?.Invoke(this, args));
            return true;
        }
    }

    public static class CameraViewExtensions
    {
        /// <summary>The real package registers the camera view's handler here; without a screen there is nothing to register.</summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}
