// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.Json): reads a JSON file into a type.
using System.IO.Abstractions;
using System.Text.Json;

namespace Peldera.SourceResolver.Infrastructure.Json;

public interface ICustomConverter
{
    Task<T?> DeserializeFromJsonFile<T>(string path);
}

public sealed class CustomConverter(IFileSystem fileSystem) : ICustomConverter
{
    public async Task<T?> DeserializeFromJsonFile<T>(string path)
    {
        await using var stream = fileSystem.File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<T>(stream);
    }
}
