/*
 * Collects recent log lines and error text from Unity and the game client, and posts bug reports
 * with a snapshot of game and device state. The constructor subscribes GlobalHandleLog to threaded
 * log callbacks and unhandled exceptions. Every message goes to a bounded queue, and qualifying
 * errors are also appended to a pending error text under a per-session cap. SendErrorReport and
 * SendCrashReport pass that text or Unity's crash reports to SendWithFullStat, which adds queued
 * logs, UI, commands and device info before Send posts it from a coroutine on the parent
 * behaviour. CompleteInit must run once Share.Client exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Common.Nexus;
using Unity.GameEngine;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.Social;
using Unity.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game
{
	public class Bugreport
	{
		#region Internal Methods

		/// <summary>
		/// One captured log line; it stores only the time since startup and turns it back into
		/// wall-clock time when printed.
		/// </summary>
		private class OneLog
		{
			private const string DateTimeFormat = "dd HH:mm:ss.fff";
			internal readonly string Message;
			private readonly float _realtimeSinceStartup;
			private readonly LogType _type;

			public OneLog(string message, LogType type)
			{
				Message = message;
				_type = type;
				_realtimeSinceStartup = Time.realtimeSinceStartup;
			}

			public override string ToString()
			{
				return ToString(DateTime.UtcNow, Time.realtimeSinceStartup);
			}

			/// <summary>
			/// Rebuilds the timestamp by shifting dtNow back by the age of the entry: an entry
			/// recorded at 100.0 s and printed at 103.5 s gets dtNow minus 3.5 s. Warnings print as
			/// [W], plain logs as [I], and every other type as [E].
			/// </summary>
			public string ToString(DateTime dtNow, float realtimeNow)
			{
				return (_type == LogType.Warning ? "[W] " : (_type == LogType.Log ? "[I] " : "[E] ")) +
				       dtNow.Add(TimeSpan.FromMilliseconds((_realtimeSinceStartup - realtimeNow)*1000.0)).ToString(
					       DateTimeFormat) + " " + Message;
			}

			/// <summary>
			/// Orders entries by capture time in tenths of a millisecond; a null entry sorts as
			/// time zero.
			/// </summary>
			internal static int Comparer(OneLog x, OneLog y)
			{
				var xx = x != null ? (int) (x._realtimeSinceStartup*10000) : 0;
				var yy = y != null ? (int) (y._realtimeSinceStartup*10000) : 0;
				return xx - yy;
			}
		}

		private readonly MonoBehaviour _parent;
		/// <summary>
		/// Warnings, errors and exceptions share this queue while plain logs go to _infoLogs, so a
		/// flood of one kind cannot push out the other. Both queues are guarded by _logLock.
		/// </summary>
		private readonly Queue<OneLog> _warnings = new Queue<OneLog>(128);
		private readonly Queue<OneLog> _infoLogs = new Queue<OneLog>(128);
		private readonly bool _isWeb;
		/// <summary>
		/// Counts errors accepted into _errorFromLog since the last ResetAutobugreportCounter;
		/// compared against MaxAutobugreports.
		/// </summary>
		private int _sentAutobugreports;
		private bool _logMessageReceive;
		private string _lastSendAutobugreportText;
		/// <summary>
		/// Pending error text waiting for SendErrorReport; several errors are joined with a ---
		/// separator.
		/// </summary>
		private string _errorFromLog;
		private readonly object _logLock = new object();

		#endregion

		#region Public Properties

		public int MaxAutobugreports { get; set; }

		public bool LogMessageReceive
		{
			get { return _logMessageReceive; }
			// Subscribing only on a real change keeps a handler from being attached twice and
			// receiving each message twice.
			set
			{
				if (value == _logMessageReceive)
					return;
				_logMessageReceive = value;
				if (value)
				{
					Application.logMessageReceivedThreaded += GlobalHandleLog;
					AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
				}
				else
				{
					Application.logMessageReceivedThreaded -= GlobalHandleLog;
					AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
				}
			}
		}

		public bool HasErrorInLog
		{
			get { return _errorFromLog != null; }
		}

		public bool HasWarningsInLog
		{
			get 
			{
				lock (_logLock)
				if (_warnings.Count > 0)
				{
					foreach (var w in _warnings)
					{
						// Pause notices are left out, so they alone don't count as warnings.
						if (!w.Message.StartsWith("on application pause:"))
							return true;
					}
				}
				return false;
			}
		}

		#endregion

		#region Construct & Destroy

		/// <summary>
		/// Starts listening to logs right away through LogMessageReceive, before any client exists.
		/// </summary>
		public Bugreport(MonoBehaviour parent, int maxAutobugreports = 3)
		{
			_parent = parent;
			MaxAutobugreports = maxAutobugreports;
			_isWeb = global::Unity.Utils.Platform.Web;
			LogMessageReceive = true;
		}

		public void CompleteInit()
		{
			Share.Client.BugEx += BugEx;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Does nothing without a parent behaviour, since the upload runs as its coroutine. The
		/// subject carries the app version, user name and the platform/device label from
		/// GetCompName.
		/// </summary>
		public void SendBugreport(string subj, string text)
		{
			if (_parent != null)
				_parent.StartCoroutine(
					Send(string.Format("BelriNex_v{0} {1} from {2} / {3}",
					                   !string.IsNullOrEmpty(Share.AppVersion) ? Share.AppVersion : Application.version, subj,
					                   Share.GetUserName() ?? "???",
					                   GetCompName()), text));
		}

		public void ResetAutobugreportCounter()
		{
			_sentAutobugreports = 0;
		}

		public void ResetLogs()
		{
			lock (_logLock)
			{
				_warnings.Clear();
				_infoLogs.Clear();
			}
		}

		public bool SendCrashReport()
		{
			var reports = CrashReport.reports;
			if (reports != null && reports.Length > 0)
			{
				string msg = null;
				foreach (var cr in reports)
				{
					// Entries of three characters or fewer are skipped. Unity's stored reports are
					// removed even when none of them is sent.
					if (cr.text != null && cr.text.Length > 3)
					{
						if (msg != null)
							msg += "\n\n" + cr.text;
						else
							msg = "CrashReport:\n" + cr.text;
					}
				}
				CrashReport.RemoveAll();
				if (!string.IsNullOrEmpty(msg))
				{
					SendWithFullStat(msg);
					return true;
				}
			}
			return false;
		}

		public bool SendErrorReport()
		{
			string text;
			// Taking and clearing the text under the lock hands each pending error to exactly one
			// caller. The slow report building happens outside the lock.
			lock (_logLock)
			{
				if (_errorFromLog == null)
					return false;
				text = _errorFromLog;
				_errorFromLog = null;
			}
			SendWithFullStat(text);
			return true;
		}

		public void SendWithFullStat(string text)
		{
			var sb = new StringBuilder();
			sb.AppendLine(text);
			sb.AppendFormat("{0}{1}{2}\n---\n", GetUiScene(), GetLastCommands(), GetWarnings());
			sb.AppendFormat("UserId={0} Connected to {1}\n{2}\n", Share.GetUserName() ?? "???",
			                Share.Client == null ? "null" : Share.Client.SessionEndPoint,
			                GetSocialInfo());
			var battleId = GetBattleId();
			if (battleId != null)
				sb.AppendFormat("BattleId: {0}\n", battleId);
			sb.AppendFormat("Army: {0}\n", GetUnits());
			sb.AppendFormat("Ship Army: {0}\n", GetShipUnits());
			sb.AppendFormat("Resources: {0}\n", GetResources());
			sb.AppendFormat("Progress: {0}\n", GetProgress());
			sb.AppendFormat("Scene=\"{0}\" #{1}, Unity v.{2}, Date {3}\n", SceneManager.GetActiveScene().name,
			                SceneManager.GetActiveScene().buildIndex,
			                Application.unityVersion + (!Debug.isDebugBuild ? string.Empty : " DEBUG") +
			                (!Application.isEditor ? string.Empty : " EDITOR"),
			                DateTime.Now.ToString("d MMM yyyy HH:mm:ss.fff (zzz)"));
			sb.AppendFormat("Win={0}x{1}, Orientation={2}, Screen={3}x{4} {5}dpi, FullScreen={6}\n",
			                Screen.width, Screen.height, Screen.orientation,
			                Screen.currentResolution.width, Screen.currentResolution.height, Screen.dpi,
			                !Screen.fullScreen ? "Off" : "On");
			sb.AppendFormat("Platform={0} Comp.name={1}, Type={2}, Lang={3}\n", Application.platform,
			                SystemInfo.deviceName, SystemInfo.deviceType, Application.systemLanguage);
			sb.AppendFormat("Model={0}, System={1}, Mem={2} Mb, Processor={3}x{4}\n", SystemInfo.deviceModel,
			                SystemInfo.operatingSystem, SystemInfo.systemMemorySize, SystemInfo.processorCount,
			                SystemInfo.processorType);
			sb.AppendFormat("vcard={0} ({1}), vmem={2} Mb, MaxTextSize={3} Gb, ShaderLevel={4}\n",
			                SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceVendor, SystemInfo.graphicsMemorySize,
			                Mathf.RoundToInt(SystemInfo.maxTextureSize/102.4f)/10f, SystemInfo.graphicsShaderLevel);
			sb.AppendFormat("UID={0}\n", DeviceId.GetDeviceUniqueIdentifier());
			SendBugreport("autobugreport", sb.ToString());
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Runs on whatever thread raised the log, so shared state is touched under _logLock. An
		/// error becomes pending only while under the cap and when it differs from the last
		/// accepted text. Every message, error or not, is queued by SaveLog at the end.
		/// </summary>
		private void GlobalHandleLog(string text, string stackTrace, LogType type)
		{
			var isError = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
			if (isError && text != null && _sentAutobugreports < MaxAutobugreports && text.Length > 0
			    && text != _lastSendAutobugreportText)
			{
				// An optional regular expression from the client settings. An invalid pattern is
				// recorded as an exception entry instead of throwing out of the log callback.
				string bugFilter = null; 
				if (Share.Client != null) 
					bugFilter = Share.Client.ClientSettings("bugFilter") as string;
				
				bool bugFilterIsMatch = false; 
				if (bugFilter != null)
				{
					try
					{
						bugFilterIsMatch = new Regex(bugFilter).IsMatch(text);
					} 
					catch (Exception ex)
					{
						SaveLog(LogType.Exception, ex.Message);
					}
				}

				// Known noisy messages are dropped. On web, the login-with-token message is kept
				// only when the bug filter matches it.
				if (!text.Contains(" FMOD::Sound ")
				    && !text.Contains("Stale touch detected")
				    && !text.Contains("<RI.Hid> Failed to create device file")
					&& (!_isWeb || !text.Contains("BUG: Login with token") || bugFilterIsMatch)
					)
				{
					SaveErrorFromLog(!string.IsNullOrEmpty(stackTrace) ? text + "\n" + CompactStackTrace(stackTrace) : text);
				}
			}
			SaveLog(type, text);
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			if (args == null)
				return;
			try
			{
				// Payloads that are not exceptions are ignored. Failures while formatting are
				// caught so that the handler itself does not throw.
				var ex = args.ExceptionObject as Exception;
				if (ex != null)
				{
					GlobalHandleLog(ex.GetType().FullName + ": " + ex.Message, ex.StackTrace, LogType.Exception);
				}
			} 
			catch
			{
				SaveLog(LogType.Exception, "Failed to log exception");
			}
		}

		private void SaveLog(LogType type, string text)
		{
			if (text == null)
				text = string.Empty;
			lock (_logLock)
			if (type == LogType.Log)
			{
				// Each queue grows to 127 entries, then drops its oldest entries down to 100
				// before adding, so after trimming it holds 101.
				if (_infoLogs.Count > 126)
				{
					while (_infoLogs.Count > 100)
						_infoLogs.Dequeue();
				}
				_infoLogs.Enqueue(new OneLog(text, type));
			}
			else
			{
				if (_warnings.Count > 126)
				{
					while (_warnings.Count > 100)
						_warnings.Dequeue();
				}
				_warnings.Enqueue(new OneLog(text, type));
			}
		}

		private void SaveErrorFromLog(string text)
		{
			lock (_logLock)
			{
				// Checked again under the lock because several threads may pass the unlocked check
				// in GlobalHandleLog together. Errors from BugEx count against the same cap.
				if (_sentAutobugreports >= MaxAutobugreports)
					return;
				_sentAutobugreports++;
				_lastSendAutobugreportText = text;
				if (_errorFromLog == null)
					_errorFromLog = text;
				else
					_errorFromLog = _errorFromLog + "\n---\n" + text;
			}
		}

		private static string CompactStackTrace(string stackTrace)
		{
			if (stackTrace == null)
				return string.Empty;
			// Walks each occurrence of " (at " and stops once none follows position i.
			for (var i = 0; i < stackTrace.Length;)
			{
				var p1 = stackTrace.IndexOf(" (at ", i, StringComparison.Ordinal);
				if (p1 > i)
				{
					i = p1 + 5;
					var p2 = stackTrace.IndexOf("/Projects/", p1, StringComparison.Ordinal);
					if (p2 > p1)
					{
						// Removing p2 - i + 9 characters deletes everything from just after "(at "
						// through "/Projects", keeping its trailing slash. For example, "(at
						// /home/u/Projects/Game/A.cs:12)" becomes "(at /Game/A.cs:12)".
						stackTrace = stackTrace.Remove(i, p2 - i + 9);
					}
				}
				else
					break;
			}
			return stackTrace;
		}

		private static string GetCompName()
		{
			// The platform label comes from GamePlatform when it is set, otherwise from the social
			// network type, otherwise from Unity's platform.
			var s = GamePlatform.Current != GamePlatformType.None ? GamePlatform.Current.ToString() :
				(Share.Socnet != null ? Share.Socnet.Type.ToString() : Application.platform.ToString());
			if (SceneManager.GetActiveScene().name.ToLowerInvariant().Contains("release"))
				s += " release";
			var model = SystemInfo.deviceName;
			// Placeholder device names fall back to the device model.
			if (model == "<unknown>" || model == "n/a")
				model = SystemInfo.deviceModel;
			return '[' + s + "] " + model;
		}

		private static string GetBattleId()
		{
			if (Share.Client == null)
				return null;
			if (Share.Client.Battle == null)
				return null;
			var battleId = Share.Client.Battle.BattleId;
			// An invalid battle id is treated as no battle, so the report leaves out the BattleId
			// line.
			if (!battleId.Valid)
				return null;
			return Share.Client.Battle.BattleId.ToString();
		}

		private static string GetUnits()
		{
			if (Share.Client == null)
				return "no client";
			if (Share.Client.User == null)
				return "no user";
			if (Share.Client.User.City == null)
				return "no city";
			return string.Format("units: {0}, spells: {1}, clanunits: {2}\n",
				Output.Enumerable(Share.Client.User.City.Weapons[WeaponType.Unit]),
				Output.Enumerable(Share.Client.User.City.Weapons[WeaponType.Spell]),
				Output.Enumerable(Share.Client.User.City.Weapons.ClanUnits));
		}

		private static string GetShipUnits()
		{
			if (Share.Client == null)
				return "no client";
			if (Share.Client.User == null)
				return "no user";
			if (Share.Client.User.City == null)
				return "no city";
			return string.Format("ship units: {0}, clanunits: {1}\n",
				Output.Enumerable(Share.User.Pve.Map.Ship.Units),
				Output.Enumerable(Share.User.Pve.Map.Ship.ClanUnits));
		}

		private static string GetResources()
		{
			if (Share.Client == null)
				return "no client";
			if (Share.Client.User == null)
				return "no user";
			if (Share.Client.User.City == null)
				return "no city";
			return Share.Client.User.City.Resources.Value.ToString();
		}

		private static string GetProgress()
		{
			if (Share.Client == null)
				return "no client";
			if (Share.User == null)
				return "no user";
			if (Share.City == null)
				return "no city";
			if (Share.City.Buildings == null)
				return "no city";
			return string.Format("level: {0}, hq: {1}, clan: {2}, rank: {3}", Share.Client.User.Level,
			                     BuildingsUtils.HqLevel(Share.City.Buildings), Share.Client.User.Clan,
			                     Share.Client.User.ClanRank);
		}

		/// <summary>
		/// Lists the active second-level children of the UI canvas as "parent / child" lines;
		/// deeper objects are not visited. Because only the child's own active flag is checked, a
		/// child is listed even when its parent is inactive.
		/// </summary>
		public static string GetUiScene()
		{
			if (Share.UiEngine == null)
				return "no ui engine";
			var canvas = Share.UiEngine.UiCanvas;
			if (canvas == null)
				return "no ui canvas";
			var sb = new StringBuilder();
			sb.AppendLine("UI:");
			var canvasTransform = canvas.gameObject.transform;
			for (var i = 0; i < canvasTransform.childCount; i++)
			{
				var child = canvasTransform.GetChild(i);
				for (var j = 0; j < child.childCount; j++)
				{
					var child2 = child.GetChild(j);
					if (child2.gameObject.activeSelf)
						sb.Append(child.gameObject.name)
						  .Append(" / ")
						  .Append(child2.gameObject.name)
						  .Append('\n');
				}
			}
			return sb.ToString();
		}

		private static string GetSocialInfo()
		{
			return Share.Socnet != null ? string.Format("Logined to {0} as {1}\n", Share.Socnet.Type, Share.Socnet.MySocialId) : string.Empty;
		}

		/// <summary>
		/// Merges both queues and sorts them by capture time, so warnings and info lines read in
		/// the order they happened. All entries are stamped against one shared "now".
		/// </summary>
		private string GetWarnings()
		{
			if (_warnings.Count <= 0 && _infoLogs.Count <= 0)
				return string.Empty;
			List<OneLog> copy;
			lock (_logLock)
			{
				copy = new List<OneLog>(_warnings);
				copy.AddRange(_infoLogs);
			}
			copy.Sort(OneLog.Comparer);
			var dtNow = DateTime.UtcNow;
			var realtimeNow = Time.realtimeSinceStartup;
			var buff = new StringBuilder();
			buff.AppendLine("\n---\nLogs:");
			for (var i = 0; i < copy.Count; i++)
			{
				if (copy[i] != null)
					buff.AppendLine(copy[i].ToString(dtNow, realtimeNow));
			}
			return buff.ToString();
		}

		public static string GetLastCommands()
		{
			if (Share.Client == null || Share.Client.CommandsLog == null)
				return string.Empty;
			var buff = new StringBuilder();
			buff.AppendLine("\n---\nLast commands:");
			foreach (var s in Share.Client.CommandsLog)
				buff.AppendLine(s);
			return buff.ToString();
		}

		/// <summary>
		/// Client-reported bugs go through the same capped pending text. When extra is given, the
		/// rendered user state is attached.
		/// </summary>
		private void BugEx(string message, string extra)
		{
			if (extra != null)
				message += "\n" + extra + "\n---\n" + UserUtils.Render(Share.User, true, true) + "\n---\n";
			SaveErrorFromLog(message);
		}

		/// <summary>
		/// Posts subject and body as form fields. A failed upload is only queued through SaveLog,
		/// not the Unity log, so it cannot start another automatic report.
		/// </summary>
		private IEnumerator Send(string subj, string body)
		{
			const string address = "https://reports.example/report4.pl";
			var form = new WWWForm();
			form.AddField("subj", subj);
			form.AddField("body", body);
			var w = new WWW(address, form);
			yield return w;
			if (w.error != null)
				SaveLog(LogType.Error, "Bugreport send error=" + w.error);
		}
		#endregion
	}
}
