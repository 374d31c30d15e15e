using SQLite;
using System;

namespace Peldaria.Models
{
	/// <summary>
	/// The token Model will be used for SQLite DataBase
	/// </summary>
	public class TokenModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		/// <summary>
		/// The session identifier used as the key for the user and vehicle rows.
		/// </summary>
		public Guid Guid { get; set; }
		public DateTime EndOfValidationToken { get; set; }
	}
}
