/*
 * Fills `${name}` and `$name` references in Dockerfile image names with build-argument values.
 * CollectScanArguments hands the settings files to the env collector, which builds argument sets
 * keyed by file path. ReplaceImageName starts from the set stored under the Dockerfile's own path.
 * It then layers on every settings-file set from the same or an enclosing folder, and substitutes
 * the result into the name.
 */
using System.Text.RegularExpressions;

namespace ImageResolver.BusinessLogic.BuildArguments;

public sealed class BuildArgumentReplacementService : IBuildArgumentReplacementService
{
    /// <summary>
    /// Both forms fill the same named group, so `${TAG}` and `$TAG` look up the same key.
    /// </summary>
    private static readonly Regex ArgumentReference = new(@"\$\{(?<name>\w+)\}|\$(?<name>\w+)", RegexOptions.Compiled);

    private readonly BuildArgumentsEnvCollector _envCollector;

    public BuildArgumentReplacementService(BuildArgumentsEnvCollector envCollector)
    {
        _envCollector = envCollector;
    }

    public IDictionary<string, IDictionary<string, string>> CollectScanArguments(string baseDirectory, IEnumerable<string> settingsFiles)
    {
        // A null list of settings files is treated as empty.
        return _envCollector.CollectArguments(baseDirectory, settingsFiles ?? []);
    }

    // The Dockerfile's own ARG defaults, overridden by the settings files in its folder or a folder above it,
    // the nearer folder last, as a --build-arg would.
    public string ReplaceImageName(string imageName, string imagePath, IDictionary<string, IDictionary<string, string>> setOfArguments)
    {
        // The Dockerfile's set is copied, so the overrides below never change the shared
        // dictionary.
        var values = new Dictionary<string, string>(setOfArguments.TryGetValue(imagePath, out var own) ? own : new Dictionary<string, string>());
        var dockerfileFolder = NormalizeFolder(Path.GetDirectoryName(imagePath));
        var settings = setOfArguments
            .Where(entry => Constants.BuildArgumentConfigurationFilePattern.IsMatchingAnyPattern(entry.Key))
            .Select(entry => (Folder: NormalizeFolder(Path.GetDirectoryName(entry.Key)), Arguments: entry.Value))
            .Where(entry => dockerfileFolder.StartsWith(entry.Folder, StringComparison.Ordinal))
            .OrderBy(entry => entry.Folder.Length);
        foreach (var (_, arguments) in settings)
        {
            foreach (var (key, value) in arguments)
            {
                values[key] = value;
            }
        }

        // A name with no value is left as written, e.g. `$UNSET` stays `$UNSET`.
        return ArgumentReference.Replace(imageName, match =>
            values.TryGetValue(match.Groups["name"].Value, out var value) ? value : match.Value);
    }

    /// <summary>
    /// For example, "a\b" gives "/a/b/", and a null or empty folder gives "/", so settings files at
    /// the root match every Dockerfile.
    /// </summary>
    private static string NormalizeFolder(string folder) => "/" + (folder ?? string.Empty).Replace('\\', '/').Trim('/') + (string.IsNullOrEmpty(folder) ? "" : "/");
}
