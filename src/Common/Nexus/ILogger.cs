/*
 * Declares a logger with Debug, Info, Warn, Error and Fatal levels. Each level takes a plain
 * message, a format with one to three typed arguments, or a params array, and Warn, Error and
 * Fatal also accept an exception. Only Debug and Info expose whether they are enabled.
 */
using System;

namespace Common.Nexus
{
    /// <summary>
    /// Levelled logger; format strings follow string.Format.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// A caller can check this before building a costly message, since arguments to the format
        /// overloads are evaluated before any call.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        void Debug(string message);
        /// <summary>
        /// The typed overloads let callers pass up to three arguments without allocating a params
        /// array.
        /// </summary>
        void Debug<TArg1>(string format, TArg1 arg1);
        void Debug<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
        void Debug<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
        void Debug(string format, params object[] args);
        void Info(string message);
        void Info<TArg1>(string format, TArg1 arg1);
        void Info<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
        void Info<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
        void Info(string format, params object[] args);
        void Warn(string message);
        void Warn<TArg1>(string format, TArg1 arg1);
        void Warn<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
        void Warn<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
        void Warn(string format, params object[] args);
        void Warn(Exception exc, string message);
        void Error(string message);
        void Error<TArg1>(string format, TArg1 arg1);
        void Error<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
        void Error<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
        void Error(string format, params object[] args);
        void Error(Exception exc, string message);
        /// <summary>
        /// Only Error pairs an exception with a format and arguments; Warn and Fatal take an
        /// exception with a plain message only.
        /// </summary>
        void Error<TArg1>(Exception exc, string format, TArg1 arg1);
        void Error<TArg1, TArg2>(Exception exc, string format, TArg1 arg1, TArg2 arg2);
        void Error<TArg1, TArg2, TArg3>(Exception exc, string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
        void Fatal(string message);
        void Fatal<TArg1>(string format, TArg1 arg1);
        void Fatal<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
        void Fatal<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
        void Fatal(string format, params object[] args);
        void Fatal(Exception exc, string message);
    }
}
