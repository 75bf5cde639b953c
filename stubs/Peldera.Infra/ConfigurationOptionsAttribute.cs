// Stand-in for the maker's Peldera.Infra library: marks a configuration property with its default.
namespace Peldera.Infra;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ConfigurationOptionsAttribute : Attribute
{
    public bool AllowDefault { get; set; }
    public object? DefaultValue { get; set; }
}
