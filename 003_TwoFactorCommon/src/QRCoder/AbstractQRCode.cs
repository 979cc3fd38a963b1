/*
 * Holds the QRCoder matrix data that concrete renderers draw from. The data comes in through the
 * constructor or SetQRCodeData, and Dispose just drops the reference.
 */
using QRCoder;
namespace TwoFactor.Common.QRCoder
{
    public abstract class AbstractQRCode
    {
        protected QRCodeData QrCodeData { get; set; }

        protected AbstractQRCode()
        {

        }

        protected AbstractQRCode(QRCodeData data)
        {
            QrCodeData = data;
        }

        public virtual void SetQRCodeData(QRCodeData data)
        {
            QrCodeData = data;
        }

        public void Dispose()
        {
            QrCodeData = null;
        }

    }
}
