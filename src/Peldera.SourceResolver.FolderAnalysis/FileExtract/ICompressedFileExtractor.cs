namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Finds and extracts compressed archives within a directory into a temporary location. Returns the
/// set of directories in which the extracted archives were
/// placed so that callers can include them in their analysis.
/// </summary>
public interface ICompressedFileExtractor
{
    /// <summary>
    /// Scans <paramref name="projectPath"/> for compressed archives, extracts them
    /// into a temporary directory, and returns the list of directories containing
    /// the extracted contents.
    /// </summary>
    /// <param name="projectPath">The folder to scan for archives.</param>
    /// <returns>
    /// The directories holding the extracted archive contents.
    /// </returns>
    Task<IReadOnlyList<string>> ExtractArchives(string projectPath);
}
