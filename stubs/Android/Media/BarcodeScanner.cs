// Stand-in for the ZXing.Net.Mobile Xamarin plug-in (ZXing.Mobile, ZXing.Net.Mobile.Android): a scan takes the
// device camera's next image and decodes it with ZXing.Net for the requested formats. ZXing.Result and
// ZXing.BarcodeFormat are ZXing.Net's own.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>Also try the image turned by quarter turns.</summary>
        public bool AutoRotate { get; set; }

        /// <summary>The formats to look for; empty means all of them.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        internal static global::Android.App.Application Application { get; private set; }

        public static void Initialize(global::Android.App.Application application) => Application = application;

        public bool UseCustomOverlay { get; set; }
        public global::Android.Views.View CustomOverlay { get; set; }
        public bool IsTorchOn { get; private set; }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>The barcode in the camera's next image, or null when the user cancels or none is found.</summary>
        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            string imagePath = global::Android.Host.Device.Current?.TakeCameraImage();
            if (imagePath == null) return null;
            return await Task.Run(() => Decode(imagePath, options ?? new MobileBarcodeScanningOptions()));
        }

        internal static Result Decode(string imagePath, MobileBarcodeScanningOptions options)
        {
            using (var codec = SKCodec.Create(imagePath))
            {
                if (codec == null) return null;
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                using (var bitmap = SKBitmap.Decode(codec, info))
                {
                    if (bitmap == null) return null;
                    var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
                    reader.Options.TryHarder = true;
                    if (options.PossibleFormats?.Count > 0) reader.Options.PossibleFormats = options.PossibleFormats;
                    return reader.Decode(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                }
            }
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    /// <summary>The scanner's camera permission, kept with the device's other runtime permissions.</summary>
    public static class PermissionsHandler
    {
        const int RequestCode = 27;
        static readonly string[] Camera = { "android.permission.CAMERA" };

        public static bool NeedsPermissionRequest(global::Android.Content.Context context) => !DevicePermissions.AllGranted(Camera);

        public static async Task<bool> RequestPermissionsAsync(global::Android.App.Activity activity)
        {
            await DevicePermissions.RequestAsync(activity, RequestCode, Camera);
            return DevicePermissions.AllGranted(Camera);
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) =>
            DevicePermissions.Record(permissions, grantResults);
    }
}
