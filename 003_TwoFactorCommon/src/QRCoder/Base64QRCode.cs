/*
 * Renders QR code data as an image and returns that image as Base64 text in PNG, JPEG or GIF
 * format. Every GetGraphic overload passes through to the QRCoder QRCode renderer held in qr. It
 * encodes the returned bitmap through BitmapToBase64, then disposes the bitmap. SetQRCodeData
 * hands new data to that renderer, and the IDisposable contract is met by the inherited Dispose.
 */
using QRCoder;
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace TwoFactor.Common.QRCoder {
    public class Base64QRCode : AbstractQRCode, IDisposable {
        public enum ImageType {
            Gif,
            Jpeg,
            Png
        }

        /// <summary>
        /// Does the actual drawing; the data it holds is what every GetGraphic call renders.
        /// </summary>
        private QRCode qr;

        public Base64QRCode() {
            qr = new QRCode();
        }

        public Base64QRCode(QRCodeData data)
            : base(data) {
            qr = new QRCode(data);
        }

        public override void SetQRCodeData(QRCodeData data) {
            qr.SetQRCodeData(data);
        }

        public string GetGraphic(int pixelsPerModule) {
            // Defaults are black modules on white, quiet zones drawn, and PNG output.
            return GetGraphic(pixelsPerModule, Color.Black, Color.White, true);
        }

        public string GetGraphic(int pixelsPerModule, string darkColorHtmlHex, string lightColorHtmlHex, bool drawQuietZones = true, ImageType imgType = ImageType.Png) {
            // Colours are parsed by ColorTranslator.FromHtml, so "#000000" or "Black" both work; a
            // string it can't parse throws from there.
            return GetGraphic(pixelsPerModule, ColorTranslator.FromHtml(darkColorHtmlHex), ColorTranslator.FromHtml(lightColorHtmlHex), drawQuietZones, imgType);

        }

        public string GetGraphic(int pixelsPerModule, Color darkColor, Color lightColor, bool drawQuietZones = true, ImageType imgType = ImageType.Png) {
            string base64 = string.Empty;
            // The using block disposes the bitmap as soon as its bytes are encoded, so callers
            // only ever hold the string.
            using (var bmp = qr.GetGraphic(pixelsPerModule,
                darkColor,
                lightColor,
                drawQuietZones)) {
                base64 = BitmapToBase64(bmp, imgType);
            }
            return base64;
        }

        public string GetGraphic(int pixelsPerModule, Color darkColor, Color lightColor, Bitmap icon, int iconSizePercent = 15, int iconBorderWidth = 6, bool drawQuietZones = true, ImageType imgType = ImageType.Png){
            string base64 = string.Empty;
            using (var bmp = qr.GetGraphic(pixelsPerModule,
                darkColor,
                lightColor,
                icon,
                iconSizePercent, iconBorderWidth, drawQuietZones)) {
                base64 = BitmapToBase64(bmp, imgType);
            }
            return base64;
        }

        private string BitmapToBase64(Bitmap bmp, ImageType imgType) {
            string base64 = string.Empty;
            ImageFormat imgFormat;
            // Any value outside the three enum members falls back to PNG; for example,
            // (ImageType)7 encodes as PNG.
            switch (imgType) {
                case ImageType.Png:
                    imgFormat = ImageFormat.Png;
                    break;
                case ImageType.Jpeg:
                    imgFormat = ImageFormat.Jpeg;
                    break;
                case ImageType.Gif:
                    imgFormat = ImageFormat.Gif;
                    break;
                default:
                    imgFormat = ImageFormat.Png;
                    break;
            }
            // Saving to memory and converting the whole buffer gives the complete image file
            // bytes, header included, as plain Base64 with no data-URI prefix.
            using (var stream = new System.IO.MemoryStream()) {
                bmp.Save(stream, imgFormat);
                base64 = Convert.ToBase64String(stream.ToArray());
            }
            return base64;
        }
    }
}
