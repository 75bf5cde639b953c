/*
 * Holds the fixed file names the resolver looks for and writes, and builds ScanFilePattern values
 * from them, so scanners and result readers share one source for these names.
 */
using ImageResolver.BusinessLogic.Pattern;
namespace ImageResolver.BusinessLogic;

public static class Constants
{
    public const string ContainerFileName = "Dockerfile";
    public const string EnvBuildArgumentsConfigurationFileName = ".env_dormevia-container-build-args";
    public const string EnvFileName = ".env";
    
    public const string ContainerResults = ".dormevia-container-results.json";
    public const string DependencyResults = ".dormevia-results.json";
    
    /// <summary>
    /// Each of these properties builds a new ScanFilePattern on every access; the build-arguments
    /// pattern passes both env file names in one comma-joined string.
    /// </summary>
    public static ScanFilePattern ContainerScanFilePattern => new ScanFilePattern("Dockerfile*");
    public static ScanFilePattern BuildArgumentConfigurationFilePattern => new ScanFilePattern(".env_dormevia-container-build-args,.env");

    public static ScanFilePattern ContainerResultsPattern => new ScanFilePattern(ContainerResults);

    public static ScanFilePattern DependencyResultsPattern => new ScanFilePattern(DependencyResults);

}
