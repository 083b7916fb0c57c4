/*
 * Identifies a mail entry by id with an optional hash, and supplies a comparer that orders entries
 * by id alone.
 */
namespace BelriNex.Common.Net {
public struct MailEntry
{
    public long Id;
    /// <summary>
    /// Null when no hash is known; ToString then renders it as an empty slot.
    /// </summary>
    public System.Nullable<uint> Hash;

    public MailEntry(long id, System.Nullable<uint> hash)
    {
        Id = id;
        Hash = hash;
    }

    public static readonly System.Collections.Generic.IComparer<MailEntry> CompareById = new IdComparer();

    private class IdComparer : System.Collections.Generic.IComparer<MailEntry>
    {
        public IdComparer()
        {
        }

        /// <summary>
        /// Hash is ignored, so two entries with the same id compare as equal, for example when
        /// sorting.
        /// </summary>
        public int Compare(MailEntry x, MailEntry y)
        {
            return x.Id.CompareTo(y.Id);
        }
    }

    public override string ToString()
    {
        return string.Format("{{Id: {0}, Hash: {1}}}", Id, Hash);
    }
}
}
