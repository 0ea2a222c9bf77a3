/*
 * Builds a barcode scanner page set up to read only CODE_128 codes, with the flash button shown
 * and the torch turned on from the start.
 */
namespace BriroVex.Helpers
{
    using System.Collections.Generic;
    using Xamarin.Forms;
    using ZXing;     // adds support for other barcode formats
    using ZXing.Mobile;
    using ZXing.Net.Mobile.Forms;
    using static Xamarin.Forms.Device;  // this enables use of the Device fully qualified

    public class Scanning
    {
        public static ZXingScannerPage GetScanningPage(string title, string bottomText)
        {

            // With PossibleFormats limited to one format, barcodes of any other type are not
            // reported. Setting AutoRotate to false keeps the scanner from following device
            // rotation.
            var page = new ZXingScannerPage(new MobileBarcodeScanningOptions
            {
                AutoRotate = false,
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.CODE_128 }
            })
            {
                Title = title,
                DefaultOverlayBottomText = bottomText,
                DefaultOverlayShowFlashButton = true,
                HasTorch = true,
                IsTorchOn = true
            };
            // The page is returned without being shown, so the caller must display it.
            return page;
        }
    }


}
