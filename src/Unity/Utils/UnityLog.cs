/*
 * Adapts the Common.Nexus ILogger interface to Unity's console. Each method checks the level given
 * at construction, then formats with string.Format and prefixes the logger name before calling
 * Debug.Log, LogWarning or LogError. Fatal shares LogError with Error. Factory hands out a
 * delegate so one logger can be made per name, all sharing a level.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
	public class UnityLog : Common.Nexus.ILogger
	{
		/// <summary>
		/// Minimum level: a call logs only when this is at or below the call's own level, so Warn
		/// silences Debug and Info.
		/// </summary>
		private readonly LogLevel _level;
		private readonly string _name;

		public UnityLog(LogLevel level, string name)
		{
			_level = level;
			_name = name;
		}

		#region ILogger

		/// <summary>
		/// Checked before any formatting, so disabled levels do no string.Format work.
		/// </summary>
		public bool IsDebugEnabled { get { return _level <= LogLevel.Debug; } }

		/// <summary>
		/// Writes the text as is, with no name prefix and no formatting, unlike Info(string).
		/// </summary>
		public void Debug(string format)
		{
			if (IsDebugEnabled) { UnityEngine.Debug.Log(format); }
		}

		public void Debug<TArg1>(string format, TArg1 arg1)
		{
			if (IsDebugEnabled) { UnityEngine.Debug.Log(Render(LogLevel.Debug, format, arg1)); }
		}

		public void Debug<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2)
		{
			if (IsDebugEnabled) { UnityEngine.Debug.Log(Render(LogLevel.Debug, format, arg1, arg2)); }
		}

		/// <summary>
		/// Packs the three arguments into an array and takes the params overload, which checks the
		/// level again.
		/// </summary>
		public void Debug<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			if (IsDebugEnabled) { Debug(format, new object[] {arg1, arg2, arg3}); }
		}

		public void Debug(string format, params object[] args)
		{
			if (IsDebugEnabled) { UnityEngine.Debug.Log(Render(LogLevel.Debug, format, args)); }
		}

		public bool IsInfoEnabled { get { return _level <= LogLevel.Info; } }

		public void Info(string format)
		{
			if (IsInfoEnabled) { UnityEngine.Debug.Log(DoRender(LogLevel.Info, format)); }
		}

		/// <summary>
		/// The generic Info overloads all box into an object array and go through the params
		/// overload.
		/// </summary>
		public void Info<TArg1>(string format, TArg1 arg1)
		{
			if (IsInfoEnabled) { Info(format, new object[] {arg1}); }
		}

		public void Info<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2)
		{
			if (IsInfoEnabled) { Info(format, new object[] {arg1, arg2}); }
		}

		public void Info<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			if (IsInfoEnabled) { Info(format, new object[] {arg1, arg2, arg3}); }
		}

		public void Info(string format, params object[] args)
		{
			if (IsInfoEnabled) { UnityEngine.Debug.Log(Render(LogLevel.Info, format, args)); }
		}

		/// <summary>
		/// Appends the exception's ToString after a colon; the name prefix is not added here or in
		/// Error(Exception, string).
		/// </summary>
		public void Warn(Exception exc, string message)
		{
			if (_level <= LogLevel.Warn) { UnityEngine.Debug.LogWarning(message + ": " + exc); }
		}

		public void Warn(string message)
		{
			if (_level <= LogLevel.Warn) { UnityEngine.Debug.LogWarning(DoRender(LogLevel.Warn, message)); }
		}

		public void Warn<TArg1>(string format, TArg1 arg1)
		{
			if (_level <= LogLevel.Warn) { UnityEngine.Debug.LogWarning(Render(LogLevel.Warn, format, arg1)); }
		}

		public void Warn<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2)
		{
			if (_level <= LogLevel.Warn) { UnityEngine.Debug.LogWarning(Render(LogLevel.Warn, format, arg1, arg2)); }
		}

		public void Warn<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			if (_level <= LogLevel.Warn) { UnityEngine.Debug.LogWarning(Render(LogLevel.Warn, format, arg1, arg2, arg3)); }
		}

		/// <summary>
		/// string.Format throws FormatException when the format refers to more arguments than
		/// given, and nothing here catches it.
		/// </summary>
		public void Warn(string format, params object[] args)
		{
			if (_level <= LogLevel.Warn) { UnityEngine.Debug.LogWarning(Render(LogLevel.Warn, format, args)); }
		}

		public void Error(Exception exc, string message)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(message + ": " + exc); }
		}

		public void Error(string message)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(DoRender(LogLevel.Error, message)); }
		}

		public void Error<TArg1>(string format, TArg1 arg1)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, arg1)); }
		}

		public void Error<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, arg1, arg2)); }
		}

		public void Error<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, arg1, arg2, arg3)); }
		}

		/// <summary>
		/// The exception text follows the formatted, prefixed message.
		/// </summary>
		public void Error<TArg1>(Exception exc, string format, TArg1 arg1)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, arg1) + ": " + exc); }
		}

		public void Error<TArg1, TArg2>(Exception exc, string format, TArg1 arg1, TArg2 arg2)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, arg1, arg2) + ": " + exc); }
		}

		public void Error<TArg1, TArg2, TArg3>(Exception exc, string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, arg1, arg2, arg3) + ": " + exc); }
		}

		public void Error(string format, params object[] args)
		{
			if (_level <= LogLevel.Error) { UnityEngine.Debug.LogError(Render(LogLevel.Error, format, args)); }
		}

		public void Fatal<TArg1>(string format, TArg1 arg1)
		{
			if (_level <= LogLevel.Fatal) { UnityEngine.Debug.LogError(Render(LogLevel.Fatal, format, arg1)); }
		}

		public void Fatal<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2)
		{
			if (_level <= LogLevel.Fatal) { UnityEngine.Debug.LogError(Render(LogLevel.Fatal, format, arg1, arg2)); }
		}

		public void Fatal<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			if (_level <= LogLevel.Fatal) { UnityEngine.Debug.LogError(Render(LogLevel.Fatal, format, arg1, arg2, arg3)); }
		}

		public void Fatal(string format, params object[] args)
		{
			if (_level <= LogLevel.Fatal) { UnityEngine.Debug.LogError(Render(LogLevel.Fatal, format, args)); }
		}

		/// <summary>
		/// Unlike the Warn and Error exception overloads, this one puts the name prefix in front of
		/// message and exception together.
		/// </summary>
		public void Fatal(Exception exc, string message)
		{
			if (_level <= LogLevel.Fatal) { UnityEngine.Debug.LogError(DoRender(LogLevel.Fatal, message + ": " + exc)); }
		}

		public void Fatal(string message)
		{
			if (_level <= LogLevel.Fatal) { UnityEngine.Debug.LogError(DoRender(LogLevel.Fatal, message)); }
		}

		#endregion

		/// <summary>
		/// Each call of the returned delegate creates a new logger with the captured level and the
		/// requested name.
		/// </summary>
		public static Common.Nexus.LogMaker.Factory Factory(LogLevel level)
		{
			return name => new UnityLog(level, name);
		}

		#region Implementation

		private string DoRender(LogLevel level, string message)
		{
			// For example, name "Net" and message "ready" give "Net: ready"; a null name leaves ":
			// ready".
			return _name + ": " + message;
		}

		private string Render<TArg1>(LogLevel level, string format, TArg1 arg1)
		{
			return DoRender(level, string.Format(format, arg1));
		}

		private string Render<TArg1, TArg2>(LogLevel level, string format, TArg1 arg1, TArg2 arg2)
		{
			return DoRender(level, string.Format(format, arg1, arg2));
		}

		private string Render<TArg1, TArg2, TArg3>(LogLevel level, string format, TArg1 arg1, TArg2 arg2, TArg3 arg3)
		{
			return DoRender(level, string.Format(format, arg1, arg2, arg3));
		}

		private string Render(LogLevel level, string format, params object[] args)
		{
			return DoRender(level, string.Format(format, args));
		}

		#endregion
	}
}
