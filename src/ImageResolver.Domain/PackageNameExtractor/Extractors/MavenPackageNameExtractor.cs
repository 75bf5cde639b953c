/*
 * Reuses the base group-and-name rule. Names gives java-archive and maven as its keys.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

public class MavenPackageNameExtractor: PackageNameExtractor
{
    public override List<string> Names  => new List<string> { "java-archive" , "maven"};

}
