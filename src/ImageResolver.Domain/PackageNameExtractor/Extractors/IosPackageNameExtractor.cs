/*
 * Reuses the base group-and-name rule. Names gives ios, pod and cocoapodspkg as its keys.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

public class IosPackageNameExtractor: PackageNameExtractor
{
    public override List<string> Names  => new List<string> { "ios", "pod", "cocoapodspkg" };
}
