/*
 * Produces bytes by hashing System.Random output and reports itself as not cryptographically
 * secure.
 */
using System;
using System.Security.Cryptography;

namespace TwoFactor.Common.TwoFactor.Providers.Rng
{
    public class HashRngProvider : IRngProvider
    {
        private HashAlgorithm _algorithm;

        public HashRngProvider(HashAlgorithm algorithm = null)
        {
            _algorithm = algorithm ?? HashAlgorithm.Create("HMACSHA256");
        }

        public bool IsCryptographicallySecure => false;

        public byte[] GetRandomBytes(int bytes)
        {
            byte[] randomNumber = new byte[bytes];
            // One byte per loop: the salt buffer, HashSize/8 long (32 bytes for the default
            // HMACSHA256), is refilled from Random, hashed, and one randomly chosen byte of the
            // hash is kept.
            byte[] salt = new byte[_algorithm.HashSize / 8]; // Divide by 8 to get bytes from bits
            var random = new Random();
            for (int i = 0; i < bytes; i++)
            {
                random.NextBytes(salt);
                salt = _algorithm.ComputeHash(salt);
                randomNumber[i] = salt[random.Next(0, salt.Length)];
            }
            return randomNumber;
        }
    }
}
