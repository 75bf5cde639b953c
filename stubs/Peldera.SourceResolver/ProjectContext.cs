// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration): the scanned
// project's path and context values; the host disposes the context, and with it the disposable values, after the scan.
using System.Collections.Concurrent;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public sealed class ProjectContext(string projectPath) : IDisposable
{
    private readonly ConcurrentDictionary<string, object> _values = new();

    public string ProjectPath { get; } = projectPath;

    public void AddOrUpdateContextValue(string key, Func<object> addValue, Func<object, object> updateValue) =>
        _values.AddOrUpdate(key, _ => addValue(), (_, current) => updateValue(current));

    public void Dispose()
    {
        foreach (var value in _values.Values.OfType<IDisposable>())
        {
            value.Dispose();
        }
    }
}

public interface IProjectContextProvider
{
    ProjectContext GetProjectContext();
}

public sealed class ProjectContextProvider(ProjectContext projectContext) : IProjectContextProvider
{
    public ProjectContext GetProjectContext() => projectContext;
}
