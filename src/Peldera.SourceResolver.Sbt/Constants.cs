/*
 * Fixed sbt build file names; the properties one includes a project subfolder.
 */
namespace Peldera.SourceResolver.Sbt;

public static class Constants
{
    public const string ManifestFileName = "build.sbt";
    public const string PropertiesFileName = "project/build.properties";
}
