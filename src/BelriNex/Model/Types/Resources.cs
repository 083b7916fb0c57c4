/*
 * A bundle of four resource amounts stored as CryptoInt, indexable by ResourceId and usable with
 * arithmetic and equality operators. The binary operators take the left operand by value and
 * return the changed copy. ResourcesIo converts it to and from several forms: binary, a dictionary
 * keyed by enum names, a compact change record, and text such as "Gold=100, Gems 5". Names is
 * indexed by the enum's integer value, so it must follow the ResourceId declaration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Types {
    public struct Resources: IEnumerable<int>, IEquatable<Resources> {
        public CryptoInt Gems;
        public CryptoInt Gold;
        public CryptoInt Steam;
        public CryptoInt Spice;

        public static readonly Resources Empty = new Resources();

        /// <summary>
        /// Binary IO loops over All, so the writer and the reader must see the same order.
        /// </summary>
        public static readonly ResourceId[] All = EnumUtils.Values<ResourceId>().ToArray();

        public static readonly string[] Names = new[] { // Make sure it's same order, as in ResourceId enum.
            "Gems", "Gold", "Steam", "Spice",
        };

        public int this[ResourceId index] {
            get {
                switch (index) {
                case ResourceId.Gems:
                    return Gems.Value;
                case ResourceId.Gold:
                    return Gold.Value;
                case ResourceId.Steam:
                    return Steam.Value;
                case ResourceId.Spice:
                    return Spice.Value;
                default:
                    throw new ArgumentOutOfRangeException("index", index, null);
                }
            }
            // Rejects negative values, so arithmetic done through the indexer (Cost operators,
            // FromCost, ParseResources) throws instead of going below zero. The whole-struct
            // operators assign fields directly and can produce negatives.
            set {
                if (value < 0)
                    throw new Exception("Set negative resource " + index + " count=" + value + " at " + this);
                Read(index, value);
            }
        }

        public int Total { get { return Gems + Gold + Steam + Spice; } }

        public static Resources FromCost(Cost cost) {
            Resources r = new Resources();
            r[cost.Resource] += cost.Value;
            return r;
        }

        public static string Name(ResourceId res) {
            return Names[(int) res];
        }

        public void Clear() {
            Gems = 0;
            Gold = 0;
            Steam = 0;
            Spice = 0;
        }

        /// <summary>
        /// Falls back to Gold when all four amounts are zero.
        /// </summary>
        public ResourceId FirstNonZero() {
            if (Gems != 0) return ResourceId.Gems;
            if (Gold != 0) return ResourceId.Gold;
            if (Steam != 0) return ResourceId.Steam;
            if (Spice != 0) return ResourceId.Spice;
            return ResourceId.Gold;
        }

        /// <summary>
        /// Case-insensitive, and the position in Names is cast straight to ResourceId, so "steam"
        /// gives index 2; unknown names throw.
        /// </summary>
        public static ResourceId ParseName(string name) {
            for (var i = 0; i != Names.Length; ++i)
                if (Names[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                    return (ResourceId) i;
            throw new Exception(string.Format("Unknown resource name: {0}", name));
        }

        public IEnumerator<int> GetEnumerator() {
            yield return Gems.Value;
            yield return Gold.Value;
            yield return Steam.Value;
            yield return Spice.Value;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// True only when every resource is at least the amount in rhs; for example, 10 Gold
        /// against 12 Gold fails whatever the other amounts are.
        /// </summary>
        public bool Enough(Resources rhs) {
            foreach (var res in All)
                if (this[res] < rhs[res])
                    return false;
            return true;
        }

        public static string Render(int count, ResourceId resource) {
            return string.Format("{0} {1}", count, Names[(int) resource]);
        }

        public static Resources operator +(Resources lhs, Resources rhs) {
            lhs.Gems += rhs.Gems;
            lhs.Gold += rhs.Gold;
            lhs.Steam += rhs.Steam;
            lhs.Spice += rhs.Spice;
            return lhs;
        }

        public static Resources operator -(Resources lhs, Resources rhs) {
            lhs.Gems -= rhs.Gems;
            lhs.Gold -= rhs.Gold;
            lhs.Steam -= rhs.Steam;
            lhs.Spice -= rhs.Spice;
            return lhs;
        }

        public static Resources operator -(Resources res) {
            return new Resources {
                Gems = -res.Gems,
                Gold = -res.Gold,
                Steam = -res.Steam,
                Spice = -res.Spice,
            };
        }

        public static Resources operator *(Resources lhs, int mul) { // Use with caution, may produce negative value.
            lhs.Gems *= mul;
            lhs.Gold *= mul;
            lhs.Steam *= mul;
            lhs.Spice *= mul;
            return lhs;
        }

        public static Resources operator /(Resources lhs, int div) {
            lhs.Gems /= div;
            lhs.Gold /= div;
            lhs.Steam /= div;
            lhs.Spice /= div;
            return lhs;
        }

        /// <summary>
        /// Goes through the indexer, so a result below zero throws instead of giving a negative
        /// count.
        /// </summary>
        public static Resources operator -(Resources lhs, Cost rhs) {
            lhs[rhs.Resource] -= rhs.Value;
            return lhs;
        }

        public static Resources operator +(Resources lhs, Cost rhs) {
            lhs[rhs.Resource] += rhs.Value;
            return lhs;
        }

        /// <summary>
        /// Multiplies in long before dividing so the intermediate value cannot overflow int. For
        /// example, Gold 2,000,000,000 with m=3 and d=4 gives 1,500,000,000. Results truncate
        /// toward zero.
        /// </summary>
        public Resources MulDiv(int m, int d) {
            return new Resources {
                Gems = (int)((long) Gems * m / d),
                Gold = (int)((long) Gold * m / d),
                Steam = (int)((long) Steam * m / d),
                Spice = (int)((long) Spice * m / d),
            };
        }

        public override int GetHashCode() {
            unchecked {
                int hashCode = Gems.GetHashCode();
                hashCode = (hashCode * 397) ^ Gold.GetHashCode();
                hashCode = (hashCode * 397) ^ Steam.GetHashCode();
                hashCode = (hashCode * 397) ^ Spice.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(Resources other) {
            return Gems == other.Gems && Gold == other.Gold && Steam == other.Steam && Spice == other.Spice;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Resources && Equals((Resources) obj);
        }

        public static bool operator ==(Resources left, Resources right) {
            return left.Equals(right);
        }

        public static bool operator !=(Resources left, Resources right) {
            return !left.Equals(right);
        }

        public override string ToString() {
            return string.Format("{{Gems: {0}, Gold: {1}, Steam: {2}, Spice: {3}}}", Gems, Gold, Steam, Spice);
        }

        /// <summary>
        /// Assigns without the negative check and ignores unknown ids; the indexer setter and
        /// ReadResources both go through it.
        /// </summary>
        internal void Read(ResourceId resource, int value) {
            switch (resource) {
            case ResourceId.Gems:
                Gems = value;
                break;
            case ResourceId.Gold:
                Gold = value;
                break;
            case ResourceId.Steam:
                Steam = value;
                break;
            case ResourceId.Spice:
                Spice = value;
                break;
            }
        }

        /// <summary>
        /// Lowers each field to its matching limit and leaves smaller values as they are.
        /// </summary>
        public Resources Cap(Resources max) {
            var r = this;
            if (r.Gold > max.Gold) r.Gold = max.Gold;
            if (r.Steam > max.Steam) r.Steam = max.Steam;
            if (r.Gems > max.Gems) r.Gems = max.Gems;
            if (r.Spice > max.Spice) r.Spice = max.Spice;
            return r;
        }
    }

    public static class ResourcesIo {
        /// <summary>
        /// Writes the four values in All order with no header or length, so ReadResources must read
        /// the same order.
        /// </summary>
        public static void WriteResources(this ByteWriter writer, Resources resources) {
            foreach (var r in Resources.All)
                writer.Write7BitEncodedInt(resources[r]);
        }

        public static Resources ReadResources(this ByteReader reader) {
            Resources r = new Resources();
            foreach (var res in Resources.All)
                r.Read(res, reader.Read7BitEncodedInt());
            return r;
        }

        /// <summary>
        /// Expects a dictionary keyed by enum names such as "Gold"; a negative value throws through
        /// the indexer.
        /// </summary>
        public static Resources ParseResources(this object input) {
            var s = (IDictionary<string, object>) input;
            Resources r = new Resources();
            foreach (var res in Resources.All)
                r[res] = Convert.ToInt32(s[res.ToString()]);
            return r;
        }

        public static object RenderResources(this Resources resources) {
            var r = new Dictionary<string, object>();
            foreach (var res in Resources.All)
                r[res.ToString()] = resources[res];
            return r;
        }

        /// <summary>
        /// For each changed resource, writes a tag byte, then the new value, then the absolute
        /// delta, and ends with a 0 byte. The tag sets bit 7 for any change and adds bit 6 for a
        /// decrease, XORed with the resource id. For example, Steam (2) falling by 5 writes 194,
        /// the new value, then 5. Because bit 7 is always set, no tag can equal the terminator.
        /// </summary>
        public static void WriteResourceChange(this ByteWriter writer, Resources oldResources, Resources newResources) {
            Resources delta = newResources - oldResources;
            foreach (var r in Resources.All) {
                int value = delta[r];
                if (value != 0) {
                    writer.WriteUInt8((byte) (((value > 0) ? 128 : 192) ^ (int) r));
                    writer.Write7BitEncodedInt(newResources[r]);
                    writer.Write7BitEncodedInt(Math.Abs(value));
                }
            }
            writer.WriteUInt8(0);
        }

        public static IEnumerable<ResourceChangeItem> ReadResourceChange(this ByteReader reader) {
            for (;;) {
                var code = reader.ReadUInt8();
                if (code == 0)
                    break;
                // Top bits 10 mean an increase and anything else a decrease; the low four bits
                // give the resource.
                var mul = (code & 0xc0) == 0x80 ? 1 : -1;
                yield return new ResourceChangeItem {
                    Resource = (ResourceId)(code & 0xf),
                    NewValue = reader.Read7BitEncodedInt(),
                    Delta = reader.Read7BitEncodedInt() * mul,
                };
            }
        }

        /// <summary>
        /// Splits on commas and reads each part as a name and a value separated by '=' or else by a
        /// space. For example, "Gold=100, gems 5" gives 100 Gold and 5 Gems. Repeated names add up,
        /// and a part with no separator throws.
        /// </summary>
        public static Resources ParseResources(this string input) {
            var resources = new Resources();
            var parts = input.Split(',');
            foreach (var s in parts) {
                var p = s.Trim();
                var e = p.IndexOf('=');
                if (e == -1)
                    e = p.IndexOf(' ');
                if (e == -1)
                    throw new Exception(string.Format("Bad resources '{0}': {1}", input, p));
                var name = p.Substring(0, e).Trim();
                var value = int.Parse(p.Substring(e + 1));
                var r = Resources.ParseName(name);
                resources[r] += value;
            }
            return resources;
        }
    }
}
