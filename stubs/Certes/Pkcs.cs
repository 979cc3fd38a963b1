// Stand-in for the Certes library (not served): certificate request (PKCS #10), the issued PEM
// chain and its PKCS #12 form, through Portable.BouncyCastle. Own code.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Certes.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Certes
{
    /// <summary>The issued certificate followed by its issuers, as the ACME server sent them.</summary>
    public class CertificateChain
    {
        private readonly string pem;

        internal CertificateChain(string pem)
        {
            this.pem = pem;
        }

        public string ToPem()
        {
            return pem;
        }

        public PfxBuilder ToPfx(IKey privateKey)
        {
            var reader = new PemReader(new StringReader(pem));
            var certificates = new List<X509Certificate>();
            for (object item; (item = reader.ReadObject()) != null;)
            {
                certificates.Add((X509Certificate)item);
            }
            return new PfxBuilder(certificates, (Key)privateKey);
        }
    }
}

namespace Certes.Pkcs
{
    public class CertificationRequestBuilder
    {
        private readonly Key key;
        private X509Name subject;

        public CertificationRequestBuilder(IKey key)
        {
            this.key = (Key)key;
        }

        /// <summary>DNS names besides the subject's common name.</summary>
        public IList<string> SubjectAlternativeNames { get; } = new List<string>();

        /// <summary>The subject as a distinguished name, for example "CN=www.example.com".</summary>
        public void AddName(string distinguishedName)
        {
            subject = new X509Name(distinguishedName);
        }

        /// <summary>
        /// The DER request, signed with the certificate key. The common name leads the subject
        /// alternative names, as the CA/Browser rules ask for every name of a certificate.
        /// </summary>
        public byte[] Generate()
        {
            var names = subject.GetValueList(X509Name.CN).Cast<string>().Concat(SubjectAlternativeNames).Distinct()
                .Select(name => new GeneralName(GeneralName.DnsName, name)).ToArray();
            var extensions = new X509ExtensionsGenerator();
            extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(names));
            var attribute = new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate()));
            string algorithm = key.Algorithm == KeyAlgorithm.RS256 ? "SHA256WITHRSA"
                : key.Algorithm == KeyAlgorithm.ES256 ? "SHA256WITHECDSA"
                : key.Algorithm == KeyAlgorithm.ES384 ? "SHA384WITHECDSA" : "SHA512WITHECDSA";
            return new Pkcs10CertificationRequest(new Asn1SignatureFactory(algorithm, key.Pair.Private), subject, key.Pair.Public, new DerSet(attribute)).GetDerEncoded();
        }
    }

    public class PfxBuilder
    {
        private readonly List<X509Certificate> certificates;
        private readonly Key key;

        internal PfxBuilder(List<X509Certificate> certificates, Key key)
        {
            this.certificates = certificates;
            this.key = key;
        }

        /// <summary>A PKCS #12 file holding the key and the chain under friendlyName.</summary>
        public byte[] Build(string friendlyName, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(key.Pair.Private), certificates.Select(c => new X509CertificateEntry(c)).ToArray());
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), new SecureRandom());
                return stream.ToArray();
            }
        }
    }
}
