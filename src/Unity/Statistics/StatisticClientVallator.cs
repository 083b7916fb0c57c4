/*
 * Builds binary statistics packets and posts them over WWW to one URL, queueing them so they go
 * out in order with retries. Public calls wrap a packet builder in a SendingDataInfo and enqueue
 * it as important or normal. The bytes are built only at send time by PacketData, which writes a
 * shared header, the type-specific body and then a checksum. One coroutine, SendDataRoutine, run
 * on the supplied MonoBehaviour, drains the important queue before the normal one. Events and
 * splitters wait for session start through their CanSend predicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common.Nexus;
using UnityEngine;

namespace Unity.Statistics
{
	public class StatisticClientVallator : IStatisticClient
	{
		public string TrackingId
		{
			get; set;
		}

		public DateTime LastEventTime
		{
			get; private set;
		}

		private bool _enabled;
		private readonly MonoBehaviour _coroutiner;

		/// <summary>
		/// Names of non-repeating events already logged, also kept in PlayerPrefs as the '|'-joined
		/// _rawSent, so each name is logged at most once while those prefs persist.
		/// </summary>
		private readonly HashSet<string> _sent;
		private string _rawSent;

		private static readonly DateTime UnixStartTime = new DateTime(1970, 1, 1);

		private const string PrefsPrefix = "statistic_vallator_";
		private const string PrefsSentKey = PrefsPrefix + "sent";
		private const string TimePassedParamKey = "t_sec";

		private readonly string _url;
		private readonly string _appId;
		private readonly int _appVersion;
		private readonly bool _waitForDeviceId;
		private string _deviceId;

		/// <summary>
		/// Incremented on every packet build; builds happen on each send attempt, so a retry
		/// carries a new number.
		/// </summary>
		private int _packetId;

		private static readonly Dictionary<string, string> Headers = new Dictionary<string, string> { { "Content-Type", "application/octet-stream" } };

		private readonly long _updateId;
		private readonly long _installId;
		private readonly DateTime _installTimeUtc;
		private readonly DateTime _installTime;
		private readonly string _store;

		private readonly long _sessionId;
		private string _language;

		private bool _installed;
		private bool _started;
		private bool _installPending;

		/// <summary>
		/// Optional hook that gets an event's name and dictionary before it is queued; changes made
		/// to the dictionary reach the packet, which is built from it later.
		/// </summary>
		public Action<string, Dictionary<string, string>> DataPatcher;

		public StatisticClientVallator(MonoBehaviour coroutiner, string url, string deviceId, string appId, string appVersion, long installId, long updateId, DateTime installTimeUtc, DateTime installTime, string store, long sessionId, bool firstRun, bool firstRunAfterUpdate, bool waitForDeviceId, bool debug = false)
		{
			_coroutiner = coroutiner;

			// In debug mode SendData drops everything.
			_enabled = !debug;

			LastEventTime = DateTime.MinValue;

			_rawSent = PlayerPrefs.GetString(PrefsSentKey, string.Empty);
			// An empty stored string splits into one empty entry, so the set starts with "" rather
			// than empty.
			_sent = new HashSet<string>(_rawSent.Split('|'));

			_url = url;
			_waitForDeviceId = waitForDeviceId;
			_deviceId = deviceId;
			_appId = appId;
			_appVersion = ParseVersion(appVersion);
			_installId = installId;
			_updateId = updateId;
			_installTimeUtc = installTimeUtc;
			_installTime = installTime;
			_store = store;

			_sessionId = sessionId;

			if (firstRun || firstRunAfterUpdate)
			{
				// The install or update packet is important and is queued from SessionStart, once the
				// language is known; session start waits on _installed being set by its success.
				_installPending = true;
			}
			else
			{
				_installed = true;
			}
		}

		private struct SendingDataInfo
		{
			/// <summary>
			/// Called on every attempt, so the packet reflects state at send time, not enqueue
			/// time.
			/// </summary>
			public Func<byte[]> GetData;
			public bool UpdateTime;
			public bool Important;
			public string DataDesc;
			/// <summary>
			/// Consulted only for non-important items.
			/// </summary>
			public Func<bool> CanSend;
			public Action OnSuccess;
		}

		/// <summary>
		/// Static, so all instances share both queues and the one send routine.
		/// </summary>
		private static readonly Queue<SendingDataInfo> ImportantDataToSend = new Queue<SendingDataInfo>();
		private static readonly Queue<SendingDataInfo> DataToSend = new Queue<SendingDataInfo>();

		private bool CanSendData
		{
			// With _waitForDeviceId set, nothing is sent until a non-empty id arrives through the
			// constructor or SetDeviceId.
			get { return !_waitForDeviceId || !string.IsNullOrEmpty(_deviceId); }
		}

		private static bool HasDataToSend
		{
			get { return ImportantDataToSend.Count > 0 || DataToSend.Count > 0; }
		}

		/// <summary>
		/// Packs a dotted version into one int: "7" gives 7, "1.2" gives 1002, "1.2.3" gives
		/// 100200003; parts past the third are ignored, and null, empty or non-numeric input gives
		/// 0.
		/// </summary>
		private static int ParseVersion(string ver)
		{
			if (!string.IsNullOrEmpty(ver))
			{
				var parts = ver.Split('.');
				if (parts.Length == 1)
				{
					int result;
					if (int.TryParse(parts[0], out result))
					{
						return result;
					}
				}
				else if (parts.Length == 2)
				{
					int a, b;
					if (int.TryParse(parts[0], out a) && int.TryParse(parts[1], out b))
					{
						return a * 1000 + b;
					}
				}
				else
				{
					int a, b, c;
					if (parts.Length >= 3 && int.TryParse(parts[0], out a) && int.TryParse(parts[1], out b) && int.TryParse(parts[2], out c))
					{
						return a * 100000000 + b * 100000 + c;
					}
				}

				Debug.LogErrorFormat("Parsing app version failed, original {0}", ver);
			}

			return 0;
		}

		public IEnumerable<string> LastActions()
		{
			return null;
		}

		public void SessionStart(string appVersion, string deviceUniqueIdentifier, string language)
		{
			_language = language;

			if (_installPending)
			{
				_installPending = false;
				Debug.Log("Send install update");
				// Queued as important ahead of the start-session packet queued next; its success
				// sets _installed.
				SendData(() => PacketData(AddInstallUpdateAppData), false, true, string.Format("installOrUpdate (session #{0})", _sessionId), null, () => _installed = true);
			}

			SendData(
			    () => PacketData(AddStartSessionData), true, true, "start session", () => _installed, () => _started = true);
		}

		public void SessionEnd()
		{
			// Normal priority, held back until start session has succeeded.
			SendData(() => PacketData(AddEndSessionData), true, false, "end session", () => _started, null);
		}

		public void Split(string splitterName)
		{
			SendData(() => PacketData(bp => AddSplitterData(bp, splitterName)), false, false, "splitter", () => _started, null);
		}

		private void AddSplitterData(BinaryPacker packet, string splitterName)
		{
			packet.WriteUInt8((byte)PacketType.Splitter);
			packet.WriteInt16(0);
			packet.WriteInt64(_installId);
			packet.WriteInt32(_packetId++);
			packet.WriteNullTerminatedString(splitterName);
		}

		public void SendSystemStatistics()
		{
			var sysParams = StatisticManager.GetSystemParameters();
			LogEvent("systemstat", sysParams, false, false);
		}

		public void SetUserId(string id)
		{
			// A leading "1." is stripped, e.g. "1.42" becomes "42"; id must not be null.
			var uid = !id.StartsWith("1.") ? id : id.Substring(2);
			// Repeating, so it goes out on every call with a num counter but no elapsed time.
			SendRepeatingEvent("FlurryId", new Dictionary<string, string> { { "Id", uid } }, false, true);
		}

		public void SetDeviceId(string id)
		{
			_deviceId = id;

			// Starts sending that CanSendData was holding back.
			if (HasDataToSend && CanSendData && _sendDataCoroutine == null)
			{
				_sendDataCoroutine = _coroutiner.StartCoroutine(SendDataRoutine());
			}
		}

		public void SendEvent(string action, bool withTime = true)
		{
			SendEvent(action, (Dictionary<string, string>)null, withTime);
		}

		public void SendEvent(string action, string param, string value, bool withTime = true)
		{
			Dictionary<string, string> data = new Dictionary<string, string> { { param, value } };
			if (withTime)
			{
				// Whole seconds since the last timed send.
				data[TimePassedParamKey] = TimePassed();
			}
			LogEvent(action, data, false, true);
		}

		public void SendEvent(string action, Dictionary<string, string> param, bool withTime = true)
		{
			var data = new Dictionary<string, string>();
			if (param != null)
			{
				foreach (var kv in param)
				{
					data.Add(kv.Key, kv.Value);
				}
			}
			if (withTime)
			{
				data[TimePassedParamKey] = TimePassed();
			}
			LogEvent(action, data, false, true);
		}

		public void SendRepeatingEvent(string action, Dictionary<string, string> param = null, bool withTime = true, bool withNum = true)
		{
			var data = new Dictionary<string, string>();
			if (param != null)
			{
				foreach (var kv in param)
				{
					data.Add(kv.Key, kv.Value);
				}
			}

			if (withTime)
			{
				data[TimePassedParamKey] = TimePassed();
			}

			// Counter per action kept in PlayerPrefs, so num keeps rising across runs; it
			// increments even when withNum is false.
			var pref = PrefsPrefix + action;
			int num = PlayerPrefs.GetInt(pref, 0) + 1;
			PlayerPrefs.SetInt(pref, num);
			PlayerPrefs.Save();

			if (withNum)
			{
				data["num"] = num.ToString();
			}

			LogEvent(action, data, true, true);
		}

		public void SetScene(string sceneName)
		{
			SendEvent("Path", "Scene", sceneName, false);
		}

		public void SendException(string errorId, string message)
		{
			SendEvent("Exception", errorId, message, false);
		}

		private string TimePassed()
		{
			// LastEventTime moves when a request with UpdateTime goes out, not when an event is
			// queued; before any such send this gives "0".
			return LastEventTime != DateTime.MinValue ? ((int)(DateTime.UtcNow - LastEventTime).TotalSeconds).ToString() : "0";
		}

		private void LogEvent(string name, Dictionary<string, string> data, bool repeating, bool updateTime)
		{
			// A second non-repeating event with the same name is dropped silently, even with
			// different data, and the name is saved at once, before any send succeeds.
			if (!repeating)
			{
				if (_sent.Contains(name))
				{
					return;
				}
				_sent.Add(name);
				if (_rawSent != string.Empty)
				{
					_rawSent += "|";
				}
				_rawSent += name;
				PlayerPrefs.SetString(PrefsSentKey, _rawSent);
				PlayerPrefs.Save();
			}

			if (DataPatcher != null)
			{
				DataPatcher(name, data);
			}

			// Normal priority, held until start session has succeeded.
			SendData(() => PacketEventData(name, data), updateTime, false, string.Format("event {0}", name), () => _started);
		}

		private void SendData(Func<byte[]> getPostData, bool updateTime, bool important, string dataDesc, Func<bool> canSend = null, Action onSuccess = null)
		{
			if (!_enabled)
			{
				return;
			}

			var data = new SendingDataInfo
			{
				GetData = getPostData,
				UpdateTime = updateTime,
				Important = important,
				DataDesc = dataDesc,
				CanSend = canSend,
				OnSuccess = onSuccess
			};
			if (important)
			{
				ImportantDataToSend.Enqueue(data);
			}
			else
			{
				DataToSend.Enqueue(data);
			}

			// Without a coroutine host the packet is posted at once, with no retry and no check of
			// the response.
			if (_coroutiner != null)
			{
				if (CanSendData && _sendDataCoroutine == null)
				{
					_sendDataCoroutine = _coroutiner.StartCoroutine(SendDataRoutine());				
				}
			}
			else
			{
				new WWW(_url, getPostData(), Headers);	// fire and forget
			}
		}

		private static Coroutine _sendDataCoroutine;

		private IEnumerator SendDataRoutine()
		{
			// Loops until both queues are empty, so an important item that arrives while normal
			// items are sending still goes out before the next normal one.
			while (HasDataToSend)
			{
				while (ImportantDataToSend.Count > 0)
				{
					yield return SendOneFromQueue(ImportantDataToSend);
					yield return null;
				}
				while (DataToSend.Count > 0)
				{
					yield return SendOneFromQueue(DataToSend);
					if (ImportantDataToSend.Count > 0)
					{
						break;	// start sending important data and send data after it
					}
					yield return null;
				}
			}

			// Cleared so the next SendData or SetDeviceId can start a fresh routine.
			_sendDataCoroutine = null;
		}

		private const int Attempts = 3;

		private IEnumerator SendOneFromQueue(Queue<SendingDataInfo> queue)
		{
			// Peek, not Dequeue: a head whose CanSend is false stays put and is retried every
			// frame, holding back everything behind it.
			var info = queue.Peek();

			if (!info.Important && info.CanSend != null && !info.CanSend())
			{
				yield break;
			}

			float awaitTime = 1;
			string lastError = string.Empty;
			string lastAnswer = string.Empty;
			// Up to 3 attempts, waiting 1 s and then 2 s between them; success needs no WWW error
			// and a body of exactly "ok".
			for (int i = 0; i < Attempts; i++)
			{
				var www = new WWW(_url, info.GetData(), Headers);
				if (info.UpdateTime)
				{
					LastEventTime = DateTime.UtcNow;
				}
				yield return www;

				lastError = www.error;
				lastAnswer = www.text;
				if (string.IsNullOrEmpty(lastError) && lastAnswer == "ok")
				{
					if (info.OnSuccess != null)
					{
						info.OnSuccess();
					}

					queue.Dequeue();
					yield break;
				}

				Debug.LogWarningFormat("Sending stat data failed, error {0}, text {1}, attempt num {2}, data {3}", lastError, lastAnswer, i + 1, info.DataDesc);
				if (i < Attempts - 1)
				{
					yield return new WaitForSeconds(awaitTime);
					awaitTime *= 2;
				}
			}

			// This summary warning is logged only while the PlayerPrefs flag is still unset.
			if (PlayerPrefs.GetInt("SendStatError", 0) == 0)
			{
				Debug.LogWarningFormat("Sending stat data failed {0} times, last error {1}, last text {2}, data desc {3}", Attempts, lastError, lastAnswer, info.DataDesc);
				PlayerPrefs.SetInt("SendStatError", 1);
			}

			// Losing an important packet disables the client, so later SendData calls return
			// early, and it stops the shared routine.
			if (info.Important)
			{
				_enabled = false;
				_coroutiner.StopCoroutine(_sendDataCoroutine);
				_sendDataCoroutine = null;
			}

			queue.Dequeue();
		}

		/// <summary>
		/// Sums every byte after the first four, which hold the checksum itself; bytes 5 and 6
		/// after them give 11.
		/// </summary>
		private static int CalcCheckSum(byte[] data)
		{
			var result = 0;
			for (int i = 4; i < data.Length; i++)
			{
				result += data[i];
			}
			return result;
		}

		/// <summary>
		/// Packs up to the first 8 ASCII bytes big-endian and left-aligned into a long, so "AB"
		/// gives 0x4142 shifted left by 48 bits; longer strings are cut to 8 bytes.
		/// </summary>
		private static long StringValue(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return 0;
			}
			var data = Encoding.ASCII.GetBytes(s);
			var length = Math.Min(data.Length, 8);
			long result = 0;
			if (data.Length > 0)
			{
				result = data[0];
				for (int i = 1; i < length; i++)
				{
					result = (result << 8) | data[i];
				}
			}
			if (length < 8)
			{
				result = result << (8 - length) * 8;
			}
			return result;
		}

		/// <summary>
		/// Values that parse as a long go out as numbers; anything else goes through StringValue,
		/// keeping at most its first 8 characters.
		/// </summary>
		private void AddEventData(BinaryPacker packet, string name, Dictionary<string, string> data)
		{
			packet.WriteUInt8((byte)PacketType.Events);
			packet.WriteInt16(0);
			packet.WriteInt64(_installId);
			packet.WriteInt64(_sessionId);
			packet.WriteInt32(_packetId++);
			packet.WriteNullTerminatedString(name);
			packet.WriteInt64(TimeFormat(DateTime.UtcNow));
			packet.WriteInt64(TimeFormat(DateTime.Now));
			packet.WriteInt32((int)Time.unscaledTime);
			if (data != null)
			{
				packet.WriteInt32(data.Count);
				foreach (var kv in data)
				{
					packet.WriteNullTerminatedString(kv.Key);
					long value;
					if (!long.TryParse(kv.Value, out value))
					{
						value = StringValue(kv.Value);
					}
					packet.WriteInt64(value);
				}
			}
			else
			{
				packet.WriteInt32(0);
			}
		}

		private byte[] PacketEventData(string name, Dictionary<string, string> data)
		{
			return PacketData(bp =>
			{
				// With more than 0x7FFF entries only a zero Int16 is written and the event body is
				// left out.
				if (data != null && data.Count > 0x7FFF)
				{
					Debug.LogErrorFormat("Trying to send too many data, num of data: {0}", data.Count);
					bp.WriteInt16(0);
				}
				else
				{
					AddEventData(bp, name, data);
				}
			});
		}

		private static long TimeFormat(DateTime time)
		{
			// Milliseconds since 1970-01-01; the Kind is ignored, so a local DateTime.Now yields
			// local wall-clock milliseconds.
			return (long)((time - UnixStartTime).TotalMilliseconds);
		}

		private void AddStartSessionData(BinaryPacker packet)
		{
			packet.WriteUInt8((byte)PacketType.StartSession);
			packet.WriteInt16(0);
			packet.WriteInt64(_installId);
			packet.WriteInt64(_sessionId);
			packet.WriteInt32(_packetId++);
			packet.WriteInt64(TimeFormat(_installTimeUtc));
			packet.WriteInt64(TimeFormat(DateTime.Now));
		}

		private void AddEndSessionData(BinaryPacker packet)
		{
			packet.WriteUInt8((byte)PacketType.CloseSession);
			packet.WriteInt16(0);
			packet.WriteInt64(_installId);
			packet.WriteInt64(_sessionId);
			packet.WriteInt32(_packetId++);
			packet.WriteInt64(TimeFormat(_installTimeUtc));
			packet.WriteInt64(TimeFormat(DateTime.Now));
			packet.WriteInt32((int)Time.unscaledTime);
		}

		private void AddInstallUpdateAppData(BinaryPacker packet)
		{
			// Splits at the second space: "Foo OS 1.2" gives name "Foo OS" and version "1.2"; with
			// fewer than two spaces the whole string is the name and the version is empty.
			var osName = SystemInfo.operatingSystem ?? "null";
			var ind = osName.IndexOf(' ');
			ind = osName.IndexOf(' ', ind + 1);
			var name = ind >= 0 ? osName.Substring(0, ind) : osName;
			var osVersion = ind >= 0 ? osName.Substring(ind + 1, osName.Length - ind - 1) : string.Empty;

			packet.WriteUInt8((byte)PacketType.InstallUpdate);
			packet.WriteInt16(0);
			packet.WriteInt64(_updateId);
			packet.WriteInt64(_installId);
			packet.WriteInt32(_packetId++);
			packet.WriteUInt8(_sessionId != 0 ? (byte)1 : (byte)0);
			packet.WriteInt64(TimeFormat(_installTimeUtc));
			packet.WriteInt64(TimeFormat(_installTime));
			packet.WriteUInt8(0);
			packet.WriteInt32(_appVersion);
			packet.WriteNullTerminatedString(name);
			packet.WriteNullTerminatedString(osVersion);
			packet.WriteNullTerminatedString(SystemInfo.deviceModel);
			packet.WriteNullTerminatedString(_language);
			packet.WriteNullTerminatedString(_store);
			packet.WriteNullTerminatedString(string.Empty);
		}

		private void AddPurchaseData(BinaryPacker packet, int purchaseId, float price, float priceUsd, float totalUsd, string store, string currency, string internalProductId, string externalProductId, string token)
		{
			packet.WriteUInt8((byte)PacketType.Purchase);
			packet.WriteInt16(0);
			packet.WriteInt64(TimeFormat(DateTime.UtcNow));
			packet.WriteInt64(TimeFormat(DateTime.Now));
			packet.WriteInt64(_installId);
			packet.WriteInt32(_packetId++);

			packet.WriteInt32(purchaseId);
			packet.WriteFloatBitConverted(price);
			packet.WriteFloatBitConverted(priceUsd);
			packet.WriteFloatBitConverted(totalUsd);
			packet.WriteNullTerminatedString(store);
			packet.WriteNullTerminatedString(currency);
			packet.WriteNullTerminatedString(internalProductId);
			packet.WriteNullTerminatedString(externalProductId);
			packet.WriteNullTerminatedString(token);
		}

		private byte[] PacketData(Action<BinaryPacker> addData)
		{
			var packet = new BinaryPacker(1024, 65536);

			// Checksum slot, overwritten once the whole packet is built.
			packet.WriteInt32(0);
			packet.WriteInt16(11);
			packet.WriteNullTerminatedString(_appId);
			packet.WriteInt32(_appVersion);
			// Read at build time, which is why sending waits for a device id when _waitForDeviceId
			// is set.
			packet.WriteNullTerminatedString(_deviceId);

			packet.WriteInt16(1);

			addData(packet);

			// rewrite checksum
			var data = packet.MakeData();
			var checkSum = CalcCheckSum(data);
			ByteWriter.WriteInt32(data, 0, checkSum);

			return data;
		}

		private class BinaryPacker : ByteWriter
		{
			public BinaryPacker(int initial, int limit) : base(initial, limit) {}

			/// <summary>
			/// Writes BitConverter's bytes in the machine's byte order.
			/// </summary>
			public void WriteFloatBitConverted(float value)
			{
				WriteBytes(BitConverter.GetBytes(value));
			}

			/// <summary>
			/// Each char is cut to its low byte, followed by a 0 terminator; null or empty writes
			/// only the terminator.
			/// </summary>
			public void WriteNullTerminatedString(string value)
			{
				if (!string.IsNullOrEmpty(value))
				{
					for (int i = 0; i < value.Length; i++)
					{
						WriteUInt8((byte)value[i]);
					}
				}
				
				WriteUInt8(0);
			}
		}

		private enum PacketType : byte
		{
			InstallUpdate = 0,
			StartSession = 1,
			CloseSession = 2,
			Splitter = 3,
			Events = 4,
			Purchase = 5
		}
	}
}
