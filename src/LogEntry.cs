using System;

/// <summary>
/// One log entry with its own time and level; ILogger.Log(LogEntry) writes it whatever the level threshold.
/// </summary>
internal sealed class LogEntry
{
    public LogEntry(string message, LogLevel level, DateTime timestamp)
    {
        this.Message = message;
        this.Level = level;
        this.Timestamp = timestamp;
    }

    public string Message { get; }

    public LogLevel Level { get; }

    public DateTime Timestamp { get; }
}
