/*
 * Holds one queue entry, a description id and a count. Extension methods write and read the entry
 * as two 7-bit encoded ints, description first.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User {
  public struct QueuedProduction {
    public int Description;
    public int Count;

    public QueuedProduction(int description, int count) {
      Description = description;
      Count = count;
    }

    /// <summary>
    /// Returns a changed copy and leaves this value as it was. The count never goes below zero: 3
    /// plus -5 gives 0.
    /// </summary>
    public QueuedProduction AddCount(int count) {
      QueuedProduction result = this;
      result.Count = Math.Max(0, result.Count + count);
      return result;
    }

    public override string ToString() {
      return String.Format("{{Description: {0}, Count: {1}}}", Description, Count);
    }
  }
  
  public static class QueuedProductionIo {
    public static void WriteQueuedProduction(this ByteWriter writer, QueuedProduction value) {
      // The field order here must match ReadQueuedProduction.
      writer.Write7BitEncodedInt(value.Description);
      writer.Write7BitEncodedInt(value.Count);
    }

    public static QueuedProduction ReadQueuedProduction(this ByteReader reader) {
      return new QueuedProduction {Description = reader.Read7BitEncodedInt(), Count = reader.Read7BitEncodedInt()};
    }
  }
}
