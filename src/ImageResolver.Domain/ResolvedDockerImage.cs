/*
 * An image resolved at a path, together with its build stages and a node id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ImageResolver.Domain;

public sealed class ResolvedDockerImage
{
    public Guid NodeId { get; set; }
    public string Path { get; set; }
    public IEnumerable<ContainerStage> Stages { get; set; }

    [JsonConstructor]
    public ResolvedDockerImage(string path, IEnumerable<ContainerStage> stages, Guid nodeId = default)
    {
        // An omitted or empty node id is replaced with a new GUID, so every constructed instance,
        // including deserialised ones that lack the id, gets a non-empty id.
        NodeId = nodeId == Guid.Empty ? Guid.NewGuid() : nodeId;
        Path = path;
        Stages = stages ?? Enumerable.Empty<ContainerStage>();
    }
}
