using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Facade that can analyze folders and produce key file metadata: <see cref="CollectFileMetadata"/> and <see cref="CollectFilesList"/>
/// </summary>
public interface IFolderAnalyzer
{
    /// <summary>
    /// Collects file metadata for all files in a project. Collected metadata:<br/>
    /// 1. file paths <br/>
    /// 2. number of files in the project<br/>
    /// 3. file sizes<br/>
    /// 4. file hashes <br/>
    /// 5. file fingerprints for key file types <br/>
    /// </summary>
    /// <param name="parameters">The parameters controlling the analysis process</param>
    /// <returns>Collection of metadata for the project and its files according to the parameters</returns>
    Task<IReadOnlyList<FileMetadata>> CollectFileMetadata(FolderAnalyzerParameters parameters);
    /// <summary>
    /// Collects the list of files in a project. It is a lighter version of <see cref="CollectFileMetadata(FolderAnalyzerParameters)"/> that only collects the file paths.
    /// </summary>
    /// <param name="parameters">The parameters controlling the analysis process</param>
    /// <returns>Collection of file paths</returns>
    Task<IEnumerable<string>> CollectFilesList(FolderAnalyzerParameters parameters);
}
