namespace Aml.Tools.Licensing.Model;

using System.Security.Cryptography;

/// <summary>
/// A product version with its signing key pair. Both keys are Base64 text: the public key as
/// SubjectPublicKeyInfo, the private key as PKCS#8 encrypted with the product name as passphrase.
/// </summary>
public class Product
{
    public string Name { get; set; }

    public string Version { get; set; }

    public string PublicKey { get; set; }

    public string PrivateKey { get; set; }

    /// <summary>
    /// Makes a new ECDSA key pair on the P-256 curve.
    /// </summary>
    public void GenerateKeys()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        PublicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
        PrivateKey = Convert.ToBase64String(key.ExportEncryptedPkcs8PrivateKey(Name,
            new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 100_000)));
    }
}
