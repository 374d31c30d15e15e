/*
 * Row type for contacts stored through sqlite-net: ID is assigned on insert, Token gets a table
 * index, and each contact carries a role code with its description and a rank.
 */
using SQLite;

namespace Peldaria.Models
{
	/// <summary>
	/// Model will be used for SQLite DataBase
	/// </summary>
	public class ContactInformationModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed]
		public string? Token { get; set; }
		public int Role { get; set; }
		public string RoleDescription { get; set; }
		public string FullName { get; set; }
		public string MailAddress { get; set; }
		public string PhoneNumber { get; set; }
		public string Information { get; set; }
		public string ComplementaryInformation { get; set; }
		public int RankOrder { get; set; }
	}
}
