/*
 * Collects build arguments from .env-style files, keyed by relative path and then by variable
 * name. Only files whose name is in the listed names are parsed, and every other path maps to an
 * empty dictionary. Parsing uses DotNetEnv's LoadContents. A file that fails to read or parse is
 * logged and also gives an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetEnv;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.BuildArguments;

public sealed class BuildArgumentsEnvCollector
{
    // ReSharper disable once InconsistentNaming
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly string[] _validFileName;

    public BuildArgumentsEnvCollector(
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        // File names must match exactly, so a file named ".env.local" is not collected.
        _validFileName = [".env", ".env_dormevia-container-build-args"];
    }

    public IDictionary<string, IDictionary<string, string>> CollectArguments(string basePath,
        IEnumerable<string> relativePaths)
    {
        return relativePaths
            .ToDictionary(path => path,
                path => GetValueOfCollectedArguments(basePath, path));
    }

    private IDictionary<string, string> GetValueOfCollectedArguments(string basePath, string relativePath)
    {
        if (!_validFileName.Contains(Path.GetFileName(relativePath)))
        {
            return new Dictionary<string, string>();
        }

        try
        {
            // GroupBy with Last keeps the final value of a repeated key: A=1 followed by A=2 gives
            // A=2. The first LoadOptions argument turns off setting process environment variables,
            // so parsing only builds the dictionary.
            return _fileSystem.ReadFileAsync(Path.Combine(basePath, relativePath)).ContinueWith((fileContent) =>
                Env
                    .LoadContents(fileContent.Result,
                        new LoadOptions(false, true, true))
                    .GroupBy(entryKey => entryKey.Key)
                    .ToDictionary(entry => entry.Key, entry => entry.Last().Value)).Result;
        }
        catch (Exception e)
        {
            // Read failures reach this handler wrapped in AggregateException by the blocking
            // Result and are handled the same way.
            _logger.Warning("Failed to parse .env file using DotNetEnv. File is not valid for parsing.", e);
            return new Dictionary<string, string>();
        }
    }
}
