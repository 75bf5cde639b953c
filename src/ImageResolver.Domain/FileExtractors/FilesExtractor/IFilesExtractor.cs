/*
 * Contract for finding each kind of scan input under a project path. The compose and Helm lookups
 * accept optional regexes that exclude matching paths.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ImageResolver.Domain.FileExtractors.FilesExtractor;

public interface IFilesExtractor
{
    IEnumerable<string> ExtractDockerfilesPaths(string projectPath);
    IEnumerable<string> ExtractDockerfilesEnvPaths(string projectPath);
    IEnumerable<string> ExtractDockerComposeFilesPaths(string projectPath,List<Regex> patterns=null);
    IEnumerable<string> ExtractHelmTemplateFilePaths(string projectPath,List<Regex> patterns=null);
}
