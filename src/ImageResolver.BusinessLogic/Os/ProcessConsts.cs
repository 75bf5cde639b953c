/*
 * String constants holding the process names bash, cmd and syft.
 */
namespace ImageResolver.BusinessLogic.Os;

public class ProcessConsts
{
    public const string Bash = "bash";
    public const string Cmd = "cmd";
    public const string Syft = "syft";
}
