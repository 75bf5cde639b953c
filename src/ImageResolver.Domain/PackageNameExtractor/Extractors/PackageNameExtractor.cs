/*
 * Builds a package name as group:name. The group comes from POM properties when present, otherwise
 * from the first path segment of the package URL, and if neither gives one, the bare name is
 * returned.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ImageResolver.Domain.Syft;
using Peldera.Infra;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

public abstract class PackageNameExtractor: IPackageInfoMapper
{
    
    public abstract List<string> Names { get; }

    
    
    protected virtual string PurlGroupNamePattern => @"/(.*?)/"; 

    protected virtual string OutputFormat(string groupId, string packageName)
    {
        return $"{groupId}:{packageName}";
    } 
        
    public virtual string ExtractName(SyftArtifact syftPackage,SyftDistro distro)
    {
        var groupId = syftPackage.Metadata?.PomProperties?.GroupId ?? string.Empty;
        if (!groupId.IsNullOrWhitespace())
        {
            // When the group equals the name, the name is returned alone, which avoids results
            // such as foo:foo.
            return groupId == syftPackage.Name ? syftPackage.Name : OutputFormat(groupId,syftPackage.Name);
        }
        
        var match = Regex.Match(syftPackage.Purl ?? "", PurlGroupNamePattern);
        
        if (!match.Success)
            return syftPackage.Name;
        
        var extractedGroupId = match.Groups[1].Value;
        if (extractedGroupId.IsNullOrWhitespace())
            return syftPackage.Name;
        
        return extractedGroupId == syftPackage.Name ? syftPackage.Name : OutputFormat(extractedGroupId, syftPackage.Name);
    }
}
