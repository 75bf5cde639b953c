// Stand-in for the maker's Peldera.Infra library: the string extensions the parts call.
namespace Peldera.Infra;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);
    public static bool IsNullOrWhitespace(this string? value) => string.IsNullOrWhiteSpace(value);
    public static bool EqualsIgnoreCase(this string? value, string? other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}
