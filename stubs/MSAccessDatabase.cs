// Stand-in for the Microsoft Access engine, which can't run on these machines: the file at the
// given path is kept as a SQLite database through Mono.Data.Sqlite. The Access SQL that the quote
// package processors send runs unchanged, except "SELECT TOP n", which becomes "LIMIT n".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace EVVOVANDatabase
{
    public class MSAccessDatabase : IDatabase
    {
        protected String path;

        public MSAccessDatabase(String path)
        {
            this.path = Path.GetFullPath(path);
        }

        protected SqliteConnection open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + this.path + ";Version=3;");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// "SELECT TOP n ..." becomes "SELECT ... LIMIT n"; any other query is left as it is.
        /// </summary>
        protected static String rewriteTop(String query)
        {
            // Access's TOP n also returns every row tied with the last one under the ORDER BY, so
            // it can give more than n rows; the LIMIT n made here always stops at n.
            Match top = Regex.Match(query, @"^\s*select\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (!top.Success) return query;
            return "SELECT " + query.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
        }

        protected SqliteCommand command(SqliteConnection connection, String query, Object[] values)
        {
            // Only TOP is rewritten: other Access syntax reaches SQLite as written, where & is
            // bitwise and rather than string joining, LIKE matches % and _ rather than * and ?,
            // and = on text is case-sensitive, unlike in Access.
            SqliteCommand command = new SqliteCommand(rewriteTop(query), connection);
            foreach (Object value in values)
            {
                command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            }
            return command;
        }

        protected static Dictionary<String, String> readRow(SqliteDataReader reader)
        {
            Dictionary<String, String> row = new Dictionary<String, String>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Object value = reader.GetValue(i);
                if (value is Single) value = reader.GetDouble(i);
                row[reader.GetName(i)] = value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return row;
        }

        public List<Dictionary<String, String>> select(String query, params Object[] values)
        {
            List<Dictionary<String, String>> rows = new List<Dictionary<String, String>>();
            selectIncremental(query, Int32.MaxValue, (batch, arguments) => rows.AddRange(batch), null, values);
            return rows;
        }

        public void selectIncremental(String query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments)
        {
            selectIncremental(query, batchSize, callback, arguments, new Object[0]);
        }

        protected void selectIncremental(String query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments, Object[] values)
        {
            using (SqliteConnection connection = open())
            using (SqliteDataReader reader = command(connection, query, values).ExecuteReader())
            {
                List<Dictionary<String, String>> batch = new List<Dictionary<String, String>>();
                while (reader.Read())
                {
                    batch.Add(readRow(reader));
                    if (batch.Count == batchSize)
                    {
                        callback(batch, arguments);
                        batch = new List<Dictionary<String, String>>();
                    }
                }
                if (batch.Count > 0) callback(batch, arguments);
            }
        }

        protected int execute(String query, Object[] values, bool returnNewId)
        {
            using (SqliteConnection connection = open())
            {
                int affected = command(connection, query, values).ExecuteNonQuery();
                if (!returnNewId) return affected;
                return Convert.ToInt32(new SqliteCommand("SELECT last_insert_rowid()", connection).ExecuteScalar());
            }
        }

        public int insert(String query, params Object[] values)
        {
            return execute(query, values, true);
        }

        public int update(String query, params Object[] values)
        {
            return execute(query, values, false);
        }

        public int delete(String query, params Object[] values)
        {
            return execute(query, values, false);
        }

        protected static String quoteName(String name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public List<String> getTableNames()
        {
            List<String> names = new List<String>();
            foreach (Dictionary<String, String> row in select("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"))
            {
                names.Add(row["name"]);
            }
            return names;
        }

        public List<DatabaseColumn> getColumns(String tableName)
        {
            List<DatabaseColumn> columns = new List<DatabaseColumn>();
            foreach (Dictionary<String, String> row in select("PRAGMA table_info(" + quoteName(tableName) + ")"))
            {
                columns.Add(new DatabaseColumn(row["name"], row["type"]));
            }
            return columns;
        }

        public void dropTable(String tableName)
        {
            execute("DROP TABLE IF EXISTS " + quoteName(tableName), new Object[0], false);
        }

        public void createTable(String tableName, List<DatabaseColumn> columns)
        {
            List<String> definitions = new List<String>();
            foreach (DatabaseColumn column in columns)
            {
                // SQLite takes any type name here, Access ones included, and stores values by type
                // affinity without enforcing the declared type, whereas Access rejects a value
                // that does not fit its column.
                definitions.Add(quoteName(column.name) + " " + column.type);
            }
            execute("CREATE TABLE " + quoteName(tableName) + " (" + String.Join(", ", definitions.ToArray()) + ")", new Object[0], false);
        }

        /// <summary>
        /// Control characters other than tab and line breaks are dropped; quotes are left for the
        /// caller to escape.
        /// </summary>
        public Object[] clean(Object[] arguments)
        {
            Object[] cleaned = new Object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                cleaned[i] = arguments[i] is String ? Regex.Replace((String)arguments[i], @"[\x00-\x08\x0B\x0C\x0E-\x1F]", "") : arguments[i];
            }
            return cleaned;
        }

        public Dictionary<String, String> getJSONConnectionDetails()
        {
            Dictionary<String, String> details = new Dictionary<String, String>();
            details["type"] = "MSAccess";
            details["path"] = this.path;
            return details;
        }
    }
}
