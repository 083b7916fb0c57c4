/*
 * Versioned reading and writing of campaign progress: a CampaignStatus holds a dictionary from
 * level number to CampaignLevelStatus. Each level record carries stolen resources and a star count
 * behind its own version prefix. The Int32 helpers provide the 7-bit reader and writer that the
 * other files reuse for their integer collections.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net.RPC
{
    public sealed partial class SerializationIo: IVersionedIoProvider
    {
        public static Int32 ReadInt32Versioned(ByteReader data)
        {
            return data.Read7BitEncodedInt();
        }

        public static CampaignLevelStatus ReadCampaignLevelStatusVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            // A 0 version yields default(CampaignLevelStatus); the writer below always emits 1.
            if (elementFlags == default(Int32)) return default(CampaignLevelStatus);

            return new CampaignLevelStatus()
                {
                    Stolen = ResourcesIo.ReadResources(data),
                    Stars = data.Read7BitEncodedInt()
                };
        }

        public static CampaignStatus ReadCampaignStatusVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return null;
            var result = new CampaignStatus();
            // The create form builds a new Levels dictionary, while the update overload below
            // fills the instance's existing one.
            result.Levels = data.ReadDictionary<Int32, CampaignLevelStatus>(ReadInt32Versioned, ReadCampaignLevelStatusVersioned);
            return result;
        }

        public static void ReadCampaignStatusVersioned(ByteReader data, CampaignStatus result) 
        {
           var elementFlags = data.Read7BitEncodedInt();
           if (elementFlags == 0) return;
           data.ReadDictionary<Int32, CampaignLevelStatus>(result.Levels, ReadInt32Versioned, ReadCampaignLevelStatusVersioned);
        }

        public static void WriteInt32Versioned(ByteWriter data, Int32 value)
        {
            data.Write7BitEncodedInt(value);
        }

        public static void WriteCampaignLevelStatusVersioned(ByteWriter data, CampaignLevelStatus value) 
        {
            data.Write7BitEncodedInt(1);
            ResourcesIo.WriteResources(data, value.Stolen);
            data.Write7BitEncodedInt(value.Stars);
        }

        public static void WriteCampaignStatusVersioned(ByteWriter data, CampaignStatus value)
        {
            // Null becomes version 0, which the create reader turns back into null and the update
            // reader ignores.
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            data.Write7BitEncodedInt(1);
            data.WriteDictionary<Int32, CampaignLevelStatus>(value.Levels, WriteInt32Versioned, WriteCampaignLevelStatusVersioned);
        }
    }
}
