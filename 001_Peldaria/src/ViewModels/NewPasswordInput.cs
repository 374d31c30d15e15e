using System;

namespace Peldaria.ViewModels
{
    public class NewPasswordInput
    {
        private string _newPassword;
        private string _oldPassword;
        public string RecaptchaToken { get; set; }
        /// <summary>
        /// Both getters trim, so "  abc " reads back as "abc", and an unset one reads null. The
        /// backing fields keep the raw input.
        /// </summary>
        public string OldPassword
        {
            get
            {
                return _oldPassword?.Trim();
            }
            set
            {
                _oldPassword = value;
            }
        }
        public string NewPassword
        {
            get
            {
                return _newPassword?.Trim();
            }
            set
            {
                _newPassword = value;
            }
        }
    }
}
