/*
 * Contract for locating compose files under a directory, with optional regex exclusions.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ImageResolver.Domain.FileExtractors.DockerCompose;

public interface IDockerComposeFileExtractor
{
    IEnumerable<string>  FindDockerComposeFiles(string searchDirectory,List<Regex> patterns = null);
}
