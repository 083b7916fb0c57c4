/*
 * Adapts the typed read and write delegates from an IIoProvider to the untyped
 * IConfigSerialization used by ConfigItem, resolving both once at construction.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class ConfigSerialization<TConfig> : IConfigSerialization
        where TConfig : ConfigItem
    {
        private readonly Action<ByteReader, TConfig> _read;
        private readonly Action<ByteWriter, TConfig> _write;

        public ConfigSerialization(IIoProvider ioProvider)
        {
            _read = ioProvider.GetReadUpdate<TConfig>();
            _write = ioProvider.GetWrite<TConfig>();
        }

        /// <summary>
        /// The cast throws InvalidCastException if configItem is not a TConfig; the delegate
        /// receives the existing item rather than producing a new one.
        /// </summary>
        public void Read(ByteReader reader, ConfigItem configItem)
        {
            _read(reader, (TConfig)configItem);
        }

        public void Write(ByteWriter writer, ConfigItem configItem)
        {
            _write(writer, (TConfig)configItem);
        }
    }
}
