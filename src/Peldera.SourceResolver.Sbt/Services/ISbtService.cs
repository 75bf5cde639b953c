/*
 * Contract that resolves the dependencies of the file at a full path into results made of sbt text
 * tree rows.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Sbt.Models;

namespace Peldera.SourceResolver.Sbt.Services;

public interface ISbtService
{
    Task<IEnumerable<DependencyServiceResolutionResult<SbtTextTreeRow>>>
        ResolveDependencies(string fullFilePath);
}
