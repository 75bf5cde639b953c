// Stand-in for the maker's Peldera.CommandLineExecution.Abstractions library: runs a process and captures its output.
using System.Diagnostics;

namespace Peldera.CommandLineExecution.Abstractions;

public sealed class ProcessOutput
{
    public string Output { get; }
    public string Error { get; }
    public int ExitCode { get; }

    public ProcessOutput(string output, string error, int exitCode)
    {
        Output = output;
        Error = error;
        ExitCode = exitCode;
    }
}

// Which of the process's streams are captured; default captures none.
public readonly record struct ProcessCapture(bool Output, bool Error)
{
    public static ProcessCapture Both() => new(true, true);
}

public interface ICommandLineService
{
    ProcessOutput ExecuteProcess(string workingDirectory, string processName, string args, ProcessCapture capture, IDictionary<string, string> environment);
}

public sealed class CommandLineService : ICommandLineService
{
    public ProcessOutput ExecuteProcess(string workingDirectory, string processName, string args, ProcessCapture capture, IDictionary<string, string> environment)
    {
        var startInfo = new ProcessStartInfo(processName, args)
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = capture.Output,
            RedirectStandardError = capture.Error,
            UseShellExecute = false,
        };
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
        {
            startInfo.Environment[key] = value;
        }

        using var process = Process.Start(startInfo)!;
        var error = capture.Error ? process.StandardError.ReadToEndAsync() : Task.FromResult(string.Empty);
        var output = capture.Output ? process.StandardOutput.ReadToEnd() : string.Empty;
        process.WaitForExit();
        return new ProcessOutput(output.TrimEnd('\r', '\n'), error.Result.TrimEnd('\r', '\n'), process.ExitCode);
    }
}
