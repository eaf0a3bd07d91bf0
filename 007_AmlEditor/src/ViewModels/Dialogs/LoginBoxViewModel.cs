/*
 * Holds the login dialog's user name and password. It restores a stored password when a user name
 * with saved credentials is entered, and stores the password on request. Both directions go
 * through Windows data protection scoped to the current user, with the bytes encoded as ASCII.
 */
using System.Security.Cryptography;
using System.Text;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels.Dialogs;

public class LoginBoxViewModel : DialogViewModel
{
    static readonly byte[] s_additionalEntropy = [0, 0, 0, 0, 0];
    bool _pwdSave;
    string _userName;

    public LoginBoxViewModel()
    {
        HasCloseButton=true;
    }

    public string UserName
    {
        get => _userName;
        set
        {
            // Looks up saved credentials only when the name actually changes to a non-empty value
            // that has an entry.
            if (!Set(ref _userName, value) 
                || string.IsNullOrEmpty(value) 
                || !AMLUtils.GetCredentials(UserName, out var toprotect))
            {
                return;
            }
            var p = Unprotect(toprotect);
            if (p == null)
            {
                return;
            }
            Password = Encoding.ASCII.GetString(p);
            // Password is a plain auto-property without notification, so the change is raised by
            // hand for the binding to show the restored value.
            RaisePropertyChanged(nameof(Password));
        }
    }

    public string Password { get; set; }

    public bool PWDSave
    {
        get => _pwdSave;
        set => Set(ref _pwdSave, value);
    }

    internal void SavePassword()
    {
        // Nothing is stored unless the user ticked the save option.
        if (!PWDSave)
        {
            return;
        }
        var toprotect = Encoding.ASCII.GetBytes(Password);
        AMLUtils.SaveCredentials(UserName, Protect(toprotect));
    }

    /// <summary>
    /// Returns null instead of throwing when encryption fails, after writing the exception to the
    /// console.
    /// </summary>
    public static byte[] Protect(byte[] data)
    {
        try
        {
            // Encrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted
            //  only by the same current user.
            return ProtectedData.Protect(data, s_additionalEntropy, DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException e)
        {
            Console.WriteLine("Data was not encrypted. An error occurred.");
            Console.WriteLine(e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Returns null when decryption fails, for example for data protected by another user; the
    /// UserName setter then leaves Password unchanged.
    /// </summary>
    public static byte[] Unprotect(byte[] data)
    {
        try
        {
            //Decrypt the data using DataProtectionScope.CurrentUser.
            return ProtectedData.Unprotect(data, s_additionalEntropy,
                DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException e)
        {
            Console.WriteLine("Data was not decrypted. An error occurred.");
            Console.WriteLine(e.ToString());
            return null;
        }
    }
}
