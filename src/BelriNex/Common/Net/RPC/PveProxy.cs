/*
 * Turns calls on the IPve interface into encoded messages for a single remote object. Each method
 * takes a writer from ThisThread and writes a 7-bit-encoded ordinal (1 to 13, one per method) and
 * a fixed 32-bit value tied to that method. It then writes the arguments in order and passes the
 * writer to the invoker with the constant 23 and the stored ObjectId. Every method returns void,
 * so no reply is read. The order of writes is the message layout, so reordering them changes the
 * bytes sent.
 */
namespace BelriNex.Common.Net.RPC {
	using global::Common.Net;
	using global::Common.Nexus;
	using global::Common.Geometry;
	using BelriNex.Model.Pve;
	using BelriNex.Model.Types;

	public sealed class PveProxy : IPve {
		/// <summary>
		/// Receives every encoded message; set once in the constructor and shared by all methods.
		/// </summary>
		IVoidInvoker _invoker;
		/// <summary>
		/// Sent with every message to address the target object; never reassigned after
		/// construction.
		/// </summary>
		ObjectId _id; 
	
		public PveProxy(IVoidInvoker invoker, ObjectId id) {
			_invoker = invoker;
			_id = id;
		}
	
		/// <summary>
		/// Forwards to the constructor with no caching, so every call returns a new proxy.
		/// </summary>
		public static PveProxy Instantiate(IVoidInvoker invoker, ObjectId id) {
			return new PveProxy(invoker, id);
		}
	
		public void SetPath(System.Collections.Generic.IList<Vector> path, CommandHeader header, PveState before, PveState after) {
			var writer = ThisThread.Writer();
			// Each method pairs its own ordinal with its own 32-bit constant, and both lead the
			// message before any argument.
			writer.Write7BitEncodedInt(1);
			writer.WriteUInt32(1716159413);
			// Writes the path as a list, one vector per element via PveIo.WriteVector, followed by
			// the header and then the before and after states.
			writer.WriteList<Vector>(path, PveIo.WriteVector);
			PveIo.WriteCommandHeader(writer, header);
			PveIo.WritePveState(writer, before);
			PveIo.WritePveState(writer, after);
			_invoker.Invoke(23, _id, writer);
		}

		public void ResetPath(CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(2);
			writer.WriteUInt32(1566199346);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void Reveal(Vector point, CommandHeader header, PveState before, PveState after) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(3);
			writer.WriteUInt32(2628642730);
			// A single point goes through VectorIo.WriteVector directly rather than through a list
			// writer.
			global::Common.Geometry.VectorIo.WriteVector(writer, point);
			PveIo.WriteCommandHeader(writer, header);
			PveIo.WritePveState(writer, before);
			PveIo.WritePveState(writer, after);
			_invoker.Invoke(23, _id, writer);
		}

		public void Collect(Vector point, CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(4);
			writer.WriteUInt32(3540931906);
			global::Common.Geometry.VectorIo.WriteVector(writer, point);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void LoadUnits(Weapon[] clanUnits, Weapon[] units, bool paid, CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(5);
			writer.WriteUInt32(486087096);
			// Arrays implement IList<T>, so the cast lets WriteArray accept them. Clan units go
			// before the player's own units, followed by the paid flag.
			writer.WriteArray<Weapon>((System.Collections.Generic.IList<Weapon>)clanUnits, PveIo.WriteWeapon);
			writer.WriteArray<Weapon>((System.Collections.Generic.IList<Weapon>)units, PveIo.WriteWeapon);
			writer.WriteBool(paid);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void SinkUnits(int unit, int level, int count, bool clan, CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(6);
			writer.WriteUInt32(2682034652);
			// 7-bit encoding keeps small non-negative values to one byte, for example 100 fits in
			// one byte. A negative value takes five bytes.
			writer.Write7BitEncodedInt(unit);
			writer.Write7BitEncodedInt(level);
			writer.Write7BitEncodedInt(count);
			writer.WriteBool(clan);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void ClearEvents(CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(7);
			writer.WriteUInt32(329431209);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void SetSeenPath(SeenPath value) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(8);
			writer.WriteUInt32(3951521457);
			// The only method that sends no CommandHeader; the message is just the seen path.
			PveIo.WriteSeenPath(writer, value);
			_invoker.Invoke(23, _id, writer);
		}

		public void TapClose(int quest, CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(9);
			writer.WriteUInt32(2654064741);
			writer.Write7BitEncodedInt(quest);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void Work(Vector point, CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(10);
			writer.WriteUInt32(3261125948);
			global::Common.Geometry.VectorIo.WriteVector(writer, point);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void UnloadHold(CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(11);
			writer.WriteUInt32(1065712309);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void ImmediateSail(bool withExploring, CommandHeader header) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(12);
			writer.WriteUInt32(4084408334);
			writer.WriteBool(withExploring);
			PveIo.WriteCommandHeader(writer, header);
			_invoker.Invoke(23, _id, writer);
		}

		public void CollectReward(CommandHeader header, int quest) {
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(13);
			writer.WriteUInt32(1756726387);
			PveIo.WriteCommandHeader(writer, header);
			// The header is written before the quest, the reverse of TapClose, because the writes
			// follow this method's parameter order.
			writer.Write7BitEncodedInt(quest);
			_invoker.Invoke(23, _id, writer);
		}
	}
}
