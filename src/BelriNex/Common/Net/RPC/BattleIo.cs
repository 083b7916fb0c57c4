/*
 * Serializes a BattleResult into a byte stream in a fixed order: command header, battle summary,
 * damage record, then the defence units used. Small helper writers wrap each element type so they
 * can be passed to WriteArray as the per-item callback.
 */
using System;
using System.Linq;

namespace BelriNex.Common.Net.RPC
{
  public sealed class BattleIo
  {
    public BattleIo() {}
    public static void WriteDateTime(global::Common.Nexus.ByteWriter data, DateTime value)
    {
      global::Common.Nexus.ByteWriterUtils.WriteDateTime(data, value);
    }
    public static void WriteCommandHeader(global::Common.Nexus.ByteWriter data, CommandHeader value)
    {
      data.Write7BitEncodedInt(value.Command);
      // The ticks are written with WriteArray, which gets WriteDateTime as the writer for each
      // element.
      data.WriteArray<System.DateTime>(value.Ticks, WriteDateTime);
    }
    public static void WriteMineDamage(global::Common.Nexus.ByteWriter data, BelriNex.Model.Types.MineDamage value)
    {
      data.Write7BitEncodedInt(value.Index);
      data.Write7BitEncodedInt(value.ResourceLost);
    }
    public static void WriteFVector(global::Common.Nexus.ByteWriter data, global::Common.Geometry.FVector value)
    {
      global::Common.Geometry.FVectorIo.WriteFVector(data, value);
    }
    public static void WriteBattleDamage(global::Common.Nexus.ByteWriter data, BelriNex.Model.Types.BattleDamage value)
    {
      // The three damage fields go through WriteInt32SWithLen rather than Write7BitEncodedInt, so
      // the decoding side must use the reader that matches this method.
      data.WriteInt32SWithLen(value.BuildingId);
      data.WriteInt32SWithLen(value.BuildingDamage);
      data.WriteInt32SWithLen(value.ResourceBuildingsHp);
      data.WriteArray<BelriNex.Model.Types.MineDamage>(value.Mines, WriteMineDamage);
      data.WriteArray<global::Common.Geometry.FVector>(value.Graves, WriteFVector);
    }
    public static void WriteWeapon(global::Common.Nexus.ByteWriter data, BelriNex.Model.Types.Weapon value)
    {
      BelriNex.Model.Types.WeaponIo.WriteWeapon(data, value);
    }
    public static void WriteBattleResult(global::Common.Nexus.ByteWriter data, BattleResult value)
    {
      // These four writes, in this order, make up the wire layout of a result. The decoding side
      // reads fields in the same sequence, so reordering or inserting a write breaks decoding.
      WriteCommandHeader(data, value.Header);
      BelriNex.Model.Battle.BattleSummaryIo.WriteBattleSummary(data, value.Summary);
      WriteBattleDamage(data, value.Damage);
      data.WriteArray<BelriNex.Model.Types.Weapon>(value.UsedDefenceUnits, WriteWeapon);
    }
  }
}
