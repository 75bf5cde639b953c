/*
 * Carries the execution environment whose details are requested, as the Poetry-specific request
 * type that the Poetry info handler is bound to.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Poetry;

[ExcludeFromCodeCoverage]
public sealed class PoetryExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment) : IExecutionEnvironmentInfoRequest
{
    public ExecutionEnvironment ExecutionEnvironment { get; } = executionEnvironment;
}
