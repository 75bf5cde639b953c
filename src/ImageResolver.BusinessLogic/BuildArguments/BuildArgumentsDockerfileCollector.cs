/*
 * Collects default build arguments from Dockerfile ARG instructions, keyed first by relative path
 * and then by argument name. CollectArguments maps every relative path to a dictionary. Paths that
 * match none of the container scan file patterns get an empty dictionary. Other files are read
 * line by line, and each ARG with an inline default adds its name and value.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;

namespace ImageResolver.BusinessLogic.BuildArguments;

public sealed class BuildArgumentsDockerfileCollector
{
    /// <summary>
    /// Only ARG lines containing "=" match, and case is ignored. "ARG VERSION=1.2" gives key
    /// VERSION and value 1.2, while "ARG VERSION" with no default is skipped.
    /// </summary>
    private const string ArgInstructionPattern =
        @"^ARG\s+(?<key>\w+)\s*=\s*(?<value>.+)$";

    // ReSharper disable once InconsistentNaming
    private readonly IFileSystem _fileSystem;
    private readonly Regex _argInstructionMatcher;

    public BuildArgumentsDockerfileCollector(
        IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
        _argInstructionMatcher = new Regex(ArgInstructionPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }

    public IDictionary<string, IDictionary<string, string>> CollectArguments(string basePath,
        IEnumerable<string> relativePaths)
    {
        // ToDictionary throws on a repeated relative path, so each path must appear once.
        return relativePaths
            .ToDictionary(relativePath => relativePath,
                relativePath => GetValueOfCollectedArguments(basePath, relativePath));
    }

    private IDictionary<string, string> GetValueOfCollectedArguments(string basePath, string relativePath)
    {
        if (!Constants.ContainerScanFilePattern.IsMatchingAnyPattern(Path.Combine(basePath, relativePath)))
        {
            return new Dictionary<string, string>();
        }

        // The read blocks through Result. DistinctBy keeps the first ARG for each name so
        // ToDictionary never sees a duplicate key: ARG A=1 followed by ARG A=2 gives A=1.
        return _fileSystem.ReadAllLinesAsync(Path.Combine(basePath, relativePath))
            .Result
            .Select(line => _argInstructionMatcher.Match(line))
            .Where(match => match.Success)
            .DistinctBy(match => match.Groups["key"].Value)
            .ToDictionary(
                match => match.Groups["key"].Value,
                match => match.Groups["value"].Value);
    }
}
