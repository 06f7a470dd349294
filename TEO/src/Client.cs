/*
 * Runs one request against a TEO server on a thread-pool thread and reports the outcome as a
 * string through the ClientRec event. setServer must be called first to fix host and port; start
 * then queues Work, which resolves the host, connects with the global timeouts and dispatches on
 * the block's command to GetMail, proceedRequest or SendMail. These three exchange ASCII text
 * frames, each ended by a zero byte and read back one byte at a time. Received mails and new
 * registrations are written to the local SQL Server Compact database, and TEOGlobal.inProgress is
 * cleared once a connected exchange ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;
namespace TEO
{
    public class Client
    {
        /// <summary>
        /// Handler signature for ClientRec; msg carries the result code or reply text produced by
        /// Work and its handlers.
        /// </summary>
        public delegate void clientreceive(object sender, string msg);
        /// <summary>
        /// Raised from the thread-pool thread that runs Work, so subscribers that touch UI state
        /// must marshal the call themselves.
        /// </summary>
        public event clientreceive ClientRec;
        /// <summary>
        /// Target endpoint, written by setServer and read by every later Work call; all requests
        /// started on this instance share these two fields.
        /// </summary>
        int port;
        string server;
        /// <summary>
        /// Stores the host name or address and the port; if sport is not a valid integer, TryParse
        /// leaves port at 0, so the later connect targets port 0.
        /// </summary>
        public void setServer(string sport, string sserver)
        {
            server = sserver;
            int.TryParse(sport, out port);
        }
        /// <param name="obj"></param> Block zum Versenden
        private void Work(Object obj)
        {
            try
            {
                // serversendfailed selects between the connection-failure path and the dispatch
                // below; resultstr carries the code that is raised through ClientRec.
                bool serversendfailed = false;
                string resultstr = "";
                System.Net.IPAddress ipadr = null;
                // GetHostEntry accepts host names or literal addresses; a host that cannot be
                // resolved throws here and lands in the outer catch, which reports unknownserver.
                System.Net.IPHostEntry hostaddress = System.Net.Dns.GetHostEntry(server);

                if ((hostaddress != null) && (hostaddress.AddressList != null) && (hostaddress.AddressList.Length > 0))
                {
                    // Only the first resolved address is used; further entries in the list are
                    // never tried.
                    ipadr = hostaddress.AddressList[0];
                }

                System.Net.IPEndPoint ep;
                if (ipadr != null)
                {
                    ep = new System.Net.IPEndPoint(ipadr, port);
                }
                else 
                {
                    // Fallback when resolution returns no addresses: server is parsed as a literal
                    // IP, which throws FormatException for anything else and ends in the outer
                    // catch.
                    ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(server), port);
                }
                System.Net.Sockets.TcpClient client =
                    new System.Net.Sockets.TcpClient();

                try
                {
                    // The timeouts apply to every blocking read and write in the handlers, so a
                    // silent server ends in an IOException that the handler's catch turns into a
                    // code instead of blocking the pool thread.
                    client.SendTimeout = TEOGlobal.SendTimeout;
                    client.ReceiveTimeout = TEOGlobal.ReceiveTimeout;
                    client.Connect(ep);
                    
                }
                catch (Exception exl)
                {
                    //Server nicht verfügbar
                    Log.wlog(exl, Log.tlog.client);
                    client.Close();
                    // The pending block becomes a failure notice in the local inbox (SendFailed
                    // itself skips register100 blocks), and the caller receives
                    // connectionrefused1000 as its decimal text.
                    CreateMail.SendFailed((TEOGlobal.tblock)obj, server);
                    serversendfailed = true;
                    resultstr = ((int)TEOGlobal.tmcomms.connectionrefused1000).ToString();                    
                    if (ClientRec != null)
                    {
                        ClientRec(this, resultstr);
                    }
                }
                if (serversendfailed == false)
                {
                    StringBuilder strb = new StringBuilder();
                    // The using block disposes the stream before client.Close below, so each
                    // handler must complete its whole exchange inside it.
                    using (NetworkStream stream = client.GetStream())
                    {
                        if (obj is TEOGlobal.tblock)
                        {
                            // Each handler returns a result string that is raised through
                            // ClientRec; a command other than these three raises no event and just
                            // closes the connection.
                            switch (((TEOGlobal.tblock)obj).mcomm)
                            {
                                case TEOGlobal.tmcomms.getmail110:
                                    resultstr = GetMail(stream, (TEOGlobal.tblock)obj);
                                    if (ClientRec != null)
                                    {
                                        ClientRec(this, resultstr);
                                    }
                                    TEOGlobal.inProgress = false;
                                    break;
                                case TEOGlobal.tmcomms.register100:
                                    resultstr = proceedRequest(stream, (TEOGlobal.tblock)obj);
                                    if (ClientRec != null)
                                    {
                                        ClientRec(this, resultstr);
                                    }
                                    TEOGlobal.inProgress = false;                               
                                    break;
                                case TEOGlobal.tmcomms.sendmail120:
                                    resultstr = SendMail(stream, (TEOGlobal.tblock)obj);
                                    if (ClientRec != null)
                                    {
                                        ClientRec(this, resultstr);
                                    }
                                    TEOGlobal.inProgress = false;
                                    break;

                            }
                        }
                    }
                    


                    client.Close();
                    // Clearing the flag here also covers commands that none of the cases handle.
                    TEOGlobal.inProgress = false;
                    if (ClientRec != null && strb.Length > 0)
                    {
                        ClientRec(this, strb.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached on resolution failure, an invalid literal address or any error outside
                // the handlers' own catches; register100 blocks skip the failure notice.
                Log.wlog(ex, "work(obj) client", Log.tlog.client);
                if (((TEOGlobal.tblock)obj).mcomm != TEOGlobal.tmcomms.register100)
                { CreateMail.SendFailed((TEOGlobal.tblock)obj, server); }
                if (ClientRec != null)
                {
                    ClientRec(this, ((int)TEOGlobal.tmcomms.unknownserver).ToString());
                }
            }
            finally
            {
                // A full collection plus waiting for finalizers runs after every request, success
                // or failure, and holds the pool thread until the finalizers finish.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Bearbeiten der Antwort des Server auf Befehl 110
        /// </summary>
        /// <param name="stream"></param> Streamdaten mit Server
        /// <param name="block"></param> Datenblock mit TEO Daten
        /// <returns></returns> Fehlermeldung als string, wenn Fehler aufgetreten sind wird der gelesene Datensatz zurückgegeben
        private string GetMail(NetworkStream stream, TEOGlobal.tblock block)
        {
            // rsp holds the frame being sent; after the first write the same text is compared with
            // the server's echo.
            string rsp = "0";
            StringBuilder buffer = new StringBuilder();
            // A frame is the ASCII text plus a terminating zero byte; for "0" the two bytes 0x30
            // 0x00 are written. str.Length matches the byte count because ASCII encodes one byte
            // per char.
            string str = rsp + '\0';
            TMail tmail = null;
            bool endofstream = false;
            
            try
            {
                int input;
                stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                // Reads one byte at a time until the zero terminator; -1 means the peer closed the
                // stream and becomes EndOfStreamException, which the catch turns into the error
                // code. Each byte is cast straight to a char.
                while ((input = stream.ReadByte()) != '\0')
                {
                    if (input == -1) throw new EndOfStreamException();
                    buffer.Append((char)input);
                }
                // If the server does not echo "0", no signin is sent and the next frame is read
                // directly as the status.
                if (buffer.ToString() == rsp)
                {
                    //Anmeldung am Server
                    string ms = TEOGlobal.GetText(Serialisation.Serialize(TEOGlobal.signin));
                    str = ms + '\0';
                    stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                }
                buffer.Clear();
                
                while ((input = stream.ReadByte()) != '\0')
                {
                    if (input == -1) throw new EndOfStreamException();
                    buffer.Append((char)input);
                }
                // These four status codes end the exchange and go to the caller unchanged; "1"
                // continues with the download.
                if (buffer.ToString() == ((int)TEOGlobal.tmcomms.unknown998).ToString())
                {
                    return ((int)TEOGlobal.tmcomms.unknown998).ToString();
                }
                if (buffer.ToString() == ((int)TEOGlobal.tmcomms.error).ToString())
                {
                    return ((int)TEOGlobal.tmcomms.error).ToString();
                }
                if (buffer.ToString() == ((int)TEOGlobal.tmcomms.trialEnded2000).ToString())
                {
                    return ((int)TEOGlobal.tmcomms.trialEnded2000).ToString();
                }
                if (buffer.ToString() == ((int)TEOGlobal.tmcomms.noPayment2001).ToString())
                {
                    return ((int)TEOGlobal.tmcomms.noPayment2001).ToString();
                }
                if (buffer.ToString() == "1")
                {
                    // The getmail110 code is sent as its decimal text to start the mail transfer.
                    rsp = ((int)TEOGlobal.tmcomms.getmail110).ToString();
                    buffer.Clear();
                    str = rsp + '\0';
                    stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                    // Each pass reads a status frame, requests one mail with "203", stores it and
                    // acknowledges it with "121". "202" and the error code stop immediately.
                    while (!(endofstream))
                    {
                        buffer.Clear();
                        while ((input = stream.ReadByte()) != '\0')
                        {
                            if (input == -1) throw new EndOfStreamException();
                            buffer.Append((char)input);
                        }
                        if (buffer.ToString() == "202")
                        {
                            return "202";
                        }
                        if (buffer.ToString() == ((int)TEOGlobal.tmcomms.error).ToString())
                        {
                            return ((int)TEOGlobal.tmcomms.error).ToString();
                        }
                        // "200" keeps endofstream false and "201" sets it true; either way a mail
                        // follows, so with "201" the loop ends only after that last mail is
                        // stored. Any other status also goes on to request a mail.
                        if (buffer.ToString() == "200")
                        {
                            endofstream = false;
                        }
                        if (buffer.ToString() == "201")
                        {
                            endofstream =true;
                        }
                        if (buffer.ToString() == ((int)TEOGlobal.tmcomms.error).ToString())
                        {
                            return ((int)TEOGlobal.tmcomms.error).ToString();
                        }
                        // "203" requests the mail belonging to the status frame just read.
                        rsp = "203";
                        buffer.Clear();
                        str = rsp + '\0';
                        stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                        while ((input = stream.ReadByte()) != '\0')
                        {
                            if (input == -1) throw new EndOfStreamException();
                            buffer.Append((char)input);
                        }
                        try
                        {
                            // The mail frame is a compressed serialized TMail. If it cannot be
                            // read, the server gets an error frame and the download stops, while
                            // mails stored in earlier passes stay in the archive.
                            tmail = (TMail)Serialisation.DeSerializeStrCompressed(buffer.ToString());
                        }
                        catch (Exception exdx)
                        {
                            rsp = ((int)TEOGlobal.tmcomms.error).ToString();
                            buffer.Clear();
                            str = rsp + '\0';
                            stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                            Log.wlog(exdx, "deserialize mail", Log.tlog.client);                            
                            return ((int)TEOGlobal.tmcomms.error).ToString();
                        };

                        // Stored before acknowledging: a database exception from ProceedMail
                        // propagates to the outer catch, so the server never receives "121" for
                        // this mail.
                        Client.ProceedMail(tmail);
                        // "121" acknowledges the stored mail; the loop then reads the next status
                        // frame.
                        rsp = "121";
                        buffer.Clear();
                        str = rsp + '\0';
                        stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                        
                    }
                }
                // Also returned when the status after the handshake is none of the checked codes
                // and not "1", so "205" alone does not show that any mail was read.
                return "205";
                        
            }
            catch (Exception ex)
            {
                Log.wlog(ex, "Getmail", Log.tlog.client);
                // This particular HResult is reported as "1001"; every other exception is reported
                // as the error code.
                if (ex.HResult == -2146232800)
                {
                    return "1001";
                }
                else
                {
                    return ((int)TEOGlobal.tmcomms.error).ToString();
                }
            }
            finally
            {
                // Disposes the most recently read mail on every exit path: normal return, early
                // return or the catch.
                if (tmail != null)
                {
                    tmail.Dispose();
                    
                }

            }
            

        }
        /// <summary>
        /// Einfügen der eingelesenen Daten in die Datenbank ARCHIV
        /// </summary>
        /// <param name="mail"></param>
        public static void ProceedMail(TMail mail)
        {
            // Files the mail in the inbox folder of the current user TEOGlobal.ID. BODY holds the
            // whole TMail, compressed and serialized, converted from its Base64 text back to raw
            // bytes, while the other columns copy single fields of the mail.
            System.Data.SqlServerCe.SqlCeParameter[] param = new System.Data.SqlServerCe.SqlCeParameter[8];

            param[0] = new System.Data.SqlServerCe.SqlCeParameter("@FKFOLDER", TEOGlobal.folderinbox);
            param[1] = new System.Data.SqlServerCe.SqlCeParameter(("@FKMUSER"), TEOGlobal.ID);
            param[2] = new System.Data.SqlServerCe.SqlCeParameter(("@FROMUSER"), mail.FROM);
            param[3] = new System.Data.SqlServerCe.SqlCeParameter(("@SENDED"), mail.Sended);
            //Komprimierter Inahlt
            param[4] = new System.Data.SqlServerCe.SqlCeParameter(("@BODY"), Convert.FromBase64String(Serialisation.SerializeStrCompressed(mail)));
            param[5] = new System.Data.SqlServerCe.SqlCeParameter(("@SUBJECT"), mail.Subject);
            param[6] = new System.Data.SqlServerCe.SqlCeParameter(("@PERMISSIONS"), mail.Permissions);
            // The CREDITS column receives the mail's Pkey value.
            param[7] = new System.Data.SqlServerCe.SqlCeParameter(("@CREDITS"), mail.Pkey);

            String commandexecute = "INSERT INTO ARCHIV (FKFOLDER,FKMUSER,FROMUSER,SENDED,BODY,SUBJECT,PERMISSIONS,CREDITS) VALUES(";
            commandexecute += "@FKFOLDER,@FKMUSER,@FROMUSER,@SENDED,@BODY,@SUBJECT,@PERMISSIONS,@CREDITS)";

            // This DB.SQLCommand overload lets database exceptions escape to the caller; a row
            // count other than 1 is only logged and the method still returns normally.
            int num = DB.SQLCommand(commandexecute, param);
            if (num != 1) { Log.wlog("Error saving incomimg Mail", Log.tlog.client); };
        }

        /// <summary>
        /// Versenden einer Mail
        /// </summary>
        /// <param name="stream"></param> Serverstream
        /// <param name="block"></param> zu versendender Block
        /// <returns></returns> Fehlernummer als string
        private string SendMail(NetworkStream stream, TEOGlobal.tblock block)
        {
            // Performs the same sign-in handshake as GetMail, then sends "120". Only when the
            // server echoes "120" is block.value, the compressed serialized mail, sent, and the
            // server's next frame becomes the result. A different echo is returned as is. A
            // handshake status other than unknown998, error or "1", including trialEnded2000 and
            // noPayment2001, yields an empty string.
            string rsp,resultstr;
            StringBuilder buffer;
            string str;
            try
            {
                rsp = "0";
                buffer = new StringBuilder();
                str = rsp + '\0';
                stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                int input;
                while ((input = stream.ReadByte()) != '\0')
                {
                    if (input == -1) throw new EndOfStreamException();
                    buffer.Append((char)input);
                }
                if (buffer.ToString() == rsp)
                {
                    //Anmeldung am Server
                    string ms = TEOGlobal.GetText(Serialisation.Serialize(TEOGlobal.signin));
                    str = ms + '\0';
                    stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);

                }
                buffer.Clear();
                while ((input = stream.ReadByte()) != '\0')
                {
                    if (input == -1) throw new EndOfStreamException();
                    buffer.Append((char)input);
                }
                if (buffer.ToString() == ((int)TEOGlobal.tmcomms.unknown998).ToString())
                {
                    return ((int)TEOGlobal.tmcomms.unknown998).ToString();
                }
                if (buffer.ToString() == ((int)TEOGlobal.tmcomms.error).ToString())
                {
                    return ((int)TEOGlobal.tmcomms.error).ToString();
                }
                if (buffer.ToString() == "1")
                {
                    rsp = "120";
                    buffer.Clear();
                    str = rsp + '\0';
                    stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                    while ((input = stream.ReadByte()) != '\0')
                    {
                        if (input == -1) throw new EndOfStreamException();
                        buffer.Append((char)input);
                    }
                    if (buffer.ToString() == "120")
                    {
                        rsp = block.value;
                        str = rsp + '\0';
                        stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                        buffer.Clear();
                        while ((input = stream.ReadByte()) != '\0')
                        {
                            if (input == -1) throw new EndOfStreamException();
                            buffer.Append((char)input);
                        }
                        return buffer.ToString();
                    }
                    else
                    {
                        return buffer.ToString();
                    }                    
                }
                return "";
            }
            catch (Exception exd)
            {
                Log.wlog(exd, "Client " + block.mcomm.ToString(), Log.tlog.client);
                // Same HResult mapping as GetMail: this value gives "1001", everything else the
                // error code.
                if (exd.HResult == -2146232800)
                {
                    resultstr = "1001";
                }
                else
                {
                    resultstr = ((int)TEOGlobal.tmcomms.error).ToString();
                }
                return resultstr;
            }
        }

        /// <summary>
        /// Registrieren des Client am Server, Einlesen der Kennung
        /// </summary>
        /// <param name="stream"></param> Sreamdaten mit Server
        /// <param name="block"></param> unserer Datenblock
        /// <returns></returns> Fehler als string
        private string proceedRequest(NetworkStream stream,TEOGlobal.tblock block)
        {
            // Registration exchange: sends the command code as decimal text and, if the server
            // echoes it exactly, sends block.value. A reply of "101" is answered with "105", after
            // which the server sends the new account data; it is passed through GetTextC,
            // deserialized to tsignin and saved by SaveRegUser. Success is confirmed with "106"
            // and reported as "101"; a failed decode or save sends an error frame and returns the
            // error code. Any other reply is returned unchanged.
            try
            {
                string rsp = ((int)block.mcomm).ToString();
                StringBuilder buffer = new StringBuilder();
                string str = rsp + '\0';
                
                stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                int input;
                while ((input = stream.ReadByte()) != '\0')
                {
                    if (input == -1) throw new EndOfStreamException();
                    buffer.Append((char)input);
                }
                if (buffer.ToString() == rsp)
                {
                    str = block.value + '\0';
                    stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                }
                buffer.Clear();
                while ((input = stream.ReadByte()) != '\0')
                {
                    if (input == -1) throw new EndOfStreamException();
                    buffer.Append((char)input);
                }
                string recd = buffer.ToString();
                switch (recd)
                {
                    case "101":
                        str = "105" + '\0';
                        stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                        buffer.Clear();
                        while ((input = stream.ReadByte()) != '\0')
                        {
                            if (input == -1) throw new EndOfStreamException();
                            buffer.Append((char)input);
                        }

                        try
                        {
                            TEOGlobal.tsignin signin = (TEOGlobal.tsignin)Serialisation.Deserialize(TEOGlobal.GetTextC(buffer.ToString()));
                            // A false result leaves the try and takes the same error path below as
                            // an exception does.
                            if (SaveRegUser(signin))
                            {
                                str = "106" + '\0';
                                stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                                return "101";
                            }

                        }
                        catch (Exception exs)
                        {
                            Log.wlog(exs, "Client " + block.mcomm.ToString(), Log.tlog.client);
                        }
                        str = ((int)TEOGlobal.tmcomms.error).ToString() + '\0';
                        stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                        return ((int)TEOGlobal.tmcomms.error).ToString();
                    default:
                        return recd;
                }
                
            }
            catch (Exception exr)
            {
                Log.wlog(exr, "Client " + block.mcomm.ToString(), Log.tlog.client);
                // Same HResult mapping as the other handlers: this value gives "1001", everything
                // else the error code.
                if (exr.HResult == -2146232800)
                {
                    return "1001";
                }
                else
                {
                    return ((int)TEOGlobal.tmcomms.error).ToString();
                }
            }
        }

        /// <summary>
        /// Neu angemeldeten User in die Datenbak MUSER und CONTACTS eintragen
        /// </summary>
        /// <param name="signin"></param> Daten des neuen User
        /// <returns></returns>  true - alles ok
        private bool SaveRegUser(TEOGlobal.tsignin signin)
        {
            // Creates the local account: a new GUID becomes MUSERID, and the MUSER row stores uid
            // and pwd in their TEOGlobal.GetText form. A CONTACTS row then links signin.uid as
            // received and the pkey to that GUID. Null fields are stored as empty strings. An
            // insert that does not affect exactly one row, or any exception, yields false.
            try
            {
                string nguid = System.Guid.NewGuid().ToString(); ;
                string commandstr = "";
                int sqlresult = 0;
                commandstr = "INSERT INTO MUSER (MUSERID,SERVER,PORT,UID,PWD,CREDITS,FKCLIENT) VALUES(@MUSERID,@SERVER,@PORT,@UID,@PWD,@CREDITS,@FKCLIENT)";
                System.Data.SqlServerCe.SqlCeParameter[] param = new System.Data.SqlServerCe.SqlCeParameter[7];
                param[0] = new System.Data.SqlServerCe.SqlCeParameter("@MUSERID", nguid);
                param[1] = new System.Data.SqlServerCe.SqlCeParameter("@SERVER", signin.server ?? "");
                param[2] = new System.Data.SqlServerCe.SqlCeParameter("@PORT", signin.port ?? "");
                param[3] = new System.Data.SqlServerCe.SqlCeParameter("@UID", TEOGlobal.GetText(signin.uid) ?? "");
                param[4] = new System.Data.SqlServerCe.SqlCeParameter("@PWD", TEOGlobal.GetText(signin.pwd) ?? "");
                param[5] = new System.Data.SqlServerCe.SqlCeParameter("@CREDITS", signin.pkey ?? "");
                param[6] = new System.Data.SqlServerCe.SqlCeParameter("@FKCLIENT", signin.clientid ?? "");
                sqlresult = DB.SQLCommand(commandstr, param);
                if (sqlresult != 1) { return false; }

                // TEOGlobal.ID and CLIENTID are set between the two inserts, so they remain set
                // even when the CONTACTS insert then fails and false is returned.
                TEOGlobal.ID = nguid;
                TEOGlobal.CLIENTID = signin.clientid;

                commandstr = "INSERT INTO CONTACTS(UID,MID,FKCLIENT,FKMUSER) VALUES(@UID,@MID,@FKCLIENT,@FKMUSER)";
                param = new System.Data.SqlServerCe.SqlCeParameter[4];
                param[0] = new System.Data.SqlServerCe.SqlCeParameter("@UID", signin.uid ?? "");
                param[1] = new System.Data.SqlServerCe.SqlCeParameter("@MID", signin.pkey ?? "");
                param[2] = new System.Data.SqlServerCe.SqlCeParameter("@FKCLIENT", signin.clientid ?? "");
                param[3] = new System.Data.SqlServerCe.SqlCeParameter("@FKMUSER", nguid);
                sqlresult = DB.SQLCommand(commandstr, param);
                if (sqlresult != 1) { return false; }
                // Only after both inserts succeed does the global signin take the GetText form of
                // the new uid, the same form stored in MUSER.
                TEOGlobal.signin.uid = TEOGlobal.GetText(signin.uid);
                return true;

            }
            catch (Exception ex)
            {
                Log.wlog(ex, "savereguser", Log.tlog.client);
                return false;
            }
        }

        /// <summary>
        /// Queues Work on the thread pool and returns at once; the outcome arrives later through
        /// ClientRec. Nothing here serializes calls, so several started requests can run at the
        /// same time on one instance.
        /// </summary>
        public void start(Object value)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Work), value);
        }
    }
}
