/*
 * Immutable layer record that links a parent layer id to the packages found in that layer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ImageResolver.Domain;

public sealed class ContainerLayer
{
    public string ParentLayerId { get; }
    public IEnumerable<ContainerPackage> Packages { get; }

    [JsonConstructor]
    public ContainerLayer(string parentLayerId, IEnumerable<ContainerPackage> packages = null)
    {
        // Missing values are replaced here: a null parent id becomes an empty string and null
        // packages become an empty list.
        ParentLayerId = parentLayerId ?? string.Empty;
        Packages = packages ?? new List<ContainerPackage>();
    }
}
