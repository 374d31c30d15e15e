using SQLite;
using System;

namespace Peldaria.Models
{
	/// <summary>
	/// Model will be used for SQLite DataBase
	/// </summary>
	public class JWTokenModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		/// <summary>
		/// Stores the full token string together with its creation time.
		/// </summary>
		public string TokenComplet { get; set; }
		public DateTime DateCreation { get; set; }
	}
}
