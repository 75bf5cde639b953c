/*
 * Runs syft with args in a working directory; the Unix variant defaults the process name to bash
 * and the Windows variant to syft, and a separate check reports installation.
 */
using Peldera.CommandLineExecution.Abstractions;

namespace ImageResolver.BusinessLogic.Syft
{
    public interface ISyftCommandExecuter
    {
        ProcessOutput ExecuteSyft(string workingDirectory, string args, bool retrieveOutput = false, string processName = "bash");
        ProcessOutput ExecuteSyftWindows(string workingDirectory, string args, bool retrieveOutput = false, string processName = "syft");
        bool IsSyftInstalled(string workingDirectory);
    }
}
