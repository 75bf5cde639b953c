using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Extracts one kind of archive, within the extraction budget.
/// </summary>
public interface IFileExtractor
{
    Task<bool> CanExtract(string archivePath);

    Task Extract(string archivePath, string extractedFolderPath, ExtractionBudget extractionBudget, string? filter = null);
}
