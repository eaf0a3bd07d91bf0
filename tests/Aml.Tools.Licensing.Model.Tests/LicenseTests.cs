/*
 * Tests License, ProductCatalog and Product with files in a temporary folder that Dispose deletes
 * together with its content. A license is read from an XML sample, saved and read back, its
 * features are checked for limits and permissions, and validation must fail whatever key is given.
 * Product catalogues are saved as JSON and loaded both from a path and from a stream. Keys
 * generated for a product are checked by signing and verifying data with ECDsa.
 */
using System.Security.Cryptography;
using System.Text;
using Aml.Tools.Licensing.Model;

namespace Aml.Tools.Licensing.Model.Tests
{
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// The sample holds a license model, a count limit, a forbidden feature and a feature name
        /// that the tests find under FeatureTypeEnum.Unknown.
        /// </summary>
        private const string LicenseXml = """
            <License>
              <Type>Standard</Type>
              <Expiration>2031-05-17T00:00:00</Expiration>
              <ProductFeatures>
                <Feature name="LicenseModel">Plus</Feature>
                <Feature name="MaxInternalElementCount">100</Feature>
                <Feature name="AMLEditor">false</Feature>
                <Feature name="NoSuchFeature">true</Feature>
              </ProductFeatures>
              <AdditionalAttributes>
                <Attribute name="ProductVersion">2.0.0</Attribute>
              </AdditionalAttributes>
              <Signature>c2lnbmF0dXJl</Signature>
            </License>
            """;

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose removes it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private License LoadedLicense()
        {
            var license = new License();
            // Load reports its problems through errors, which becomes the assertion message if
            // loading fails.
            Assert.True(license.Load(new MemoryStream(Encoding.UTF8.GetBytes(LicenseXml)), out var errors), errors);
            return license;
        }

        [Fact]
        public void LicenseSavedAndLoadedAgainKeepsModelExpiryAndVersion()
        {
            var path = Path.Combine(_folder, "saved.lic");
            LoadedLicense().Save(path);

            var license = new License();
            Assert.True(license.Load(path, out var errors), errors);

            Assert.Equal(LicenseModelEnum.Plus, license.LicenseModel);
            Assert.Equal(new DateTime(2031, 5, 17), license.ExpirationDate);
            Assert.Equal("2.0.0", license.ProductVersion);
            Assert.Equal(Portable.Licensing.LicenseType.Standard, license.OriginalLicenseType);
        }

        [Fact]
        public void FeaturesLimitCountsAndAllowOrForbid()
        {
            var license = LoadedLicense();

            // MaxInternalElementCount 100 is limited with MaxCount 100. AMLEditor false is neither
            // limited nor allowed. NoSuchFeature appears as Unknown with its raw value "true".
            // AMLValidator is absent from the sample, so the indexer returns null.
            Assert.True(license[FeatureTypeEnum.MaxInternalElementCount].IsLimited);
            Assert.Equal(100, license[FeatureTypeEnum.MaxInternalElementCount].MaxCount);
            Assert.False(license[FeatureTypeEnum.AMLEditor].IsLimited);
            Assert.False(license[FeatureTypeEnum.AMLEditor].IsAllowed);
            Assert.Equal("true", license[FeatureTypeEnum.Unknown].Value);
            Assert.Null(license[FeatureTypeEnum.AMLValidator]);
        }

        [Fact]
        public void ValidateRefusesTheLicenseWhateverKeyIsGiven()
        {
            var license = LoadedLicense();
            var product = new Product { Name = "key", Version = "2.0.0" };
            product.GenerateKeys();

            // The key pair is freshly generated, so it cannot have signed the sample. Validate
            // must return exactly one failure, and that failure must carry a message.
            var failure = Assert.Single(license.Validate(product.PublicKey));
            Assert.False(string.IsNullOrEmpty(failure.Message));
        }

        [Fact]
        public void DataThatIsNoLicenseDoesNotLoad()
        {
            var license = new License();

            // JSON that is no license fails with errors, a missing file fails too, and
            // ExpirationDate stays null after both failed loads.
            Assert.False(license.Load(new MemoryStream(Encoding.UTF8.GetBytes("{\"Products\":[]}")), out var errors));
            Assert.NotEmpty(errors);
            Assert.False(license.Load(Path.Combine(_folder, "missing.lic"), out errors));
            Assert.Null(license.ExpirationDate);
        }

        [Fact]
        public void CatalogSavedAndLoadedKeepsItsProductsAndKeys()
        {
            // The product name also serves as the password of the encrypted private key, as the
            // signing test shows when it imports the key.
            var product = new Product { Name = "passphrase", Version = "1.0.0" };
            product.GenerateKeys();
            var catalog = new ProductCatalog();
            catalog.Add(product);
            var path = Path.Combine(_folder, "Sign.key.json");
            catalog.Save(path);

            // A stream copied in and left at its end, as the signature data is read from a server.
            var copied = new MemoryStream();
            // The copied stream is left at its end position, so Load(Stream) must read from the
            // start by itself for the second pass to find the product.
            using (var file = File.OpenRead(path)) file.CopyTo(copied);

            foreach (var loaded in new[] { ProductCatalog.Load(path), ProductCatalog.Load(copied) })
            {
                var read = Assert.Single(loaded.Products);
                Assert.Equal(("passphrase", "1.0.0"), (read.Name, read.Version));
                Assert.Equal((product.PublicKey, product.PrivateKey), (read.PublicKey, read.PrivateKey));
            }
        }

        [Fact]
        public void FileThatIsNoCatalogLoadsAsNull()
        {
            var licenseFile = Path.Combine(_folder, "a.lic");
            File.WriteAllText(licenseFile, LicenseXml);
            var otherJson = Path.Combine(_folder, "a.profile.json");
            File.WriteAllText(otherJson, "{\"ServiceName\":\"server\"}");

            // Neither the license XML nor a JSON file of another kind loads as a catalogue; both
            // return null.
            Assert.Null(ProductCatalog.Load(licenseFile));
            Assert.Null(ProductCatalog.Load(otherJson));
        }

        [Fact]
        public void GeneratedKeyPairSignsAndVerifiesData()
        {
            var product = new Product { Name = "passphrase", Version = "1.0.0" };
            product.GenerateKeys();
            var data = Encoding.UTF8.GetBytes("<InstanceHierarchy Name=\"IH\"/>");

            using var signer = ECDsa.Create();
            // The private key is a Base64 encrypted PKCS#8 blob decrypted with the product name.
            // The public key is a Base64 SubjectPublicKeyInfo.
            signer.ImportEncryptedPkcs8PrivateKey(product.Name, Convert.FromBase64String(product.PrivateKey), out _);
            var signature = signer.SignData(data, HashAlgorithmName.SHA256);

            using var verifier = ECDsa.Create();
            verifier.ImportSubjectPublicKeyInfo(Convert.FromBase64String(product.PublicKey), out _);
            Assert.True(verifier.VerifyData(data, signature, HashAlgorithmName.SHA256));
            // Flipping the lowest bit of the first byte changes the data, so the same signature
            // must no longer verify.
            data[0] ^= 1;
            Assert.False(verifier.VerifyData(data, signature, HashAlgorithmName.SHA256));
        }
    }
}
