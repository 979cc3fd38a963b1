/*
 * Fills a new array of the requested length from one static RNGCryptoServiceProvider shared by
 * every instance, and reports itself as cryptographically secure.
 */
using System.Security.Cryptography;

namespace TwoFactor.Common.TwoFactor.Providers.Rng
{
    public class DefaultRngProvider : IRngProvider
    {
        public bool IsCryptographicallySecure => true;

        private static readonly RNGCryptoServiceProvider _rngcryptoserviceprovider = new RNGCryptoServiceProvider();

        public byte[] GetRandomBytes(int bytes)
        {
            var randomNumber = new byte[bytes];
            _rngcryptoserviceprovider.GetBytes(randomNumber);
            return randomNumber;
        }
    }
}
