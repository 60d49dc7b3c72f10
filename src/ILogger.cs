/*
 * Disposable logging contract: get and set a level, test IsEnabled, log text, entries, deferred
 * messages or exceptions, and fetch typed loggers.
 */
using System;

internal interface ILogger : IDisposable
{
   LogLevel GetLevel();

   void SetLevel(LogLevel level);

   TLogger GetLogger<TLogger>() where TLogger : class, ILogger;

   bool IsEnabled(LogLevel level);

   void Log(string message, LogLevel level);

   void Log(LogEntry entry);

   void Log(Func<string> messageFactory, LogLevel level);

   void LogException(Exception exception, string message);
}
