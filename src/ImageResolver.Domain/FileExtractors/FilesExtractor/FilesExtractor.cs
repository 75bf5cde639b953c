/*
 * Single entry point for finding the inputs a scan needs: Dockerfiles, their environment files,
 * compose files, and Helm templates folders. Each call delegates to one of the three injected
 * extractors with fixed search patterns. Error handling and path form therefore follow that
 * extractor: Dockerfile and env results are relative to the project, while compose and Helm
 * results are paths as the directory search returns them.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ImageResolver.Domain.FileExtractors.DockerCompose;
using ImageResolver.Domain.FileExtractors.Dockerfile;
using ImageResolver.Domain.FileExtractors.Helm;

namespace ImageResolver.Domain.FileExtractors.FilesExtractor;

public class FilesExtractor: IFilesExtractor
{
    private readonly IHelmFileExtractor _helmFileExtractor;
    private readonly IDockerComposeFileExtractor _dockerComposeFileExtractor;
    private readonly IDockerFileExtractor _dockerFileExtractor;

    /// <summary>
    /// This is a glob, not a regex. It matches Dockerfile, Dockerfile.dev and similar names in any
    /// subfolder.
    /// </summary>
    private const string DockerfilesPattern =  "Dockerfile*";
    private const string DockerfilesEnvFiles =  ".env";
    private const string ScaDockerfilesEnvFiles =  ".env_dormevia-container-build-args";
    private const string TemplatesFolderName =  "templates";

    public FilesExtractor(IHelmFileExtractor helmFileExtractor, IDockerComposeFileExtractor dockerComposeFileExtractor,
        IDockerFileExtractor dockerFileExtractor)
    {
        _helmFileExtractor = helmFileExtractor;
        _dockerComposeFileExtractor = dockerComposeFileExtractor;
        _dockerFileExtractor = dockerFileExtractor;
    }

    public IEnumerable<string> ExtractDockerfilesPaths(string projectPath)
    {
        return _dockerFileExtractor.ExtractDockerfilesPathsForPattern(projectPath,new List<string>{DockerfilesPattern});
    }

    public IEnumerable<string> ExtractDockerfilesEnvPaths(string projectPath)
    {
        // Both entries are exact file names, so each one matches only files with exactly that
        // name, in any subfolder.
        return _dockerFileExtractor.ExtractDockerfilesPathsForPattern(projectPath,new List<string>{DockerfilesEnvFiles,ScaDockerfilesEnvFiles});
    }

    public IEnumerable<string> ExtractDockerComposeFilesPaths(string projectPath,List<Regex> patterns=null)
    {
        return _dockerComposeFileExtractor.FindDockerComposeFiles(projectPath, patterns);
    }

    public IEnumerable<string> ExtractHelmTemplateFilePaths(string projectPath,List<Regex> patterns=null)
    {
        // Returns the templates directories themselves, not the YAML files inside them.
        return _helmFileExtractor.FindTemplateDirectories(projectPath,TemplatesFolderName,patterns);
    }
}
