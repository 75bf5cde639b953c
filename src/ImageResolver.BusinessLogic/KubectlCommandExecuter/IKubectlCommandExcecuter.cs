/*
 * Runs kubectl or bash commands in a working directory and deletes a node, each call returning the
 * process output.
 */
using Peldera.CommandLineExecution.Abstractions;

namespace ImageResolver.BusinessLogic.KubectlCommandExecuter
{
    public interface IKubectlCommandExcecuter
    {
        ProcessOutput RunKubectlCommand(string workingDir, string args);

        ProcessOutput RunBashCommand(string workingDir, string args);
        ProcessOutput DeleteNode(string workingDir);
    }
}
