/*
 * Runs the client side of the login exchange. On each enter it resets to a handshaking state and
 * sends a handshake carrying the client version. It then reads the server's reply, which is either
 * an immediate result or a signed public key. Once that key's signature checks out against the
 * root key, it sends credentials encrypted under a fresh session key, reads the encrypted verdict
 * and marks the session active. Switching, link codes and friend lookups are forwarded to
 * IAuthentication, and the replies come back through the IAuthenticationEvents members to be
 * raised again as events.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Common.Net;
using Common.Nexus;
using Hashing = Common.Nexus.Hashing;
using Random = Common.Nexus.Random;

namespace Client.Net
{
	public class AuthService : IAuthenticationEvents
	{
		/// <summary>
		/// Decides how HandlePacket treats an incoming packet. HandleHandshake advances it to
		/// Authenticating, and only a successful reply in HandleAuthed moves it to Active.
		/// </summary>
		private enum State
		{
			Handshaking,
			Authenticating,
			Active,
		}

		public event Action<AuthResult> Authed;
		public event Action Closed;
		public event Action<ObjectId, byte[]> TokenChanged;
		public event Action<ObjectId, byte[]> Switched;
		public event Action<ObjectId, SwitchResult> SwitchFailed;
		public event Action<IList<ObjectId>> OtherIds;

		private readonly ILogger _log;
		private readonly MediatorBase _mediator;
		private State _state;
		private readonly int _version;
		private readonly IAuthentication _authentication;
		private Action<string, DateTime> _linkCallback;
		/// <summary>
		/// Public key that must have signed each server key received in the handshake; it is loaded
		/// from the constructor argument, or from RootKey when that argument is null or empty.
		/// </summary>
		private readonly RSACryptoServiceProvider _rootKey;
		/// <summary>
		/// _authIv and _authKey are both set in HandleHandshake and reused by HandleAuthed to
		/// decrypt the reply.
		/// </summary>
		private byte[] _authIv;
		private byte[] _authKey;
		public ObjectId User { get; private set; }
		public UserCredentialsType[] BoundCredentialsTypes;
		/// <summary>
		/// Pending friend lookups keyed by the command number sent with each request; the
		/// dictionary is created on first use.
		/// </summary>
		private IDictionary<int, Action<IList<KeyValuePair<string, ObjectId>>>> _findFriends;
		private Session Session { get { return _mediator.Session; } }
		/// <summary>
		/// Set once any result has gone out through Authed; Disconnected uses it to choose between
		/// raising Closed and reporting a connection failure.
		/// </summary>
		private bool _authed;
		/// <summary>
		/// Last command number handed out; FindFriends pre-increments it, so the first request uses
		/// 1.
		/// </summary>
		private int _command;

		/// <summary>
		/// Inactive packets are routed to HandlePacket, and Session.Active stays false until
		/// HandleAuthed succeeds.
		/// </summary>
		public AuthService(MediatorBase mediator, int version, IAuthentication authentication, string rootKey)
		{
			_log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(AuthService));
			_mediator = mediator;
			_version = version;
			_authentication = authentication;
			Session.Disconnected += Disconnected;
			Session.Active = false;
			Session.ListenInactivePacket(HandlePacket);
			mediator.Enter += Enter;
			mediator.Context.SendHandshake += SendHandshake;
			_rootKey = new RSACryptoServiceProvider();
			var blob = Convert.FromBase64String(String.IsNullOrEmpty(rootKey) ? RootKey : rootKey);
			_rootKey.ImportCspBlob(blob);
		}

		/// <summary>
		/// Decodes a code in the EncodeLink format and requests a switch with no target id, passing
		/// the decoded bytes along with the current credentials.
		/// </summary>
		public void ApplyLink(string code)
		{
			var input = DecodeLink(code);
			_authentication.Switch(ObjectId.None, _mediator.GetCredentials(false), input);
		}

		/// <summary>
		/// Only the latest callback is kept; LinkCode invokes it when the code arrives.
		/// </summary>
		public void RequestLink(Action<string, DateTime> callback)
		{
			_linkCallback = callback;
			_authentication.RequestLink();
		}

		public void ExtraCredentials(AuthData data)
		{
			_authentication.ExtraCredentials(data);
		}

		public void Switch(ObjectId id)
		{
			_authentication.Switch(id, _mediator.GetCredentials(false), null);
		}

		public void FindFriends(UserCredentialsType type, IEnumerable<string> ids, Action<IList<KeyValuePair<string, ObjectId>>> callback)
		{
			if (_findFriends == null)
				_findFriends = new Dictionary<int, Action<IList<KeyValuePair<string, ObjectId>>>>();
			// The pre-increment gives each request a distinct key, since Dictionary.Add throws on
			// a repeated key.
			var command = ++_command;
			_findFriends.Add(command, callback);
			_authentication.FindFriends(command, type, ids);
		}

		/// <summary>
		/// Accepts only input that decodes to exactly 8 bytes and re-encodes to the same text, so a
		/// valid code is 16 letters. Odd lengths, characters outside the alphabet and non-canonical
		/// uses of 'q' all fail the round trip.
		/// </summary>
		public static bool CheckCode(string input)
		{
			var data = DecodeLink(input);
			return data.Length == 0x8 && EncodeLink(data) == input;
		}

		private const string RootKey = "BgIAAACkAABSU0ExAAQAAAEAAQCr8jrGtRBuz5tYC18ra0Bj7bgSTXL863NWUH+w8bXVKytOeA71jUGQee3GI6yJi/x/sg49ZviBUn/pkknW4G6vqnY2AGN6t1Fqk3yP09MpQVuSes6yiMeiqzYGKx7rYcDe3wUd6QQ9FpkKnye5G7fWwuOO7CXWm1G1+Vo4UWlVuA==";

		/// <summary>
		/// Writes each byte as two letters, high nibble first, each being 'a' plus the nibble ('a'
		/// to 'p'). A letter equal to the one just written becomes 'q'. For example, bytes 0x3A
		/// 0x33 give "dkdq".
		/// </summary>
		private static string EncodeLink(byte[] input)
		{
			var sb = new StringBuilder(input.Length * 2);
			var prev = '!';
			for (var i = 0; i != input.Length; ++i)
			{
				var next = Feed(prev, (char)('a' + (input[i] >> 4)));
				sb.Append(prev = next);
				next = Feed(prev, (char)('a' + (input[i] & 0xF)));
				sb.Append(prev = next);
			}
			return sb.ToString();
		}

		/// <summary>
		/// After a 'q' the next letter is always kept, because nibble letters never reach 'q'.
		/// </summary>
		private static char Feed(char prev, char next)
		{
			return next != prev ? next : 'q';
		}

		/// <summary>
		/// Reverses EncodeLink, reading 'q' as the previous decoded letter; that is why prev tracks
		/// the decoded letter rather than the raw character, so "dkdq" yields 0x3A 0x33. A trailing
		/// odd character is ignored.
		/// </summary>
		private static byte[] DecodeLink(string str)
		{
			var output = new byte[str.Length / 2];
			var prev = '!';
			for (var i = 0; i != output.Length; ++i)
			{
				var next = Unfeed(prev, str[i * 2]);
				prev = next;
				output[i] = (byte)((next - 'a') << 4);
				next = Unfeed(prev, str[i * 2 + 1]);
				prev = next;
				output[i] |= (byte)(next - 'a');
			}
			return output;
		}

		private static char Unfeed(char prev, char next)
		{
			return next != 'q' ? next : prev;
		}

		public void Paused(bool value)
		{
			_authentication.Paused(value);
		}

		public void Header(string value)
		{
			_authentication.Header(value);
		}

		public void Status(string value)
		{
			_authentication.Status(value);
		}

		/// <summary>
		/// Runs on each new entry and clears the flag and state, so the next connection starts
		/// again from the handshake.
		/// </summary>
		private void Enter()
		{
			_authed = false;
			Session.Active = false;
			_state = State.Handshaking;
			_log.Info("Client.Enter. Version {0}", _version);
		}

		/// <summary>
		/// The body is a fixed 32-bit value followed by the client version as a 7-bit encoded int.
		/// </summary>
		private void SendHandshake(IConnection connection)
		{
			var writer = PacketUtils.PacketWriter();
			writer.WriteInt32(96991763);
			writer.Write7BitEncodedInt(_version);
			PacketUtils.SendPacket(connection, PacketId.Handshake, writer, PacketFlags.Default);
		}

		private void HandlePacket(ByteReader reader)
		{
			_log.Debug("HandlePacket({0}), state = {1}", reader, _state);
			// Packets that arrive in the Active state are dropped here.
			switch (_state)
			{
				case State.Handshaking:
					HandleHandshake(reader);
					break;
				case State.Authenticating:
					HandleAuthed(reader);
					break;
				case State.Active:
					break;
			}
		}

		private void HandleHandshake(ByteReader reader)
		{
			_log.Debug("HandleHandshake({0})", reader);
			// A positive first byte is the IV length. Zero or a negative value instead carries a
			// result without any key exchange.
			var ivLen = reader.ReadSByte();
			if (ivLen <= 0)
			{
				// Zero maps to result value 1, and a negative length maps to its negation, so -3
				// gives 3.
				var result = (AuthResult)(ivLen == 0 ? 1 : -ivLen);
				// A redirect carries only a destination and returns before any settings are read
				// or Authed is raised.
				if (result == AuthResult.Redirect)
				{
					var url = reader.ReadString();
					Redirect(url);
					return;
				}
				_mediator.SetClientSettings(reader.ReadString());
				NotifyAuthed(result);
				return;
			}
			_authIv = new byte[ivLen];
			reader.ReadBytes(_authIv);
			// Marks the start of the signed region, which covers the length-prefixed key and the
			// name string that follow it.
			var keyFrom = reader.Position;
			var authKey = reader.ReadBytesWithLen();
			var rsaCsp = new RSACryptoServiceProvider();
			rsaCsp.ImportCspBlob(authKey);
			var name = reader.ReadString();
			// SHA-1 over exactly the bytes read since keyFrom; it has to be taken before the
			// signature itself is read.
			var hash = Hashing.Sha1.ComputeHash(reader.Data, keyFrom, reader.Position - keyFrom);
			var sign = reader.ReadBytesWithLen();
			var verifyResult = _rootKey.VerifyHash(hash, null, sign);
			// On a bad signature the session is dropped and no credentials are sent.
			if (!verifyResult)
			{
				_log.Error("Verify public key failure");
				Session.Disconnect();
				return;
			}
			_mediator.SetClientSettings(reader.ReadString());
			var data = _mediator.GetCredentials(true);
			// User is set from the local credentials here, then replaced by the id the server
			// returns on success.
			User = data.Id;
			var writer = ThisThread.Writer();
			AuthDataIo.WriteAuthData(writer, data);
			// A fresh 16-byte key per handshake is encrypted with RSA OAEP under the server key,
			// and together with the server's IV it encrypts the credentials.
			_authKey = Random.NextBytes(16);
			var authKeyEnc = rsaCsp.Encrypt(_authKey, true);
			var dataEnc = Crypt.Encrypt(_authKey, _authIv, writer);
			// The writer is reset only after the credentials in it have been encrypted, then
			// reused for the outgoing encrypted key and data.
			PacketUtils.ResetPacketWriter(writer);
			writer.WriteBytesWithLen(authKeyEnc);
			writer.WriteBytesWithLen(dataEnc);
			// The state changes before sending, so the reply is routed to HandleAuthed.
			_state = State.Authenticating;
			Session.SendPacket(PacketId.Handshake, writer);
		}

		private void HandleAuthed(ByteReader input)
		{
			using (var reader = Crypt.Decrypt(_authKey, _authIv, input))
			{
				try
				{
					var id = reader.ReadObjectId();
					var result = (AuthResult)reader.ReadUInt8();
					if (result == AuthResult.Success)
					{
						_log.Info("Authed: {0}", id);
						User = id;
						var token = reader.ReadBytesWithLen();
						// A null token skips TokenChanged.
						if (token != null && TokenChanged != null)
							TokenChanged(User, token);
						var types = reader.ReadInt32SWithLen();
						BoundCredentialsTypes = new UserCredentialsType[types.Length];
						for (var i = 0; i != types.Length; ++i)
							BoundCredentialsTypes[i] = (UserCredentialsType) types[i];
						// The session is activated and the state set before Authed fires, so
						// handlers already see an active session.
						Session.Active = true;
						_state = State.Active;
						NotifyAuthed(AuthResult.Success);
					}
					else
					{
						// Bytes left after the result carry a message that is passed to the
						// mediator's Report.
						if (reader.Left > 0)
						{
							var msg = reader.ReadString();
							_mediator.Report(msg);
						}
						NotifyAuthed(result);
					}
				}
				catch (Exception e)
				{
					// Read failures are logged and swallowed, and in that case Authed is not
					// raised.
					_log.Error("Failed to handle authed {0}: {1}", reader, e);
				}
			}
		}

		private void Redirect(string destination)
		{
			_log.Info("Redirect({0})", destination);
			_mediator.DoEnter(destination);
		}

		/// <summary>
		/// Every reported result, failures included, sets _authed, so a later disconnect raises
		/// Closed instead of another result.
		/// </summary>
		private void NotifyAuthed(AuthResult result)
		{
			_log.Info("NotifyAuthed({0})", result);
			_authed = true;
			if (Authed != null)
				Authed(result);
		}

		/// <summary>
		/// A drop before any result is reported through Authed as ConnectionFailure. A drop after
		/// one deactivates the session and raises Closed.
		/// </summary>
		private void Disconnected()
		{
			if (_authed)
			{
				Session.Active = false;
				_log.Info("Disconnected()");
				if (Closed != null)
					Closed();
			}
			else
			{
				NotifyAuthed(AuthResult.ConnectionFailure);
			}
		}

		void IAuthenticationEvents.LinkCode(byte[] data, DateTime expires)
		{
			// Converts the raw code into the letter form from EncodeLink before it reaches the
			// RequestLink callback.
			var str = EncodeLink(data);
			if (_linkCallback != null)
				_linkCallback(str, expires);
		}

		void IAuthenticationEvents.OtherIds(IList<ObjectId> ids)
		{
			if (OtherIds != null)
				OtherIds(ids);
		}

		void IAuthenticationEvents.Switched(ObjectId id, byte[] token)
		{
			if (Switched != null)
				Switched(id, token);
		}

		void IAuthenticationEvents.SwitchFailed(ObjectId id, SwitchResult reason)
		{
			if (SwitchFailed != null)
				SwitchFailed(id, reason);
		}

		void IAuthenticationEvents.Friends(int command, IList<KeyValuePair<string, ObjectId>> friends)
		{
			Action<IList<KeyValuePair<string, ObjectId>>> action;
			// Replies with an unknown command number, or those arriving before any lookup, are
			// ignored.
			if (_findFriends != null && _findFriends.TryGetValue(command, out action))
				action(friends);
		}
	}
}
