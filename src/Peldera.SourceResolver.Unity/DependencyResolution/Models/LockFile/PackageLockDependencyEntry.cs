/*
 * Describes one package entry in the Unity lock file: its version, source, depth and its own
 * name-to-version dependency map. Missing string properties stay empty rather than null. The
 * resolver turns the dependency map into child edges.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

public sealed class PackageLockDependencyEntry
{
    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    [JsonInclude]
    [JsonPropertyName("source")]
    public string Source { get; init; } = string.Empty;

    [JsonPropertyName("dependencies")]
    public IDictionary<string, string> Dependencies { get; init; } =
        new Dictionary<string, string>();

    [JsonInclude]
    [JsonPropertyName("depth")]
    public int Depth { get; init; }
}
