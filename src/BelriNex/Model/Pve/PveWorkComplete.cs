/*
 * Event content for finished work, carrying resources and an artifact id, dispatched to a visitor
 * by its own type. Its binary form starts with a format version so that readers can tell older
 * records apart.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
	public struct PveWorkComplete : IPveEventContent
	{
		public Resources Resources;
		public int Artifact;

		public void Accept(IPveEventContentVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override string ToString()
		{
			return string.Format("{{Resources: {0}, Artifact: {1}}}", Resources, Artifact);
		}
	}

	public static class PveWorkCompleteIo
	{
		public static void WritePveWorkComplete(this ByteWriter writer, PveWorkComplete value)
		{
			writer.Write7BitEncodedInt(2);
			writer.WriteResources(value.Resources);
			writer.Write7BitEncodedInt(value.Artifact);
		}

		/// <summary>
		/// Records written with a version below 2 hold no artifact, so Artifact is set to 0 and no
		/// extra value is read.
		/// </summary>
		public static PveWorkComplete ReadPveWorkComplete(this ByteReader reader)
		{
			var version = reader.Read7BitEncodedInt();
			return new PveWorkComplete
			{
				Resources = reader.ReadResources(),
				Artifact = version < 2 ? 0 : reader.Read7BitEncodedInt()
			};
		}
	}
}
