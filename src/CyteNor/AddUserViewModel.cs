/*
 * Holds a user record and a busy flag for a view to bind to, and sends that user's name, login id,
 * email and company to the backend API. The flag is raised while the request runs.
 */
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using UserManagement;
using System.Threading.Tasks;
using Database_Handler;

namespace CyteNor;

public class AddUserViewModel : BaseViewModel, IRegisterAsViewModel
{
    private User _user;
    private bool _isCreatingUser;
    public User User
    {
        get { return _user; }
        set { SetProperty(ref _user, value); }
    }
    public bool IsCreatingUser
    {
        get { return _isCreatingUser; }
        set { SetProperty(ref _isCreatingUser, value); }
    }
    public AddUserViewModel(User user, ICommandFactory commandFactory) : base(commandFactory)
    {
        User = user;
        IsCreatingUser = false;
    }
    /// <summary>
    /// Returns true when the request finishes and false on any exception. The busy flag is cleared
    /// on both paths, so a bound view never stays in the busy state after a failure.
    /// </summary>
    public async Task<bool> AddUserToApi()
    {
        IsCreatingUser = true;
        try
        {
            RevitApiClient httpClient = new RevitApiClient();
            await httpClient.AddUser(User.UserName, User.GetLoginUserId(), User.Email, User.Company);
            IsCreatingUser = false;
            return true;
        }
        catch (System.Exception)
        {
            IsCreatingUser = false;
            return false;
        }
    }
}
