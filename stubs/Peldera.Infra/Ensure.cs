// Stand-in for the maker's Peldera.Infra library: argument guards that throw when a condition fails.
namespace Peldera.Infra;

public static class Ensure
{
    public static void NotNull(string name, object? value)
    {
        if (value is null) throw new ArgumentNullException(name);
    }

    public static void NotNullOrWhitespace(string name, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException($"{name} must not be empty", name);
    }

    public static void DirectoryExists(string path)
    {
        if (!Directory.Exists(path)) throw new DirectoryNotFoundException($"Directory not found: {path}");
    }

    public static void FileExists(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException($"File not found: {path}", path);
    }
}
