/*
 * Stores the client's local state in one per-user SQLite file: a single settings row, messages,
 * members, per-domain cookies, member comments and listings. Every public method opens its own
 * connection from the shared connection string, does its work and disposes it, so no connection or
 * transaction outlives a call. Call DeleteDatabaseIfVersionChanged or Initialize before any read
 * or write: they create the tables, seed the settings row that SaveSettings needs and add columns
 * missing from older files. Bulk saves for messages, members and listings run inside one
 * transaction each. SaveMembers and SaveListings replace their whole table, while SaveMessages
 * adds or overwrites rows by Oid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.Web.WebView2.WinForms;
using GTClientNew.Models;
using System.Linq;
using System.Security.Policy;
using System.Text.Json;



namespace GTClientNew.Data
{
    /// <summary>
    /// Holds no open connection between calls; the only shared state is the fixed file path, so
    /// separate instances all work on the same file.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Built from the static DbPath, which is set before any instance field initializer runs,
        /// so every instance points at the same file.
        /// </summary>
        private readonly string _connectionString = $"Data Source={DbPath}";



        /// <summary>
        /// Per-user roaming application-data folder; the database and the version marker file both
        /// live here.
        /// </summary>
        private static readonly string DbFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GTClientNew"
        );

        private static readonly string DbPath = Path.Combine(DbFolder, "gtclient.db");


        /// <summary>
        /// Plain-text marker holding the version string from the last run that reset the database;
        /// only DeleteDatabaseIfVersionChanged reads or writes it.
        /// </summary>
        private static readonly string VersionFilePath = Path.Combine(DbFolder, "last_version.txt");

        /// <summary>
        /// Rebuilds the database when the running version differs from the recorded one, keeping
        /// only the login Code and AuthKey across the rebuild.
        /// </summary>
        public void DeleteDatabaseIfVersionChanged(string currentVersion)
        {
            // The folder has to exist before the marker file is written below, because
            // File.WriteAllText does not create directories.
            Directory.CreateDirectory(DbFolder);

            // Trim drops a trailing newline left by editors. A missing marker gives null, which
            // never equals a non-null currentVersion, so a first run always takes the reset
            // branch.
            string? previousVersion = File.Exists(VersionFilePath)
                ? File.ReadAllText(VersionFilePath).Trim()
                : null;

            // The comparison ignores case, so "1.2.0-Beta" and "1.2.0-beta" count as the same
            // version and leave the file alone.
            if (!string.Equals(previousVersion, currentVersion, StringComparison.OrdinalIgnoreCase))
            {
                AppSettingsModel? oldSettings = null;
                if (File.Exists(DbPath))
                {
                    // Reading settings is best effort: if the old file has no settings table or
                    // cannot be read, the exception is swallowed and nothing is restored.
                    try { oldSettings = LoadSettings(); } catch { }
                    // Pooled connections can keep the file open after disposal, and clearing the
                    // pools releases those handles before the delete.
                    SqliteConnection.ClearAllPools();
                    File.Delete(DbPath);
                    Console.WriteLine($"Deleted old database (was version {previousVersion ?? "unknown"}, now {currentVersion}).");
                }
                File.WriteAllText(VersionFilePath, currentVersion);
                // Creates a fresh file with the seeded settings row, which the SaveSettings call
                // below needs because SaveSettings only runs an UPDATE.
                Initialize();
                // Only Code and AuthKey carry over. LastOID restarts at 0 to match the new, empty
                // messages table.
                if (oldSettings != null && !string.IsNullOrWhiteSpace(oldSettings.Code))
                {
                    SaveSettings(new AppSettingsModel { Code = oldSettings.Code, AuthKey = oldSettings.AuthKey, LastOID = 0 });
                }
            }
        }




        /// <summary>
        /// Safe to call on every start. CreateTables only adds what is absent, then RunMigrations
        /// adds columns that older files lack. That order is needed because the migrations alter
        /// tables that must already exist.
        /// </summary>
        public void Initialize()
        {
            Directory.CreateDirectory(DbFolder);

            Console.WriteLine("DB PATH: " + DbPath);

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            CreateTables(conn);
            RunMigrations(conn);

        }


        /// <summary>
        /// Brings an existing file up to the current column set. On a file just made by
        /// CreateTables, every column here already exists.
        /// </summary>
        private void RunMigrations(SqliteConnection conn)
        {
            // ALTER TABLE ADD COLUMN fails when the column already exists; the empty catch turns
            // that case into a no-op, so running this on every start is harmless.
            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "ALTER TABLE members ADD COLUMN Address1 TEXT;";
                cmd.ExecuteNonQuery();
            }
            catch { }

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "ALTER TABLE members ADD COLUMN Owner TEXT;";
                cmd.ExecuteNonQuery();
            }
            catch { }

            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "ALTER TABLE members ADD COLUMN Zip TEXT;";
                cmd.ExecuteNonQuery();
            }
            catch { }


            {
                // Only prints the attached databases and their file paths to the console; nothing
                // is changed.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "PRAGMA database_list;";

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Console.WriteLine($"DB: {reader["name"]} -> {reader["file"]}");
                }
            }


            {
                using var cmd = conn.CreateCommand();
                // Each row returned by table_info describes one column of messages, so scanning
                // the rows shows which optional columns are already present.
                cmd.CommandText = "PRAGMA table_info(messages);";

                using var reader = cmd.ExecuteReader();

                bool hasIsRead = false;
                bool hasIsFlag = false;

                Console.WriteLine("messages table columns:");

                while (reader.Read())
                {
                    string? name = reader["name"]?.ToString();
                    Console.WriteLine($"{name}: {reader["type"]}");

                    // SQLite column names are case-insensitive, so the check ignores case too.
                    if (string.Equals(name, "IsRead", StringComparison.OrdinalIgnoreCase))
                        hasIsRead = true;

                    if (string.Equals(name, "IsFlag", StringComparison.OrdinalIgnoreCase))
                        hasIsFlag = true;
                }

                // The reader is closed before the ALTER commands below, so no statement is still
                // running on this connection when the schema changes.
                reader.Close();

                if (!hasIsRead)
                {
                    Console.WriteLine("Adding IsRead column...");

                    using var alterCmd = conn.CreateCommand();
                    // SQLite only allows adding a NOT NULL column together with a default value;
                    // existing rows get 0, meaning unread.
                    alterCmd.CommandText = @"
                ALTER TABLE messages 
                ADD COLUMN IsRead INTEGER NOT NULL DEFAULT 0;
            ";
                    alterCmd.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("IsRead already exists.");
                }

                if (!hasIsFlag)
                {
                    Console.WriteLine("Adding IsFlag column...");

                    using var alterCmd = conn.CreateCommand();
                    // Same rule as for IsRead: existing rows start with 0, meaning not flagged.
                    alterCmd.CommandText = @"
                ALTER TABLE messages 
                ADD COLUMN IsFlag INTEGER NOT NULL DEFAULT 0;
            ";
                    alterCmd.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("IsFlag already exists.");
                }
            }



        }


        /// <summary>
        /// Creates every table that does not yet exist and seeds the single settings row. Existing
        /// tables and rows are left untouched.
        /// </summary>
        private void CreateTables(SqliteConnection conn)
        {
            var cmd = conn.CreateCommand();

            // The CHECK (Id = 1) limits settings to a single row, and INSERT OR IGNORE seeds it
            // only once. The UNIQUE on members.Code and the composite key on wp_cookies are what
            // the upserts elsewhere rely on.
            cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS settings (
                Id INTEGER PRIMARY KEY CHECK (Id = 1),
                Code TEXT,
                AuthKey TEXT,
                LastOID INTEGER
            );

            INSERT OR IGNORE INTO settings (Id, Code, AuthKey, LastOID)
            VALUES (1, '', '', 0);

            CREATE TABLE IF NOT EXISTS messages (
                Oid INTEGER PRIMARY KEY,
                MsgFrom TEXT,
                MsgTo TEXT,
                Body TEXT,
                Dt TEXT,
                IsRead INTEGER NOT NULL DEFAULT 0,
                IsFlag INTEGER NOT NULL DEFAULT 0
            );

            CREATE TABLE IF NOT EXISTS members (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Code TEXT UNIQUE,
                Name TEXT,
                Address1 TEXT,
                City TEXT,
                State TEXT,
                Zip TEXT,
                Phone TEXT,
                Email TEXT,
                Website TEXT,
                Aolid TEXT,
                Owner TEXT
            );

            CREATE TABLE IF NOT EXISTS wp_cookies (
                Domain TEXT NOT NULL,
                Name TEXT NOT NULL,
                Value TEXT NOT NULL,
                Path TEXT NOT NULL DEFAULT '/',
                PRIMARY KEY (Domain, Name)
            );

            CREATE TABLE IF NOT EXISTS member_comments (
                Code TEXT PRIMARY KEY,
                Comments TEXT NOT NULL DEFAULT ''
            );

            CREATE TABLE IF NOT EXISTS listings (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                PostId INTEGER UNIQUE,
                Title TEXT,
                Year TEXT,
                Make TEXT,
                Model TEXT,
                Trim TEXT,
                Part TEXT,
                Content TEXT,
                Status TEXT,
                DateCreated TEXT,
                DateModified TEXT
            );
            ";

            // One ExecuteNonQuery runs every statement in the batch, in order.
            cmd.ExecuteNonQuery();

        }

        /// <summary>
        /// Returns the settings row, or a default model when the row is missing.
        /// </summary>
        public AppSettingsModel LoadSettings()
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Code, AuthKey, LastOID FROM settings WHERE Id = 1";

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                // A NULL Code or AuthKey becomes an empty string and a NULL LastOID becomes 0, so
                // callers never see nulls from a stored row.
                return new AppSettingsModel
                {
                    Code = reader["Code"]?.ToString() ?? "",
                    AuthKey = reader["AuthKey"]?.ToString() ?? "",
                    LastOID = reader["LastOID"] != DBNull.Value
                        ? Convert.ToInt64(reader["LastOID"])
                        : 0
                };
            }

            return new AppSettingsModel();
        }




        /// <summary>
        /// Overwrites all three settings columns of row 1. This is an UPDATE only, so if that row
        /// were missing it would change nothing and raise no error.
        /// </summary>
        public void SaveSettings(AppSettingsModel settings)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            var cmd = conn.CreateCommand();
            cmd.CommandText = @"
        UPDATE settings
        SET Code = @Code,
            AuthKey = @AuthKey,
            LastOID = @LastOID
        WHERE Id = 1
    ";

            cmd.Parameters.AddWithValue("@Code", settings.Code);
            cmd.Parameters.AddWithValue("@AuthKey", settings.AuthKey);
            cmd.Parameters.AddWithValue("@LastOID", settings.LastOID);

            cmd.ExecuteNonQuery();
        }




        /// <summary>
        /// Writes a batch of messages keyed by Oid, adding new rows and overwriting existing ones.
        /// </summary>
        public void SaveMessages(IEnumerable<MessageModel> messages)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // All inserts commit together. If any insert throws, the transaction is disposed
            // without Commit and the whole batch is rolled back.
            using var transaction = conn.BeginTransaction();

            foreach (var msg in messages)
            {
                // Null entries and entries with Oid 0 are skipped instead of stored.
                if (msg == null || msg.oid == 0)
                    continue;

                var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;


                // INSERT OR REPLACE deletes any row with the same Oid and writes a new one, so
                // IsRead and IsFlag come from the incoming message. For example, a message marked
                // read locally and then saved again with isread false becomes unread.
                cmd.CommandText = @"
                    INSERT OR REPLACE INTO messages (Oid, MsgFrom, MsgTo, Body, Dt, IsRead, IsFlag)
                    VALUES (@Oid, @MsgFrom, @MsgTo, @Body, @Dt, COALESCE(@IsRead, 0), COALESCE(@IsFlag, 0));
                ";


                cmd.Parameters.AddWithValue("@Oid", msg.oid);
                cmd.Parameters.AddWithValue("@MsgFrom", (object?)msg.msgfrom ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MsgTo", (object?)msg.msgto ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Body", (object?)msg.msg ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Dt", (object?)msg.dt ?? DBNull.Value);
                // The bools are stored as 1 or 0, which is the form GetAllMessages and the Mark
                // methods use.
                cmd.Parameters.AddWithValue("@IsRead", msg.isread ? 1 : 0);
                cmd.Parameters.AddWithValue("@IsFlag", msg.isflag ? 1 : 0);

                cmd.ExecuteNonQuery();
            }

            transaction.Commit();
        }




        /// <summary>
        /// Returns messages in ascending Oid order, optionally narrowed to flagged or unread ones.
        /// </summary>
        public List<MessageModel> GetAllMessages(bool onlyUnread = false, bool onlyFlagged = false)
        {
            var list = new List<MessageModel>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            var cmd = conn.CreateCommand();

            // The flagged filter is checked first, so passing both flags returns every flagged
            // message whether read or not.
            if (onlyFlagged)
            {
                cmd.CommandText = @"
            SELECT Oid, MsgFrom, MsgTo, Body, Dt, IsRead, IsFlag
            FROM messages
            WHERE IsFlag = 1
            ORDER BY Oid;
          ";
            }
            else if (onlyUnread)
            {
                cmd.CommandText = @"
            SELECT Oid, MsgFrom, MsgTo, Body, Dt, IsRead, IsFlag
            FROM messages
            WHERE IsRead = 0
            ORDER BY Oid;
          ";
            }
            else
            {
                cmd.CommandText = @"
            SELECT Oid, MsgFrom, MsgTo, Body, Dt, IsRead, IsFlag
            FROM messages
            ORDER BY Oid;
          ";
            }

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // An IsRead or IsFlag value counts as true for any non-zero integer, and NULL
                // reads as false.
                list.Add(new MessageModel
                {
                    oid = reader.GetInt64(reader.GetOrdinal("Oid")),
                    msgfrom = reader.IsDBNull(reader.GetOrdinal("MsgFrom")) ? null : reader.GetString(reader.GetOrdinal("MsgFrom")),
                    msgto = reader.IsDBNull(reader.GetOrdinal("MsgTo")) ? null : reader.GetString(reader.GetOrdinal("MsgTo")),
                    msg = reader.IsDBNull(reader.GetOrdinal("Body")) ? null : reader.GetString(reader.GetOrdinal("Body")),
                    dt = reader.IsDBNull(reader.GetOrdinal("Dt")) ? null : reader.GetString(reader.GetOrdinal("Dt")),
                    isread = !reader.IsDBNull(reader.GetOrdinal("IsRead")) && reader.GetInt32(reader.GetOrdinal("IsRead")) != 0,
                    isflag = !reader.IsDBNull(reader.GetOrdinal("IsFlag")) && reader.GetInt32(reader.GetOrdinal("IsFlag")) != 0
                });
            }

            return list;
        }




        /// <summary>
        /// Sets IsRead to 1 for one message; an Oid with no row changes nothing and raises no
        /// error.
        /// </summary>
        public void MarkMessageRead(long oid)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            var cmd = conn.CreateCommand();

            cmd.CommandText = @"
                UPDATE messages
                SET IsRead = 1
                WHERE Oid = @Oid;
            ";

            cmd.Parameters.AddWithValue("@Oid", oid);

            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// Writes 1 or 0, so the same call both sets and clears the flag. An unknown Oid changes
        /// nothing.
        /// </summary>
        public void MarkMessageFlag(long oid, bool isFlag)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            var cmd = conn.CreateCommand();

            cmd.CommandText = @"
                UPDATE messages
                SET IsFlag = @IsFlag
                WHERE Oid = @Oid;
            ";

            cmd.Parameters.AddWithValue("@Oid", oid);
            cmd.Parameters.AddWithValue("@IsFlag", isFlag ? 1 : 0);

            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// Wipes messages, members and cookies and blanks Code, AuthKey and LastOID. The settings
        /// row is kept so later UPDATEs still find it, and member_comments and listings are left as
        /// they are.
        /// </summary>
        public void FlushAllTables()
        {
            using var conn = new Microsoft.Data.Sqlite.SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();

            cmd.CommandText = @"
        DELETE FROM messages;
        DELETE FROM members;
        DELETE FROM wp_cookies;
        UPDATE settings SET Code = '', AuthKey = '', LastOID = 0 WHERE Id = 1;
    ";

            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// Replaces the whole members table with the given list in one transaction.
        /// </summary>
        public void SaveMembers(IEnumerable<MemberModel> members)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var transaction = conn.BeginTransaction();

            // Delete all existing members first to ensure clean state
            var deleteCmd = conn.CreateCommand();
            deleteCmd.Transaction = transaction;
            deleteCmd.CommandText = "DELETE FROM members;";
            deleteCmd.ExecuteNonQuery();
            deleteCmd.Dispose();

            // A single command is prepared once and reused for every member, with only the
            // parameter values changing.
            var cmd = conn.CreateCommand();
            cmd.Transaction = transaction;

            // Because the table was just emptied, ON CONFLICT only fires when the input holds two
            // members with the same Code: the later one's fields win and the row keeps the Id from
            // the first insert. A null code is stored as "", so all members without a code merge
            // into one row.
            cmd.CommandText = @"
INSERT INTO members (Code, Name, Address1, City, State, Zip, Phone, Email, Website, Aolid, Owner)
VALUES ($code, $name, $address1, $city, $state, $zip, $phone, $email, $website, $aolid, $owner)
ON CONFLICT(Code) DO UPDATE SET
    Name = excluded.Name,
    Address1 = excluded.Address1,
    City = excluded.City,
    State = excluded.State,
    Zip = excluded.Zip,
    Phone = excluded.Phone,
    Email = excluded.Email,
    Website = excluded.Website,
    Aolid = excluded.Aolid,
    Owner = excluded.Owner;";

            // Each parameter is created once and its Value is reassigned on every pass through the
            // loop.
            var pCode     = cmd.Parameters.Add("$code",     SqliteType.Text);
            var pName     = cmd.Parameters.Add("$name",     SqliteType.Text);
            var pAddress1 = cmd.Parameters.Add("$address1", SqliteType.Text);
            var pCity     = cmd.Parameters.Add("$city",     SqliteType.Text);
            var pState    = cmd.Parameters.Add("$state",    SqliteType.Text);
            var pZip      = cmd.Parameters.Add("$zip",      SqliteType.Text);
            var pPhone    = cmd.Parameters.Add("$phone",    SqliteType.Text);
            var pEmail    = cmd.Parameters.Add("$email",    SqliteType.Text);
            var pWebsite  = cmd.Parameters.Add("$website",  SqliteType.Text);
            var pAolid    = cmd.Parameters.Add("$aolid",    SqliteType.Text);
            var pOwner    = cmd.Parameters.Add("$owner",    SqliteType.Text);

            foreach (var m in members)
            {
                // Nulls are stored as empty strings, so GetAllMembers returns "" rather than null
                // for these fields after a save.
                pCode.Value     = m.code     ?? string.Empty;
                pName.Value     = m.name     ?? string.Empty;
                pAddress1.Value = m.address1 ?? string.Empty;
                pCity.Value     = m.city     ?? string.Empty;
                pState.Value    = m.state    ?? string.Empty;
                pZip.Value      = m.zip      ?? string.Empty;
                pPhone.Value    = m.phone    ?? string.Empty;
                pEmail.Value    = m.email    ?? string.Empty;
                pWebsite.Value  = m.website  ?? string.Empty;
                pAolid.Value    = m.aolid    ?? string.Empty;
                pOwner.Value    = m.owner    ?? string.Empty;

                cmd.ExecuteNonQuery();
            }

            // If any insert throws before this point, disposing the transaction rolls back the
            // DELETE as well, and the previous members remain.
            transaction.Commit();
        }
        /// <summary>
        /// Rows come back in Id order. Because AUTOINCREMENT never reuses Ids, even after deletes,
        /// this matches the order of the most recent SaveMembers input.
        /// </summary>
        public List<MemberModel> GetAllMembers()
        {
            var list = new List<MemberModel>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Id, Code, Name, Address1, City, State, Zip, Phone, Email, Website, Aolid, Owner FROM members ORDER BY Id;";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new MemberModel
                {
                    id = reader.GetInt32(reader.GetOrdinal("Id")),
                    code = reader.IsDBNull(reader.GetOrdinal("Code")) ? null : reader.GetString(reader.GetOrdinal("Code")),
                    name = reader.IsDBNull(reader.GetOrdinal("Name")) ? null : reader.GetString(reader.GetOrdinal("Name")),
                    address1 = reader.IsDBNull(reader.GetOrdinal("Address1")) ? null : reader.GetString(reader.GetOrdinal("Address1")),
                    city = reader.IsDBNull(reader.GetOrdinal("City")) ? null : reader.GetString(reader.GetOrdinal("City")),
                    state = reader.IsDBNull(reader.GetOrdinal("State")) ? null : reader.GetString(reader.GetOrdinal("State")),
                    zip = reader.IsDBNull(reader.GetOrdinal("Zip")) ? null : reader.GetString(reader.GetOrdinal("Zip")),
                    phone = reader.IsDBNull(reader.GetOrdinal("Phone")) ? null : reader.GetString(reader.GetOrdinal("Phone")),
                    email = reader.IsDBNull(reader.GetOrdinal("Email")) ? null : reader.GetString(reader.GetOrdinal("Email")),
                    website = reader.IsDBNull(reader.GetOrdinal("Website")) ? null : reader.GetString(reader.GetOrdinal("Website")),
                    aolid = reader.IsDBNull(reader.GetOrdinal("Aolid")) ? null : reader.GetString(reader.GetOrdinal("Aolid")),
                    owner = reader.IsDBNull(reader.GetOrdinal("Owner")) ? null : reader.GetString(reader.GetOrdinal("Owner"))
                });
            }

            return list;
        }

        /// <summary>
        /// Replaces the cookie set stored for one domain. The cookies of other domains are not
        /// touched. Each statement commits on its own, because no transaction wraps them.
        /// </summary>
        public void SaveWpCookies(string domain, List<(string name, string value, string path)> cookies)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var delCmd = conn.CreateCommand();
            delCmd.CommandText = "DELETE FROM wp_cookies WHERE Domain = $domain;";
            delCmd.Parameters.AddWithValue("$domain", domain);
            delCmd.ExecuteNonQuery();

            // The key is (Domain, Name), so when the list holds the same name twice, INSERT OR
            // REPLACE keeps the value and path of the later entry.
            foreach (var (name, value, path) in cookies)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    INSERT OR REPLACE INTO wp_cookies (Domain, Name, Value, Path)
                    VALUES ($domain, $name, $value, $path);";
                cmd.Parameters.AddWithValue("$domain", domain);
                cmd.Parameters.AddWithValue("$name", name);
                cmd.Parameters.AddWithValue("$value", value);
                cmd.Parameters.AddWithValue("$path", path);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the stored cookies for one domain, or an empty list if there are none.
        /// </summary>
        public List<(string name, string value, string path)> LoadWpCookies(string domain)
        {
            var list = new List<(string, string, string)>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Name, Value, Path FROM wp_cookies WHERE Domain = $domain;";
            cmd.Parameters.AddWithValue("$domain", domain);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Ordinals 0 to 2 follow the SELECT column order. All three columns are NOT NULL,
                // so GetString never meets a NULL here.
                list.Add((
                    reader.GetString(0),
                    reader.GetString(1),
                    reader.GetString(2)
                ));
            }

            return list;
        }

        /// <summary>
        /// Removes the cookies of every domain at once.
        /// </summary>
        public void ClearWpCookies()
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM wp_cookies;";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Clears messages, members and cookies like FlushAllTables, but keeps Code and AuthKey and
        /// only resets LastOID to 0. member_comments and listings are left as they are.
        /// </summary>
        public void ResetUserData()
        {
            using var conn = new Microsoft.Data.Sqlite.SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
        DELETE FROM messages;
        DELETE FROM members;
        DELETE FROM wp_cookies;
        UPDATE settings SET LastOID = 0 WHERE Id = 1;
    ";

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// ExecuteScalar returns null when no row matches, which becomes an empty string, so an
        /// unknown code reads as having no comments.
        /// </summary>
        public string LoadMemberComments(string code)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Comments FROM member_comments WHERE Code = $code;";
            cmd.Parameters.AddWithValue("$code", code);
            return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Inserts the comment for a code, or replaces the text of an existing row for that code.
        /// </summary>
        public void SaveMemberComments(string code, string comments)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
                INSERT INTO member_comments (Code, Comments)
                VALUES ($code, $comments)
                ON CONFLICT(Code) DO UPDATE SET Comments = excluded.Comments;";
            cmd.Parameters.AddWithValue("$code", code);
            // Null becomes an empty string to satisfy the NOT NULL constraint on Comments.
            cmd.Parameters.AddWithValue("$comments", comments ?? string.Empty);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Replaces the whole listings table with the given list in one transaction.
        /// </summary>
        public void SaveListings(IEnumerable<ListingModel> listings)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var transaction = conn.BeginTransaction();

            using var deleteCmd = conn.CreateCommand();
            deleteCmd.Transaction = transaction;
            deleteCmd.CommandText = "DELETE FROM listings;";
            deleteCmd.ExecuteNonQuery();

            // This is a plain INSERT and PostId is UNIQUE, so two listings with the same PostId
            // make the command throw. The transaction is then disposed uncommitted, which also
            // undoes the DELETE and leaves the old listings in place.
            using var cmd = conn.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = @"
        INSERT INTO listings (PostId, Title, Year, Make, Model, Trim, Part, Content, Status, DateCreated, DateModified)
        VALUES ($postId, $title, $year, $make, $model, $trim, $part, $content, $status, $dateCreated, $dateModified);";

            var pPostId      = cmd.Parameters.Add("$postId",      SqliteType.Integer);
            var pTitle       = cmd.Parameters.Add("$title",       SqliteType.Text);
            var pYear        = cmd.Parameters.Add("$year",        SqliteType.Text);
            var pMake        = cmd.Parameters.Add("$make",        SqliteType.Text);
            var pModel       = cmd.Parameters.Add("$model",       SqliteType.Text);
            var pTrim        = cmd.Parameters.Add("$trim",        SqliteType.Text);
            var pPart        = cmd.Parameters.Add("$part",        SqliteType.Text);
            var pContent     = cmd.Parameters.Add("$content",     SqliteType.Text);
            var pStatus      = cmd.Parameters.Add("$status",      SqliteType.Text);
            var pDateCreated = cmd.Parameters.Add("$dateCreated", SqliteType.Text);
            var pDateModified= cmd.Parameters.Add("$dateModified",SqliteType.Text);

            foreach (var l in listings)
            {
                // PostId is bound as an integer without any null substitution, unlike the text
                // fields below.
                pPostId.Value      = l.PostId;
                pTitle.Value       = l.Title       ?? string.Empty;
                pYear.Value        = l.Year        ?? string.Empty;
                pMake.Value        = l.Make        ?? string.Empty;
                pModel.Value       = l.Model       ?? string.Empty;
                pTrim.Value        = l.Trim        ?? string.Empty;
                pPart.Value        = l.Part        ?? string.Empty;
                pContent.Value     = l.Content     ?? string.Empty;
                pStatus.Value      = l.Status      ?? string.Empty;
                pDateCreated.Value = l.DateCreated ?? string.Empty;
                pDateModified.Value= l.DateModified?? string.Empty;

                cmd.ExecuteNonQuery();
            }

            transaction.Commit();
        }

        /// <summary>
        /// Rows are ordered by DateModified as text, newest first only when the stored strings sort
        /// chronologically; for example "2021-11-01" sorts before "2021-03-05".
        /// </summary>
        public List<ListingModel> GetAllListings()
        {
            var list = new List<ListingModel>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
        SELECT Id, PostId, Title, Year, Make, Model, Trim, Part, Content, Status, DateCreated, DateModified
        FROM listings
        ORDER BY DateModified DESC;";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new ListingModel
                {
                    Id           = reader.GetInt32(reader.GetOrdinal("Id")),
                    PostId       = reader.GetInt32(reader.GetOrdinal("PostId")),
                    Title        = reader.IsDBNull(reader.GetOrdinal("Title"))        ? null : reader.GetString(reader.GetOrdinal("Title")),
                    Year         = reader.IsDBNull(reader.GetOrdinal("Year"))         ? null : reader.GetString(reader.GetOrdinal("Year")),
                    Make         = reader.IsDBNull(reader.GetOrdinal("Make"))         ? null : reader.GetString(reader.GetOrdinal("Make")),
                    Model        = reader.IsDBNull(reader.GetOrdinal("Model"))        ? null : reader.GetString(reader.GetOrdinal("Model")),
                    Trim         = reader.IsDBNull(reader.GetOrdinal("Trim"))         ? null : reader.GetString(reader.GetOrdinal("Trim")),
                    Part         = reader.IsDBNull(reader.GetOrdinal("Part"))         ? null : reader.GetString(reader.GetOrdinal("Part")),
                    Content      = reader.IsDBNull(reader.GetOrdinal("Content"))      ? null : reader.GetString(reader.GetOrdinal("Content")),
                    Status       = reader.IsDBNull(reader.GetOrdinal("Status"))       ? null : reader.GetString(reader.GetOrdinal("Status")),
                    DateCreated  = reader.IsDBNull(reader.GetOrdinal("DateCreated"))  ? null : reader.GetString(reader.GetOrdinal("DateCreated")),
                    DateModified = reader.IsDBNull(reader.GetOrdinal("DateModified")) ? null : reader.GetString(reader.GetOrdinal("DateModified"))
                });
            }
            return list;
        }

        /// <summary>
        /// Empties the listings table. Member data and settings are not touched.
        /// </summary>
        public void ClearListings()
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM listings;";
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes by PostId, not by the local Id; a PostId with no row changes nothing.
        /// </summary>
        public void DeleteListing(int postId)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM listings WHERE PostId = $postId;";
            cmd.Parameters.AddWithValue("$postId", postId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Filters listings by any mix of year, make, model and part text. A null or blank argument
        /// adds no condition.
        /// </summary>
        public List<ListingModel> SearchListings(
    string? year = null,
    string? make = null,
    string? model = null,
    string? part = null)
{
    var list = new List<ListingModel>();

    using var conn = new SqliteConnection(_connectionString);
    conn.Open();

    using var cmd = conn.CreateCommand();

    // Holds the fixed SQL fragments for each active filter; they are joined with AND below.
    var conditions = new System.Collections.Generic.List<string>();

    if (!string.IsNullOrWhiteSpace(year))
    {
        // Wrapping the trimmed term in % gives a substring match, and SQLite's LIKE ignores ASCII
        // case by default. For example " 04 " becomes "%04%", which matches both "2004" and
        // "1904".
        conditions.Add("Year LIKE $year");
        cmd.Parameters.AddWithValue("$year", $"%{year.Trim()}%");
    }

    if (!string.IsNullOrWhiteSpace(make))
    {
        conditions.Add("Make LIKE $make");
        cmd.Parameters.AddWithValue("$make", $"%{make.Trim()}%");
    }

    if (!string.IsNullOrWhiteSpace(model))
    {
        conditions.Add("Model LIKE $model");
        cmd.Parameters.AddWithValue("$model", $"%{model.Trim()}%");
    }

    if (!string.IsNullOrWhiteSpace(part))
    {
        // The part term is tried against Part, Title and Content. The parentheses keep this OR
        // group as one AND condition, and each column gets its own parameter name carrying the
        // same value.
        conditions.Add("(Part LIKE $part OR Title LIKE $partTitle OR Content LIKE $partContent)");
        cmd.Parameters.AddWithValue("$part", $"%{part.Trim()}%");
        cmd.Parameters.AddWithValue("$partTitle", $"%{part.Trim()}%");
        cmd.Parameters.AddWithValue("$partContent", $"%{part.Trim()}%");
    }

    // For example, make "ford" with part "bumper" gives WHERE Make LIKE $make AND (Part LIKE $part
    // OR Title LIKE $partTitle OR Content LIKE $partContent). With no filters the string stays
    // empty and every listing is returned.
    string where = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : "";

    // Only the fixed fragments above are interpolated into the SQL; the user's terms reach the
    // database only as bound parameter values.
    cmd.CommandText = $@"
                SELECT Id, PostId, Title, Year, Make, Model, Trim, Part, Content, Status, DateCreated, DateModified
                FROM listings
                {where}
                ORDER BY Year DESC, Make, Model;";

    using var reader = cmd.ExecuteReader();
    while (reader.Read())
    {
        list.Add(new ListingModel
        {
            Id           = reader.GetInt32(reader.GetOrdinal("Id")),
            PostId       = reader.GetInt32(reader.GetOrdinal("PostId")),
            Title        = reader.IsDBNull(reader.GetOrdinal("Title"))        ? null : reader.GetString(reader.GetOrdinal("Title")),
            Year         = reader.IsDBNull(reader.GetOrdinal("Year"))         ? null : reader.GetString(reader.GetOrdinal("Year")),
            Make         = reader.IsDBNull(reader.GetOrdinal("Make"))         ? null : reader.GetString(reader.GetOrdinal("Make")),
            Model        = reader.IsDBNull(reader.GetOrdinal("Model"))        ? null : reader.GetString(reader.GetOrdinal("Model")),
            Trim         = reader.IsDBNull(reader.GetOrdinal("Trim"))         ? null : reader.GetString(reader.GetOrdinal("Trim")),
            Part         = reader.IsDBNull(reader.GetOrdinal("Part"))         ? null : reader.GetString(reader.GetOrdinal("Part")),
            Content      = reader.IsDBNull(reader.GetOrdinal("Content"))      ? null : reader.GetString(reader.GetOrdinal("Content")),
            Status       = reader.IsDBNull(reader.GetOrdinal("Status"))       ? null : reader.GetString(reader.GetOrdinal("Status")),
            DateCreated  = reader.IsDBNull(reader.GetOrdinal("DateCreated"))  ? null : reader.GetString(reader.GetOrdinal("DateCreated")),
            DateModified = reader.IsDBNull(reader.GetOrdinal("DateModified")) ? null : reader.GetString(reader.GetOrdinal("DateModified"))
        });
    }

    // Results are sorted by Year as text, descending, then by Make and Model ascending.
    return list;
}
    }

    
}
