/*
 * Checks that DBreezeStorage keeps keyed entries and id-keyed lists in a folder. A new instance on
 * the same folder and prefix reads them back, while a different key prefix sees nothing.
 */
using System.IO;
using System.Linq;
using Common.Nexus;
using LocalStorage;
using Xunit;

namespace Game.Tests.Unity
{
    public class StorageTests
    {
        [Fact]
        public void DBreezeStorageKeepsEntriesAndListsForTheNextStart()
        {
            // A random folder under the temp path keeps each run apart from earlier ones.
            var folder = Path.Combine(Path.GetTempPath(), "storage-" + Path.GetRandomFileName());
            var storage = new DBreezeStorage(LogMaker.Console, folder, "u1_");
            // Offset 1 and count 3 store only 1, 2, 3 from the array, so the load returns them
            // without the leading 9.
            storage.Store("token", new byte[] { 9, 1, 2, 3 }, 1, 3);
            StorageUtils.ListAdd(storage, 5, 10, new byte[] { 1 });
            StorageUtils.ListAdd(storage, 5, 11, new byte[] { 2 });
            // Adding id 10 again replaces its data, and deleting id 11 leaves a single item
            // holding 3.
            StorageUtils.ListAdd(storage, 5, 10, new byte[] { 3 });
            storage.ListDelete(5, 11);

            var again = new DBreezeStorage(LogMaker.Console, folder, "u1_");
            Assert.Equal(new byte[] { 1, 2, 3 }, again.Load("token"));
            Assert.Null(again.Load("missing"));
            var items = again.ListLoad(5).ToList();
            Assert.Single(items);
            Assert.Equal(10, items[0].Id);
            Assert.Equal(new byte[] { 3 }, items[0].Data);
            // another prefix sees none of it
            Assert.Null(new DBreezeStorage(LogMaker.Console, folder, "u2_").Load("token"));
        }
    }
}
