// Stand-in for ZXing.Net.Mobile.Forms, which NuGet doesn't serve here, on the served ZXing.Net and
// ImageSharp. The camera can't be had: the frame it sees is the PNG file that BRIROVEX_CAMERA names.
namespace ZXing.Mobile
{
    using System.Collections.Generic;

    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    using System;
    using System.Threading.Tasks;
    using SixLabors.ImageSharp.PixelFormats;
    using Xamarin.Forms;
    using ZXing.Mobile;

    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        private readonly MobileBarcodeScanningOptions options;
        private readonly Label overlay = new Label();

        public ZXingScannerPage(MobileBarcodeScanningOptions options)
        {
            this.options = options;
            Content = overlay;
        }

        public event ScanResultDelegate OnScanResult;

        public string DefaultOverlayBottomText { get => overlay.Text; set => overlay.Text = value; }
        public bool DefaultOverlayShowFlashButton { get; set; }
        public bool HasTorch { get; set; }
        public bool IsTorchOn { get; set; }
        public bool IsScanning { get; set; }

        /// <summary>Starts scanning: the frame is decoded off the main thread, and a barcode of the
        /// wanted formats is raised from there, as the camera does.</summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            Task.Run(() =>
            {
                var result = Decode(Environment.GetEnvironmentVariable("BRIROVEX_CAMERA"));
                if (result != null && IsScanning)
                    OnScanResult?.Invoke(result);
            });
        }

        private Result Decode(string framePath)
        {
            if (string.IsNullOrEmpty(framePath))
                return null;

            using (var frame = SixLabors.ImageSharp.Image.Load<Rgb24>(framePath))
            {
                var pixels = new byte[frame.Width * frame.Height * 3];
                frame.CopyPixelDataTo(pixels);
                var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
                reader.Options.PossibleFormats = options.PossibleFormats;
                return reader.Decode(pixels, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.RGB24);
            }
        }
    }
}
