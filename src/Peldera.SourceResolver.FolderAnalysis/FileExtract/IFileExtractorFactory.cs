namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Returns the right <see cref="IFileExtractor"/> implementation for a given
/// archive path.
/// </summary>
public interface IFileExtractorFactory
{
    /// <summary>
    /// Opens the archive and returns an <see cref="IFileExtractor"/> configured for it.
    /// </summary>
    /// <param name="archivePath">Path of a supported archive file.</param>
    Task<IFileExtractor> GetExtractor(string archivePath);
}
