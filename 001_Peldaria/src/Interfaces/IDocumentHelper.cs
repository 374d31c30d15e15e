/*
 * Exposes the list of attachment document types after async initialisation.
 */
using Peldaria.ViewModels;
using System.Collections.Generic;


namespace Peldaria.Interfaces
{
    public interface IDocumentHelper : IInitializeAsync
    {
        IList<AttachmentDocumentType> ListAttachmentTypes { get; }
    }
}
