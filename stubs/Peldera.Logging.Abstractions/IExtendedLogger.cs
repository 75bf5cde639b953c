// Stand-in for the maker's Peldera.Logging.Abstractions library (not served by any registry): the logger interface the parts call.
namespace Peldera.Logging.Abstractions.Interfaces;

public interface IExtendedLogger
{
    void Debug(string message, object? fields = null);
    void Info(string message, object? fields = null);
    void Warning(string message, Exception? exception = null, object? fields = null);
    void Error(string message, Exception? exception = null, object? fields = null);
}
