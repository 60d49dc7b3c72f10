/*
 * Filters messages by a minimum level and passes those that pass to the subclass's WriteEntry,
 * which alone decides how an entry is written. SetLevel announces each real change with an entry
 * of its own.
 */
using System;

internal abstract class LoggerBase : IDisposable, ILogger
{
    protected LogLevel level;

    public abstract void Dispose();

    protected abstract void WriteEntry(string message, DateTime? timestamp, LogLevel entryLevel);

    public LogLevel GetLevel()
    {
        return this.level;
    }

    /// <summary>
    /// Setting the same level again returns early, so no announcement entry is written; a real
    /// change is announced at Important through WriteEntry, bypassing the filter.
    /// </summary>
    public void SetLevel(LogLevel value)
    {
        if (this.level == value)
        {
            return;
        }

        this.level = value;
        this.OnLevelChanged();
    }

    public static string FormatException(Exception exception)
    {
        return string.Format(
            ResourceStrings.Get(-2135201379),
            Environment.NewLine,
            exception.Message,
            exception.StackTrace,
            exception.GetType().FullName);
    }

    /// <summary>
    /// Returns null when this logger is not a TLogger, because of the as cast.
    /// </summary>
    public TLogger GetLogger<TLogger>() where TLogger : class, ILogger
    {
        return this as TLogger;
    }

    public bool IsEnabled(LogLevel entryLevel)
    {
        return entryLevel >= this.GetLevel();
    }

    public void Log(string message, LogLevel entryLevel = LogLevel.Info)
    {
        if (entryLevel < this.GetLevel())
        {
            return;
        }

        this.WriteEntry(message, null, entryLevel);
    }

    /// <summary>
    /// No level check here: the entry is written with its own level and timestamp whatever the
    /// current level is.
    /// </summary>
    public void Log(LogEntry entry)
    {
        this.WriteEntry(entry.Message, entry.Timestamp, entry.Level);
    }

    /// <summary>
    /// The factory runs only after the level check passes, so a costly message is never built for a
    /// filtered entry.
    /// </summary>
    public void Log(Func<string> messageFactory, LogLevel entryLevel = LogLevel.Info)
    {
        if (entryLevel < this.GetLevel())
        {
            return;
        }

        this.WriteEntry(messageFactory(), null, entryLevel);
    }

    public void LogException(Exception exception, string message)
    {
        var details = FormatException(exception);
        this.Log(message + Environment.NewLine + details, LogLevel.Error);
    }

    protected virtual void OnLevelChanged()
    {
        this.WriteEntry(ResourceStrings.Get(-2135201410) + this.level.ToString(), null, LogLevel.Important);
    }
}
