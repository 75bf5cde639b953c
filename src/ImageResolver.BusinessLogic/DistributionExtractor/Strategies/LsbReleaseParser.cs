/*
 * Reads the distribution from /etc/lsb-release, taking the rest of the DISTRIB_ID line as the name
 * and the rest of the DISTRIB_RELEASE line as the version; each property access builds a new
 * compiled Regex.
 */
using System.Text.RegularExpressions;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.DistributionExtractor.Strategies;

public sealed class LsbReleaseParser : AbstractParser
{
    public LsbReleaseParser(IFileSystem fileSystem, IExtendedLogger logger) : base(fileSystem, logger)
    {
    }

    protected override Regex DistributionRegex => new Regex(@"DISTRIB_ID=(.+)", RegexOptions.Compiled);
    protected override Regex VersionRegex => new Regex(@"DISTRIB_RELEASE=(.+)", RegexOptions.Compiled);
    protected override string TargetFile => "/etc/lsb-release";
}
