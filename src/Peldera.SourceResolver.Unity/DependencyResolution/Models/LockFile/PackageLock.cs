/*
 * Root object of the Unity lock file. Only its "dependencies" map is read, and it keeps an empty
 * dictionary when the JSON omits that property.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

/// <summary>
/// Represents Unity package-lock.json structure
/// </summary>
public sealed class PackageLock
{
    [JsonInclude]
    [JsonPropertyName("dependencies")]
    public IDictionary<string, PackageLockDependencyEntry> Dependencies =
        new Dictionary<string, PackageLockDependencyEntry>();
}
