// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which has no build for Mono: only the classes and
// members that DB.cs and Client.cs call. Each hands on to Mono.Data.Sqlite over a local SQLite file;
// TEOGlobal.localDB is its connection string ("Data Source=<file>").
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        internal readonly SqliteConnection connection;

        public SqlCeConnection(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
        }

        public void Open() { connection.Open(); }

        public void Close() { connection.Close(); }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(connection.CreateCommand());
        }
    }

    public class SqlCeCommand
    {
        private readonly SqliteCommand command;

        internal SqlCeCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new SqlCeParameterCollection(command);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public void Prepare() { command.Prepare(); }

        /// <summary>
        /// In this stub, database errors surface as Mono.Data.Sqlite's SqliteException rather than
        /// SQL Server Compact's SqlCeException, and the SQL runs in SQLite's dialect.
        /// </summary>
        public int ExecuteNonQuery() { return command.ExecuteNonQuery(); }
    }

    public class SqlCeParameter
    {
        internal readonly SqliteParameter parameter;

        public SqlCeParameter(string name, object value)
        {
            parameter = new SqliteParameter(name, value);
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteCommand command;

        internal SqlCeParameterCollection(SqliteCommand command) { this.command = command; }

        public void AddRange(SqlCeParameter[] values)
        {
            foreach (SqlCeParameter value in values)
                command.Parameters.Add(value.parameter);
        }
    }

    public class SqlCeDataAdapter
    {
        private readonly SqliteDataAdapter adapter;

        public SqlCeDataAdapter(string command, SqlCeConnection connection)
        {
            adapter = new SqliteDataAdapter(command, connection.connection);
        }

        public int Fill(DataSet dataSet) { return adapter.Fill(dataSet); }
    }
}
