/*
 * Runs the syft tool as a child process in one of two ways: directly through
 * System.Diagnostics.Process in ExecuteSyftWindows, or through the injected command-line service
 * in ExecuteSyft and IsSyftInstalled. Each way passes the same PATH, TMP and TEMP values and logs
 * the command. Both execute methods hand a nonzero exit code to ErrorHandler.ThrowError.
 * IsSyftInstalled turns any exception into false.
 */
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using System.Diagnostics;

namespace ImageResolver.BusinessLogic.Syft;

public class SyftCommandExecuter : ISyftCommandExecuter
{
    private readonly IExtendedLogger _logger;
    private readonly ICommandLineService _commandLineService;

    /// <summary>
    /// Read once, when the instance is created; a variable that is unset gives a null value.
    /// </summary>
    private readonly Dictionary<string, string> _environmentVariables = new()
    {
        {"PATH", Environment.GetEnvironmentVariable("PATH")},
        {"TMP", Environment.GetEnvironmentVariable("TMP")},
        {"TEMP", Environment.GetEnvironmentVariable("TEMP")},
    };

    public SyftCommandExecuter(IExtendedLogger logger, ICommandLineService commandLineService)
    {
        _logger = logger;
        _commandLineService = commandLineService;
    }

    public ProcessOutput ExecuteSyftWindows(string workingDirectory, string args, bool retrieveOutput = false, string processName = "syft")
    {
        // Empty strings are rejected like null, and both cases are reported as
        // ArgumentNullException.
        if (string.IsNullOrEmpty(workingDirectory))
        {
            throw new ArgumentNullException(nameof(workingDirectory));
        }

        if (string.IsNullOrEmpty(args))
        {
            throw new ArgumentNullException(nameof(args));
        }

        if (string.IsNullOrEmpty(processName))
        {
            throw new ArgumentNullException(nameof(processName));
        }

        _logger.Info($"Executing `{processName} {args}` in {nameof(workingDirectory)}={workingDirectory} on Windows OS");

        // These stay empty when retrieveOutput is false, so the result then carries empty strings
        // rather than null.
        string stdOut = string.Empty, stdErr = string.Empty;
        var processInfo = new ProcessStartInfo
        {
            FileName = processName,
            Arguments = args,
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = retrieveOutput,
            RedirectStandardError = retrieveOutput,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // Overwrites the entries StartInfo inherited from the current environment with the
        // captured values.
        foreach (var kvp in _environmentVariables)
        {
            processInfo.EnvironmentVariables[kvp.Key] = kvp.Value;
        }

        using var process = new Process
        {
            StartInfo = processInfo,
        };
        if (retrieveOutput)
        {
            // Each received line is appended with a newline; null Data marks the end of the stream
            // and is skipped.
            process.OutputDataReceived += (_, output) =>
            {
                if (output.Data != null)
                {
                    stdOut += output.Data + Environment.NewLine;
                }
            };
            process.ErrorDataReceived += (_, error) =>
            {
                if (error.Data != null)
                {
                    stdErr += error.Data + Environment.NewLine;
                }
            };
        }

        if (!process.Start())
        {
            _logger.Error($"Process '{processName}' with args : '{args}' could not start");
            // This path returns exit code -1 with null streams and does not call ErrorHandler.
            return new ProcessOutput(null, null, -1);
        }

        if (retrieveOutput)
        {
            // Asynchronous reading can only begin after Start. Reading both streams keeps either
            // pipe from filling while WaitForExit waits.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        process.WaitForExit();
        _logger.Debug($"Process '{processName}' with args : '{args}' done; Exit code: {process.ExitCode}");

        // TrimEnd drops the newline appended after the last line, so "a\r\nb\r\n" becomes
        // "a\r\nb".
        var result = new ProcessOutput(stdOut.TrimEnd('\r', '\n'), stdErr.TrimEnd('\r', '\n'), process.ExitCode);

        if (result.ExitCode != 0)
        {
            ErrorHandler.ThrowError(result, args);
        }

        return result;
    }

    public ProcessOutput ExecuteSyft(string workingDirectory, string args, bool retrieveOutput = false, string processName = "bash")
    {
        _logger.Info($"Executing `{processName} {args}` in {nameof(workingDirectory)}={workingDirectory}");

        // Capture of both streams is requested only when retrieveOutput is true.
        var result = _commandLineService.ExecuteProcess(
            workingDirectory,
            processName,
            args,
            retrieveOutput ? ProcessCapture.Both() : default,
            _environmentVariables);

        if (result.ExitCode != 0)
        {
            ErrorHandler.ThrowError(result, args);
        }
        
        return result;
    }

    public bool IsSyftInstalled(string workingDirectory)
    {
        _logger.Info($"Executing `syft version` in workingDirectory={workingDirectory}");
        try
        {
            // Exit code 0 from `syft --version` counts as installed; an exception, such as a
            // missing executable, yields false.
            return _commandLineService.ExecuteProcess(workingDirectory, "syft", "--version", default, _environmentVariables).ExitCode == 0;
        }
        catch
        {
            return false;
        }
    }
}
