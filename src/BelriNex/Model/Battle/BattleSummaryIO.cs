/*
 * Reads and writes battle summaries on the byte stream. The writer puts format version 11 in front
 * of the fields, or a lone 0 for a null summary. The reader takes the leading version and skips or
 * defaults each field that older versions lacked, so records from earlier formats still load. The
 * extended record has its own version prefix, 3 when written. Its versions 0 and 1 had no separate
 * summary version, so that number is passed down to the summary reader. A debug helper builds a
 * sample defence mail message with a random resource amount and a random age.
 */
using System;
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.Battle
{
	public static class BattleSummaryIo
	{
		public static Message MakeDebugMessage()
		{
			BattleSummaryEx b = new BattleSummaryEx()
			{
				Flags = BattleFlags.None,
				Summary = new BattleSummary()
				{
					LogicVersion = 1,
					ConfigSigns = new uint[]
					{
						111,
					},
					ConfigHashes = new uint[]
					{
						345,
					},
					Damage = 66,
					AttackerRatingChange = -3,
					DefenderRatingChange = -3,
					Resources = new Resources(),
					UsedUnits = new Weapon[3]
				}
			};
			// A randomly chosen resource gets a random amount added, so each sample differs.
			b.Summary.Resources[(ResourceId) Random.Next(4)] += Random.Next(10, 50);

			return new Message()
			{
				Id = 0,
				Time = DateTime.Now - TimeSpan.FromMinutes(Random.Next(10, 10000)),
				Body = b,
				Header=new MessageHeader()
				{
					Type = (int) Messages.MessageType.MailDefence,
					From = new ObjectId(666, 666),
					Text = string.Empty,
				}
			};
		}

		public static void WriteBattleSummary(this ByteWriter writer, BattleSummary summary)
		{
			if (summary != null)
			{
				// ReadBattleSummary branches on this leading 11. A lone 0 in this slot marks a
				// null summary, so a real summary version is never 0.
				writer.Write7BitEncodedInt(11);
				writer.Write7BitEncodedInt(summary.LogicVersion);
				writer.WriteUInt32SWithLen(summary.ConfigSigns);
				writer.WriteUInt32SWithLen(summary.ConfigHashes);
				writer.WriteUInt8(summary.Stars);
				writer.WriteUInt8(summary.Damage);
				writer.Write7BitEncodedInt(summary.AttackerRating);
				writer.Write7BitEncodedInt(summary.DefenderRating);
				// Rating changes are stored as signed bytes and only read back unchanged within
				// -128 to 127.
				writer.WriteInt8((sbyte) summary.AttackerRatingChange);
				writer.WriteInt8((sbyte) summary.DefenderRatingChange);
				writer.WriteResources(summary.Resources);
				writer.WriteResources(summary.LeagueBonus);
				writer.WriteWeapons(summary.UsedUnits);
				writer.WriteWeapons(summary.ClanUnits);
				writer.WriteDateTime(summary.Expires);
            }
            else
			{
				writer.Write7BitEncodedInt(0);
			}
		}

		public static BattleSummary ReadBattleSummary(this ByteReader reader, int preVersion = -1)
		{
			// When preVersion is given, an older extended record has already read the version, so
			// nothing is read here. Only a freshly read 0 means a null summary.
			int lv = preVersion >= 0 ? preVersion : reader.Read7BitEncodedInt();
			if (preVersion < 0 && lv == 0) return null;
			// Formats before 3 stored no logic version, and the summary gets logic version 1.
			BattleSummary summary = new BattleSummary()
			{
				LogicVersion = lv < 3 ? 1 : reader.Read7BitEncodedInt(),

			};
			// Versions 3 to 6 hold an extra 32-bit value here. It is read and dropped to keep the
			// following reads aligned.
			if (lv >= 3 && lv < 7)
			{
				reader.ReadUInt32();
			}
			// Before version 7 there were no config signs or hashes, and both fields get the same
			// empty array.
			if (lv < 7)
				summary.ConfigSigns = summary.ConfigHashes = new uint[0];
			else
			{
				summary.ConfigSigns = reader.ReadUInt32SWithLen();
				summary.ConfigHashes = reader.ReadUInt32SWithLen();
			}

			summary.Stars = reader.ReadUInt8();
			summary.Damage = reader.ReadUInt8();
			// Absolute ratings exist from version 6 on; older records read 0.
			summary.AttackerRating = lv < 6 ? 0 : reader.Read7BitEncodedInt();
			summary.DefenderRating = lv < 6 ? 0 : reader.Read7BitEncodedInt();
			summary.AttackerRatingChange = reader.ReadInt8();
			// Before version 5 only the attacker's change was stored, and the defender's is its
			// negation: +12 for the attacker gives -12 for the defender.
			summary.DefenderRatingChange = lv < 5 ? -summary.AttackerRatingChange : reader.ReadInt8();
			summary.Resources = reader.ReadResources();
			summary.LeagueBonus = lv >= 4 ? reader.ReadResources() : new Resources();
			// Versions 0 and 1 wrote units as a count followed by raw integers per unit. Version 0
			// omits the second integer, which becomes 1. C# evaluates the constructor arguments
			// left to right, so the reads follow stream order.
			if (lv <= 1)
			{
				var count = reader.Read7BitEncodedInt();
				summary.UsedUnits = new Weapon[count];
				for (var from = 0; from < count; from++)
					summary.UsedUnits[from] = new Weapon(WeaponType.Unit, reader.Read7BitEncodedInt(),
						lv < 1 ? 1 : reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
			}
			else
			{
				summary.UsedUnits = reader.ReadWeapons();
				// Clan units appear from version 8 and expiry from version 9. Older records get
				// Weapon.EmptyWeapons and DateTime.MinValue.
				summary.ClanUnits = lv < 8 ? Weapon.EmptyWeapons : reader.ReadWeapons();
				summary.Expires = lv < 9 ? DateTime.MinValue : reader.ReadDateTime();
			}
			// Version 10 records carry two trailing integers that are read and discarded. Version
			// 11, the one the writer emits, has none.
			if (lv == 10)
			{
				reader.Read7BitEncodedInt();
				reader.Read7BitEncodedInt();
			}

			return summary;
		}

		public static void WriteBattleSummaryEx(this ByteWriter writer, BattleSummaryEx summary)
		{
			// The extended record's version 3 comes before the id. The nested summary then writes
			// its own version.
			writer.Write7BitEncodedInt(3);
			writer.WriteObjectId(summary.Id);
			writer.Write7BitEncodedInt((int) summary.Flags);
			writer.WriteObjectId(summary.Attacker);
			writer.WriteObjectId(summary.Defender);
			writer.WriteBattleSummary(summary.Summary);
		}

		public static BattleSummaryEx ReadBattleSummaryEx(this ByteReader reader)
		{

			int lv = reader.Read7BitEncodedInt();
			// Extended versions 0 and 1 had no participant ids and no separate summary version, so
			// their number is passed on and the summary reader does not read one. Any later
			// version passes -1, and the summary reads its own.
			return new BattleSummaryEx()
			{
				Id = reader.ReadObjectId(),
				Flags = (BattleFlags) reader.Read7BitEncodedInt(),
				Attacker = lv < 3 ? ObjectId.None : reader.ReadObjectId(),
				Defender = lv < 3 ? ObjectId.None : reader.ReadObjectId(),
				Summary = reader.ReadBattleSummary(lv <= 1 ? lv : -1),
			};

		}
		
		public static object RenderBattleSummaryEx(this BattleSummaryEx summary) { throw new NotSupportedException(); }
		
		public static BattleSummaryEx ParseBattleSummaryEx(this object obj) { throw new NotSupportedException(); }
    }
}
