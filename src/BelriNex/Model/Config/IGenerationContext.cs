/*
 * Contravariant in TKey, so a context for a base key type can serve where a derived key type is
 * expected.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public interface IGenerationContext<in TKey>
    {
        int Count(TKey key);
        bool Generate(TKey key, IRandom random);
    }
}
