/*
 * Contract for reading image references out of YAML files, identified by Name.
 */
using System.Collections.Generic;
using ImageResolver.Domain.Models;
namespace ImageResolver.Domain.Yaml;

public interface IYamlImageExtractor
{
    string Name { get; }
    List<YamlImage> ExtractImages(IEnumerable<string> paths);
}
