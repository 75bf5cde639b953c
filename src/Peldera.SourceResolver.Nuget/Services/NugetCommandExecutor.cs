using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.Factories;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Nuget.Services;

public interface INugetCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    Task<ProcessOutput> ExecuteCommand(string workingDirectory, string arguments, ExecutionEnvironment executionEnvironment);
}

/// <summary>
/// Runs `dotnet` in the execution environment.
/// </summary>
public sealed class NugetCommandExecutor : INugetCommandExecutor
{
    private const string Dotnet = "dotnet";

    private readonly ICommandExecutorFactory _commandExecutorFactory;

    public NugetCommandExecutor(ICommandExecutorFactory commandExecutorFactory)
    {
        _commandExecutorFactory = commandExecutorFactory;
    }

    public Task<ProcessOutput> ExecuteCommand(string workingDirectory, string arguments, ExecutionEnvironment executionEnvironment) =>
        _commandExecutorFactory.Create(executionEnvironment).Execute(workingDirectory, Dotnet, arguments);

    public async Task<string> GetToolVersion(ExecutionEnvironment executionEnvironment) =>
        (await ExecuteCommand(Path.GetTempPath(), "--version", executionEnvironment)).Output.Trim();
}
