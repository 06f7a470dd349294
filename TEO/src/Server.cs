/*
 * Runs a loopback TCP server that takes one client connection at a time and hands each one to the
 * thread pool. Every message on the wire is ASCII text ended by a NUL byte. The first message
 * chooses a path. "100" leads to registration through proceedRegister. "0" leads to a mail session
 * through proceedMail, which authenticates the user and then either stores an uploaded mail for
 * each recipient (GetMail, SaveMail) or streams waiting mails (DeliverMails). Each handler returns
 * a status string, which ProcessIncomingData raises through ServerRec once the connection's stream
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using System.Net;
using System.IO;


namespace TEO
  {
 public class Server
         {

        /// <summary>
        /// Reset before each accept in start and set by ProcessIncomingConnection once that accept
        /// completes or fails, so only one BeginAcceptTcpClient is pending at a time.
        /// </summary>
        public ManualResetEvent tcpClientConnected = new ManualResetEvent(false);
        /// <summary>
        /// ServerRec fires once per connection from a thread-pool thread, so subscribers do not run
        /// on the listener thread.
        /// </summary>
        public delegate void serverreceive(object sender, string msg);
        public event serverreceive ServerRec;
        /// <summary>
        /// Setting this to false ends the loop in start only after the pending accept completes,
        /// because WaitOne blocks until then.
        /// </summary>
        public bool running=false;
        public TcpListener listener;
        public Thread listhread;
       


        #region Incoming
        /// <summary>
        /// Runs on a thread-pool thread for each accepted client. An unrecognised first command
        /// leaves msg empty and writes nothing back. Any exception, including EndOfStreamException
        /// when the peer closes before sending a NUL, is logged and turns msg into the error code.
        /// </summary>
        private void ProcessIncomingData(Object obj)
         {
            TcpClient client = (TcpClient)obj;
            StringBuilder strBuffer = new StringBuilder();
            int atomVal;
            string msg = "";

            try
            {
                // The stream is disposed as soon as the chosen handler returns, so each handler
                // must finish its whole exchange before returning.
                using (NetworkStream networkStream = client.GetStream())
                {
                 
                    // ReadByte returns -1 at end of stream. The NUL terminator ends the loop and
                    // is not appended, so the bytes '1','0','0',0 give "100". Each byte is cast
                    // straight to a char, and every read loop below uses this same framing.
                    while ((atomVal = networkStream.ReadByte()) != 0) {
                        if (atomVal == -1) throw new EndOfStreamException();
                        strBuffer.Append((char)atomVal);
                       }

                    // These strings are the decimal forms of tmcomms.register100 and
                    // tmcomms.authenticate0.
                    switch (strBuffer.ToString()) { 
                        case "100":
                            msg = proceedRegister(networkStream);
                            break;
                        case "0":
                            msg = proceedMail(networkStream);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.wlog(ex, "ProcessIncomingData", Log.tlog.server);
                msg = ((int)TEOGlobal.tmcomms.error).ToString();
            }

            // Raised outside the try, so subscribers get the handler's result, the error code, or
            // an empty string.
            if (ServerRec!= null)
                this.ServerRec(this, msg);
        }
        #endregion
        #region Mail Functions
       /// <summary>
       /// Sends authenticate0 and reads an encrypted, serialised tsignin. It looks up the account
       /// by its pkey and runs the status check in CheckUser. It then sends authenticated1 and
       /// reads a sub-command: "120" (sendmail120) receives a mail and "110" (getmail110) delivers
       /// waiting mails. Any other sub-command returns an empty string.
       /// </summary>
       public static string proceedMail( NetworkStream stream)
        { string chklog = "";
          string msg = ((int)TEOGlobal.tmcomms.authenticate0).ToString() + (char)0;
          TEOGlobal.tsignin singin = new TEOGlobal.tsignin();
          int atomVal;
           try
            {               
               DataSet res = null;
               

               StringBuilder strBuffer = new StringBuilder();
                
                
               // msg.Length is used as the byte count. This matches because ASCII writes one byte
               // per char, and any non-ASCII char is sent as '?'.
               stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
              
               while ((atomVal = stream.ReadByte()) != 0) {        
                   if (atomVal == -1) throw new EndOfStreamException();
                   strBuffer.Append((char)atomVal);
               }
               try
               {
                  // GetTextC undoes the GetText encryption that proceedRegister uses when it sends
                  // a tsignin back to the client.
                  singin = (TEOGlobal.tsignin)Serialisation.Deserialize(TEOGlobal.GetTextC(strBuffer.ToString()));      
               }
               catch (Exception ex)
               {
                   msg = ((int)TEOGlobal.tmcomms.error).ToString() + (char)0;
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                   Log.wlog(ex, msg, Log.tlog.server);
                   // Returns the exception text, not a status code, after sending the error code
                   // to the client.
                   return ex.Message;
               }

               // SqlText doubles each apostrophe before the value goes inside the quoted literal,
               // so ab'c becomes ab''c.
               res = DB.SQLResultOleDB("SELECT * FROM MUSER WHERE MID='" + SqlText(singin.pkey) +"'");
               
               if (res.Tables[0].Rows.Count ==0)
               {
                   msg = ((int)TEOGlobal.tmcomms.unknown998).ToString() + (char)0;
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                    return ((int)TEOGlobal.tmcomms.unknown998).ToString();
               }
                
               // CheckUser returns an empty string when the account may continue. Otherwise it
               // returns trialEnded2000 or noPayment2001, which is forwarded to the client
               // unchanged.
               chklog = CheckUser(res.Tables[0].Rows[0]["MID"].ToString());
               if (chklog != "")
               {
                   msg = chklog  + (char)0;
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                   return chklog;
               }

               // toUid carries the row's MUSERID, which DeliverMails uses as the FKMUSER filter.
               singin.toUid = res.Tables[0].Rows[0]["MUSERID"].ToString();
               msg = ((int)TEOGlobal.tmcomms.authenticated1).ToString() + (char)0;

               stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
               strBuffer.Clear();

               while ((atomVal = stream.ReadByte()) != 0)
               {
                   if (atomVal == -1) throw new EndOfStreamException();
                   strBuffer.Append((char)atomVal);
               }
                switch (strBuffer.ToString())
                {                  
                    case "120":
                        return GetMail(stream, singin);                    
                    case "110":
                        return DeliverMails(stream, singin);                    
                }                
                return "";
            }
            catch (Exception ex)
            {
                Log.wlog(ex, msg, Log.tlog.server);
               // This one HResult value is reported as timeout1001 and every other failure as
               // error. No reply is written to the client from this catch.
               if (ex.HResult == -2146232800)
               {
                   return ((int)TEOGlobal.tmcomms.timeout1001).ToString();
               }
               else
               {
                   return ((int)TEOGlobal.tmcomms.error).ToString();
               }
            }           
        }
       /// <summary>
       /// Selects this user's MESSAGE rows with TRANSPORT=0. For each row it announces the mail,
       /// sends the Base64 body if the client answers nextmail203, then waits for an
       /// acknowledgement. gotmail121 sets TRANSPORT=1. The error code aborts the session. Any
       /// other reply leaves the row at 0, so it is offered again in the next session. The method
       /// finishes by sending EOC300 and returning allmailssended204.
       /// </summary>
       public static string DeliverMails(NetworkStream stream, TEOGlobal.tsignin signin)
       {
           string msg = "";
           int atomVal;
           StringBuilder strBuffer = new StringBuilder();
           string mailid = "";
           DataSet res = null;
           try
           {
               res = DB.SQLResultOleDB("Select * from Message where FKMUSER='" + signin.toUid + "' AND TRANSPORT=0");
               if (res.Tables[0].Rows.Count == 0)
               {
                   msg = ((int)TEOGlobal.tmcomms.nomail202).ToString() + (char)0;
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                   return ((int)TEOGlobal.tmcomms.nomail202).ToString();
               }
               for (int i = 0; i < res.Tables[0].Rows.Count; i++)
               {
                   // The last row is announced as lastmail201 and earlier rows as delivermail200,
                   // so three rows send 200, 200, 201.
                   if (i == (res.Tables[0].Rows.Count) - 1)
                   {
                       msg = ((int)TEOGlobal.tmcomms.lastmail201).ToString() + (char)0;
                   }
                   else
                   {
                       msg = ((int)TEOGlobal.tmcomms.delivermail200).ToString() + (char)0;
                   }
                   mailid = res.Tables[0].Rows[i]["MESSAGEID"].ToString();
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);

                   strBuffer.Clear();
                   while ((atomVal = stream.ReadByte()) != 0)
                   {
                       if (atomVal == -1) throw new EndOfStreamException();
                       strBuffer.Append((char)atomVal);
                   }
                   if (strBuffer.ToString() == ((int)TEOGlobal.tmcomms.nextmail203).ToString())
                   {
                        // BODY must hold a byte[]. Its Base64 text is pure ASCII, so the byte
                        // count from msg.Length stays exact.
                        msg = Convert.ToBase64String((byte[]) res.Tables[0].Rows[i]["BODY"]) +(char)0;
                        stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);                       
                   }

                   strBuffer.Clear();
                   while ((atomVal = stream.ReadByte()) != 0)
                   {
                       if (atomVal == -1) throw new EndOfStreamException();
                       strBuffer.Append((char)atomVal);
                   }
                   if (strBuffer.ToString() == ((int)TEOGlobal.tmcomms.gotmail121).ToString())
                   {
                       // A row is marked as transported only after the client confirms it.
                       DB.SQLExecuteOleDB("UPDATE MESSAGE SET TRANSPORT=1 WHERE MESSAGEID='" + mailid +"'");
                   }
                   if (strBuffer.ToString() == ((int)TEOGlobal.tmcomms.error).ToString())
                       return ((int)TEOGlobal.tmcomms.error).ToString();
               }
               msg = ((int)TEOGlobal.tmcomms.EOC300).ToString() + (char)0;
               stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
               return ((int)TEOGlobal.tmcomms.allmailssended204).ToString();
           }
           catch (Exception ex)
           {
               Log.wlog(ex, msg, Log.tlog.server);
               if (ex.HResult == -2146232800)            
                   return ((int)TEOGlobal.tmcomms.timeout1001).ToString();
               else
                   return ((int)TEOGlobal.tmcomms.error).ToString();
           }
           finally
           {
               // The finally block disposes the DataSet on every return path, including the early
               // nomail202 and error returns.
               if(res != null)
                   res.Dispose();
           }
       }
       /// <summary>
       /// Sends sendmail120 and reads one NUL-terminated string holding a compressed, serialised
       /// TMail. Whether SaveMail succeeds decides if the client receives gotmail121 or error. A
       /// payload that will not deserialise gets the error reply, and the exception text is
       /// returned.
       /// </summary>
       public static string GetMail(NetworkStream stream, TEOGlobal.tsignin signin)
       {
           string msg = ((int)TEOGlobal.tmcomms.sendmail120).ToString() + (char)0;        
           TMail mail = null;
           int atomVal;
           StringBuilder strBuffer = new StringBuilder();

           try {
               stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);

               while ((atomVal = stream.ReadByte()) != 0) {
                   if (atomVal == -1) throw new EndOfStreamException();
                   strBuffer.Append((char)atomVal);
               }
                
               try {
                   mail = (TMail)(Serialisation.DeSerializeStrCompressed(strBuffer.ToString()));
               }
               catch (Exception exp) {                    
                   msg = ((int)TEOGlobal.tmcomms.error).ToString() + (char)0;
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                   Log.wlog(exp, msg, Log.tlog.server);
                   return exp.Message;
               }

               if (SaveMail(mail, signin))   {
                   msg = ((int)TEOGlobal.tmcomms.gotmail121).ToString() + (char)0;
                   stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                   return ((int)TEOGlobal.tmcomms.gotmail121).ToString();
               }           
               else   {                
                    msg = ((int)TEOGlobal.tmcomms.error).ToString() + (char)0;
                    stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                    return ((int)TEOGlobal.tmcomms.error).ToString();
               }
           }
           catch (Exception ex) {
               Log.wlog(ex, msg, Log.tlog.server);
               if (ex.HResult == -2146232800)
               {
                   return ((int)TEOGlobal.tmcomms.timeout1001).ToString();
               }
               else
               {
                   return ((int)TEOGlobal.tmcomms.error).ToString();
               }
           }
           finally{ 
               // Dispose clears the mail's collections and body once it has been saved or
               // rejected.
               if (mail != null)
                   mail.Dispose();
           }

        }
       /// <summary>
       /// Treats each SelContacts key as a recipient MID. Keys with no MUSER row are skipped
       /// without notice. For every match it inserts one MESSAGE row with TRANSPORT 0, which
       /// DeliverMails later picks up for that recipient. It returns false at the first insert that
       /// does not affect exactly one row, and rows already inserted stay in place. It returns true
       /// when nothing was inserted.
       /// </summary>
       public static bool SaveMail(TMail mail, TEOGlobal.tsignin signin)
       {
           DataSet res = null;
           byte[] bt;
           string id, sub;
           string query;
           OleDbParameter[] parms;
           int okz;

           try{
                  foreach(KeyValuePair<string, string> kvp in mail.SelContacts)
                  { 
                      res = DB.SQLResultOleDB("Select * FROM MUSER WHERE MID='" + SqlText(kvp.Key) + "'");
                      if (res.Tables[0].Rows.Count > 0){
                           // The compressed serialisation comes back as Base64 text, so
                           // FromBase64String gives the raw bytes for the Binary column.
                           // DeliverMails Base64-encodes those bytes again when it sends them.
                           bt = Convert.FromBase64String(Serialisation.SerializeStrCompressed(mail));
                           // The UID column holds the GetText form that InsertUser writes, so
                           // GetTextC turns it back into plain text before it is stored with the
                           // message.
                           id = TEOGlobal.GetTextC((string)res.Tables[0].Rows[0]["UID"]);
                           sub = mail.Subject;
                           // OLE DB binds "?" placeholders by position, so the array order must
                           // match the column list FKMUSER, TRANSPORT, BODY, UID, SUBJECT,
                           // PERMISSIONS.
                           parms = new OleDbParameter[6];
                           parms[0] = new OleDbParameter("?", OleDbType.Guid);
                           parms[0].Value = res.Tables[0].Rows[0]["MUSERID"];
                           parms[1] = new OleDbParameter("?", OleDbType.Integer);
                           parms[1].Value = 0;
                           parms[2] = new OleDbParameter("?", OleDbType.Binary, bt.Length);
                           parms[2].Value = bt;
                           parms[3] = new OleDbParameter("?", OleDbType.VarChar, id.Length);
                           parms[3].Value = id;
                           parms[4] = new OleDbParameter("?", OleDbType.VarChar, sub.Length);
                           parms[4].Value = sub;
                           parms[5] = new OleDbParameter("?", OleDbType.Integer);
                           parms[5].Value = mail.Permissions;
                           query = "INSERT INTO MESSAGE(FKMUSER,TRANSPORT,BODY,UID,SUBJECT,PERMISSIONS) VALUES(";
                           query += "?,?,?,?,?,?)";
                          okz = DB.SQLCommand(query, parms);
                          if (okz != 1) 
                          { 
                              return false;
                          }
                          bt = null;
                      }
                  }
                   return true;
               }
               catch (Exception ex)
               { 
                   Log.wlog(ex, "SaveMail", Log.tlog.server);
                   return false;
               }
               finally{
                   if (res != null)
                       res.Dispose();
               }
           }
        #endregion
        #region Registries
       /// <summary>
       /// Sends register100 and reads an encrypted tsignin. The usertype decides how the company is
       /// checked. After that, the pkey must be new and the user name free before InsertUser runs.
       /// The resulting status is sent to the client. Only after a successful insert does it wait
       /// for gotregresult105, send the completed signin back encrypted, and return the client's
       /// final message.
       /// </summary>
       public static string proceedRegister(NetworkStream stream)
        {
            string msg = ((int)TEOGlobal.tmcomms.register100).ToString() + (char)0;
            Boolean go = false;
            TEOGlobal.tsignin signin = new TEOGlobal.tsignin();
            int atomVal;
            
            try
            {
                StringBuilder strBuffer = new StringBuilder();
                
                stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);

                while ((atomVal = stream.ReadByte()) != 0) { 
                    if (atomVal == -1) throw new EndOfStreamException();
                    strBuffer.Append((char)atomVal);
                   }
                try
                {
                 
                    signin = (TEOGlobal.tsignin)Serialisation.Deserialize(TEOGlobal.GetTextC(strBuffer.ToString()));
                    
                }
                catch (Exception ex)
                {
                    Log.wlog(ex, Log.tlog.server);
                    msg = ((int)TEOGlobal.tmcomms.error).ToString();
                    msg = msg + (char)0;
                    stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                    return msg;
                }               
                msg = "";
                // A usertype other than 0 or 1 leaves msg empty, so the client receives only a NUL
                // and the method returns an empty string.
                switch (signin.usertype)
                {
                    case 0:
                        // For type 0 the company key alone is enough. A missing company is
                        // answered with error, not nocompany104.
                        signin.clientid = CheckCompany(signin.memberid, "", false);
                        if (signin.clientid != "")
                        {
                            if ( !CheckForSytemName(signin.pkey))
                                msg = ((int)TEOGlobal.tmcomms.alreadyregisterred102).ToString();
                            if (msg == "")
                            {
                                if (CheckForUsername(signin.uid))
                                {
                                    if (InsertUser(signin))
                                    {
                                        msg = ((int)TEOGlobal.tmcomms.registered101).ToString();
                                        go = true;
                                    }
                                    else
                                    { msg = ((int)TEOGlobal.tmcomms.error).ToString(); }
                                }
                                else
                                { msg = ((int)TEOGlobal.tmcomms.nameinUse103).ToString(); }
                            }
                        }
                        else
                        { msg = ((int)TEOGlobal.tmcomms.error).ToString(); }
                        break;
                    case 1:
                        signin.clientid = CheckCompany(signin.memberid, signin.comppwd, true);
                        // Every check runs and a later failure overwrites an earlier one. A
                        // missing company together with an already registered pkey reports
                        // alreadyregisterred102, not nocompany104.
                        if (signin.clientid == "") msg = ((int)TEOGlobal.tmcomms.nocompany104).ToString();
                        if (!CheckForSytemName(signin.pkey))
                            msg = ((int)TEOGlobal.tmcomms.alreadyregisterred102).ToString();
                        if (msg == "")
                        {
                            if (CheckForUsername(signin.uid))
                            {
                                if (InsertUser(signin))
                                {
                                    msg = ((int)TEOGlobal.tmcomms.registered101).ToString();
                                    go = true;
                                }
                                else
                                {   msg = ((int)TEOGlobal.tmcomms.error).ToString();    }
                            }
                            else
                            { msg = ((int)TEOGlobal.tmcomms.nameinUse103).ToString(); }
                        }
                        break;
                }
                msg = msg + (char)0;
                stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                if(go)
                {
                      strBuffer.Clear();
                      while ((atomVal = stream.ReadByte()) != 0)
                      { if (atomVal == -1) throw new EndOfStreamException(); strBuffer.Append((char)atomVal); }
                      if (strBuffer.ToString() == ((int)TEOGlobal.tmcomms.gotregresult105).ToString())  
                        {    
                            // The reply includes the clientid filled in by CheckCompany. It is
                            // encrypted with GetText, the inverse of the GetTextC used to read the
                            // request.
                            msg = TEOGlobal.GetText(Serialisation.Serialize(signin)) + (char)0;
                              stream.Write(System.Text.Encoding.ASCII.GetBytes(msg), 0, msg.Length);
                        }
                      
                      else { return strBuffer.ToString(); }
                      strBuffer.Clear();                   
                      while ((atomVal = stream.ReadByte()) != 0)
                      { if (atomVal == -1) throw new EndOfStreamException(); strBuffer.Append((char)atomVal); }
                      // The client's last message becomes this handler's result string.
                      return strBuffer.ToString();
                }
                return msg;
            }
            catch (Exception ex)
            {
                Log.wlog(ex, msg, Log.tlog.server);
                if (ex.HResult == -2146232800)
                {
                    return ((int)TEOGlobal.tmcomms.timeout1001).ToString();
                }
                else
                {
                    return ((int)TEOGlobal.tmcomms.error).ToString();
                }
            }           
        }
       /// <summary>
       /// Lowercases the key before matching. When pwd is true it also requires the company
       /// password. It returns CLIENTID from the first matching row, or an empty string when
       /// nothing matches or the query fails, and callers treat an empty string as no company.
       /// </summary>
       public static string CheckCompany(string memberkey, string companypassword, bool pwd)
       {
            DataSet res = null;
            string query;
           try{
               query = "";
               if (pwd)
                    query = "SELECT * FROM CLIENT WHERE COMPANYKEY='" + SqlText(memberkey.ToLower()) + "' AND COMPANYPWD='" +  SqlText(companypassword) + "'";
                  
               else
               {
                   query = "SELECT * FROM CLIENT WHERE COMPANYKEY='" + SqlText(memberkey.ToLower()) + "'";
               }
               res = DB.SQLResultOleDB(query);

               if (res.Tables[0].Rows.Count > 0) 
               {
                   return res.Tables[0].Rows[0]["CLIENTID"].ToString();
               }
               else
                   return "";
           }
           catch (Exception ex)
           {
               Log.wlog(ex, "ComanyCheck", Log.tlog.server);
               return "";
           }
           finally
           {
               if (res != null)
                   res.Dispose();
           }
       }
       /// <summary>
       /// Writes FIRSTLOGIN as now plus 30 days and USERTYPE as 0. CheckUser therefore answers
       /// trialEnded2000 once those 30 days have passed. It returns true only when exactly one row
       /// was inserted.
       /// </summary>
       public static bool InsertUser(TEOGlobal.tsignin signin)
       {
           string vld;
           int okz;
           try
           {
               DateTime dt = DateTime.Now;
               vld = DB.Unidate(dt.AddDays(30));
               okz =  DB.SQLExecuteOleDB("INSERT INTO MUSER(MID,UID,PWD,FKCLIENT,FIRSTLOGIN,USERTYPE) VALUES('" + SqlText(signin.pkey) +
                   "','" + TEOGlobal.GetText(signin.uid.ToLower()) +  "','" + TEOGlobal.GetText(signin.pwd) + "','" + signin.clientid
                    + "','" + vld + "',0)" );
               if (okz == 1)
               {
                   return true;
               }
               else
               {
                   return false;
               }
           }
           catch (Exception ex)
           {
               Log.wlog(ex, "InsertUser", Log.tlog.server);
               return false;
           }
          
       }
       /// <summary>
       /// Returns true when no MUSER row has this MID yet. A query failure returns false, which
       /// registration reports as already registered.
       /// </summary>
       public static bool CheckForSytemName(string pkey)
       {
           DataSet res = null;
           try
           {
               res = DB.SQLResultOleDB("SELECT * FROM MUSER WHERE MID='" + SqlText(pkey) +"'");
               if (res.Tables[0].Rows.Count > 0)              
                   return false;             
               return true;
           }
           catch (Exception ex)
           {
               Log.wlog(ex, "CheckForSytemName", Log.tlog.server);
               return false;
           }
           finally
           {
               if (res != null)
                   res.Dispose();
           }
       }
       /// <summary>
       /// Compares UID with GetText of the lowercased name, the same form InsertUser writes. It
       /// finds a match only if GetText returns the same text for the same input.
       /// </summary>
       public static bool CheckForUsername(string uid)
       {
           DataSet res = null;
           try
           {
               res = DB.SQLResultOleDB("SELECT * FROM MUSER WHERE UID='" + TEOGlobal.GetText(uid.ToLower()) +"'");
               if (res.Tables[0].Rows.Count > 0)              
                   return false;             
               return true;
           }
           catch (Exception ex)
           {
               Log.wlog(ex, "CheckForUsername", Log.tlog.server);
               return false;
           }
           finally
           {
               if (res != null)
                   res.Dispose();
           }
       }
       #endregion
        #region connection

        /// <summary>
        /// Applies the TEOGlobal send and receive timeouts to each client before queuing it. The
        /// event is set on both the success and failure paths so that start never waits forever
        /// after a failed accept.
        /// </summary>
        private void ProcessIncomingConnection(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            try
            {
                TcpClient client= listener.EndAcceptTcpClient(ar);
                client.SendTimeout =  TEOGlobal.SendTimeout;
                client.ReceiveTimeout =TEOGlobal.ReceiveTimeout;

                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessIncomingData), client);

                tcpClientConnected.Set();

            }
            catch 
            { tcpClientConnected.Set(); }

        }

        /// <summary>
        /// start loops until running is cleared, so it gets its own thread to keep the caller free.
        /// </summary>
        public  void startListetener()
        {
          listhread = new System.Threading.Thread(new System.Threading.ThreadStart(start));
            listhread.Start();
        }

        /// <summary>
        /// Listens on the loopback address only, so only processes on the same machine can connect.
        /// </summary>
        public void start()
        {
            running = true;
            IPEndPoint m_EndPointTCPIP = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 50013);
            listener = new TcpListener(m_EndPointTCPIP);
            listener.Start();

            while (running)
            {
                tcpClientConnected.Reset();
                listener.BeginAcceptTcpClient(new AsyncCallback(ProcessIncomingConnection), listener);  
                tcpClientConnected.WaitOne();
            }
        }

        #endregion
        /// <summary>
        /// Checks whether the FIRSTLOGIN deadline has passed. If it has, USERTYPE 0 gives
        /// trialEnded2000 and USERTYPE 1 gives noPayment2001. A future deadline, any other type, a
        /// missing row or any exception (such as a NULL column failing the cast) returns an empty
        /// string, so proceedMail continues.
        /// </summary>
        public static string CheckUser(string id)
        {
            DataSet res = null;
            int usertype = 0;
            try{


                res = DB.SQLResultOleDB("SELECT FIRSTLOGIN,USERTYPE FROM MUSER WHERE MID='" + SqlText(id) + "'");

                if (res.Tables[0].Rows.Count > 0)
                {
                    usertype = (int)res.Tables[0].Rows[0]["USERTYPE"];
                    DateTime dt = (DateTime)res.Tables[0].Rows[0]["FIRSTLOGIN"];
                    if (DateTime.Now > dt && usertype == 0)
                        return ((int)TEOGlobal.tmcomms.trialEnded2000).ToString();
                    if (DateTime.Now > dt && usertype == 1)
                        return ((int)TEOGlobal.tmcomms.noPayment2001).ToString();
                }
            }
            catch (Exception ex) {
                Log.wlog(ex, Log.tlog.server);
                return "";
            }
            finally {
                if (res != null)
                    res.Dispose();
            }
            return "";
        }
        /// <summary>
        /// A null value is passed through unchanged rather than throwing.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
    }

    }
