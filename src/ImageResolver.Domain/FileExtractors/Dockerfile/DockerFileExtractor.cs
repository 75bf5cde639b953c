/*
 * Collects files matching each glob pattern anywhere under a project directory and returns their
 * paths relative to that directory. Patterns are handled one at a time. A failure on one pattern
 * is logged and skipped, and the results already found for other patterns are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.Domain.FileExtractors.Dockerfile;

public class DockerFileExtractor : IDockerFileExtractor
{
    private readonly IExtendedLogger _logger;

    public DockerFileExtractor(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public IEnumerable<string> ExtractDockerfilesPathsForPattern(string projectPath, List<string> patterns)
    {
        _logger.Info($"Trying to extract files from path {projectPath}",new { projectPath });
        var foundFiles = new List<string>();

        foreach (var pattern in patterns)
        {
            try
            {
                // This is a recursive search. A match /repo/src/api/Dockerfile under /repo is
                // stored as src/api/Dockerfile. Paths found by more than one pattern are added
                // again.
                var files = Directory.EnumerateFiles(projectPath, pattern
                    , SearchOption.AllDirectories).ToList();
                _logger.Info($"Found {files.Count} files for pattern {pattern} in project",new { files = string.Join(", ",files), projectPath });
                
                //get only relative paths. Path from repo that starts from root of the repo  and not the job folder
                foundFiles.AddRange(files.Select(s => Path.GetRelativePath(projectPath, s)));
            }
            catch (Exception e)
            {
               _logger.Warning($"Failed extracting files [with pattern {pattern}] paths from {projectPath}",e,new { projectPath });
            }
        }
        return foundFiles;
    }
}
