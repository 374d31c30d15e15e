/*
 * Records a login as a notification row, using the connection color and login image.
 */
using System;
using System.Threading.Tasks;
using Peldaria.Models;
using Peldaria.ViewModels;

namespace Peldaria.Services
{
	class NotificationHelper
	{
		/* 
		 * ------------------------------------ Notifications --------------------------------
		 */
		public static async Task SaveLoggedInNotifications(User user)
		{
			string message = "Connexion à l'application";
			// The name is appended only when both parts are non-empty, turning the text into the
			// base message followed by de, the first name and the last name.
			if (user != null && !String.IsNullOrEmpty(user.FirstName) && !String.IsNullOrEmpty(user.LastName))
				message += " de " + user.FirstName + " " + user.LastName;

			var cx = new Notification(message, DateTime.Now, Notification.CONNECTION_COLOR, Notification.LOGIN_IMAGE);
			await App.NotificationDatabase.SaveNotifAsync(cx);
		}
	}
}
