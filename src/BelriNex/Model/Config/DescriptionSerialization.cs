/*
 * Binary read and write of descriptions: the id as one byte, then the name string. Descriptions
 * with levels add a level count and then each level, through a delegate the caller supplies. The
 * read overloads that take an instance fill it in place; the new() overloads create one first.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Config {
    public static class DescriptionSerialization {
		public static void WriteDescription(this ByteWriter writer, Description description) {
			// The id is written as a single byte and read back with ReadUInt8, so ids are expected
			// to fit in a byte.
			writer.WriteUInt8(description.Id);
			writer.WriteString(description.Name);
		}

		public static TDescription ReadDescription<TDescription>(this ByteReader reader) where TDescription : Description, new() {
			return reader.ReadDescription(new TDescription());
		}

		public static TDescription ReadDescription<TDescription>(this ByteReader reader, TDescription description) where TDescription : Description {
			description.Id = reader.ReadUInt8();
			description.Name = reader.ReadString();
			return description;
		}

		public static void WriteDescriptionWithLevels<TLevel>(this ByteWriter writer, DescriptionWithLevels<TLevel> description, Action<ByteWriter, TLevel> levelWriter) {
			WriteDescription(writer, description);
			// MaxLevel counts only the real levels, because slot 0 is a placeholder, and Levels
			// yields exactly that many. For example, three levels means a backing array of length
			// 4, MaxLevel 3 and three levelWriter calls, which matches the count the reader reads.
			writer.WriteUInt8(description.MaxLevel);
			foreach(var level in description.Levels)
				levelWriter(writer, level);
		}

		public static TDescription ReadDescriptionWithLevels<TDescription, TLevel>(this ByteReader reader, TDescription description, Action<ByteReader, TLevel> levelReader) where TDescription : DescriptionWithLevels<TLevel> {
			reader.ReadDescription(description);
			byte levelCount = reader.ReadUInt8();
			var levels = new TLevel[levelCount];
			for(int j = 0; j < levelCount; j++) {
				// CreateLevel supplies a fresh level object for each slot, and the delegate then
				// fills it from the stream.
				levels[j] = description.CreateLevel();
				levelReader(reader, levels[j]);
			}
			// Assigning Levels puts the placeholder back in front and calls LevelsChanged.
			description.Levels = levels;
			return description;
		}

	    public static TDescription ReadDescriptionWithLevels<TDescription, TLevel>(this ByteReader reader, Action<ByteReader, TLevel> levelReader) where TDescription : DescriptionWithLevels<TLevel>, new() {
	        return reader.ReadDescriptionWithLevels(new TDescription(), levelReader);
	    }
    }
}
