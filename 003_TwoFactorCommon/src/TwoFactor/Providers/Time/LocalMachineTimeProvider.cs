using System;

namespace TwoFactor.Common.TwoFactor.Providers.Time
{
    /// <summary>
    /// An <see cref="ITimeProvider"/> that uses the current UTC time on the local machine for computing codes.
    /// </summary>
    public class LocalMachineTimeProvider : ITimeProvider
    {
        /// <summary>
        /// UTC keeps codes independent of time zone and daylight-saving changes on this machine.
        /// </summary>
        public DateTime GetTime()
        {
            return DateTime.UtcNow;
        }
    }
}
