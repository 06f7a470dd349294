/*
 * Opens TEOClient.db next to the program, creating its tables from TEOClient.sql on first start.
 * It then loads a stored account from MUSER into TEOGlobal and runs MainForm.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using TEO;

namespace TEOClient
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string file = Path.Combine(Global.ExecPath(), "TEOClient.db");
            // Existence is checked before anything touches the file, so the script runs only when
            // the file did not exist.
            bool create = !File.Exists(file);
            TEOGlobal.localDB = "Data Source=" + file;
            if (create)
                DB.SQLCommand(File.ReadAllText(Path.Combine(Global.ExecPath(), "TEOClient.sql")));

            // Das bei der Registrierung gespeicherte Konto
            DataTable account = DB.SQLResult("SELECT * FROM MUSER WHERE MUSERID IS NOT NULL").Tables[0];
            // Only the first row with a MUSERID is used. Without one, registered stays false and
            // MainForm shows an empty address.
            if (account.Rows.Count > 0)
            {
                DataRow row = account.Rows[0];
                TEOGlobal.ID = (string)row["MUSERID"];
                TEOGlobal.CLIENTID = (string)row["FKCLIENT"];
                TEOGlobal.signin.uid = (string)row["UID"];
                // The password is stored in a form that GetTextC reads back, and CREDITS becomes
                // the sign-in's pkey.
                TEOGlobal.signin.pwd = TEOGlobal.GetTextC((string)row["PWD"]);
                TEOGlobal.signin.pkey = (string)row["CREDITS"];
                TEOGlobal.signin.server = (string)row["SERVER"];
                TEOGlobal.signin.port = (string)row["PORT"];
                TEOGlobal.signin.clientid = TEOGlobal.CLIENTID;
                TEOGlobal.registered = true;
            }

            // MainForm is created only now because its constructor reads TEOGlobal.signin and
            // TEOGlobal.registered.
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
