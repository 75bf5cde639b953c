/*
 * Contract for listing image names with their paths from Dockerfiles under a base directory. Extra
 * image names, settings files and proxy settings are optional.
 */
using System.Collections.Generic;
using ImageResolver.Domain;
using ImageResolver.Domain.Proxy;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic
{
    public interface IOfflineImageResolver
    {
        List<ImagePath> GetImageNamesAndPaths(string baseDirectory,
            IEnumerable<string> dockerFiles,
            IEnumerable<string> images = null,
            IEnumerable<string> settingsFiles = null,
            ProxySettings proxySettings = null);
    }
}
