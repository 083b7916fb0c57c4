/*
 * Static serializers that write city state fields to a ByteWriter in a fixed order, which any
 * reader must follow field for field. Nested values go through delegates, because WriteArray,
 * WriteList and WriteDictionary call back into the element writers here. That is why WriteDateTime
 * and WriteInt32 exist as method-group adapters.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.User;
namespace BelriNex.Common.Net.RPC
{
  public sealed class CityIo
  {
    public static void WriteDateTime(ByteWriter data, DateTime value)
    {
      ByteWriterUtils.WriteDateTime(data, value);
    }

    /// <summary>
    /// Writes the command as a 7-bit encoded int, then the Ticks array with one DateTime per
    /// element.
    /// </summary>
    public static void WriteCommandHeader(ByteWriter data, CommandHeader value)
    {
      data.Write7BitEncodedInt(value.Command);
      data.WriteArray<DateTime>(value.Ticks, CityIo.WriteDateTime);
    }

    public static void WriteProducerState(ByteWriter data, ProducerState value)
    {
      ByteWriterUtils.WriteDateTime(data, value.ProductionStart);
      data.WriteBool(value.Paused);
      data.Write7BitEncodedInt(value.Queue);
    }

    public static void WriteObstacleInfo(ByteWriter data, ObstacleInfo value)
    {
      data.Write7BitEncodedInt(value.Description);
      data.Write7BitEncodedInt(value.Index);
      data.Write7BitEncodedInt(value.Reward);
    }

    public static void WriteObstaclesInfo(ByteWriter data, ObstaclesInfo value)
    {
      data.WriteList<ObstacleInfo>(value.List, CityIo.WriteObstacleInfo);
      data.WriteArray<DateTime>(value.NextObstacle, CityIo.WriteDateTime);
      data.Write7BitEncodedInt(value.RandomSeed);
      data.Write7BitEncodedInt(value.RandomStep);
    }

    public static void WriteFVector(ByteWriter data, FVector value)
    {
      FVectorIo.WriteFVector(data, value);
    }

    public static void WriteInt32(ByteWriter data, int value)
    {
      data.Write7BitEncodedInt(value);
    }

    /// <summary>
    /// Writes the Position list of FVector values, then the Modes dictionary with both keys and
    /// values as 7-bit encoded ints.
    /// </summary>
    public static void WriteLayout(ByteWriter data, Layout value)
    {
      data.WriteList<FVector>(value.Position, CityIo.WriteFVector);
      data.WriteDictionary<int, int>(value.Modes, CityIo.WriteInt32, CityIo.WriteInt32);
    }
  }

}
