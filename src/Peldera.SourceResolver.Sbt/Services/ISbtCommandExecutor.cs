/*
 * Contract for running sbt commands in a directory with extra parameters and checking whether sbt
 * is installed for a project directory, alongside the inherited environment-info members.
 */
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

namespace Peldera.SourceResolver.Sbt.Services;

public interface ISbtCommandExecutor : IExecutionEnvironmentInfoCommandExecutor
{
    Task<bool> IsInstalled(string projectDir);
    Task<string> ExecuteCommand(string dirPath, string sbtCommand, string additionalParameters);
}
