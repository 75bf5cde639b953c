using System.IO.Abstractions;
using System.Text.Json;
using Peldera.SourceResolver.Unity.DependencyResolution.Models;
using Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

namespace Peldera.SourceResolver.Unity.DependencyResolution;

/// <summary>
/// Represents a client for Unity package management operations.
/// Reads Unity manifest, package and lock files from the file system.
/// </summary>
public sealed class UnityPackageManagerClient : IUnityPackageManagerClient
{
    private readonly IFileSystem _fileSystem;

    public UnityPackageManagerClient(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Resolve Unity dependencies through manifest parsing.
    /// </summary>
    /// <param name="baseDirectory">The directory to scan for Unity manifests.</param>
    /// <param name="relativeFilePath">Relative path of the manifest file.</param>
    public Task<IDictionary<string, string>> Resolve(string baseDirectory, string relativeFilePath)
    {
        return ResolveManifest(baseDirectory, relativeFilePath);
    }

    public async Task<IDictionary<string, string>> ResolveTransitive(string baseDirectory, string relativeFileName)
    {
        var result = new Dictionary<string, string>();
        var manifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFileName);
        if (!_fileSystem.File.Exists(manifestPath))
        {
            return result;
        }

        await using var content = _fileSystem.File.OpenRead(manifestPath);
        var model = await JsonSerializer.DeserializeAsync<PackageModel>(content);

        return model?.Dependencies ?? result;
    }

    /// <summary>
    /// Resolve dependencies from Unity manifest.json file.
    /// </summary>
    /// <param name="baseDirectory">Base directory containing the manifest.</param>
    /// <param name="relativeFilePath">Relative path of the manifest file.</param>
    private async Task<IDictionary<string, string>> ResolveManifest(string baseDirectory, string relativeFilePath)
    {
        var path = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        IDictionary<string, string> packages = new Dictionary<string, string>();
        if (!_fileSystem.File.Exists(path))
        {
            return packages;
        }

        await using var fileReader = _fileSystem.File.OpenRead(path);
        var unityDependencies = await
            JsonSerializer.DeserializeAsync<UnityDependencies>(fileReader);
        return unityDependencies?.Dependencies ?? packages;
    }
    
    public async Task<IDictionary<string, PackageLockDependencyEntry>> ResolveLock(string baseDirectory, string relativeFilePath)
    {
        await using var stream = _fileSystem.File.OpenRead(_fileSystem.Path.Combine(baseDirectory, relativeFilePath));
        var packageLock = await JsonSerializer.DeserializeAsync<PackageLock>(stream);
        return packageLock?.Dependencies ?? new Dictionary<string, PackageLockDependencyEntry>();
    }
}
