/*
 * Contract for a random byte source that reports whether it is cryptographically secure.
 */
namespace TwoFactor.Common.TwoFactor.Providers.Rng
{
    public interface IRngProvider
    {
        bool IsCryptographicallySecure { get; }

        byte[] GetRandomBytes(int bytes);
    }
}
