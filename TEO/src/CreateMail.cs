/*
 * Builds mails locally and files them in the inbox through Client.ProceedMail, without any server
 * exchange. SendFailed turns an outgoing block that could not be delivered into an error notice,
 * and CreateWMail composes a welcome mail whose sender comes from a contact row in the local
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace TEO
{
    public class CreateMail
    {
        /// <summary>
        /// Nachricht an Sender das der Zustellserver nicht bekannt ist
        /// </summary>
        /// <param name="block"></param>
        /// <param name="server"></param>
        public static void SendFailed(TEOGlobal.tblock block, String server)
        {
            // Registration blocks carry no mail, so only other commands with a value are
            // processed; block.value must be a compressed serialized TMail.
            if (block.value != null && block.mcomm != TEOGlobal.tmcomms.register100)
            {
                TMail lmail = (TMail)Serialisation.DeSerializeStrCompressed(block.value);
                String tostr = "";
                foreach (KeyValuePair<String, String> contacts in lmail.SelContacts)
                {
                    // Each contact value must contain a ':'; the part after the first colon is
                    // compared with the failed server. Example: with server "host1", a value
                    // "user:host1" adds "user:host1;" to tostr, while "user:host2" is skipped.
                    String[] strarr = contacts.Value.Split(':');
                    if (strarr[1] == server) { tostr += contacts.Value + ";"; }
                }

                String msgtext = "<br>From " + TEOGlobal.GetTextC(lmail.FROM) + "   To " + tostr + "<br>";
                msgtext += "Subject " + lmail.Subject + "<br>";
                msgtext += "Sent " + lmail.Sended.ToString() + "<br>";
                msgtext += "<br>Unable to deliver. Unknow host :" + server + "<br>----------------------------------------------------<br><br>";
                // The notice travels as the ADDTEXT property and the subject gets a prefix, while
                // the body and the remaining fields stay unchanged.
                lmail.Properties.Add("ADDTEXT", msgtext);
                lmail.Subject = "ERROR: Unknow Server " + lmail.Subject;
                Client.ProceedMail(lmail);
            }
        }

        /// <summary>
        /// "Willkommensmail" wenn TMail im client erstellt wurde, hier wird eine Mail simuliert
        /// </summary>
        public static void CreateWMail()
        {
            try {
                TMail wmail = new TMail();
                //Absender
                string contable;
                // The welcome sender must already exist in CONTACTS; without that row nothing is
                // created and nothing is logged.
                DataSet wddataset = DB.SQLResult("SELECT * FROM CONTACTS WHERE UID='Welcome-Team:mail.example'");
                if (wddataset.Tables[0].Rows.Count > 0)
                {
                    wmail.SelContacts.Add((String)wddataset.Tables[0].Rows[0]["MID"], (String)wddataset.Tables[0].Rows[0]["UID"]);
                    wmail.FROM = TEOGlobal.GetText((String)wddataset.Tables[0].Rows[0]["UID"]);
                    wmail.Sended = DateTime.Now;
                    wmail.Pkey = TEOGlobal.signin.pkey;
                    wmail.Subject = "Welcome";
                    wmail.Permissions = TEOGlobal.permPlainText;
                    // Password is set from TEOGlobal.cpwd, used by GetTextP together with Pkey and
                    // Index to produce the body, and then replaced by its GetText form before the
                    // mail is stored.
                    wmail.Password = TEOGlobal.cpwd("");


                    contable = "Welcome to TEO!";
                    contable += "<br><br>Your account is sucessfully registered at " + TEOGlobal.signin.server;
                    contable += "<br>Your TEO address is " + TEOGlobal.GetTextC(TEOGlobal.signin.uid);
                    contable += "<br><br>Regards";
                    contable += "<br>The WELROZO Team";
                    contable += "<br><br>This is a notification-only email.";
                    contable += "<br>For questions, please mail to TEO : Welcome-Team:mail.example";
                    contable += "<br>You can find the adress in your contacts.";
                                       
                    wmail.Body = TEOGlobal.GetTextP("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r"
                                  + "<br><HTML><HEAD>\r"
                                  + "<br><META content=\"text/html; charset=unicode\" http-equiv=Content-Type>\r"
                              + "<br><META name=GENERATOR content=\"MSHTML 11.00.10240.16566\"></HEAD>\r"
                              + "<br><BODY>" + contable + "</BODY></HTML>\r<br>", wmail.Pkey, wmail.Password,wmail.Index);
                    wmail.Password = TEOGlobal.GetText(wmail.Password);

                    Client.ProceedMail(wmail);
                }
            }
            catch (Exception wmex)
            {
                // Errors are only logged; the caller gets no sign that the welcome mail is
                // missing.
                Log.wlog(wmex, Log.tlog.client);
            }
        }
    }
}
