/*
 * Turns Syft scan data into domain objects. Artifacts become ContainerPackage records, the distro
 * becomes a name, artifact locations become layer ids and licenses become their values. The base64
 * image config becomes an ordered layer history with sizes. Source name and version are filled
 * only for apk and dpkg metadata. The layer history walks config history entries in order, pairs
 * each non-empty entry with the next rootfs diff id, and looks up its size in the Syft layer list.
 */
namespace ImageResolver.Domain;

using System.Collections.Generic;
using System.Linq;
using Consts;
using Syft;
using System;
using Peldera.Infra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Text.RegularExpressions;

public static class SyftExtractor
{
    /// <summary>
    /// Each artifact yields exactly one package, in input order; licenses and layer ids are left
    /// null here.
    /// </summary>
    public static IEnumerable<ContainerPackage> ExtractPackages(string image, string imageHash, string distribution, IEnumerable<SyftArtifact> syftArtifacts)
    {
        var packageDtos = new List<ContainerPackage>();
        foreach (var syftArtifact in syftArtifacts)
        {
            // True only when Metadata exists and its Source was deserialised as a string, not as
            // an object.
            var syftArtifactSource = syftArtifact.Metadata is { Source: string };

            if (syftArtifact.MetadataType == "ApkMetadata")
            {
                // For apk, the source name is the origin package or empty, and the source version
                // is the metadata version or else the artifact version.
                packageDtos.Add(new ContainerPackage(image, imageHash, syftArtifact.Name, syftArtifact.Version, syftArtifact.Type, distribution, syftArtifact.Metadata?.OriginPackage ?? string.Empty, syftArtifact.Metadata?.Version ?? syftArtifact.Version));
            } else if (syftArtifact.MetadataType == "DpkgMetadata" && (!syftArtifactSource || !(syftArtifact.Metadata?.Source as string).IsNullOrEmpty()))
            {
                // The source name is the string Source or empty. The source version is
                // SourceVersion only when Source is a string and SourceVersion is non-empty; for
                // example Source "openssl" with an empty SourceVersion falls back to the artifact
                // version.
                packageDtos.Add(new ContainerPackage(image, imageHash, syftArtifact.Name, syftArtifact.Version, syftArtifact.Type, distribution, syftArtifactSource ? syftArtifact.Metadata?.Source.ToString() : string.Empty, syftArtifactSource && syftArtifact.Metadata.SourceVersion.IsNullOrEmpty() == false ? syftArtifact.Metadata.SourceVersion : syftArtifact.Version));
            }
            else
            {
                // All other metadata types get no source data, so the optional constructor
                // arguments stay null.
                packageDtos.Add(new ContainerPackage(image, imageHash, syftArtifact.Name, syftArtifact.Version, syftArtifact.Type, distribution));
            }
        }
        return packageDtos;
    }

    /// <summary>
    /// A blank or whitespace distribution maps to the literal "None"; a null distro object throws
    /// NullReferenceException.
    /// </summary>
    public static string ExtractDistro(SyftDistro syftOutput)
    {
        if (string.IsNullOrWhiteSpace(syftOutput.Distribution))
        {
            return "None";
        }

        return syftOutput.Distribution;
    }
    
    /// <summary>
    /// Strips the sha256 prefix, then drops duplicates in first-seen order; for example locations
    /// "sha256:ab", "ab" and "cd" give ["ab", "cd"].
    /// </summary>
    public static List<string> ExtractLayers(List<SyftArtifactLocation> syftArtifactLocations) => syftArtifactLocations.Select(l => RemoveSha256(l.LayerId)).Distinct().ToList();

    /// <summary>
    /// Keeps every license value except the bare word AND in any case; for example ["MIT", "and",
    /// "GPL-2.0"] gives ["MIT", "GPL-2.0"]. A null Value throws.
    /// </summary>
    public static List<string> ExtractLicenses(SyftArtifact syftArtifact) => syftArtifact.Licenses.Select(l => l.Value).Where(s => !s.Equals("AND", StringComparison.InvariantCultureIgnoreCase)).ToList();

    /// <summary>
    /// Example: history [filled, empty, filled] with diff ids [sha256:a, sha256:b] gives order 0
    /// with id a, order 1 with null id and size 0, and order 2 with id b. There must be at least as
    /// many diff ids as non-empty entries, or ElementAt throws.
    /// </summary>
    public static List<Layer> ExtractLayers(SourceMetadata syftOutput)
    {
        var imageConfig = DecodeBase64ToJson(syftOutput.Config);
        // Index into DiffIds; it advances only on non-empty history entries, because empty layers
        // have no rootfs diff.
        var rootFsIds = 0;
        var layers = new List<Layer>();
        for (var i = 0; i < imageConfig.History.Count; i++)
        {
            var emptyLayer = imageConfig.History.ElementAt(i).EmptyLayer;
            var layerId = emptyLayer ? null : RemoveSha256(imageConfig.Rootfs.DiffIds.ElementAt(rootFsIds));
            layers.Add(new Layer()
            {
                Order = i,
                Size = emptyLayer ? 0 : GetSize(syftOutput, layerId ?? ""),
                LayerId = layerId,
                Command = imageConfig.History.ElementAt(i).CreatedBy ?? string.Empty
            });

            if (!emptyLayer)
            {
                rootFsIds++;
            }
            
        }
        
        return layers;
    }

    private static long GetSize(SourceMetadata syftOutput, string layerId)
    {
        // Both sides are compared without the sha256 prefix; if no digest matches, the size is 0.
        return syftOutput.Layers.FirstOrDefault(l => RemoveSha256(l.Digest) == layerId)?.Size ?? 0L;
    }

    /// <summary>
    /// Invalid base64 makes FromBase64String throw FormatException, which propagates out of
    /// ExtractLayers.
    /// </summary>
    private static Syft.SyftConfig.ImageConfig DecodeBase64ToJson(string base64String)
    {
        
        // Convert Base64 string to bytes
        var bytes = Convert.FromBase64String(base64String);

        // Deserialize JSON to ImageConfig
        return JsonConvert.DeserializeObject<Syft.SyftConfig.ImageConfig>(Encoding.UTF8.GetString(bytes));
    }

    /// <summary>
    /// Removes only a leading "sha256:"; for example "sha256:abc" gives "abc", "xsha256:abc" is
    /// unchanged, and null or whitespace input is returned as it is.
    /// </summary>
    public static string RemoveSha256(string str)
    {
        return !str.IsNullOrWhitespace() ? Regex.Replace(str, "^sha256:", string.Empty) : str;
    }
}
