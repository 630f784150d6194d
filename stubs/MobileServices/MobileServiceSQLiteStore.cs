// Stand-in for the Azure Mobile Services SQLite store: each table keeps its items as JSON in a SQLite file,
// beside the queue of operations not yet pushed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore
    {
        private readonly string connectionString;
        private readonly List<string> tables = new List<string>();

        public MobileServiceSQLiteStore(string fileName)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = Path.GetFullPath(fileName) }.ToString();
        }

        /// <summary>
        /// Only the type's name is recorded, and each item is stored as one JSON text, while the
        /// Mobile Services SQLite store gives each of the type's properties its own column.
        /// </summary>
        public void DefineTable<T>() => tables.Add(typeof(T).Name);

        internal async Task InitializeAsync()
        {
            foreach (var table in tables)
                await ExecuteAsync($"CREATE TABLE IF NOT EXISTS \"{table}\" (id TEXT PRIMARY KEY, json TEXT NOT NULL)");
            await ExecuteAsync("CREATE TABLE IF NOT EXISTS __operations (sequence INTEGER PRIMARY KEY AUTOINCREMENT, tableName TEXT NOT NULL, itemId TEXT NOT NULL, kind TEXT NOT NULL)");
        }

        internal Task UpsertAsync(string table, params (string Id, string Json)[] items)
            => ExecuteManyAsync($"INSERT OR REPLACE INTO \"{table}\" (id, json) VALUES ($p0, $p1)", items.Select(i => new object[] { i.Id, i.Json }));

        internal Task PurgeAsync(string table) => ExecuteAsync($"DELETE FROM \"{table}\"");

        internal async Task<List<string>> ReadAsync(string table)
        {
            var items = new List<string>();
            foreach (var row in await QueryAsync($"SELECT json FROM \"{table}\""))
                items.Add((string)row[0]);
            return items;
        }

        internal async Task<string> ReadItemAsync(string table, string id)
            => (string)(await QueryAsync($"SELECT json FROM \"{table}\" WHERE id = $p0", id))[0][0];

        /// <summary>
        /// An item already waiting to be pushed is sent once, as it stands at the push.
        /// </summary>
        internal Task EnqueueAsync(string table, string id, string kind)
            => ExecuteAsync("INSERT INTO __operations (tableName, itemId, kind) SELECT $p0, $p1, $p2 WHERE NOT EXISTS (SELECT 1 FROM __operations WHERE tableName = $p0 AND itemId = $p1)", table, id, kind);

        internal async Task<List<(long, string, string, string)>> ReadOperationsAsync()
        {
            var operations = new List<(long, string, string, string)>();
            foreach (var row in await QueryAsync("SELECT sequence, tableName, itemId, kind FROM __operations ORDER BY sequence"))
                operations.Add(((long)row[0], (string)row[1], (string)row[2], (string)row[3]));
            return operations;
        }

        internal Task DeleteOperationAsync(long sequence) => ExecuteAsync("DELETE FROM __operations WHERE sequence = $p0", sequence);

        private Task ExecuteAsync(string sql, params object[] values) => ExecuteManyAsync(sql, new[] { values });

        /// <summary>
        /// Runs the statement once for each row of values, all in one transaction.
        /// </summary>
        private async Task ExecuteManyAsync(string sql, IEnumerable<object[]> rows)
        {
            using var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync();
            using var transaction = connection.BeginTransaction();
            foreach (var values in rows)
                await Command(connection, sql, values).ExecuteNonQueryAsync();
            transaction.Commit();
        }

        private async Task<List<object[]>> QueryAsync(string sql, params object[] values)
        {
            using var connection = new SqliteConnection(connectionString);
            await connection.OpenAsync();
            using var reader = await Command(connection, sql, values).ExecuteReaderAsync();
            var rows = new List<object[]>();
            while (await reader.ReadAsync())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$p" + i, values[i]);
            return command;
        }
    }
}
