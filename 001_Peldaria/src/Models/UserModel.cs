/*
 * User row stored through sqlite-net with an auto-assigned ID, a Guid Token that gets a table
 * index, profile fields, an UpdatedOn time and a JWT string.
 */
using System;
using SQLite;

namespace Peldaria.Models
{
	/// <summary>
	/// The user Model will be used for SQLite DataBase
	/// </summary>
	public class UserModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed]
		public Guid Token { get; set; }

		public int ClientId { get; set; }
		public string? RegistrationCode { get; set; }
		public string? FirstName { get; set; }
		public string? LastName { get; set; }
		public string? Content { get; set; }
		public string? FontContent { get; set; }
		public int FontHeight { get; set; }
		public string? Language { get; set; }
		public bool CanUpdateKms { get; set; }

		public DateTime UpdatedOn { get; set; }

		public string? JWToken { get; set; }
	}
}
