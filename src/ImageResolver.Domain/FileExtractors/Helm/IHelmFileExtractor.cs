/*
 * Contract for finding Helm templates directories, the YAML files in one, and the values files
 * beside a templates folder found by walking up.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ImageResolver.Domain.FileExtractors.Helm;

public interface IHelmFileExtractor
{
    string[] SearchDeploymentFilesInTemplatesFolder(string templateDirectory, SearchOption searchOption = SearchOption.AllDirectories);
    string[] GetValuesYamlFileForDeploymentFile(string templateDirectory, string valuesNamePattern = "values*.yaml");
    List<string> FindTemplateDirectories(string rootDirectory ,string templateFolderName,List<Regex> patterns=null);
}
