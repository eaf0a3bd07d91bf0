/*
 * Tracks the editor's current license in one static License that the other members read and
 * replace. CheckLicense scans the user license folder newest file first and validates each .lic
 * file against the public key matching its product version. If no file passes, it falls back to
 * the Standard licenses from the start page view model. The two LoadExistingLicenseFile overloads
 * validate an imported license and store it in that folder. Assigning a non-null EditorLicense
 * also passes it to the library server configuration, and the model flags and Information read
 * from it, so it has to be set before they are used.
 */
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Tools.Licensing.Model;
using Portable.Licensing.Validation;
using System;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Aml.Editor.Util
{
    internal class Licensing
    {
        /// <summary>
        /// Backing field; ResetToStandardLicense sets it to null when no license validates.
        /// </summary>
        private static License _editorLicense;

        internal static License EditorLicense { 
            get => _editorLicense; 
            private set
            {
                _editorLicense = value;
                if (value is not null)
                {
                    // Null is skipped, so clearing the license leaves the library server
                    // configuration as it was last set.
                    AMLLibraryServerConfiguration.UpdateWithLicence(value);
                }
            }
        }

        public static string Information
        {
            get
            {
                // Premium is tested before Plus; any other model, Free included, gives the free
                // text.
                if (Licensing.IsPremium)
                {
                    return $"Your PREMIUM license is valid until {Licensing.EditorLicense.ExpirationDate}";
                }
                else if (Licensing.IsPlus)
                {
                    return $"Your PLUS license is valid until {Licensing.EditorLicense.ExpirationDate}";
                }
                else
                {
                    return "You are using the FREE license";
                }
            }
        }

        internal static bool IsPremium
        {
            get
            {
                return EditorLicense.LicenseModel == LicenseModelEnum.Premium;
            }
        }

        internal static bool IsFree
        {
            get
            {
                return EditorLicense.LicenseModel == LicenseModelEnum.Free;
            }
        }
        internal static bool IsPlus
        {
            get
            {
                return EditorLicense.LicenseModel == LicenseModelEnum.Plus;
            }
        }

        /// <summary>
        /// TimeSpan.Days truncates toward zero: an expiry 10.7 days ahead gives 10, and one 3.4
        /// days past gives -3, so the result turns negative once the license has expired.
        /// </summary>
        internal static int RemainingDays(License editorLicense)
        {
            return ((DateTime)editorLicense?.ExpirationDate - DateTime.Now).Days;
        }

        /// <summary>
        /// Tries the product keys from highest version down, taking the first Standard license with
        /// that version. The shared builder keeps failures from every version tried, and the loop
        /// stops at the first license that validates. When no version has a license, EditorLicense
        /// and LicenseIsValid are left untouched.
        /// </summary>
        private static void LoadStandardLicense(out string errors)
        {
            errors = "";
            StringBuilder sb = new StringBuilder();
            foreach (var key in StartPageViewModel.AMLEditorProductKeys.Products.OrderByDescending(p => p.Version))
            {
                var license = StartPageViewModel.Licenses.FirstOrDefault(l => l.OriginalLicenseType == Portable.Licensing.LicenseType.Standard && l.ProductVersion == key.Version);
                if (license != null)
                {
                    // The license becomes current before validation, so an invalid one stays set
                    // until ResetToStandardLicense clears it.
                    EditorLicense = license;
                    var failures = EditorLicense.Validate(key.PublicKey).ToList();
                    LicenseIsValid = failures.Count == 0;
                    foreach (var failure in failures)
                    {
                        sb.AppendLine(failure.Message);
                        sb.AppendLine(failure.HowToResolve);
                    }
                    errors = sb.ToString();
                    if (LicenseIsValid)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Written only by CheckLicense and LoadStandardLicense; the import methods leave it
        /// unchanged.
        /// </summary>
        internal static bool LicenseIsValid { get; private set; }

        internal static void CheckLicense(bool isSilent, out string errors)
        {
            // One instance is passed to Load for every file in turn; the instance that passes is
            // the one assigned to EditorLicense.
            var license = new License();
            HasErrors = false;
            errors = "";
            var directory = new DirectoryInfo(AMLUtils.UserLicenseFolder);
            // The folder is created first so the GetFiles call below has a directory to enumerate
            // on first run.
            if (!directory.Exists)
            {
                Directory.CreateDirectory(AMLUtils.UserLicenseFolder);
            }
            StringBuilder sb = new StringBuilder();
            LicenseIsValid = false;
            // Most recently written file first, so a newer license wins over older ones in the
            // folder.
            foreach (var file in directory.GetFiles("*.lic").OrderByDescending(f => f.LastWriteTime))
            {
                if (!LicenseIsValid && license.Load(file.FullName, out errors))
                {
                    string productKey = ProductKey(license);
                    var failures = license.Validate(productKey).ToList();
                    foreach (var failure in failures)
                    {
                        sb.AppendLine($"{file.Name}: {failure.Message}");
                        sb.AppendLine(failure.HowToResolve);
                    }
                    // Grace window: a license counts as valid while RemainingDays is above -14.
                    // Expired 13.2 days ago gives -13 and is accepted; expired 14.0 days ago gives
                    // -14 and is rejected.
                    if (failures.Count <= 0 && Licensing.RemainingDays(license) > -14) 
                    {
                        // Warns for anything under 14 days, including licenses already in the
                        // grace window, unless the caller asked for silence.
                        if(Licensing.RemainingDays(license) < 14 && !isSilent)
                        {
                            var result = MessageBox.Show($"Your license for the AutomationML Editor will expire in {RemainingDays(license)} days!", "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        LicenseIsValid = true;
                        break;
                    }
                }
            }
            if(!LicenseIsValid)
            {
                // The reported text is the last Load error, then the per-file failures, then what
                // the Standard fallback adds. HasErrors is set only if that combined text is
                // non-empty.
                errors += sb.ToString();
                errors += ResetToStandardLicense(sb);
                HasErrors = !string.IsNullOrEmpty(errors);
            }
            else
            {
                // Clears failures gathered from older files that were tried before the accepted
                // one.
                errors = "";
                EditorLicense = license;
            }
            // Raised on both paths so the title is re-read after the license state changes.
            MainViewModel.Instance.RaisePropertyChanged("Title");
        }
        public static bool HasErrors { get; set; }

        /// <summary>
        /// If a Standard license validates, the method returns its error text and EditorLicense
        /// keeps that license. Otherwise EditorLicense becomes null and the method returns the
        /// caller's builder text with the Standard errors appended.
        /// </summary>
        private static string ResetToStandardLicense(StringBuilder sb)
        {
            string freeErrors = null;
            LoadStandardLicense(out freeErrors);
            if (!LicenseIsValid)
            {
                sb.AppendLine(freeErrors);
                freeErrors = sb.ToString();
                EditorLicense = null;
            }
            return freeErrors;
        }

        /// <summary>
        /// Rejects a file whose name already exists in the license folder, before it is loaded. A
        /// failed Load returns false with Load's own errors.
        /// </summary>
        internal static bool LoadExistingLicenseFile(string licenseFile, out string errors)
        {
            var targetLicense = Path.Combine(AMLUtils.UserLicenseFolder, Path.GetFileName(licenseFile));
            if(File.Exists(targetLicense))
            {
                errors = "This license is already installed";
                return false;
            }
            StringBuilder sb = new StringBuilder();
            var license = new License();
            if (license.Load(licenseFile, out errors))
            {
                var productKey = ProductKey(license);
                var failures = license.Validate(productKey);
                foreach (var failure in failures)
                {
                    sb.AppendLine(failure.Message);
                    sb.AppendLine(failure.HowToResolve);
                }
                errors = sb.ToString();
                // Any failure text rejects the license. On success the license becomes current
                // before the file is copied into the folder.
                if (!string.IsNullOrEmpty(errors))
                {
                    return false;
                }
                EditorLicense = license;
                File.Copy(licenseFile, targetLicense, true);
                HasErrors = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the path overload, nothing checks for an existing file with the same name. The
        /// validated license is written with Save under fileName.
        /// </summary>
        internal static bool LoadExistingLicenseFile(Stream licenseFile, string fileName, out string errors)
        {
            StringBuilder sb = new StringBuilder();
            var license = new License();
            if (license.Load(licenseFile, out errors))
            {
                var productKey = ProductKey(license);
                var failures = license.Validate(productKey);
                foreach (var failure in failures)
                {
                    sb.AppendLine(failure.Message);
                    sb.AppendLine(failure.HowToResolve);
                }
                errors = sb.ToString();
                if (!string.IsNullOrEmpty(errors))
                {
                    return false;
                }
                var targetLicense = Path.Combine(AMLUtils.UserLicenseFolder, fileName);
                license.Save(targetLicense);
                EditorLicense = license;
                HasErrors = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the public product key for a license. To find the correct key, the product version will be checked.
        /// Should the license not to contain a version, the latest key will be returned.
        /// </summary>
        /// <param name="license">License, which should be checked</param>
        /// <returns>Public key</returns>
        private static string ProductKey(License license)
        {
            // Falls back to the key with the lowest version. With no product keys configured the
            // key is null, and the licence fails its validation.
            var publicKey = StartPageViewModel.AMLEditorProductKeys.Products.OrderBy(p => p.Version).FirstOrDefault()?.PublicKey;
            // A license whose version matches a configured product uses that product's key. A
            // missing or unmatched version keeps the fallback key.
            if (!string.IsNullOrEmpty(license.ProductVersion))
            {
                var product = StartPageViewModel.AMLEditorProductKeys.Products.FirstOrDefault(p => p.Version == license.ProductVersion);
                if (product != null)
                {
                    publicKey = product.PublicKey;
                }
            }
            return publicKey;
        }
    }
}
