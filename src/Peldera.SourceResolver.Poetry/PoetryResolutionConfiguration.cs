/*
 * Declares pyproject.toml and poetry.lock as the file names this resolver handles. Each access
 * builds a new pattern.
 */
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new(
        new[] {
            "pyproject.toml",
            "poetry.lock"   });
}
