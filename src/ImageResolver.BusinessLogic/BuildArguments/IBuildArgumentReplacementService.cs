/*
 * CollectScanArguments returns the nested argument map that ReplaceImageName takes as
 * setOfArguments, so arguments are collected before any name is replaced.
 */
using System.Collections.Generic;

namespace ImageResolver.BusinessLogic.BuildArguments
{
    public interface IBuildArgumentReplacementService
    {
        string ReplaceImageName(string imageName, string imagePath, IDictionary<string, IDictionary<string, string>> setOfArguments);
        IDictionary<string, IDictionary<string, string>> CollectScanArguments(string baseDirectory, IEnumerable<string> settingsFiles);
    }
}
