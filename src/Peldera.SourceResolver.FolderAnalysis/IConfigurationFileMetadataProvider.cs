using System.Collections.ObjectModel;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Keeps the metadata of configuration files by their destination path.
/// </summary>
public interface IConfigurationFileMetadataProvider
{
    void RegisterMetadata(string destinationPath, FileMetadata metadata);

    ReadOnlyDictionary<string, FileMetadata> GetAllMetadata();
}
