// Stand-in for System.Data.OleDb with SQL Server behind it: Mono's OleDb throws NotImplementedException (its
// finalizer too). Only the classes and members that DB.cs and Server.cs call. Each hands on to Npgsql and a local
// PostgreSQL: the OLE DB connection string keys become Npgsql's, the positional ? parameters become Npgsql
// parameters, and database errors become OleDbException, so that the catch blocks in DB.cs work as written.
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text;
using Npgsql;

namespace System.Data.OleDb
{
    public enum OleDbType { Integer = 3, Guid = 72, Binary = 128, VarChar = 129 }

    public sealed class OleDbException : ExternalException
    {
        internal OleDbException(NpgsqlException inner) : base(inner.Message, inner) { }

        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (NpgsqlException ex)
            {
                throw new OleDbException(ex);
            }
        }
    }

    public sealed class OleDbConnection
    {
        internal readonly NpgsqlConnection connection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder oledb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            NpgsqlConnectionStringBuilder npgsql = new NpgsqlConnectionStringBuilder
            {
                Host = (string)oledb["Data Source"],
                Database = (string)oledb["Initial Catalog"],
                Username = (string)oledb["User ID"],
                Password = (string)oledb["Password"]
            };
            connection = new NpgsqlConnection(npgsql.ConnectionString);
        }

        public void Open() { OleDbException.Run(() => { connection.Open(); return 0; }); }

        public void Close() { connection.Close(); }

        public OleDbCommand CreateCommand() { return new OleDbCommand(null, this); }
    }

    public sealed class OleDbCommand
    {
        private readonly NpgsqlCommand command;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            command = new NpgsqlCommand(commandText, connection.connection);
            Parameters = new OleDbParameterCollection(command);
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public void Prepare() { OleDbException.Run(() => { Positional(); command.Prepare(); return 0; }); }

        public int ExecuteNonQuery() { return OleDbException.Run(() => { Positional(); return command.ExecuteNonQuery(); }); }

        // Each ? outside quotes becomes @p1, @p2, … in the order of the parameters
        private void Positional()
        {
            StringBuilder sql = new StringBuilder();
            bool quoted = false;
            int n = 0;
            foreach (char c in command.CommandText)
            {
                if (c == '\'') quoted = !quoted;
                if (c == '?' && !quoted) sql.Append("@p" + (++n)); else sql.Append(c);
            }
            command.CommandText = sql.ToString();
        }
    }

    // Positional: the command names it; Npgsql takes the type from the value
    public sealed class OleDbParameter
    {
        internal readonly NpgsqlParameter parameter = new NpgsqlParameter();

        public OleDbParameter(string name, OleDbType type) { }

        public OleDbParameter(string name, OleDbType type, int size) { }

        public object Value
        {
            get { return parameter.Value; }
            set { parameter.Value = value; }
        }
    }

    public sealed class OleDbParameterCollection
    {
        private readonly NpgsqlCommand command;

        internal OleDbParameterCollection(NpgsqlCommand command) { this.command = command; }

        public void AddRange(OleDbParameter[] values)
        {
            foreach (OleDbParameter value in values)
            {
                value.parameter.ParameterName = "p" + (command.Parameters.Count + 1);
                command.Parameters.Add(value.parameter);
            }
        }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly NpgsqlDataAdapter adapter;

        public OleDbDataAdapter(string command, OleDbConnection connection)
        {
            adapter = new NpgsqlDataAdapter(command, connection.connection);
        }

        public int Fill(DataSet dataSet) { return OleDbException.Run(() => adapter.Fill(dataSet)); }
    }
}
