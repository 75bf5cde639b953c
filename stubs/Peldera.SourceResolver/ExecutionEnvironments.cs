// Stand-in for the source-resolver host (Peldera.SourceResolver.CommandExecution): the execution environments that package
// manager commands run in, and the factory of their command executors. Here every environment is this machine.
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments
{
    public sealed class ExecutionEnvironment
    {
        public static readonly ExecutionEnvironment Default = new(nameof(Default));
        public static readonly ExecutionEnvironment Dotnet8 = new(nameof(Dotnet8));
        public static readonly ExecutionEnvironment Dotnet9 = new(nameof(Dotnet9));
        public static readonly ExecutionEnvironment Dotnet10 = new(nameof(Dotnet10));
        public static readonly ExecutionEnvironment PoetryPython311 = new(nameof(PoetryPython311));
        public static readonly ExecutionEnvironment PoetryPython312 = new(nameof(PoetryPython312));
        public static readonly ExecutionEnvironment PoetryPython313 = new(nameof(PoetryPython313));
        public static readonly ExecutionEnvironment PoetryPython314 = new(nameof(PoetryPython314));

        private ExecutionEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}

namespace Peldera.SourceResolver.CommandExecution.Factories
{
    public interface ICommandExecutor
    {
        Task<ProcessOutput> Execute(string workingDirectory, string processName, string arguments);
    }

    public interface ICommandExecutorFactory
    {
        ICommandExecutor Create(ExecutionEnvironment executionEnvironment);
    }

    // Runs the command on this machine, whatever the environment, capturing its output.
    public sealed class LocalCommandExecutorFactory(ICommandLineService commandLineService) : ICommandExecutorFactory, ICommandExecutor
    {
        public ICommandExecutor Create(ExecutionEnvironment executionEnvironment) => this;

        public Task<ProcessOutput> Execute(string workingDirectory, string processName, string arguments) =>
            Task.Run(() => commandLineService.ExecuteProcess(workingDirectory, processName, arguments, ProcessCapture.Both(), new Dictionary<string, string>()));
    }
}
