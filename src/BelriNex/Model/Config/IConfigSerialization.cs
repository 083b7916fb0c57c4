/*
 * Read and Write take a ByteReader or a ByteWriter respectively, along with the ConfigItem
 * involved.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public interface IConfigSerialization
    {
        void Read(ByteReader reader, ConfigItem configItem);
        void Write(ByteWriter writer, ConfigItem configItem);
    }
}
