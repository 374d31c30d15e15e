/*
 * Request data for a forgotten-password flow; the constructor starts every field as an empty
 * string, so none reads null until set.
 */
namespace Peldaria.ViewModels
{
    public class ForgottenPassword
    {
        public string RegistrationCode { get; set; }
        public string Login { get; set; }
        public string RecaptchaToken { get; set; }
        public ForgottenPassword()
        {
            RegistrationCode = string.Empty;
            Login = string.Empty;
            RecaptchaToken = string.Empty;
        }
    }
}
