/*
 * Implements ILogger by printing one console line per call, tagged with the UTC time of day, the
 * level and the logger's name. Nothing is filtered: both enabled flags return true and every level
 * writes. Each overload builds its text with string.Format, appends any exception, and hands the
 * result to the private Write.
 */
using System;

namespace Common.Nexus
{
    /// <summary>
    /// Writes every message, with its level and logger name, to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// The name every line carries, between the level and the message.
        /// </summary>
        private readonly string _name;

        public ConsoleLogger(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Callers that check these flags before building costly debug text always go ahead with
        /// it.
        /// </summary>
        public bool IsDebugEnabled { get { return true; } }
        public bool IsInfoEnabled { get { return true; } }
        public void Debug(string message) { Write("Debug", message); }
        /// <summary>
        /// The generic overloads still box their arguments, since string.Format takes objects.
        /// </summary>
        public void Debug<TArg1>(string format, TArg1 arg1) { Write("Debug", string.Format(format, arg1)); }
        public void Debug<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("Debug", string.Format(format, arg1, arg2)); }
        public void Debug<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("Debug", string.Format(format, arg1, arg2, arg3)); }
        /// <summary>
        /// A format that asks for more arguments than given makes string.Format throw
        /// FormatException, which the logger does not catch.
        /// </summary>
        public void Debug(string format, params object[] args) { Write("Debug", string.Format(format, args)); }
        public void Info(string message) { Write("Info", message); }
        public void Info<TArg1>(string format, TArg1 arg1) { Write("Info", string.Format(format, arg1)); }
        public void Info<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("Info", string.Format(format, arg1, arg2)); }
        public void Info<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("Info", string.Format(format, arg1, arg2, arg3)); }
        public void Info(string format, params object[] args) { Write("Info", string.Format(format, args)); }
        public void Warn(string message) { Write("Warn", message); }
        public void Warn<TArg1>(string format, TArg1 arg1) { Write("Warn", string.Format(format, arg1)); }
        public void Warn<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("Warn", string.Format(format, arg1, arg2)); }
        public void Warn<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("Warn", string.Format(format, arg1, arg2, arg3)); }
        public void Warn(string format, params object[] args) { Write("Warn", string.Format(format, args)); }
        /// <summary>
        /// The exception goes after ": " through its ToString, which includes its type, message and
        /// stack trace.
        /// </summary>
        public void Warn(Exception exc, string message) { Write("Warn", message + ": " + exc); }
        public void Error(string message) { Write("Error", message); }
        public void Error<TArg1>(string format, TArg1 arg1) { Write("Error", string.Format(format, arg1)); }
        public void Error<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("Error", string.Format(format, arg1, arg2)); }
        public void Error<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("Error", string.Format(format, arg1, arg2, arg3)); }
        public void Error(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public void Error(Exception exc, string message) { Write("Error", message + ": " + exc); }
        /// <summary>
        /// The formatted message comes first and the exception text after it, as in the non-generic
        /// form.
        /// </summary>
        public void Error<TArg1>(Exception exc, string format, TArg1 arg1) { Write("Error", string.Format(format, arg1) + ": " + exc); }
        public void Error<TArg1, TArg2>(Exception exc, string format, TArg1 arg1, TArg2 arg2) { Write("Error", string.Format(format, arg1, arg2) + ": " + exc); }
        public void Error<TArg1, TArg2, TArg3>(Exception exc, string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("Error", string.Format(format, arg1, arg2, arg3) + ": " + exc); }
        public void Fatal(string message) { Write("Fatal", message); }
        public void Fatal<TArg1>(string format, TArg1 arg1) { Write("Fatal", string.Format(format, arg1)); }
        public void Fatal<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("Fatal", string.Format(format, arg1, arg2)); }
        public void Fatal<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("Fatal", string.Format(format, arg1, arg2, arg3)); }
        public void Fatal(string format, params object[] args) { Write("Fatal", string.Format(format, args)); }
        /// <summary>
        /// Fatal is printed the same way as the other levels; nothing else happens here.
        /// </summary>
        public void Fatal(Exception exc, string message) { Write("Fatal", message + ": " + exc); }

        private void Write(string level, string message)
        {
            // Time only, no date, e.g. "14:03:07.512 Info Net: connected".
            Console.WriteLine("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.UtcNow, level, _name, message);
        }
    }
}
