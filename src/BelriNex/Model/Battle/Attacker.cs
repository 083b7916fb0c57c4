/*
 * Holds an attacking player's state for one battle: weapons, clan units, heroes and resources.
 * Static helpers build the sorted weapon arrays from hero buildings, stored weapon lists and
 * research, and CanUse checks a requested deployment against what is available. AttackerUtils
 * writes the struct behind a version number, and ReadAttacker uses that number to skip fields
 * missing from older data and fill in defaults. Each weapon list inside the record carries its own
 * version header and ends with a zero byte.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle {
    public struct Attacker {
        public ObjectId Id;
        public bool Revenge;
        public int HqLevel;
        public ObjectId Clan;
        public int League;
        public int Rating;
        public Weapon[] Weapons;
        public Weapon[] ClanUnits;
        public Weapon[] Heroes;
        public bool RichGold;
        public bool RichSteam;
        public int Level;
        public int Gold;
        public int Steam;
        public int Army;

        /// <summary>
        /// The list is only created when a hero place actually holds a hero, so with no heroes the
        /// shared Weapon.EmptyWeapons is returned and no array is allocated. Each hero becomes a
        /// Unit weapon with count 1 at the building's hero level.
        /// </summary>
        public static Weapon[] MakeHeroes(Buildings buildings) {
            List<Weapon> heroes = null;
            foreach (var place in buildings.ConstructedBuildings<HeroPlaceBuilding>()) {
                if (place.Hero != 0) {
                    if (heroes == null)
                        heroes = new List<Weapon>();
                    heroes.Add(new Weapon(WeaponType.Unit, place.HeroUnit(buildings.Config).Id, place.HeroLevel, 1));
                }
            }
            return heroes == null ? Weapon.EmptyWeapons : heroes.ToArray();
        }

        /// <summary>
        /// When army is null, every entry of every WeaponList is expanded, and its level comes from
        /// research, or 1 when research is null. Otherwise army is copied in as given. Heroes are
        /// appended unless noHeroes is set.
        /// </summary>
        public static Weapon[] MakeWeapons(Buildings buildings, IEnumerable<WeaponList> weapons, Research research, IList<Weapon> army, bool noHeroes) {
            var list = new List<Weapon>();
            if (army == null)
                foreach (var b in weapons) {
                    foreach (var v in b) {
                        var w = new Weapon(b.Type, v.DescriptionId, research != null ? research.LearnedLevel(b.Type, v.DescriptionId) : 1, v.Count);
                        list.Add(w);
                    }
                }
            else
                list.AddRange(army);
            if (!noHeroes) {
                foreach (var place in buildings.ConstructedBuildings<HeroPlaceBuilding>()) {
                    if (place.Hero != 0) {
                        var w = new Weapon(WeaponType.Unit, place.HeroUnit(buildings.Config).Id, place.HeroLevel, 1);
                        list.Add(w);
                    }
                }
            }
            // Sorts by Type, then by DescriptionId. For example, type 1 id 9 comes before type 2
            // id 3, and type 2 id 3 comes before type 2 id 7.
            list.Sort((u1, u2) => u1.Type == u2.Type ? u1.DescriptionId - u2.DescriptionId : (int)u1.Type - (int)u2.Type);
            return list.ToArray();
        }

        public override string ToString() {
            return string.Format("{{Id: {0}, Revenge: {1}, HqLevel: {2}, Rating: {3}, Weapons: {4}, ClanWeapons: {5}}}", Id, Revenge, HqLevel, Rating, Weapons.Enumerable(), ClanUnits.Enumerable());
        }

        public AttackerInfo Info {
            get {
                return new AttackerInfo { Id = Id, HqLevel = HqLevel, Level = Level, Clan = Clan, Rating = Rating, RichGold = RichGold, RichSteam = RichSteam };
            }
        }

        /// <summary>
        /// Only an HQ level of exactly 1 gives true.
        /// </summary>
        public static bool PatchStorages(int hqLevel) { return hqLevel == 1; }

        public bool PatchVictimStorages { get { return PatchStorages(HqLevel); } }

        /// <summary>
        /// Both the regular weapons and the clan units must pass on their own.
        /// </summary>
        public bool CanUse(Weapon[] usedUnits, Weapon[] clanUnits) {
            return CheckCanUse(Weapons, usedUnits) && CheckCanUse(ClanUnits, clanUnits);
        }

        /// <summary>
        /// An empty used array passes. Each used entry fails if another used entry is Same as it,
        /// or if no available entry is Same, or if it asks for more than the first Same entry
        /// holds. For example, with 5 available, asking for 5 passes and asking for 6 fails.
        /// </summary>
        private static bool CheckCanUse(Weapon[] available, Weapon[] used) {
            for (var i = 0; i != used.Length; i++) {
                for (var j = i + 1; j != used.Length; j++) {
                    if (used[i].Same(used[j]))
                        return false;
                }
                var found = false;
                for (var j = 0; j != available.Length; j++) {
                    if (used[i].Same(available[j])) {
                        if (used[i].Count > available[j].Count)
                            return false;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }
            return true;
        }
    }

    public static class AttackerUtils {
        public static void WriteAttacker(this ByteWriter writer, Attacker attacker) {
            // The reader gates fields on this number, so a new field needs a higher version here,
            // a matching gate in ReadAttacker and the same write order.
            writer.Write7BitEncodedInt(11);
            writer.WriteObjectId(attacker.Id);
            writer.WriteBool(attacker.Revenge);
            writer.Write7BitEncodedInt(attacker.HqLevel);
            writer.WriteObjectId(attacker.Clan);
            writer.Write7BitEncodedInt(attacker.League);
            writer.Write7BitEncodedInt(attacker.Rating);
            writer.WriteBool(attacker.RichGold);
            writer.WriteBool(attacker.RichSteam);
            // WriteWeapons prefixes each list with its own format version.
            writer.WriteWeapons(attacker.Weapons);
            writer.WriteWeapons(attacker.ClanUnits);
            writer.Write7BitEncodedInt(attacker.Level);
            writer.Write7BitEncodedInt(attacker.Gold);
            writer.Write7BitEncodedInt(attacker.Steam);
            writer.Write7BitEncodedInt(attacker.Army);
            writer.WriteWeapons(attacker.Heroes);
        }

        public static Attacker ParseAttacker(this object obj) {
            throw new NotSupportedException();
        }

        public static object RenderAttacker(this Attacker attacker) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Object initializer assignments run in written order, which keeps the reads in stream
        /// order, and the `ver &gt;= n &amp;&amp; ReadBool()` form consumes no byte for older
        /// versions. For example, at version 5 Clan becomes None, RichGold and RichSteam are false,
        /// ClanUnits is read, and Level through Army are 0 with Heroes empty.
        /// </summary>
        public static Attacker ReadAttacker(this ByteReader reader) {
            var ver = reader.Read7BitEncodedInt();
            var attacker = new Attacker {
                Id = reader.ReadObjectId(),
                Revenge = ver >= 3 && reader.ReadBool(),
                HqLevel = ver < 2 ? 0 : reader.Read7BitEncodedInt(),
                Clan = ver < 6 ? ObjectId.None : reader.ReadObjectId(),
                League = ver < 4 ? 0 : reader.Read7BitEncodedInt(),
                Rating = reader.Read7BitEncodedInt(),
                RichGold = ver >= 7 && reader.ReadBool(),
                RichSteam = ver >= 7 && reader.ReadBool(),
                Weapons = reader.ReadWeapons(ver < 1 ? 1 : -1),
                ClanUnits = ver < 5 ? Weapon.EmptyWeapons : reader.ReadWeapons(),
                Level = ver < 8 ? 0 : reader.Read7BitEncodedInt(),
                Gold = ver < 9 ? 0 : reader.Read7BitEncodedInt(),
                Steam = ver < 9 ? 0 : reader.Read7BitEncodedInt(),
                Army = ver < 10 ? 0 : reader.Read7BitEncodedInt(),
                Heroes = ver < 11 ? Weapon.EmptyWeapons : reader.ReadWeapons(),
            };
            return attacker;
        }

        /// <summary>
        /// A null list writes only version 0, which ReadWeapons turns back into null. Otherwise
        /// each weapon's type, id and level are written as bytes and its count as a 7-bit int,
        /// followed by a zero byte. Because the type byte comes first, a type cast to 0 would be
        /// read as the end of the list.
        /// </summary>
        public static void WriteWeapons(this ByteWriter writer, IEnumerable<Weapon> weapons) {
            if (weapons == null) {
                writer.Write7BitEncodedInt(0);
                return;
            }
            writer.Write7BitEncodedInt(2);
            foreach (var w in weapons) {
                writer.WriteUInt8((int)w.Type);
                writer.WriteUInt8(w.DescriptionId);
                writer.WriteUInt8(w.Level);
                writer.Write7BitEncodedInt(w.Count);
            }
            writer.WriteUInt8(0);
        }

        /// <summary>
        /// A non-negative preVersion stands in for the header so that nothing is read for it. In
        /// format 1 the first byte is the id and the type is fixed at 1; in format 2 the type comes
        /// first and the id follows. For example, format 1 bytes 7, 3, 2, 0 give type 1, id 7,
        /// level 3, count 2.
        /// </summary>
        public static Weapon[] ReadWeapons(this ByteReader reader, int preVersion = -1) {
            var version = preVersion >= 0 ? preVersion : reader.Read7BitEncodedInt();
            if (version == 0)
                return null;
            var list = new List<Weapon>();
            while (true) {
                var t = reader.ReadUInt8();
                if (t == 0)
                    break;
                var type = (WeaponType)(version >= 2 ? t : 1);
                var id = version < 2 ? t : reader.ReadUInt8();
                var level = reader.ReadUInt8();
                var count = reader.Read7BitEncodedInt();

                var w = new Weapon(type, id, level, count);
                list.Add(w);
            }
            return list.ToArray();
        }
    }
}
