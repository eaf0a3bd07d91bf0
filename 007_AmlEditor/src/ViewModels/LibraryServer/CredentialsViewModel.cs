using Aml.Editor.MVVMBase;
using Aml.Engine.Services.Interfaces;

namespace Aml.Editor.ViewModels.LibraryServer;

/// <summary>
/// Describes the <see cref="ICredentials"/> Viewmodel that can show the dialoges to input the <see cref="UserName"/> and <see cref="PassWord"/>. See also for the <see cref="IsAnonymous"/> properties.
/// </summary>
public abstract class CredentialsViewModel : ViewModelBase
{
    /// <summary>
    /// Called after the user name or the anonymous flag changes, so the derived display name
    /// follows the credentials.
    /// </summary>
    internal abstract void UpdateName();
    /// <summary>
    /// Gets the <see cref="ICredentials"/> this instance is wrapped around.
    /// </summary>
    public ICredentials Credentials { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CredentialsViewModel"/> class.
    /// </summary>
    /// <param name="credentials">The <see cref="ICredentials"/> this instance is wrapped around.</param>
    public CredentialsViewModel(ICredentials credentials)
    {
        Credentials = credentials;
    }

    /// <summary>
    /// Gets or sets if the user anonymously accesses the service.
    /// </summary>
    public bool IsAnonymous
    {
        // Anonymous access is not stored separately; it is inferred from the literal user name
        // "anonymous".
        get => UserName == "anonymous";
        set
        {
            // Set works on a local copy because the state lives in the user name, not in a backing
            // field.
            var isAnonymous = IsAnonymous;
            if (Set(ref isAnonymous, value, "IsAnonymous"))
            {
                if (value)
                {
                    UserName = "anonymous";
                }
                else
                {
                    // Leaving anonymous mode clears the user name, so the user must enter a real
                    // name.
                    UserName = null;
                }

                // CanEdit depends on IsAnonymous, and UserName was changed in this block, so both
                // bindings are refreshed explicitly.
                RaisePropertyChanged("CanEdit");
                RaisePropertyChanged("UserName");
                UpdateName();
            }
        }
    }

    /// <summary>
    /// Gets if the dialog can modify the properties.
    /// </summary>
    public virtual bool CanEdit => !IsAnonymous;

    /// <summary>
    /// Gets or sets the username.
    /// </summary>
    public string? UserName
    {
        get => Credentials.UserName;
        set
        {
            var userName = Credentials.UserName;
            // The change goes through a copy of the wrapped value; the credentials object is only
            // written when the value actually differs.
            if (Set(ref userName, value, "UserName"))
            {
                Credentials.UserName = value;
                UpdateName();
            }
        }
    }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public string? PassWord
    {
        get => Credentials.Password;
        set
        {
            var passWord = Credentials.Password;
            if (Set(ref passWord, value, "PassWord"))
            {
                Credentials.Password = value;
            }
        }
    }
}
