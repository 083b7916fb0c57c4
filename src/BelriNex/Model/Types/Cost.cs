/*
 * An amount of a single resource, with arithmetic and binary serialization. Because the operators
 * change the struct copy they receive, the caller's value is never altered. WriteCost stores the
 * resource as one byte and then the value as a 7-bit encoded int, and ReadCost reads them in that
 * order.
 */
using System.ComponentModel;
using Common.Nexus;

namespace BelriNex.Model.Types {
    public struct Cost {
        public int Value;
        public ResourceId Resource;

        public Cost(ResourceId res, int value) {
            Resource = res;
            Value = value;
        }

        public override string ToString() {
            return string.Format("{{{0} {1}}}", Value, Resource);
        }

        public static Cost operator /(Cost cost, int div) {
            // Integer division truncates toward zero.
            cost.Value /= div;
            return cost;
        }

        public static Cost operator *(Cost cost, int mul) {
            cost.Value *= mul;
            return cost;
        }
        
        /// <summary>
        /// A zero side returns the other side unchanged, so a zero cost combines with any resource:
        /// {0 Gold} + {5 Gems} gives {5 Gems}. Non-zero costs of different resources throw.
        /// </summary>
        public static Cost operator +(Cost lhs, Cost rhs) {
            if (lhs.Value == 0)
                return rhs;
            if (rhs.Value == 0)
                return lhs;
            if (lhs.Resource != rhs.Resource)
                throw new InvalidEnumArgumentException(string.Format("Adding different cost resources: {0} and {1}",
                    lhs.Resource, rhs.Resource));
            return new Cost(lhs.Resource, lhs.Value + rhs.Value);
        }
    }

    public static class CostIo {
        public static void WriteCost(this ByteWriter writer, Cost value) {
            writer.WriteUInt8((byte)value.Resource);
            writer.Write7BitEncodedInt(value.Value);
        }

        public static Cost ReadCost(this ByteReader reader) {
            return new Cost {
                Resource = (ResourceId)reader.ReadUInt8(),
                Value = reader.Read7BitEncodedInt()
            };
        }
    }
}
