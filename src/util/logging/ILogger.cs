/*
 * Logging contract: a settable Level, level-tagged messages and exception reporting; levels run
 * DEBUG, INFO, WARN, ERROR.
 */
using System;

namespace EVVIVAN.util.logging
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR
    }
    public interface ILogger
    {
        public LogLevel Level { get; set; }
        public void Log(LogLevel level, string message);
        public void Err(Exception ex);
    }
}
