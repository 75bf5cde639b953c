/*
 * Resolve options for a manifest handled by NugetDependencyResolver. The dependency type is always
 * Direct, and the options carry an optional NuGet.Config path together with the manifest's
 * execution environment.
 */
using System;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetResolveOptions : ResolveOptions
{
    public NugetResolveOptions(Maybe<string> nugetConfigFullPath, ExecutionEnvironment executionEnvironment)
        : base(DependencyType.Direct, "NugetDependencyResolver", false)
    {
        NugetConfigFullPath = nugetConfigFullPath;
        ExecutionEnvironment = executionEnvironment;
    }

    public Maybe<string> NugetConfigFullPath { get; }

    /// <summary>
    /// Equality uses the config path, the dependency type and the resolver name. The execution
    /// environment is ignored, so two manifests sharing a config compare equal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is NugetResolveOptions otherOptions)
        {
            return NugetConfigFullPath.Value.Equals(otherOptions.NugetConfigFullPath.Value) &&
                   DependencyType.Equals(otherOptions.DependencyType) &&
                   DependencyResolver.Equals(otherOptions.DependencyResolver);
        }

        return false;
    }

    /// <summary>
    /// Hashes the same three values Equals compares, which keeps equal options in the same hash
    /// bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(NugetConfigFullPath.Value, DependencyResolver, DependencyType);
    }
}
