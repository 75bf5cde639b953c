/*
 * Holds the settings for resolving one Poetry manifest: its full path, the optional lock path, the
 * target execution environment and a skip flag. The base constructor fixes the dependency type to
 * poetry, which PoetryDependencyResolver checks, and the resolver name.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryResolveOptions : ResolveOptions
{
    public string ManifestFile { get; }
    public string? LockFile { get; }
    /// <summary>
    /// True when the manifest path is its own directory's existing poetry.lock.
    /// </summary>
    public bool FileShouldNotBeResolved { get; }

    public ExecutionEnvironment TargetExecutionEnvironment { get; }

    public PoetryResolveOptions(string manifestFile, ExecutionEnvironment targetExecutionEnvironment, string? lockFile = null, bool fileShouldNotBeResolved = false) : base(DependencyType.poetry, "PoetryDependencyResolver", false)
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
        FileShouldNotBeResolved = fileShouldNotBeResolved;
        TargetExecutionEnvironment = targetExecutionEnvironment;
    }
}
