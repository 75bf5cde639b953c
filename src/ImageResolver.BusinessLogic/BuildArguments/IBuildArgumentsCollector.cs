/*
 * CollectArguments builds a nested map from a base path and relative paths; GetBuildArguments
 * takes that map and returns a flat name-to-value map for one relative manifest path.
 */
using System.Collections.Generic;

namespace ImageResolver.BusinessLogic.BuildArguments
{
    public interface IBuildArgumentsCollector
    {
        IDictionary<string, IDictionary<string, string>> CollectArguments(string basePath, IList<string> relativePaths);
        IDictionary<string, string> GetBuildArguments(string relativeManifestPath, IDictionary<string, IDictionary<string, string>> setOfArguments);
    }
}
