/*
 * Pairs a distribution name with its version; ToString joins them with one space.
 */
namespace ImageResolver.BusinessLogic.DistributionExtractor;

public sealed class DistributionDto
{
    public string Name { get; }
    public string Version { get; }

    public DistributionDto(string name, string version)
    {
        Name = name;
        Version = version;
    }

    public override string ToString() => $"{Name} {Version}";
}
