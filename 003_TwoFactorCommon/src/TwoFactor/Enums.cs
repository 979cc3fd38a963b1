namespace TwoFactor.Common.TwoFactor
{
    public class Enums
    {
        /// <summary>
        /// Members are numbered 0 to 3 in declaration order. Inserting or reordering members
        /// changes the numbers of the later ones.
        /// </summary>
        public enum Algorithm
        {
            // TOTP RFC https://tools.ietf.org/html/rfc6238
            // and the base OTP RFC https://tools.ietf.org/html/rfc4226
            // defines using only SHA1, however SHA256 and SHA512 are also valid.
            // The defacto authenticator by Google defines using only SHA1.
            SHA1,

            SHA256,
            SHA512,

            /// <summary>
            /// MD5 is not a valid algorithm according to the RFC and will not work with most authenticator implementations.
            /// This value should only be used when creating a <see cref="TOTP"/> with a <see cref="HashRngProvider"/> for an insecure token.
            /// </summary>
            MD5
        }

        /// <summary>
        /// Members are numbered in declaration order: RequireSecure is 0 and is the default value
        /// of the enum.
        /// </summary>
        public enum CryptoSecureRequirement
        {
            /// <summary>
            /// This will require a cryptographically secure rng provider, throwing an exception if one is not provided.
            /// </summary>
            RequireSecure,

            /// <summary>
            /// This will allow an insecure rng provider to be provided.
            /// Libraries that depend on this library should always use this parameter when generating a <see cref="TOTP"/> or <see cref="HOTP"/> token.
            /// </summary>
            AllowInsecure
        }
    }
}
