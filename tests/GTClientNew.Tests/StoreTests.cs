/*
 * Exercises DatabaseService directly on a fresh file. The tests cover the wipe on a version
 * change, migration from an older schema, the read and flag filters, member replacement, cookies
 * per domain, the two reset levels and listing search. Msg builds a default message from CD2 to
 * AB1, and Oids projects results for ordered comparison.
 */
using GTClientNew.Models;
using GTClientNew.Services;
using Microsoft.Data.Sqlite;

namespace GTClientNew.Tests
{
    public class StoreTests : TestBase
    {
        private static MessageModel Msg(long oid, string from = "CD2", string to = "AB1", bool read = false, bool flag = false) =>
            new() { oid = oid, msgfrom = from, msgto = to, msg = $"body {oid}", dt = "2026-12-01 10:00:00", isread = read, isflag = flag };

        private static List<long> Oids(IEnumerable<MessageModel> messages) => messages.Select(m => m.oid).ToList();

        [Fact]
        public void NewVersionWipesTheStoreButKeepsTheLogin()
        {
            // The first call records the version. Repeating the same version leaves the stored
            // message in place.
            Db.DeleteDatabaseIfVersionChanged("0.9.0");
            Db.SaveSettings(new AppSettingsModel { Code = "AB1", AuthKey = "key-ab1", LastOID = 7 });
            Db.SaveMessages(new[] { Msg(7) });

            Db.DeleteDatabaseIfVersionChanged("0.9.0");
            Assert.Single(Db.GetAllMessages());

            // A changed version deletes the database, so Initialize must run before the store is
            // used again. Code and key survive with LastOID reset to 0, and last_version.txt holds
            // the current version.
            Db.DeleteDatabaseIfVersionChanged(UpdateService.GetCurrentVersion());
            Db.Initialize();
            Assert.Empty(Db.GetAllMessages());
            var settings = Db.LoadSettings();
            Assert.Equal(("AB1", "key-ab1", 0L), (settings.Code, settings.AuthKey, settings.LastOID));
            Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(AppFolder, "last_version.txt")));
        }

        [Fact]
        public void InitializeMigratesAStoreOfAnOlderSchema()
        {
            // Pooled connections keep the file open, and clearing them lets it be deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(Path.Combine(AppFolder, "gtclient.db"));
            using (var conn = new SqliteConnection("Data Source=" + Path.Combine(AppFolder, "gtclient.db")))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                // The old tables lack the read and flag columns and the newer member fields.
                cmd.CommandText = "CREATE TABLE messages (Oid INTEGER PRIMARY KEY, MsgFrom TEXT, MsgTo TEXT, Body TEXT, Dt TEXT);" +
                                  "CREATE TABLE members (Id INTEGER PRIMARY KEY AUTOINCREMENT, Code TEXT UNIQUE, Name TEXT, City TEXT, State TEXT, Phone TEXT, Email TEXT, Website TEXT, Aolid TEXT);" +
                                  "INSERT INTO messages VALUES (1, 'CD2', 'AB1', 'old', '2020-01-01');";
                cmd.ExecuteNonQuery();
            }

            // Initialize adds the missing columns, so setting the flag and saving the new member
            // fields work on the old file.
            Db.Initialize();
            Db.MarkMessageFlag(1, true);
            Db.SaveMembers(new[] { new MemberModel { code = "CD2", address1 = "400 Cedar Ave", zip = "74103", owner = "Carla" } });

            var old = Db.GetAllMessages().Single();
            // The old row reads as unread, with the flag that was just set.
            Assert.Equal((false, true), (old.isread, old.isflag));
            Assert.Equal(("400 Cedar Ave", "74103", "Carla"), Db.GetAllMembers().Select(m => (m.address1, m.zip, m.owner)).Single());
        }

        [Fact]
        public void MessageFiltersLetFlaggedWinOverUnread()
        {
            // The messages are inserted out of order and include oid 0.
            Db.SaveMessages(new[] { Msg(3, flag: true), Msg(1), Msg(2, read: true, flag: true), Msg(0) });

            // Oid 0 is not returned, and the rest come back in oid order.
            Assert.Equal(new long[] { 1, 2, 3 }, Oids(Db.GetAllMessages()));
            Assert.Equal(new long[] { 1, 3 }, Oids(Db.GetAllMessages(onlyUnread: true)));
            // With both filters the flag decides: the read message 2 is included and the unflagged
            // message 1 is not.
            Assert.Equal(new long[] { 2, 3 }, Oids(Db.GetAllMessages(onlyUnread: true, onlyFlagged: true)));

            Db.MarkMessageRead(1);
            Db.MarkMessageFlag(3, false);
            Assert.Equal(new long[] { 3 }, Oids(Db.GetAllMessages(onlyUnread: true)));
            Assert.Equal(new long[] { 2 }, Oids(Db.GetAllMessages(onlyFlagged: true)));
        }

        [Fact]
        public void SaveMembersReplacesTheTableAndTheLaterDuplicateWins()
        {
            Db.SaveMembers(new[] { new MemberModel { code = "AB1" }, new MemberModel { code = "EF3" } });
            // Each save replaces the whole table; of two rows with one code, the later row is
            // kept.
            Db.SaveMembers(new[] { new MemberModel { code = "CD2", name = "first" }, new MemberModel { code = "CD2", name = "second" } });

            Assert.Equal(("CD2", "second"), Db.GetAllMembers().Select(m => (m.code, m.name)).Single());
        }

        [Fact]
        public void CookiesAreReplacedPerDomainAndCleared()
        {
            Db.SaveWpCookies("a.example", new() { ("s", "1", "/"), ("t", "2", "/wp") });
            Db.SaveWpCookies("b.example", new() { ("s", "3", "/") });
            // Saving again replaces the cookies of that domain only.
            Db.SaveWpCookies("a.example", new() { ("u", "4", "/") });

            Assert.Equal(new[] { ("u", "4", "/") }, Db.LoadWpCookies("a.example"));
            Assert.Equal(new[] { ("s", "3", "/") }, Db.LoadWpCookies("b.example"));

            Db.ClearWpCookies();
            Assert.Empty(Db.LoadWpCookies("b.example"));
        }

        [Fact]
        public void ResetUserDataKeepsTheLoginWhereFlushAllTablesDropsIt()
        {
            Db.SaveSettings(new AppSettingsModel { Code = "AB1", AuthKey = "key-ab1", LastOID = 9 });
            Db.SaveMessages(new[] { Msg(9) });
            Db.SaveMembers(new[] { new MemberModel { code = "CD2" } });
            Db.SaveWpCookies("a.example", new() { ("s", "1", "/") });
            Db.SaveListings(new[] { new ListingModel { PostId = 5 } });
            Db.SaveMemberComments("CD2", "pays late");

            // The reset keeps code and key but zeroes LastOID and empties messages, members and
            // cookies.
            Db.ResetUserData();
            var settings = Db.LoadSettings();
            Assert.Equal(("AB1", "key-ab1", 0L), (settings.Code, settings.AuthKey, settings.LastOID));
            Assert.Empty(Db.GetAllMessages());
            Assert.Empty(Db.GetAllMembers());
            Assert.Empty(Db.LoadWpCookies("a.example"));

            Db.SaveMessages(new[] { Msg(9) });
            // The flush blanks the login and empties messages but leaves listings and member
            // comments.
            Db.FlushAllTables();
            Assert.Equal(("", ""), (Db.LoadSettings().Code, Db.LoadSettings().AuthKey));
            Assert.Empty(Db.GetAllMessages());
            Assert.Single(Db.GetAllListings());
            Assert.Equal("pays late", Db.LoadMemberComments("CD2"));
        }

        [Fact]
        public void ListingsSortByModifiedAndSearchAcrossPartTitleAndContent()
        {
            Db.SaveListings(new[]
            {
                new ListingModel { PostId = 1, Year = "2012", Make = "Honda", Part = "Mirror", Title = "Civic", DateModified = "2026-10-02" },
                new ListingModel { PostId = 2, Year = "2008", Make = "Ford", Part = "Tailgate", Title = "F-150 mirror set", DateModified = "2026-11-01" },
                new ListingModel { PostId = 3, Year = "2015", Make = "Ford", Part = "Alternator", Content = "fits mirror bracket", DateModified = "2026-09-01" },
                new ListingModel { PostId = 4, Year = "1999", Make = "Ford", Part = "Hood", DateModified = "2026-12-01" }
            });

            // Listings come back newest modified first.
            Assert.Equal(new[] { 4, 2, 1, 3 }, Db.GetAllListings().Select(l => l.PostId));
            // The part text is trimmed and matched case-insensitively against Part, Title and
            // Content. It finds 1 by part, 2 by title and 3 by content, while 4 drops out.
            Assert.Equal(new[] { 3, 1, 2 }, Db.SearchListings(part: " mirror ").Select(l => l.PostId));
            // The year filter drops 4, and the make filter drops the Honda listing 1; "ford"
            // matches regardless of case.
            Assert.Equal(new[] { 3, 2 }, Db.SearchListings(year: "20", make: "ford", part: "mirror").Select(l => l.PostId));
            // With no criteria, every listing is returned.
            Assert.Equal(4, Db.SearchListings().Count);
        }
    }
}
