/*
 * Models a signed-in user as a bindable object. Each public property setter goes through SetField,
 * which stores the value and raises PropertyChanged only when the value differs.
 * LicenseExpiryDisplay is derived from LicenseExpiryDate, so that setter also raises a change for
 * the display text. The login id is kept apart from the notifying properties and is read and
 * written through plain get and set methods. License state lives both in HasLicense and in the
 * nested UserCheckResult, and nothing here keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace UserManagement
{
    public class User : INotifyPropertyChanged
    {
        /// <summary>
        /// Not exposed as a property, so changing it through SetLoginUserId raises no
        /// PropertyChanged event.
        /// </summary>
        private string _loginUserId;
        private string _userName;
        private string _email;
        private string _company;
        private string _personalMessage;
        private bool _hasLicense;
        private DateTime? _licenseExpiryDate;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName
        {
            get => _userName;
            set => SetField(ref _userName, value, nameof(UserName));
        }

        public string Email
        {
            get => _email;
            set => SetField(ref _email, value, nameof(Email));
        }

        public string Company
        {
            get => _company;
            set => SetField(ref _company, value, nameof(Company));
        }

        public string PersonalMessage
        {
            get => _personalMessage;
            set => SetField(ref _personalMessage, value, nameof(PersonalMessage));
        }

        public bool HasLicense
        {
            get => _hasLicense;
            set => SetField(ref _hasLicense, value, nameof(HasLicense));
        }

        public DateTime? LicenseExpiryDate
        {
            get => _licenseExpiryDate;
            set
            {
                // Raise the display change only when the date really changed. For example, setting
                // null when the value is already null makes SetField return false, and both events
                // are skipped. A null date makes the display text read "No Expiry Date Available".
                if (SetField(ref _licenseExpiryDate, value, nameof(LicenseExpiryDate)))
                {
                    OnPropertyChanged(nameof(LicenseExpiryDisplay));
                }
            }
        }

        private UserCheckResult _userCheckResult = new UserCheckResult();

        public UserCheckResult userCheckResult
        {
            get => _userCheckResult;
            // Replacing the whole object raises a change for userCheckResult. Flag changes inside
            // the nested object raise events only on that object, not on this User.
            set => SetField(ref _userCheckResult, value, nameof(userCheckResult));
        }

        private List<string> _allowedToolCodes = new();

        /// <summary>
        /// The default comparer compares lists by reference, so adding to or removing from this
        /// list in place raises no event. Only assigning a different list instance does.
        /// </summary>
        public List<string> AllowedToolCodes
        {
            get => _allowedToolCodes;
            set => SetField(ref _allowedToolCodes, value, nameof(AllowedToolCodes));
        }

        // ✅ Computed Property
        public string LicenseExpiryDisplay => LicenseExpiryDate?.ToString("yyyy-MM-dd") ?? "No Expiry Date Available";

        public User()
        {
            // ✅ Always initialize object
            _userCheckResult = new UserCheckResult();
        }

        public string GetLoginUserId()
        {
            return _loginUserId;
        }

        public void SetLoginUserId(string loginUserId)
        {
            _loginUserId = loginUserId;
        }

        // ✅ Property Change Methods
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propName = "")
        {
            // Equal values end here with false, so no event fires and callers such as the
            // LicenseExpiryDate setter can skip dependent notifications.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            // With no subscribers the handler is null, and the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
