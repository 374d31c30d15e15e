/*
 * Carries login form input and reports whether both a user name and a password were given.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Peldaria.Models
{
	public class LoginModel
	{
		private string? _password;

		public string? UserName { get; set; }

		public string? Password
		{
			// Stored as given but read trimmed, so IsValid and callers never see surrounding
			// spaces.
			get => _password?.Trim();
			set => _password = value;
		}

		public int ClientId { get; set; }

		public string? ReturnUrl { get; set; }

		public string? TargetUrl { get; set; }

		public string? CaptchaToken { get; set; }

		public bool IsValid()
		{
			return !String.IsNullOrWhiteSpace(UserName) && !String.IsNullOrWhiteSpace(Password);
		}
	}
}
