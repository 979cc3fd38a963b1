// Stand-in for the Certes library (not served): keys for ACME accounts and certificates, through
// Portable.BouncyCastle. Own code, written from CertificateManager's calls and RFC 7515/7517/7638.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Certes
{
    /// <summary>JWS algorithms: ECDSA on P-256, P-384 and P-521, or RSA (2048 bits) with SHA-256.</summary>
    public enum KeyAlgorithm
    {
        RS256,
        ES256,
        ES384,
        ES512
    }

    /// <summary>
    /// Only ToPem is declared on this stub's interface, whereas the Certes IKey also exposes the
    /// key's algorithm, its JSON Web Key and a DER form, so code that reaches them through IKey
    /// builds only against the real library.
    /// </summary>
    public interface IKey
    {
        string ToPem();
    }

    public static class KeyFactory
    {
        private static readonly SecureRandom random = new SecureRandom();

        public static IKey NewKey(KeyAlgorithm algorithm)
        {
            IAsymmetricCipherKeyPairGenerator generator;
            if (algorithm == KeyAlgorithm.RS256)
            {
                generator = new RsaKeyPairGenerator();
                generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), random, 2048, 100));
            }
            else
            {
                generator = new ECKeyPairGenerator();
                var curve = algorithm == KeyAlgorithm.ES256 ? SecObjectIdentifiers.SecP256r1
                    : algorithm == KeyAlgorithm.ES384 ? SecObjectIdentifiers.SecP384r1 : SecObjectIdentifiers.SecP521r1;
                generator.Init(new ECKeyGenerationParameters(curve, random));
            }
            return new Key(algorithm, generator.GenerateKeyPair());
        }

        /// <summary>Reads a PEM key pair ("EC PRIVATE KEY" or "RSA PRIVATE KEY").</summary>
        public static IKey FromPem(string pem)
        {
            var pair = (AsymmetricCipherKeyPair)new PemReader(new StringReader(pem)).ReadObject();
            if (pair.Public is RsaKeyParameters)
            {
                return new Key(KeyAlgorithm.RS256, pair);
            }
            int bits = ((ECPublicKeyParameters)pair.Public).Parameters.Curve.FieldSize;
            return new Key(bits <= 256 ? KeyAlgorithm.ES256 : bits <= 384 ? KeyAlgorithm.ES384 : KeyAlgorithm.ES512, pair);
        }
    }

    internal class Key : IKey
    {
        internal readonly AsymmetricCipherKeyPair Pair;

        internal Key(KeyAlgorithm algorithm, AsymmetricCipherKeyPair pair)
        {
            Algorithm = algorithm;
            Pair = pair;
        }

        internal KeyAlgorithm Algorithm { get; }

        public string ToPem()
        {
            var text = new StringWriter();
            var writer = new PemWriter(text);
            writer.WriteObject(Pair);
            writer.Writer.Flush();
            return text.ToString();
        }

        /// <summary>The public key as a JWK, members in the order RFC 7638 hashes them.</summary>
        internal JObject Jwk()
        {
            if (Pair.Public is RsaKeyParameters rsa)
            {
                return new JObject { ["e"] = Base64Url(rsa.Exponent.ToByteArrayUnsigned()), ["kty"] = "RSA", ["n"] = Base64Url(rsa.Modulus.ToByteArrayUnsigned()) };
            }
            var ec = (ECPublicKeyParameters)Pair.Public;
            var point = ec.Q.Normalize();
            return new JObject
            {
                ["crv"] = "P-" + ec.Parameters.Curve.FieldSize,
                ["kty"] = "EC",
                ["x"] = Base64Url(point.AffineXCoord.GetEncoded()),
                ["y"] = Base64Url(point.AffineYCoord.GetEncoded())
            };
        }

        /// <summary>RFC 7638 thumbprint: SHA-256 of the JWK's required members, no white space.</summary>
        internal string Thumbprint()
        {
            using (var sha = SHA256.Create())
            {
                return Base64Url(sha.ComputeHash(Encoding.UTF8.GetBytes(Jwk().ToString(Newtonsoft.Json.Formatting.None))));
            }
        }

        /// <summary>JWS signature: RSASSA-PKCS1-v1_5, or ECDSA as the fixed-length R || S of RFC 7518.</summary>
        internal byte[] Sign(byte[] data)
        {
            ISigner signer;
            switch (Algorithm)
            {
                case KeyAlgorithm.RS256:
                    signer = new RsaDigestSigner(new Sha256Digest());
                    break;
                case KeyAlgorithm.ES256:
                    signer = new DsaDigestSigner(new ECDsaSigner(), new Sha256Digest(), PlainDsaEncoding.Instance);
                    break;
                case KeyAlgorithm.ES384:
                    signer = new DsaDigestSigner(new ECDsaSigner(), new Sha384Digest(), PlainDsaEncoding.Instance);
                    break;
                default:
                    signer = new DsaDigestSigner(new ECDsaSigner(), new Sha512Digest(), PlainDsaEncoding.Instance);
                    break;
            }
            signer.Init(true, Pair.Private);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        internal static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
