/*
 * Renders text as a JPEG QR code with error correction level Q and returns the raw image bytes,
 * matching the MIME type GetMimeType reports.
 */
using QRCoder;
namespace TwoFactor.Common.TwoFactor.Providers.Qr
{
    using System.Drawing;
    using QRCoder;

    public class DefaultQrCodeProvider : IQrCodeProvider
    {
        public string GetMimeType()
        {
            return "image/jpeg";
        }

        public byte[] GetQrCodeImage(string text, int size)
        {
            using (var qrGenerator = new QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new Base64QRCode(qrCodeData))
            {
                // size is pixels per module and the true argument draws the quiet-zone border; the
                // base64 output is decoded back to bytes.
                var base64QrCodeImage = qrCode.GetGraphic(size, Color.Black, Color.White, true, Base64QRCode.ImageType.Jpeg);
                return System.Convert.FromBase64String(base64QrCodeImage);
            }
        }
    }
}
