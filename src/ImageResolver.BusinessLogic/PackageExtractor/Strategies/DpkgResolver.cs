/*
 * Reads the dpkg status file at var/lib/dpkg/status, taking "Package:" lines as names and
 * "Version:" lines as versions, and labels each package "deb".
 */
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using Peldera.Logging.Abstractions.Interfaces;
using System.Text.RegularExpressions;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies;

public sealed class DpkgResolver : AbstractResolver
{
    /// <summary>
    /// Multiline makes "^" match at each line start, so the field name only counts at the start of
    /// a line. "\s" requires one whitespace character after the colon.
    /// </summary>
    protected override Regex PackageRegex =>
        new("^Package:\\s(.+)", RegexOptions.Compiled | RegexOptions.Multiline);
    protected override Regex VersionRegex =>
        new("^Version:\\s(.+)", RegexOptions.Compiled | RegexOptions.Multiline);

    protected override string StatusFile => "var/lib/dpkg/status";
    protected override string Type => "deb";

    public DpkgResolver(IFileSystem fileSystem, IExtendedLogger logger) : base(fileSystem, logger)
    {
    }
}
