using NuGet.Frameworks;

namespace Peldera.SourceResolver.Nuget.TargetFramework;

public interface ITargetFrameworkProvider
{
    string UniformedLegacyTargetFramework(string targetFramework);
}

/// <summary>
/// Gives a packages.config framework ("net45", "net4.5", ".NETFramework,Version=v4.5") in its short form ("net45");
/// a package without one targets any framework.
/// </summary>
public sealed class TargetFrameworkProvider : ITargetFrameworkProvider
{
    public string UniformedLegacyTargetFramework(string targetFramework)
    {
        var framework = string.IsNullOrWhiteSpace(targetFramework) ? NuGetFramework.AnyFramework : NuGetFramework.Parse(targetFramework);
        return framework.GetShortFolderName();
    }
}
