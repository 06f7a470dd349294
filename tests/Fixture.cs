extern alias teo;
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using Npgsql;
using Xunit;
using OleDb = teo::System.Data.OleDb;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TEO.Tests
{
    /// <summary>
    /// The server in this process over the PostgreSQL of stubs/sqlserver.sh, a company on it,
    /// and client users, each with its own system key and local SQLite file.
    /// </summary>
    public static class Fixture
    {
        public const string Port = "50013";
        public static readonly string Company = Fresh("co");
        public const string CompanyPassword = "secret";

        static Fixture()
        {
            TEOGlobal.cc = ConfigurationManager.OpenExeConfiguration(typeof(Server).Assembly.Location)
                .ConnectionStrings.ConnectionStrings["TEO"].ConnectionString;
            Server server = new Server();
            server.startListetener();
            server.listhread.IsBackground = true;
            OleDb.OleDbParameter[] parms = { new OleDb.OleDbParameter("?", OleDb.OleDbType.VarChar), new OleDb.OleDbParameter("?", OleDb.OleDbType.VarChar) };
            parms[0].Value = Company;
            parms[1].Value = CompanyPassword;
            DB.SQLCommand("INSERT INTO CLIENT (COMPANYKEY, COMPANYPWD) VALUES (?, ?)", parms);
        }

        public static string Fresh(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        public static string Run(TEOGlobal.tblock block, string port = Port)
        {
            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            Client client = new Client();
            client.setServer(port, "127.0.0.1");
            client.ClientRec += (sender, msg) => result.TrySetResult(msg);
            client.start(block);
            Assert.True(result.Task.Wait(60000), "no answer from Client");
            return result.Task.Result;
        }

        public static long CountOnServer(string sql, params object[] values)
        {
            using (NpgsqlConnection con = new OleDb.OleDbConnection(TEOGlobal.cc).connection)
            {
                con.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + (i + 1), values[i]);
                return (long)cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// One client: its sign-in, its local database, and TEOGlobal switched to it by Use()
    /// </summary>
    public class User
    {
        public TEOGlobal.tsignin signin;
        public string localDB;
        public string ID;

        public User(int usertype = 0, string company = null, string companypwd = "")
        {
            string file = Path.Combine(Path.GetTempPath(), Fixture.Fresh("teo") + ".sqlite");
            localDB = "Data Source=" + file;
            TEOGlobal.localDB = localDB;
            DB.SQLCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEOClient.sql")));
            signin.uid = Fixture.Fresh("user");
            signin.pwd = "pw";
            signin.pkey = TEOGlobal.GetPublicPart(Guid.NewGuid().ToString("N"), "test");
            signin.server = "127.0.0.1";
            signin.port = Fixture.Port;
            signin.memberid = company ?? Fixture.Company;
            signin.comppwd = companypwd;
            signin.usertype = usertype;
        }

        public void Use()
        {
            TEOGlobal.localDB = localDB;
            TEOGlobal.signin = signin;
            TEOGlobal.ID = ID;
        }

        /// <summary>
        /// Registers as the client program does: TEOGlobal.signin sent in a register100 block
        /// </summary>
        public string Register()
        {
            Use();
            TEOGlobal.tblock block = new TEOGlobal.tblock();
            block.mcomm = TEOGlobal.tmcomms.register100;
            block.value = TEOGlobal.GetText(Serialisation.Serialize(signin));
            string result = Fixture.Run(block);
            signin = TEOGlobal.signin;
            ID = TEOGlobal.ID;
            return result;
        }
    }
}
