/*
 * Reads the distribution from /etc/os-release. The ID pattern is anchored to a line start in
 * Multiline mode, so it cannot match inside VERSION_ID, and the version is taken from the
 * VERSION_ID line.
 */
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using Peldera.Logging.Abstractions.Interfaces;
using System.Text.RegularExpressions;

namespace ImageResolver.BusinessLogic.DistributionExtractor.Strategies;

public sealed class OsReleaseParser : AbstractParser
{
    public OsReleaseParser(IFileSystem fileSystem, IExtendedLogger logger) : base(fileSystem, logger)
    {
    }

    protected override Regex DistributionRegex => new Regex(@"^ID=(.+)", RegexOptions.Multiline | RegexOptions.Compiled);
    protected override Regex VersionRegex => new Regex(@"VERSION_ID=(.+)", RegexOptions.Compiled);
    protected override string TargetFile => "/etc/os-release";
}
