/*
 * Holds the outcome of a user and license check as three bindable flags plus a computed
 * IsLicenseActive. Whenever a setter actually changes a value, it raises PropertyChanged for that
 * flag and then for IsLicenseActive.
 */
using System;
using System.Collections.Generic;

namespace UserManagement
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class UserCheckResult : INotifyPropertyChanged
    {
        private bool _userExists;
        private bool _hasLicense;
        private bool _licenseValid;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool UserExists
        {
            get => _userExists;
            set
            {
                if (SetField(ref _userExists, value))
                    OnPropertyChanged(nameof(IsLicenseActive)); // 🔥 Notify UI
            }
        }

        public bool HasLicense
        {
            get => _hasLicense;
            set
            {
                if (SetField(ref _hasLicense, value))
                    OnPropertyChanged(nameof(IsLicenseActive));
            }
        }

        public bool LicenseValid
        {
            get => _licenseValid;
            set
            {
                if (SetField(ref _licenseValid, value))
                    OnPropertyChanged(nameof(IsLicenseActive));
            }
        }

        /// <summary>
        /// True only when both HasLicense and LicenseValid are true. For example, HasLicense true
        /// with LicenseValid false gives false. UserExists has no effect on the result.
        /// </summary>
        public bool IsLicenseActive => HasLicense && LicenseValid;

        public UserCheckResult()
        {
            _userExists = false;
            _hasLicense = false;
            _licenseValid = false;
        }

        /// <summary>
        /// Setters call this without a name, so CallerMemberName supplies the calling property's
        /// name, such as HasLicense, for the event.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }


}
