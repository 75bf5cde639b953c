// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.Utils and .Extensions): extracted folders
// deleted on disposal, a thread-safe list, and the logger's start and finish messages.
using System.Collections;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public sealed class DisposableFolders(IEnumerable<string> folders, IExtendedLogger logger, IFileSystem fileSystem) : IDisposable
    {
        public void Dispose()
        {
            foreach (var folder in folders.Where(fileSystem.Directory.Exists))
            {
                logger.Debug($"Deleting extracted folder {folder}");
                fileSystem.Directory.Delete(folder, recursive: true);
            }
        }
    }

    // A list that many threads may add to; a capacity below zero means no bound.
    public sealed class BlockingSegmentedList<T>(int capacity) : IReadOnlyList<T>
    {
        private readonly List<T> _items = capacity < 0 ? new() : new(capacity);

        public int Count { get { lock (_items) return _items.Count; } }
        public T this[int index] { get { lock (_items) return _items[index]; } }

        public void Add(T item)
        {
            lock (_items) _items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items) return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Peldera.SourceResolver.Infrastructure.Extensions
{
    public static class LoggerExtensions
    {
        public static void StartMessage(this IExtendedLogger logger, string className, string methodName, string? message, object? fields = null) =>
            logger.Info($"{className}.{methodName} started {message}".TrimEnd(), fields);

        public static void FinishMessage(this IExtendedLogger logger, string className, string methodName, string? message, object? fields = null) =>
            logger.Info($"{className}.{methodName} finished {message}".TrimEnd(), fields);
    }
}
