/*
 * Sets up one Server listening in the test process, plus a new company row inserted through the
 * OleDb types. Run sends one Client block and waits for its single answer. CountOnServer queries
 * the server database directly. Each User owns a sign-in and a local database file in the temp
 * folder. Use switches the TEOGlobal statics to that user, and every User action calls it first.
 * That shared global state is why the assembly disables parallel test runs.
 */
extern alias teo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.IO;
using System.Threading;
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
        /// <summary>
        /// A fresh key per run keeps the inserted company apart from rows left by earlier runs.
        /// </summary>
        public static readonly string Company = Fresh("co");
        public const string CompanyPassword = "secret";
        public static readonly Server Server = new Server();

        static Fixture()
        {
            // The connection string comes from the Server assembly's config file, not from the
            // test host's.
            TEOGlobal.connectionString = ConfigurationManager.OpenExeConfiguration(typeof(Server).Assembly.Location)
                .ConnectionStrings.ConnectionStrings["TEO"].ConnectionString;
            Server.startListetener();
            // As a background thread, the listener does not keep the test process alive after the
            // tests end.
            Server.listhread.IsBackground = true;
            // The parameters are positional; their order must match the two ? placeholders.
            OleDb.OleDbParameter[] parms = { new OleDb.OleDbParameter("?", OleDb.OleDbType.VarChar), new OleDb.OleDbParameter("?", OleDb.OleDbType.VarChar) };
            parms[0].Value = Company;
            parms[1].Value = CompanyPassword;
            DB.SQLCommand("INSERT INTO CLIENT (COMPANYKEY, COMPANYPWD) VALUES (?, ?)", parms);
        }

        public static string Fresh(string prefix)
        {
            // The result is the prefix plus 32 hex digits, for example "co" followed by 32
            // characters, 34 in all.
            return prefix + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Waits up to 60 seconds for the first ClientRec message. It then waits another 100 ms and
        /// asserts that no second message came. TrySetResult keeps a later message from throwing,
        /// and the lock guards the list between the handler and the check.
        /// </summary>
        public static string Run(TEOGlobal.tblock block, string port = Port, string server = "127.0.0.1")
        {
            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            List<string> results = new List<string>();
            Client client = new Client();
            client.setServer(port, server);
            client.ClientRec += (sender, msg) => { lock (results) results.Add(msg); result.TrySetResult(msg); };
            client.start(block);
            Assert.True(result.Task.Wait(60000), "no answer from Client");
            Thread.Sleep(100);
            lock (results) Assert.Equal(new[] { result.Task.Result }, results);
            return result.Task.Result;
        }

        public static long CountOnServer(string sql, params object[] values)
        {
            // Only the Npgsql connection is taken from the OleDb wrapper, to reuse its
            // connection-string translation; the using disposes that inner connection.
            using (NpgsqlConnection con = new OleDb.OleDbConnection(TEOGlobal.connectionString).connection)
            {
                con.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + (i + 1), values[i]);
                // count(*) returns a PostgreSQL bigint, which ExecuteScalar gives as long.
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

        public User(int usertype = 0, string company = null)
        {
            string file = Path.Combine(Path.GetTempPath(), Fixture.Fresh("teo") + ".sqlite");
            localDB = "Data Source=" + file;
            // The constructor already points TEOGlobal.localDB at this user's new file, so the
            // table script runs there.
            TEOGlobal.localDB = localDB;
            DB.SQLCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEOClient.sql")));
            signin.uid = Fixture.Fresh("user");
            signin.pwd = "pw";
            // Each user gets its own key from a random value, independent of the machine.
            signin.pkey = TEOGlobal.GetPublicPart(Guid.NewGuid().ToString("N"), "test");
            signin.server = "127.0.0.1";
            signin.port = Fixture.Port;
            signin.memberid = company ?? Fixture.Company;
            signin.comppwd = "";
            signin.usertype = usertype;
        }

        public void Use()
        {
            TEOGlobal.localDB = localDB;
            TEOGlobal.signin = signin;
            // Until Register has run, the ID copied here is null.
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
            // The sign-in and ID are copied back from TEOGlobal, keeping whatever registration
            // changed there.
            signin = TEOGlobal.signin;
            ID = TEOGlobal.ID;
            return result;
        }

        /// <summary>
        /// A mail to another user as the client program builds it, before Prepeare
        /// </summary>
        public TMail Mail(User to, string text, string password)
        {
            TMail mail = new TMail();
            // Unlike MainForm, the recipient address is read from the stored uid through GetTextC,
            // and the server is fixed at 127.0.0.1.
            mail.SelContacts.Add(to.signin.pkey, TEOGlobal.GetTextC(to.signin.uid) + ":127.0.0.1");
            mail.FROM = signin.uid;
            mail.Pkey = signin.pkey;
            mail.Sended = DateTime.Now;
            mail.Subject = "Hello, it's me";
            mail.Body = text;
            mail.Password = TEOGlobal.cpwd(password);
            return mail;
        }

        public string Send(TMail mail, string port = Fixture.Port, string server = "127.0.0.1")
        {
            Use();
            // Prepeare runs after Use, so it sees the sender's globals. The port and server
            // parameters let a test send to another endpoint.
            mail.Prepeare();
            TEOGlobal.tblock block = new TEOGlobal.tblock();
            block.mcomm = TEOGlobal.tmcomms.sendmail120;
            block.value = Serialisation.SerializeStrCompressed(mail);
            return Fixture.Run(block, port, server);
        }

        public string Receive(string port = Fixture.Port)
        {
            Use();
            TEOGlobal.tblock block = new TEOGlobal.tblock();
            block.mcomm = TEOGlobal.tmcomms.getmail110;
            return Fixture.Run(block, port);
        }

        public List<TMail> Inbox()
        {
            Use();
            List<TMail> mails = new List<TMail>();
            // There is no ORDER BY, so mails come in the order the query returns them.
            foreach (DataRow row in DB.SQLResult("SELECT * FROM ARCHIV").Tables[0].Rows)
                if ((string)row["FKFOLDER"] == TEOGlobal.folderinbox)
                    mails.Add((TMail)Serialisation.DeSerializeStrCompressed(Convert.ToBase64String((byte[])row["BODY"])));
            return mails;
        }

        public long Waiting()
        {
            // Counts server MESSAGE rows with TRANSPORT 0 whose MUSER has this user's key as MID.
            return Fixture.CountOnServer("SELECT count(*) FROM MESSAGE JOIN MUSER ON FKMUSER = MUSERID WHERE MID = @p1 AND TRANSPORT = 0", signin.pkey);
        }
    }
}
