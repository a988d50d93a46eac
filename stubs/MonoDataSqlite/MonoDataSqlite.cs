// Stand-in for Mono.Data.Sqlite: SqliteConnection, SqliteCommand, SqliteParameter, handing on to Microsoft.Data.Sqlite.
using System;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(Translate(connectionString))
        {
        }

        /// <summary>Mono's "URI=file:PATH;Version=3" becomes "Data Source=PATH"; keys Microsoft.Data.Sqlite
        /// knows are kept, the rest (Version, ...) dropped.</summary>
        internal static string Translate(string connectionString)
        {
            var builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder();
            if (string.IsNullOrEmpty(connectionString)) return builder.ToString();
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                string key = part.Substring(0, eq).Trim();
                string value = part.Substring(eq + 1).Trim();
                string lower = key.ToLowerInvariant();
                if (lower == "uri")
                {
                    if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) value = value.Substring(7);
                    else if (value.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) value = value.Substring(5);
                    builder.DataSource = value;
                }
                else if (lower == "data source" || lower == "datasource" || lower == "filename")
                {
                    builder.DataSource = value;
                }
                else if (lower == "password")
                {
                    builder.Password = value;
                }
                else if (lower == "foreign keys")
                {
                    builder.ForeignKeys = value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
                }
                else if (lower == "default timeout")
                {
                    int seconds;
                    if (int.TryParse(value, out seconds)) builder.DefaultTimeout = seconds;
                }
            }
            return builder.ToString();
        }
    }

    public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
    {
        public SqliteCommand(SqliteConnection connection) : base("", connection)
        {
        }
    }

    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
        /// <summary>A null value binds as SQL NULL, as Mono's does.</summary>
        public SqliteParameter(string name, object value) : base(name, value ?? DBNull.Value)
        {
        }
    }
}
