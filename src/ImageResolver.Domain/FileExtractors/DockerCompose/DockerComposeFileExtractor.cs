/*
 * Finds compose files anywhere under a directory and drops those matched by a caller's exclusion
 * regexes. The directory listings pass through ShouldAnalyzeFile, which uses IsMatchingAnyPattern.
 * A failure while listing is logged as a warning and returns an empty array instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.Domain.FileExtractors.DockerCompose;

public class DockerComposeFileExtractor:IDockerComposeFileExtractor
{
    private readonly IExtendedLogger _logger;

    public DockerComposeFileExtractor(IExtendedLogger logger)
    {
        _logger = logger;
    }
    public  IEnumerable<string> FindDockerComposeFiles(string searchDirectory, List<Regex> patterns = null)
    {
        try
        {

            // Both the .yml and .yaml listings are taken eagerly inside the try. The exclusion
            // filter runs lazily, when the caller enumerates the result.
            return Directory
                .GetFiles(searchDirectory, "docker-compose*.yml", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(searchDirectory, "docker-compose*.yaml", SearchOption.AllDirectories)
                    .ToArray()).Where(e=>ShouldAnalyzeFile(e,patterns));
        }
        catch (Exception e)
        {
            _logger.Warning("could not find docker compose files",e);
            return Array.Empty<string>();
        }
    }
    private  bool ShouldAnalyzeFile(string composeFile, List<Regex> patterns = null)
    {
        //user didn't provide patterns
        if (patterns == null) return true;

        if (IsMatchingAnyPattern(composeFile,patterns))
        {
            _logger.Debug($"excluded {composeFile} by user excluded patterns");
            return false;
        }
        
        return true;
    }

    public  bool IsMatchingAnyPattern(string composeFile,List<Regex> patterns)
    {
        // A file is excluded when any regex matches either its full path or only its file name. So
        // a pattern such as ^docker-compose\.test\.yml$ works without matching the directory part.
        return patterns.Any(r => r.IsMatch(composeFile)) || patterns.Any(r => r.IsMatch(Path.GetFileName(composeFile)));
    }
}
