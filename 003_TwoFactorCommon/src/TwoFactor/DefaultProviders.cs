using TwoFactor.Common.TwoFactor.Providers.Qr;
using TwoFactor.Common.TwoFactor.Providers.Rng;
using TwoFactor.Common.TwoFactor.Providers.Time;

namespace TwoFactor.Common.TwoFactor
{
    /// <summary>
    /// Every property returns a new instance on each access, so callers share no state through
    /// these getters.
    /// </summary>
    public class DefaultProviders
    {
        /// <summary>
        /// Gets the default rng provider.
        /// </summary>
        public static IRngProvider DefaultRngProvider
        {
            get
            {
                return new DefaultRngProvider();
            }
        }

        /// <summary>
        /// Gets the default qr code provider.
        /// </summary>
        public static IQrCodeProvider DefaultQrCodeProvider
        {
            get
            {
                return new DefaultQrCodeProvider();
            }
        }

        /// <summary>
        /// Gets the default time provider.
        /// </summary>
        public static ITimeProvider DefaultTimeProvider
        {
            get
            {
                // Codes are computed from UTC time.
                return new LocalMachineTimeProvider();
            }
        }
    }
}
