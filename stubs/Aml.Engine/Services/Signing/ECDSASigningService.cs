// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Aml.Engine.CAEX;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// A CAEX object that can carry a digital signature: a class library.
    /// </summary>
    public interface IDigitalSigned : ICAEXWrapper
    {
    }

    /// <summary>
    /// The signature a library carries in itself: an AdditionalInformation holding a Signature
    /// element with the signer, the public key and the signature.
    /// </summary>
    public static class CAEXSignatureHeader
    {
        internal const string SignatureTag = "Signature";

        internal static IEnumerable<XElement> Headers(XElement library)
            => library.Elements(library.Name.Namespace + "AdditionalInformation").Where(e => e.Element(e.Name.Namespace + SignatureTag) != null);

        /// <summary>
        /// Removes the signature the library carries.
        /// </summary>
        public static void DeleteSignature(CAEXObject library) => Headers(library.Node).ToList().ForEach(e => e.Remove());

        /// <summary>
        /// The signature the library carries, or null when it carries none.
        /// </summary>
        public static string Signature(CAEXObject library) => Headers(library.Node).Select(e => e.Element(e.Name.Namespace + SignatureTag).Value).FirstOrDefault();

        internal static void Write(CAEXObject library, string signature, string signer, string publicKey)
        {
            DeleteSignature(library);
            XNamespace ns = library.Node.Name.Namespace;
            var header = new XElement(ns + "AdditionalInformation",
                new XElement(ns + SignatureTag, new XAttribute("Signer", signer ?? string.Empty), new XAttribute("PublicKey", publicKey ?? string.Empty), signature));
            Schema.AMLSchemaManager.AddChild(library.Node, header);
        }
    }

}

namespace Aml.Engine.Services.Signing
{
    /// <summary>
    /// Signs class libraries with ECDSA (SHA-256) and verifies their signatures. A signature is
    /// taken over the library's XML without whitespace and without the signature it carries.
    /// Keys are base64 (private: PKCS#8, encrypted with the signer's name, or plain; public:
    /// SubjectPublicKeyInfo) or PEM.
    /// </summary>
    public class ECDSASigningService
    {
        public static ECDSASigningService Register()
        {
            var service = new ECDSASigningService();
            ServiceLocator.Register(service);
            return service;
        }

        public static void UnRegister() => ServiceLocator.UnRegister<ECDSASigningService>();

        private static byte[] Content(CAEXObject library)
        {
            var copy = new XElement(library.Node);
            CAEXSignatureHeader.Headers(copy).ToList().ForEach(e => e.Remove());
            foreach (var text in copy.DescendantNodes().OfType<XText>().Where(t => string.IsNullOrWhiteSpace(t.Value)).ToList()) text.Remove();
            return Encoding.UTF8.GetBytes(copy.ToString(SaveOptions.DisableFormatting));
        }

        private static ECDsa PrivateKey(string key, string password)
        {
            var ecdsa = ECDsa.Create();
            if (key.TrimStart().StartsWith("-----"))
            {
                if (key.Contains("ENCRYPTED")) ecdsa.ImportFromEncryptedPem(key, password);
                else ecdsa.ImportFromPem(key);
                return ecdsa;
            }
            var bytes = Convert.FromBase64String(key);
            try
            {
                ecdsa.ImportEncryptedPkcs8PrivateKey(password ?? string.Empty, bytes, out _);
            }
            catch (CryptographicException)
            {
                try
                {
                    ecdsa.ImportPkcs8PrivateKey(bytes, out _);
                }
                catch (CryptographicException)
                {
                    ecdsa.ImportECPrivateKey(bytes, out _);
                }
            }
            return ecdsa;
        }

        private static ECDsa PublicKey(string key)
        {
            var ecdsa = ECDsa.Create();
            if (key.TrimStart().StartsWith("-----")) ecdsa.ImportFromPem(key);
            else ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(key), out _);
            return ecdsa;
        }

        /// <summary>
        /// The signature of the library (base64), or null when the key cannot be read.
        /// </summary>
        public string ComputeSignature(CAEXObject library, string privateKey, string signerName)
        {
            if (library == null || string.IsNullOrEmpty(privateKey)) return null;
            try
            {
                using var key = PrivateKey(privateKey, signerName);
                return Convert.ToBase64String(key.SignData(Content(library), HashAlgorithmName.SHA256));
            }
            catch (Exception e) when (e is CryptographicException or FormatException or ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Signs the library and writes the signature into it, with the signer and public key.
        /// Returns the signature, or null when the key cannot be read.
        /// </summary>
        public string CreateSignature(CAEXObject library, string privateKey, string signerName, string publicKey)
        {
            if (library == null) return null;
            CAEXSignatureHeader.DeleteSignature(library);
            var signature = ComputeSignature(library, privateKey, signerName);
            if (signature != null) CAEXSignatureHeader.Write(library, signature, signerName, publicKey);
            return signature;
        }

        /// <summary>
        /// Whether the signature was made over the library with the private key of the public key.
        /// </summary>
        public bool VerifySignature(CAEXObject library, string signature, string publicKey)
        {
            if (library == null || string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(publicKey)) return false;
            try
            {
                using var key = PublicKey(publicKey);
                return key.VerifyData(Content(library), Convert.FromBase64String(signature), HashAlgorithmName.SHA256);
            }
            catch (Exception e) when (e is CryptographicException or FormatException or ArgumentException)
            {
                return false;
            }
        }
    }
}
