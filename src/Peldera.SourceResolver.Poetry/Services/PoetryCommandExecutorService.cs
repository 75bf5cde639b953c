using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.Factories;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Poetry.Services;

public interface IPoetryCommandExecutorService : IExecutionEnvironmentInfoCommandExecutor
{
    Task<ProcessOutput> ExecuteCommand(string workingDirectory, string arguments, ExecutionEnvironment executionEnvironment);
}

/// <summary>
/// Runs `poetry` in the execution environment.
/// </summary>
public sealed class PoetryCommandExecutorService : IPoetryCommandExecutorService
{
    private const string Poetry = "poetry";

    private readonly ICommandExecutorFactory _commandExecutorFactory;

    public PoetryCommandExecutorService(ICommandExecutorFactory commandExecutorFactory)
    {
        _commandExecutorFactory = commandExecutorFactory;
    }

    public Task<ProcessOutput> ExecuteCommand(string workingDirectory, string arguments, ExecutionEnvironment executionEnvironment) =>
        _commandExecutorFactory.Create(executionEnvironment).Execute(workingDirectory, Poetry, arguments);

    public async Task<string> GetToolVersion(ExecutionEnvironment executionEnvironment) =>
        (await ExecuteCommand(Path.GetTempPath(), "--version", executionEnvironment)).Output.Trim();
}
