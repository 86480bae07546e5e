// Working replacement for System.Data.SqlServerCe, the SQL Server Compact engine, which is a
// Windows-only native library. It holds only the members HHDB calls and hands the work on to
// SQLite through Mono.Data.Sqlite: the database file is a SQLite file, backslashes in the data
// source become '/', and SQL CE identity columns become SQLite autoincrement keys.
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = SqlCeConnection.ToSqlite(connectionString);
        }

        public void CreateDatabase()
        {
            SqliteConnection.CreateFile(new SqliteConnectionStringBuilder(this.connectionString).DataSource);
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            this.Inner = new SqliteConnection(ToSqlite(connectionString));
        }

        internal static string ToSqlite(string connectionString)
        {
            return connectionString.Replace('\\', '/');
        }

        public ConnectionState State
        {
            get { return this.Inner.State; }
        }

        public void Open()
        {
            this.Inner.Open();
        }

        public void Close()
        {
            this.Inner.Close();
        }

        public void Dispose()
        {
            this.Inner.Dispose();
        }
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string name, object value)
        {
            this.ParameterName = name;
            this.Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection
    {
        private SqliteParameterCollection inner;

        internal SqlCeParameterCollection(SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            // The value is copied into a new SQLite parameter, so a later change to the returned
            // SqlCeParameter's Value does not reach the command, unlike SQL Server Compact, where
            // the added object itself is what the command reads.
            this.inner.Add(new SqliteParameter(parameter.ParameterName, parameter.Value));
            return parameter;
        }

        public void Clear()
        {
            this.inner.Clear();
        }
    }

    public class SqlCeCommand
    {
        private static readonly Regex Identity = new Regex(@"\w+\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+PRIMARY\s+KEY)?", RegexOptions.IgnoreCase);

        internal SqliteCommand Inner = new SqliteCommand();
        private SqlCeConnection connection;

        public SqlCeCommand()
        {
            this.Parameters = new SqlCeParameterCollection(this.Inner.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public string CommandText
        {
            get { return this.Inner.CommandText; }
            // The getter returns the rewritten text, not the text that was set, which SQL Server
            // Compact would return unchanged.
            set { this.Inner.CommandText = Identity.Replace(value, "INTEGER PRIMARY KEY AUTOINCREMENT"); }
        }

        public SqlCeConnection Connection
        {
            get { return this.connection; }
            set
            {
                this.connection = value;
                this.Inner.Connection = value.Inner;
            }
        }

        public int ExecuteNonQuery()
        {
            return this.Inner.ExecuteNonQuery();
        }
    }

    public class SqlCeDataAdapter
    {
        private SqliteDataAdapter inner;

        public SqlCeDataAdapter(SqlCeCommand command)
        {
            this.inner = new SqliteDataAdapter(command.Inner);
        }

        public int Fill(DataTable table)
        {
            return this.inner.Fill(table);
        }
    }
}
