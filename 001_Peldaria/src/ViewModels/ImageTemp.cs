/*
 * Describes a temporary image by token, name, path and document-type number, and copies these four
 * values to and from ImageTempModel.
 */
using System;
using Peldaria.Models;

namespace Peldaria.ViewModels
{
    public class ImageTemp
    {
        public string Token { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }

        public int DocumentType { get; set; }

        public ImageTemp()
        {
        }
        public ImageTemp(ImageTempModel model)
        {
            Token = model.Token;
            Name = model.Name;
            Path = model.Path;
            DocumentType = model.DocumentType;
        }

        /// <summary>
        /// Requires Path to be set; string.Equals compares ordinally and case-sensitively, so
        /// "A.png" does not match "a.png".
        /// </summary>
        public bool HasPath(string path) { 
        return Path.Equals(path);
        }

        public ImageTempModel GetModel()
        {
            return new ImageTempModel() { 
                Token = Token,
                Name = Name,
                Path = Path,
                DocumentType = DocumentType
            };
        }
    }
}
