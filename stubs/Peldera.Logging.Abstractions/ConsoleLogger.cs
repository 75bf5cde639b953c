// Stand-in for the maker's Peldera.Logging.Abstractions library: a logger that writes each entry to the console.
using Newtonsoft.Json;

namespace Peldera.Logging.Abstractions.Interfaces;

public sealed class ConsoleLogger : IExtendedLogger
{
    public void Debug(string message, object? fields = null) => Write("DEBUG", message, null, fields);
    public void Info(string message, object? fields = null) => Write("INFO", message, null, fields);
    public void Warning(string message, Exception? exception = null, object? fields = null) => Write("WARN", message, exception, fields);
    public void Error(string message, Exception? exception = null, object? fields = null) => Write("ERROR", message, exception, fields);

    private static void Write(string level, string message, Exception? exception, object? fields)
    {
        var line = $"[{level}] {message}";
        if (fields != null) line += " " + JsonConvert.SerializeObject(fields);
        if (exception != null) line += " | " + exception.GetType().Name + ": " + exception.Message;
        Console.Error.WriteLine(line);
    }
}
