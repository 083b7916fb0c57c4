/*
 * Keeps named byte blobs, plus numbered lists of blobs keyed by a long id, in a DBreeze database.
 * The constructor turns the folder into a full path and takes that path's engine from a static
 * dictionary, creating it only once, so every instance for one folder shares an engine. The prefix
 * keeps the tables of different instances apart. Every call opens its own transaction, and writes
 * commit before returning. Store and ListAdd save a copy of just the requested slice of the
 * caller's buffer, and ListLoad reads a list's whole table in key order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Nexus;
using DBreeze;

namespace LocalStorage
{
    /// <summary>
    /// IStorage in a DBreeze database in the given folder: entries in one table, each list in its own
    /// table, all names under the prefix. One engine serves each folder for the whole process.
    /// </summary>
    public class DBreezeStorage : IStorage
    {
        /// <summary>
        /// Keyed by full path, so relative and absolute spellings of one folder share an engine;
        /// reads and writes of it happen only under a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, DBreezeEngine> Engines = new Dictionary<string, DBreezeEngine>();

        private readonly ILogger _log;
        private readonly DBreezeEngine _engine;
        private readonly string _prefix;

        public DBreezeStorage(LogMaker.Factory logFactory, string folder, string prefix)
        {
            _log = logFactory("DBreezeStorage");
            // A null prefix is treated as no prefix at all.
            _prefix = prefix ?? string.Empty;
            var path = Path.GetFullPath(folder);
            lock (Engines)
            {
                // Only the first instance for a path creates the folder and the engine; later
                // instances reuse the stored engine.
                if (!Engines.TryGetValue(path, out _engine))
                {
                    Directory.CreateDirectory(path);
                    _engine = new DBreezeEngine(path);
                    Engines[path] = _engine;
                }
            }
        }

        private string EntriesTable { get { return _prefix + "entries"; } }

        private string ListTable(int list)
        {
            // For example, prefix "p_" and list 3 give the table "p_list3", so each list number
            // gets a table of its own.
            return _prefix + "list" + list;
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            // The copy holds exactly count bytes, so only the requested slice is stored; BlockCopy
            // throws when offset plus count runs past the end of data.
            var copy = new byte[count];
            Buffer.BlockCopy(data, offset, copy, 0, count);
            return copy;
        }

        public void Store(string entry, byte[] data, int offset, int count)
        {
            using (var t = _engine.GetTransaction())
            {
                t.Insert(EntriesTable, entry, Slice(data, offset, count));
                t.Commit();
            }
        }

        public byte[] Load(string entry)
        {
            using (var t = _engine.GetTransaction())
            {
                var row = t.Select<string, byte[]>(EntriesTable, entry);
                // A missing entry gives null rather than an empty array.
                return row.Exists ? row.Value : null;
            }
        }

        public void ListAdd(int list, long id, byte[] data, int offset, int count)
        {
            using (var t = _engine.GetTransaction())
            {
                // The id is the row key, so ListLoad returns the items ordered by id, and
                // ListDelete finds an item by the same id.
                t.Insert(ListTable(list), id, Slice(data, offset, count));
                t.Commit();
            }
        }

        public void ListDelete(int list, long id)
        {
            using (var t = _engine.GetTransaction())
            {
                t.RemoveKey(ListTable(list), id);
                t.Commit();
            }
        }

        public IEnumerable<ListItem> ListLoad(int list)
        {
            var items = new List<ListItem>();
            using (var t = _engine.GetTransaction())
            {
                // Rows are gathered into a list while the transaction is open, so the returned
                // list does not depend on the transaction after it is disposed.
                foreach (var row in t.SelectForward<long, byte[]>(ListTable(list)))
                    items.Add(new ListItem { Id = row.Key, Data = row.Value });
            }
            _log.Debug("ListLoad " + list + ": " + items.Count);
            return items;
        }
    }
}
