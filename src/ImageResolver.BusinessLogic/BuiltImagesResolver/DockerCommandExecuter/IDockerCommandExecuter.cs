/*
 * Declares a docker command runner that returns a ProcessOutput, and DockerVersionArg, the
 * "version" argument string callers can pass as args.
 */
using Peldera.CommandLineExecution.Abstractions;

namespace ImageResolver.BusinessLogic.BuiltImagesResolver.DockerCommandExecuter
{
    public interface IDockerCommandExecutor
    {
        ProcessOutput ExecuteDockerCommand(string workingDirectory, string args, bool retrieveOutput = false);
    }

    public static class DockerUtils
    {
        public const string DockerVersionArg = "version";
    }
}
