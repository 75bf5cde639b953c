/*
 * Collects every container image and package found during a resolution; both lists start empty
 * rather than null.
 */
namespace ImageResolver.Domain;

using System.Collections.Generic;
using Consts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Registry;
using Syft;

public class ContainerResolution
{
    public List<ContainerImage> ContainerImages { get; set; } = new();

    public List<ContainerPackage> ContainerPackages { get; set; } = new();
}
