// Stand-in (Database_Handler): the client of the user and licence back end, which cannot be had. Users added through
// AddUser are kept in a JSON file under the application-data folder, and CheckUserExists and the Retrieve* calls
// answer from that record. No tool codes are granted, and both licence checks always answer false: no setting, key
// or date lets anything pass them.
using System.Text.Json;
using UserManagement;

namespace Database_Handler
{
    public class RevitApiClient
    {
        private class UserRecord
        {
            public string UserName { get; set; }
            public string Email { get; set; }
            public string Company { get; set; }
        }

        private static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FABAtool", "users.json");

        private static Dictionary<string, UserRecord> LoadUsers() => File.Exists(StorePath)
            ? JsonSerializer.Deserialize<Dictionary<string, UserRecord>>(File.ReadAllText(StorePath))
            : new Dictionary<string, UserRecord>();

        private static UserRecord Find(string loginUserId) =>
            loginUserId != null && LoadUsers().TryGetValue(loginUserId, out var record) ? record : null;

        public Task<bool> CheckUserExists(string loginUserId) => Task.FromResult(Find(loginUserId) != null);

        public Task AddUser(string userName, string loginUserId, string email, string company)
        {
            var users = LoadUsers();
            users[loginUserId] = new UserRecord { UserName = userName, Email = email, Company = company };
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonSerializer.Serialize(users));
            return Task.CompletedTask;
        }

        public Task RetrieveUsername(string loginUserId, User user)
        {
            user.UserName = Find(loginUserId)?.UserName;
            return Task.CompletedTask;
        }

        public Task RetrieveCompany(string loginUserId, User user)
        {
            user.Company = Find(loginUserId)?.Company;
            return Task.CompletedTask;
        }

        /// <summary>The record holds no licence, so there is no expiry date.</summary>
        public Task RetrieveLicenseExpiry(string loginUserId, User user)
        {
            user.LicenseExpiryDate = null;
            return Task.CompletedTask;
        }

        /// <summary>The record holds no messages.</summary>
        public Task RetrievePersonalMessages(string loginUserId, User user)
        {
            user.PersonalMessage = null;
            return Task.CompletedTask;
        }

        public Task RetrieveToolAccess(string loginUserId, User user)
        {
            user.AllowedToolCodes = new List<string>();
            return Task.CompletedTask;
        }

        public Task<bool> CheckUserHasLicense(string loginUserId) => Task.FromResult(false);

        public Task<bool> CheckLicenseExpiry(string loginUserId) => Task.FromResult(false);
    }
}
