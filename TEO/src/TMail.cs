/*
 * Holds one mail: body, subject, recipients, attachments, properties and permissions, marked
 * serialisable so it can be carried as a compressed serialised string. Prepeare encrypts the body
 * and attachment values in place with GetTextP. The key comes from the signed-in pkey, the mail
 * password and Index, which is the seconds of Sended, and Prepeare then replaces the password with
 * its GetText form. On the server, GetMail deserialises the mail and SaveMail reads its
 * SelContacts keys, Subject and Permissions. Dispose clears the collections and body.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TEO
    {
    [Serializable]
    public class TMail : IDisposable
        {        
        #region vars
        private Dictionary<string, string> attachments = new Dictionary<string, string>();
        private Dictionary<string, string> selconttacts = new Dictionary<string, string>();
        private Dictionary<string, object> properties = new Dictionary<string, object>();
        private string body = "";
        private List<string> receiver = new List<string>();
        private string creditsPart2 = System.Environment.UserDomainName;
        private DateTime sended;
        private int permissions;
        private string subject = "";
        private string pkey;
        private string password = "";
        private string from = "";
        #endregion
       
        public TMail()
            { }

        #region properties
        public Dictionary<string, string> Attachments
            {
                get { return attachments; }
                set { attachments = value; }
            }     
        public string Body
            {
                get { return body; }
                set { body = value; }
            }           
        public List<string> Receiver           
            {
                get { return receiver; }
                set { receiver = value; }
            }
        public int Permissions
            { get { return permissions; } set { permissions = value; } }
        public string FROM            
            {
                get { return from; }
                set { from = value; }
            }
        public string Pkey
            {
                get { return pkey; }
                set { pkey = value; }
            }
        public Dictionary<string,string> SelContacts            
            {
                get { return selconttacts; }
                set { selconttacts = value; }
            }     
        public string Subject            
            {
                get { return subject; }
                set { subject = value; }
            }      
        public string Password            
            {
                get { return password; }
                set { password = value; }
            }
        public DateTime Sended            
            {
                get { return sended; }
                set { sended = value; }
            }
        public Dictionary<string, object> Properties
            {
                get { return properties; }
                set { properties = value; }
            }
        #endregion
        /// <summary>
        /// Sended must be set before this runs, since its seconds choose the key slice. The
        /// password needs at least eight characters and the signed-in pkey at least sixteen. A
        /// second call would encrypt again and throw ArgumentException when adding the PWDC key a
        /// second time.
        /// </summary>
        public void Prepeare()
        {
            // The encrypted values go into a new dictionary because changing attachments while
            // enumerating it would throw InvalidOperationException.
            Dictionary<string, string> replace = new Dictionary<string, string>();
            body = TEOGlobal.GetTextP(body, TEOGlobal.signin.pkey, password, this.Index);
            subject = TEOGlobal.PrepSubject(subject);
            foreach (KeyValuePair<string, string> kvp in attachments)
            {
                replace.Add(kvp.Key, TEOGlobal.GetTextP(kvp.Value, TEOGlobal.signin.pkey, password, this.Index));
            }
            // Encrypts a fixed marker with the same key as the body and stores it under PWDC.
            properties.Add("PWDC", TEOGlobal.GetTextP("88A88E5", TEOGlobal.signin.pkey, password, this.Index));

            password = TEOGlobal.GetText(password);
            attachments = replace;
            }
            /// <summary>
            /// Always between 0 and 59, so a Sended time of 10:15:42 gives 42 as the GetTextP slice
            /// offset.
            /// </summary>
            public int Index            
            {
            get { return sended.Second; }            
            }
        /// <summary>
        /// Clears the collections and the body but leaves subject, password and the other fields
        /// set.
        /// </summary>
        public void Dispose()
        {
            attachments.Clear();
            selconttacts.Clear();
            properties.Clear();
            receiver.Clear();
            body = "";
        }
        }
    }
