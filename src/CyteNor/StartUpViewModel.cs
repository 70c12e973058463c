/*
 * Holds the text the splash window binds to: labels built from a User, plus version strings for
 * the product and the running Revit. The user labels are rebuilt each time the user raises
 * PropertyChanged, so details that arrive later still show. The version strings are set once, in
 * the constructor.
 */
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using UserManagement;
using VersionHandling;



namespace CyteNor;
/// <summary>
/// Builds display strings from the given user, and again whenever the user raises PropertyChanged.
/// </summary>
public class StartUpViewModel : BaseViewModel, IRegisterAsViewModel
{
    /// <summary>
    /// Reads the shared UpdateStatus.Current on every get instead of storing its own copy.
    /// </summary>
    public UpdateStatus UpdateStatus => UpdateStatus.Current;

    private User _user;
    public User User
    {
        get { return _user; }
        // Setting User only stores it. The labels are rebuilt from the constructor and from the
        // user's PropertyChanged, not from this setter.
        set { SetProperty(ref _user, value); }
    }

    private string _userDisplayUserName;
    public string UserDisplayUserName
    {
        get { return _userDisplayUserName; }
        set { SetProperty(ref _userDisplayUserName, value); }
    }

    private string _userDisplayCompany;
    public string UserDisplayCompany
    {
        get { return _userDisplayCompany; }
        set { SetProperty(ref _userDisplayCompany, value); }
    }

    private string _userDisplayLicenceExpiry;
    public string UserDisplayLicenceExpiry
    {
        get { return _userDisplayLicenceExpiry; }
        set { SetProperty(ref _userDisplayLicenceExpiry, value); }
    }

    private string _userDisplayPersonalMessage;
    public string UserDisplayPersonalMessage
    {
        get { return _userDisplayPersonalMessage; }
        set { SetProperty(ref _userDisplayPersonalMessage, value); }
    }

    private string _veldeliaVersion;
    public string VELDELIAVersion
    {
        get { return _veldeliaVersion; }
        set { SetProperty(ref _veldeliaVersion, value); }
    }

    private string _revitVersion;
    public string RevitVersion
    {
        get { return _revitVersion; }
        set { SetProperty(ref _revitVersion, value); }
    }

    public StartUpViewModel(User user, ICommandFactory commandFactory) : base(commandFactory)
    {
        User = user;
        // Builds the labels once from the user's current values before subscribing to later
        // changes.
        BuildUserLabels();
        // The user's details arrive after the splash is shown.
        user.PropertyChanged += (_, _) => BuildUserLabels();
        // Read once here, so a later change to VersionInfo.Version is not shown.
        VELDELIAVersion = VersionInfo.Version;
        // The running Revit's version, as App.OnStartup read it.
        RevitVersion = "Revit " + App._revitVersion;
    }

    /// <summary>
    /// Rebuilds all four labels whichever property changed, each through its setter. For example, a
    /// UserName of "admin" gives "Username: admin", while PersonalMessage is shown as is, with no
    /// prefix.
    /// </summary>
    private void BuildUserLabels()
    {
        UserDisplayUserName = "Username: " + User.UserName;
        UserDisplayCompany = "Company: " + User.Company;
        UserDisplayLicenceExpiry = "License expires: " + User.LicenseExpiryDisplay;
        UserDisplayPersonalMessage = User.PersonalMessage;
    }
}
