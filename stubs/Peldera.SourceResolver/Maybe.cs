// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure): an optional value.
namespace Peldera.SourceResolver.Infrastructure;

public readonly struct Maybe<T>
{
    private Maybe(T value)
    {
        Value = value;
        HasValue = true;
    }

    public T Value { get; }
    public bool HasValue { get; }

    public static Maybe<T> None => default;
    public static Maybe<T> Set(T value) => new(value);
}
