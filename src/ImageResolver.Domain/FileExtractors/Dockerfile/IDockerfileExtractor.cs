/*
 * Contract for listing project-relative paths that match glob patterns.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain.FileExtractors.Dockerfile;

public interface IDockerFileExtractor
{
    IEnumerable<string> ExtractDockerfilesPathsForPattern(string projectPath, List<string> patterns);
}
