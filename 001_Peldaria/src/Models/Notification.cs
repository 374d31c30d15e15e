/*
 * Notification row stored through sqlite-net, holding a message, its time, a background color and
 * an image name.
 */
using System;
using SQLite;
using Xamarin.Essentials;

namespace Peldaria.Models
{
	/// <summary>
	/// The notification Model will be used for SQLite DataBase
	/// </summary>
	public class Notification
	{
		/// <summary>
		/// Hex colors and image file names for BackgroundColor and Image: ImageHelper uses the PJ
		/// pair for sent attachments, NotificationHelper the connection pair for logins.
		/// </summary>
		public const string GREEN_WINFLOTTE = "#00D882";
		public const string MARINE_BLUE_WINFLOTTE = "#0D0031";
		public const string CONNECTION_COLOR = "#FFFFFF";
		public const string PJ_SENDED_COLOR = "#00D882";
		public const string KMS_SENDED_COLOR = "#00D882";
		public const string PJ_IMAGE = "PJ_Icon.jpg";
		public const string LOGIN_IMAGE = "Login_Icon.jpg";
		public const string KMS_IMAGE = "Fuel_Station_Icon.jpg";

		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public string MessageContent { get; set; }
		public DateTime Date { get; set; }
		public string BackgroundColor { get; set; }
		public string Image { get; set; }

		public Notification(string messageContent, DateTime date, string backgroundColor, string image)
		{
			MessageContent = messageContent;
			Date = date;
			BackgroundColor = backgroundColor;
			Image = image;
		}

		/// <summary>
		/// sqlite-net builds rows through a parameterless constructor when reading them back.
		/// </summary>
		public Notification()
		{
		}
	}
}
