/*
 * Reads Unity JSON files from a base directory and a relative path. It returns the manifest's
 * direct dependencies, a package's own dependencies, or the lock file's entries keyed by package
 * name.
 */
using Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

namespace Peldera.SourceResolver.Unity.DependencyResolution;

public interface IUnityPackageManagerClient
{
    Task<IDictionary<string, PackageLockDependencyEntry>> ResolveLock(
        string baseDirectory, 
        string relativeFilePath);

    Task<IDictionary<string, string>> Resolve(string baseDirectory, string relativeFilePath);
    Task<IDictionary<string, string>> ResolveTransitive(string baseDirectory, string relativeFileName);
}
