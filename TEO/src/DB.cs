/*
 * Static helpers for two databases: the server database reached through TEOGlobal.connectionString
 * with SqlClient or OleDb, and the local SQL Server Compact database named by TEOGlobal.localDB.
 * Each call creates its own connection. The server-side helpers log provider errors to the server
 * log and return -1 or the DataSet filled so far, while the SqlCe helpers let exceptions reach the
 * caller. The two date helpers produce the same text in different ways.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data.Common;

namespace TEO
{
    public class DB
    {
        public DB() { }

        /// <summary>
        /// Runs a non-query on the server database and returns the affected row count. A
        /// SqlException is logged with the command text and gives -1; other exception types
        /// propagate, and the finally closes the connection either way.
        /// </summary>
        public static Int32 SQLExecuteClient(String command)
        {
            SqlConnection dbcon = new SqlConnection(TEOGlobal.connectionString);
            try
            {
                SqlCommand dbcommand = new SqlCommand(command, dbcon);
                dbcon.Open();
                return dbcommand.ExecuteNonQuery();
            }
            catch(SqlException sqlex)
            {
                Log.wlog(sqlex,command,Log.tlog.server);
                return -1;
            }
            finally
            {
                dbcon.Close();
            }
        }

        /// <summary>
        /// OleDb counterpart of SQLExecuteClient with the same -1 on OleDbException; both read the
        /// same connectionString, which must suit whichever provider is called.
        /// </summary>
        public static Int32 SQLExecuteOleDB(String command)
        {
            OleDbConnection dbcon = new OleDbConnection(TEOGlobal.connectionString);
            try
            {
                OleDbCommand dbcommand = new OleDbCommand(command, dbcon);
                dbcon.Open();
                return dbcommand.ExecuteNonQuery();
            }
            catch (OleDbException OleDBex)
            {
                Log.wlog(OleDBex, command, Log.tlog.server);
                return -1;
            }
            finally
            {
                dbcon.Close();
            }
        }



        /// <summary>
        /// Parameterized OleDb non-query. OleDb binds parameters by position, so the order in param
        /// must match the placeholders in commandstr. An OleDbException is logged without the
        /// command text and returns -1.
        /// </summary>
        public static Int32 SQLCommand(String commandstr, OleDbParameter[] param)
        {
            int num = -1;
            OleDbConnection dbcon = new OleDbConnection(TEOGlobal.connectionString);
            try
            {
                OleDbCommand dbcommand = dbcon.CreateCommand();
                dbcommand.CommandText = commandstr;
                dbcommand.Parameters.AddRange(param);
                dbcon.Open();
                dbcommand.Prepare();
                num = dbcommand.ExecuteNonQuery();
                return num;
            }
            catch (OleDbException OleDBex)
            {
                Log.wlog(OleDBex, Log.tlog.server);
                return num;
            }
            finally
            {
                dbcon.Close();
            }
        }
        /// <summary>
        /// In a custom format string ':' is the current culture's time separator, whereas UniDate
        /// below always writes a literal colon.
        /// </summary>
        public static String Unidate(DateTime odate)
        {
            return odate.ToString("yyyyMMdd HH:mm:ss");
        }

        public enum TParamType
        { 
            paramstring,
            paramint,
            paramdate,
            paramdecimal        

        }

        /// <summary>
        /// Parameterized non-query on the local database, called by ProceedMail and SaveRegUser;
        /// returns the affected row count. Prepare runs before execution and the finally closes the
        /// connection, but no exception is caught, so callers must handle failures.
        /// </summary>
        public static Int32 SQLCommand (String commandstr, SqlCeParameter[] param)
        {
            int num;
            SqlCeConnection dbcon = new SqlCeConnection(TEOGlobal.localDB);
            SqlCeCommand dbcommand = dbcon.CreateCommand();
            dbcommand.CommandText = commandstr;
            dbcommand.Parameters.AddRange(param);
            dbcon.Open();
            try
            {
                dbcommand.Prepare();
                num = dbcommand.ExecuteNonQuery();
            }
            finally
            {
                dbcon.Close();
            }
            return num;

        }
        /// <summary>
        /// Unparameterized variant; the command text is executed exactly as given.
        /// </summary>
        public static Int32 SQLCommand(String commandstr)
        {
            int num;
            SqlCeConnection dbcon = new SqlCeConnection(TEOGlobal.localDB);
            SqlCeCommand dbcommand = dbcon.CreateCommand();
            dbcommand.CommandText = commandstr;            
            dbcon.Open();
            try
            {
                num = dbcommand.ExecuteNonQuery();
            }
            finally
            {
                dbcon.Close();
            }
            return num;

        }
        /// <summary>
        /// Fills a DataSet from a query on the local database; the adapter opens and closes the
        /// connection itself and errors propagate. CreateWMail reads Tables[0] of the result.
        /// </summary>
        public static DataSet SQLResult(String command)
        {
            SqlCeConnection connect = new SqlCeConnection(TEOGlobal.localDB);
            DataSet result = new DataSet();
            SqlCeDataAdapter dbda = new SqlCeDataAdapter(command, connect);
            dbda.Fill(result);
            return result;
        }
        /// <summary>
        /// On OleDbException the error is logged and the DataSet is returned as filled so far,
        /// possibly with no tables.
        /// </summary>
        public static DataSet SQLResultOleDB(String command)
        {
            DataSet result = new DataSet();
            try
            {
                OleDbConnection connect = new OleDbConnection(TEOGlobal.connectionString);                
                OleDbDataAdapter dbda = new OleDbDataAdapter(command, connect);
                dbda.Fill(result);
                return result;
            }
            catch (OleDbException OleDBex)
            {
                Log.wlog(OleDBex, command, Log.tlog.server);
                return result;
            }
        }

        /// <summary>
        /// Builds the yyyyMMdd HH:mm:ss text by hand with fixed ':' separators; the year is not
        /// zero-padded, so years below 1000 give fewer than four digits.
        /// </summary>
        public static String UniDate(DateTime value) {
            string odate = value.Year.ToString() + value.Month.ToString("00") + value.Day.ToString("00") + " " + value.Hour.ToString("00") + ":" + value.Minute.ToString("00") + ":" + value.Second.ToString("00");
            
            return odate;
        
        }
        public struct TCORDER
        {
            public String compadress;   //AnsprechpartnerEmail
            public String orderdetails;
            public Boolean isvalid;
            public String UserEmail;
            public String CompanyEmail;
            public String ArtShortText;
            
            /// <summary>
            /// Assigns each argument to the field in the same position.
            /// </summary>
            public TCORDER(String CompAdress, String OrderDetails,Boolean IsValid,String useremail, String companyemail, String artshorttext)
            {
                compadress = CompAdress;
                orderdetails = OrderDetails;
                isvalid = IsValid;
                UserEmail = useremail;
                CompanyEmail = companyemail;
                ArtShortText = artshorttext;
            }        
        }

        public static void CompanyClicks(String ArtikelID)
        { 
            
        
        }

        /// <summary>
        /// databaseconnection type enumeration
        /// </summary>
        public enum TSQLConnection 
        { 
            SQLClient,
            OleDB
        }
        
    }
}
