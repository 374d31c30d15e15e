/*
 * Plain data holder for a document type: an ID, a display name and a sort position.
 */
namespace Peldaria.ViewModels
{
    public class AttachmentDocumentType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int OrderNumber { get; set; }
    }
}
