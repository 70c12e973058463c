using System.Windows;
using VELDELIA.Infrastructure;
using FABAstyles;
using UserManagement;

namespace CyteNor;

public partial class AddUserWindow : VELDELIAWindow
{
	public AddUserViewModel ViewModel { get; set; }

	public AddUserWindow(User user)
	{
		InitializeComponent();
        ViewModel = new AddUserViewModel(user, NullCommandFactory.Instance);
        ContentPresenterDataContext = ViewModel;
	}
	public User GetUser() => ViewModel.User; 

	private async void AddButton_Click(object sender, RoutedEventArgs e)
	{
        // Nothing happens while any field is invalid, so the dialog stays open with no result set.
        if (UserName.IsValid && Company.IsValid && Email.IsValid)
        {
            // Set only after the user was added; if AddUserToApi fails, the dialog stays open
            // without a true result.
            if (!await ViewModel.AddUserToApi()) return;
            DialogResult = true;
            Close();
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
