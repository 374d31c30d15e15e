namespace Peldaria.Interfaces
{
    /// <summary>
    /// Compresses image bytes and returns the compressed bytes.
    /// </summary>
    public interface IImageCompressionService
    {
        /// <summary>
        /// Compresse une image.
        /// </summary>
        /// <returns>Flux d'image compressée.</returns>
        /// <param name="imageData">Flux d'image d'origine.</param>
        /// <param name="destinationPath">Chemin de destination.</param>
        /// <param name="compressionPercentage">Pourcentage de compression</param>
        byte[] CompressImage(byte[] imageData, string destinationPath, int compressionPercentage);
    }
}
