/*
 * Runs docker commands through the command-line service and logs each one before it runs. A
 * nonzero exit code becomes an ImageResolutionException that carries docker's error output.
 */
using ImageResolver.BusinessLogic.Exceptions;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.BuiltImagesResolver.DockerCommandExecuter;

public sealed class DockerCommandExecutor : IDockerCommandExecutor
{
    private const string Docker = "docker";

    private readonly ICommandLineService _commandLineService;
    private readonly IExtendedLogger _logger;

    public DockerCommandExecutor(ICommandLineService commandLineService, IExtendedLogger logger)
    {
        _commandLineService = commandLineService;
        _logger = logger;
    }

    /// <summary>
    /// retrieveOutput decides whether standard output is captured into the result; callers that
    /// read Output, such as an image-ID query, pass true.
    /// </summary>
    public ProcessOutput ExecuteDockerCommand(string workingDirectory, string args, bool retrieveOutput = false)
    {
        _logger.Info($"Executing `{Docker} {args}` in {nameof(workingDirectory)}={workingDirectory}");

        // The error output is always captured, so that a failure tells what docker said.
        var result = _commandLineService.ExecuteProcess(workingDirectory, Docker, args,
            new ProcessCapture(retrieveOutput, true), new Dictionary<string, string>());

        if (result.ExitCode != 0)
        {
            throw new ImageResolutionException($"Failed running {Docker} {args}. Error Output: {result.Error}");
        }

        return result;
    }
}
