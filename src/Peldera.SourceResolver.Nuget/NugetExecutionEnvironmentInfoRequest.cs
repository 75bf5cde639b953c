/*
 * A request object for the execution-environment info pipeline that carries only an execution
 * environment, fixed when the object is constructed and exposed read-only.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Nuget;

[ExcludeFromCodeCoverage]
public sealed class NugetExecutionEnvironmentInfoRequest : IExecutionEnvironmentInfoRequest
{
    public NugetExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }

    public ExecutionEnvironment ExecutionEnvironment { get; }
}
