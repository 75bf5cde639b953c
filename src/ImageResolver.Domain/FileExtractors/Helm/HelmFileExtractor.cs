/*
 * Locates Helm chart parts on disk: templates directories under a root, the YAML files inside one,
 * and the values files of a chart. FindTemplateDirectories scans the folder tree and applies
 * exclusion regexes. GetValuesYamlFileForDeploymentFile walks upward from a path until some
 * ancestor has a templates subfolder, then lists the values files beside that subfolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.Domain.FileExtractors.Helm;

public class HelmFileExtractor: IHelmFileExtractor
{
    private readonly IExtendedLogger _logger;

    public HelmFileExtractor(IExtendedLogger logger)
    {
        _logger = logger;
    }
    public string[] SearchDeploymentFilesInTemplatesFolder(string templateDirectory, SearchOption searchOption = SearchOption.AllDirectories)
    {
        // There is no catch here, so a missing or unreadable directory throws to the caller.
        return Directory.GetFiles(templateDirectory, "*.yaml", searchOption)
            .Concat(Directory.GetFiles(templateDirectory, "*.yml", searchOption))
            .ToArray();
    }

    public string[] GetValuesYamlFileForDeploymentFile(string templateDirectory, string valuesNamePattern = "values*.yaml")
    {
        // Find the templates folder
        var parentDirectory = FindDirectoryContaining(templateDirectory, "templates");

        if (parentDirectory == null)
        {
            return Array.Empty<string>();
        }

        // The values files sit beside templates. For /charts/api/templates this gives /charts/api,
        // which is searched only at its top level for the name pattern.
        var templatesParentDirectory = Directory.GetParent(parentDirectory)?.FullName;
        if (templatesParentDirectory == null)
        {
            return Array.Empty<string>();
        }

        // Return the paths of the matching values files
        return Directory.GetFiles(templatesParentDirectory,valuesNamePattern);
    }
    
    
    /// <summary>
    /// Checks the immediate subfolders of the start directory for the name, ignoring case, then
    /// those of each parent up to the root. The first hit wins. For example, starting from
    /// /charts/api/templates finds nothing among its own children, then finds /charts/api/templates
    /// among the children of /charts/api.
    /// </summary>
    private static string FindDirectoryContaining(string startPath, string targetDirectoryName)
    {
        var currentDir = new DirectoryInfo(startPath);

        while (currentDir != null)
        {
            foreach (var subDir in currentDir.GetDirectories())
            {
                if (subDir.Name.Equals(targetDirectoryName, StringComparison.OrdinalIgnoreCase))
                {
                    return subDir.FullName;
                }
            }
            // Move up a directory
            currentDir = currentDir.Parent;
        }

        // Not found
        return null;
    }

    public List<string> FindTemplateDirectories(string rootDirectory ,string templateFolderName,List<Regex> patterns=null)
    {
        try
        {
            var result = new List<string>();

            // Every folder in the tree is listed, and only those whose own name equals
            // templateFolderName are kept. Nested templates folders are all returned.
            var directories = Directory.GetDirectories(rootDirectory, "*", SearchOption.AllDirectories)
                .Where(dir => Path.GetFileName(dir).Equals(templateFolderName, StringComparison.OrdinalIgnoreCase)).ToList();

            foreach (var directory in directories.ToList())
            {
                if (!Directory.Exists(directory)) continue;
                result.Add(directory);
            }

            //remove directory if we want to exclude it 
            return result.Where(e => ShouldAnalyzeFolder(e, patterns)).ToList();
        }
        catch (Exception e)
        {
            // Any listing failure gives an empty list for the whole root.
            _logger.Warning($"Failed to find template directories in {rootDirectory}",e);
            return new List<string>();
        }
    }
    
                 
    
    private bool ShouldAnalyzeFolder(string fullPath, List<Regex> patterns = null)
    {
        //user didn't provide patterns
        if (patterns == null) return true;

        if (IsMatchingAnyPattern(fullPath, patterns)) return false;
        
        return true;
    }

    public bool IsMatchingAnyPattern(string searchDirectory,List<Regex> patterns)
    {
        // Unlike the compose check, patterns are tested only against the full directory path.
        return patterns.Any(r => r.IsMatch(searchDirectory));
    }
}
