using System;

namespace TwoFactor.Common.TwoFactor.Providers.Time
{
    /// <summary>
    /// An exception that can be thrown from any <see cref="ITimeProvider"/> in the event that the current time provider cannot be utilized.
    /// This will prevent all codes from being calculated on the time provider. Use with caution.
    /// </summary>
    public class TimeProviderException : Exception
    {
        /// <summary>
        /// Takes only a message. No inner exception is carried.
        /// </summary>
        public TimeProviderException(string message) : base(message)
        {
        }
    }
}
