using SQLite;

namespace Peldaria.Models
{
	/// <summary>
	/// The imageTemp Model will be used for SQLite DataBase
	/// </summary>
	public class ImageTempModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		/// <summary>
		/// Links a queued photo to the session that created it.
		/// </summary>
		[Indexed]
		public string? Token { get; set; }
		public string? Name { get; set; }
		public string? Path { get; set; }
		/// <summary>
		/// Attachment type ID as listed by the gateway attachment types.
		/// </summary>
		public int DocumentType { get; set; }
	}
}
