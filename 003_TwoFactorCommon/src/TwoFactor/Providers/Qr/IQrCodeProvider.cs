/*
 * Contract that renders text as QR image bytes and names their MIME type.
 */
namespace TwoFactor.Common.TwoFactor.Providers.Qr
{
    public interface IQrCodeProvider
    {
        string GetMimeType();

        byte[] GetQrCodeImage(string text, int size);
    }
}
