/*
 * Builds a single WinForms window in code for registering, saving a sign-in, sending and fetching
 * mails, and reading the inbox. Register, Send and Receive each put a command and an optional
 * value into a TEOGlobal.tblock and hand it to Start, which sends it through a new Client. The
 * Client's answer is posted back to the form's thread and handled by Result, which refreshes the
 * inbox list from ARCHIV rows. Selecting a row deserializes its stored BODY and decrypts it
 * through MailText with the password typed on the right.
 */
using System;
using System.Data;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using TEO;

namespace TEOClient
{
    class MainForm : Form
    {
        private TextBox txtServer, txtPort, txtAddress, txtPassword, txtCompanyKey, txtCompanyPwd, txtKey;
        private TextBox txtToAddress, txtToKey, txtSubject, txtMailPassword, txtText;
        private TextBox txtReadPassword, txtRead;
        private ListView lstInbox;
        private Label lblStatus;

        public MainForm()
        {
            Text = "TEO";
            ClientSize = new Size(860, 600);
            Global.GradientBackground(this, Color.White, Color.LightSteelBlue, true);

            txtServer = Field("Server", 10, 10, TEOGlobal.signin.server ?? "127.0.0.1");
            txtPort = Field("Port", 10, 40, TEOGlobal.signin.port ?? "50013");
            // The address is filled in only for a registered account, as GetTextC of the stored
            // uid.
            txtAddress = Field("Address", 10, 70, TEOGlobal.registered ? TEOGlobal.GetTextC(TEOGlobal.signin.uid) : "");
            txtPassword = Field("Password", 10, 100, "");
            txtPassword.UseSystemPasswordChar = true;
            txtCompanyKey = Field("Company key", 10, 130, "");
            txtCompanyPwd = Field("Company password", 10, 160, "");
            txtCompanyPwd.UseSystemPasswordChar = true;
            Command("Register", 130, 190, Register);
            Command("Save", 240, 190, Save);
            // Read-only; TypedSignin copies this value into pkey, so it is what Register sends.
            txtKey = Field("This system's key", 10, 230, TEOGlobal.GetPublicPart(TEOGlobal.getCredits(), Environment.UserDomainName));
            txtKey.ReadOnly = true;

            txtToAddress = Field("To address", 10, 280, "");
            txtToKey = Field("To key", 10, 310, "");
            txtSubject = Field("Subject", 10, 340, "");
            txtMailPassword = Field("Mail password", 10, 370, "");
            txtText = Field("Text", 10, 400, "");
            txtText.Multiline = true;
            txtText.Height = 120;
            Command("Send", 130, 530, Send);
            Command("Receive", 240, 530, Receive);

            lstInbox = new ListView { Location = new Point(440, 10), Size = new Size(410, 250), View = View.Details, FullRowSelect = true, MultiSelect = false };
            lstInbox.Columns.Add("From", 150);
            lstInbox.Columns.Add("Subject", 140);
            lstInbox.Columns.Add("Date", 115);
            // Selecting a row and the Read button both call ShowMail, so pressing Read after
            // changing the password decrypts the mail again.
            lstInbox.SelectedIndexChanged += (sender, e) => ShowMail();
            Controls.Add(lstInbox);
            txtReadPassword = Field("Mail password", 440, 270, "");
            txtReadPassword.UseSystemPasswordChar = true;
            Command("Read", 750, 300, (sender, e) => ShowMail());
            txtRead = new TextBox { Location = new Point(440, 340), Size = new Size(410, 220), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            Controls.Add(txtRead);

            lblStatus = new Label { Location = new Point(10, 575), Size = new Size(840, 20), BackColor = Color.Transparent };
            Controls.Add(lblStatus);
            RefreshInbox();
        }

        /// <summary>
        /// The label sits 3 pixels lower to line up with the box, and the box starts 120 pixels to
        /// the right and is 290 wide. A field at x=10 therefore ends at 420, which is why the right
        /// column starts at 440.
        /// </summary>
        private TextBox Field(string caption, int x, int y, string value)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(x, y + 3), Size = new Size(115, 20), BackColor = Color.Transparent });
            TextBox box = new TextBox { Location = new Point(x + 120, y), Width = 290, Text = value };
            Controls.Add(box);
            return box;
        }

        private void Command(string caption, int x, int y, EventHandler click)
        {
            // GetIcon gives null for a missing file (see GlobalTests), and the button then shows
            // only its text.
            Button button = new Button { Text = caption, Location = new Point(x, y), Size = new Size(100, 28), Image = Global.GetIcon("button.png"), TextImageRelation = TextImageRelation.ImageBeforeText };
            button.Click += click;
            Controls.Add(button);
        }

        private TEOGlobal.tsignin TypedSignin()
        {
            TEOGlobal.tsignin signin = new TEOGlobal.tsignin();
            signin.server = txtServer.Text;
            signin.port = txtPort.Text;
            signin.uid = txtAddress.Text;
            signin.pwd = txtPassword.Text;
            signin.memberid = txtCompanyKey.Text;
            signin.comppwd = txtCompanyPwd.Text;
            // A non-empty company password makes the user type 1; otherwise it is 0.
            signin.usertype = txtCompanyPwd.Text != "" ? 1 : 0;
            signin.pkey = txtKey.Text;
            return signin;
        }

        private void Register(object sender, EventArgs e)
        {
            // TEOGlobal.signin is replaced before the request is sent, so it keeps the typed
            // values even if registration then fails.
            TEOGlobal.signin = TypedSignin();
            Start(TEOGlobal.tmcomms.register100, TEOGlobal.GetText(Serialisation.Serialize(TEOGlobal.signin)));
        }

        private void Save(object sender, EventArgs e)
        {
            TEOGlobal.tsignin signin = TypedSignin();
            // Both a refused canSaveUser and a failed saveUser end in the same "saved already"
            // message.
            if (Global.canSaveUser(signin) && Global.saveUser(signin))
                lblStatus.Text = "Sign-in saved";
            else
                lblStatus.Text = "Sign-in is saved already";
        }

        private void Send(object sender, EventArgs e)
        {
            TMail mail = new TMail();
            // The recipient's key maps to "address:server", and the server part is taken from this
            // form's Server box.
            mail.SelContacts.Add(txtToKey.Text, txtToAddress.Text + ":" + txtServer.Text);
            // Sender and key come from TEOGlobal.signin, not from the text boxes, so only a loaded
            // or just-registered sign-in is used.
            mail.FROM = TEOGlobal.signin.uid;
            mail.Pkey = TEOGlobal.signin.pkey;
            mail.Sended = DateTime.Now;
            mail.Subject = txtSubject.Text;
            mail.Body = txtText.Text;
            // With no mail password the mail is marked plain text; MailText then decrypts it with
            // its own stored password.
            if (txtMailPassword.Text == "")
                mail.Permissions = TEOGlobal.permPlainText;
            mail.Password = TEOGlobal.cpwd(txtMailPassword.Text);
            // Serialization happens after Prepeare, so the block carries the mail as Prepeare
            // leaves it.
            mail.Prepeare();
            Start(TEOGlobal.tmcomms.sendmail120, Serialisation.SerializeStrCompressed(mail));
        }

        private void Receive(object sender, EventArgs e)
        {
            // The fetch request carries only the command; its value is null.
            Start(TEOGlobal.tmcomms.getmail110, null);
        }

        private void Start(TEOGlobal.tmcomms mcomm, string value)
        {
            TEOGlobal.tblock block = new TEOGlobal.tblock();
            block.mcomm = mcomm;
            block.value = value;
            Client client = new Client();
            client.setServer(txtPort.Text, txtServer.Text);
            // BeginInvoke runs Result on the form's thread, so the handler touches no controls
            // directly. The command is read from the captured block.
            client.ClientRec += (sender, msg) => BeginInvoke(new Action(() => Result(block.mcomm, msg)));
            TEOGlobal.inProgress = true;
            lblStatus.Text = mcomm + " ...";
            client.start(block);
        }

        /// <summary>
        /// An empty answer is ignored. Any other answer is shown in the status line and refreshes
        /// the inbox.
        /// </summary>
        private void Result(TEOGlobal.tmcomms mcomm, string msg)
        {
            if (msg == "")
                return;
            lblStatus.Text = mcomm + ": " + msg;
            // The answer is compared with the registered101 enum value written as its number. Only
            // that answer to register100 runs CreateMail.CreateWMail.
            if (mcomm == TEOGlobal.tmcomms.register100 && msg == ((int)TEOGlobal.tmcomms.registered101).ToString())
                CreateMail.CreateWMail();
            RefreshInbox();
        }

        private void RefreshInbox()
        {
            lstInbox.Items.Clear();
            // All ARCHIV rows are read newest first and filtered to the inbox folder here.
            // FKFOLDER, FROMUSER and SUBJECT are cast to string, so they must hold text in each
            // row.
            foreach (DataRow row in DB.SQLResult("SELECT * FROM ARCHIV ORDER BY SENDED DESC").Tables[0].Rows)
            {
                if ((string)row["FKFOLDER"] != TEOGlobal.folderinbox)
                    continue;
                ListViewItem item = new ListViewItem(new[] { TEOGlobal.GetTextC((string)row["FROMUSER"]), TEOGlobal.RePrepSubject((string)row["SUBJECT"]), row["SENDED"].ToString() });
                // The Tag keeps the raw BODY bytes, which ShowMail turns back into a TMail.
                item.Tag = row["BODY"];
                lstInbox.Items.Add(item);
            }
        }

        private void ShowMail()
        {
            // SelectedIndexChanged also fires when the selection is cleared, so an empty selection
            // is skipped.
            if (lstInbox.SelectedItems.Count == 0)
                return;
            // The bytes are made into Base64 first because DeSerializeStrCompressed takes Base64
            // text.
            TMail mail = (TMail)Serialisation.DeSerializeStrCompressed(Convert.ToBase64String((byte[])lstInbox.SelectedItems[0].Tag));
            string text = MailText(mail, txtReadPassword.Text);
            if (text == null)
                txtRead.Text = "Wrong password for this mail";
            else
                txtRead.Text = (mail.Properties.ContainsKey("ADDTEXT") ? mail.Properties["ADDTEXT"] : "") + text;
        }

        /// <summary>
        /// Klartext der Mail: Klartext-Mails mit ihrem eigenen Passwort, andere mit dem eingegebenen,
        /// das zuerst an PWDC geprüft wird; null bei falschem Passwort
        /// </summary>
        internal static string MailText(TMail mail, string password)
        {
            // Plain-text mails ignore the typed password and use the one stored in the mail, read
            // through GetTextC.
            if ((mail.Permissions & TEOGlobal.permPlainText) != 0)
                return TEOGlobal.GetTextPC(mail.Body, mail.Pkey, TEOGlobal.GetTextC(mail.Password), mail.Index);
            password = TEOGlobal.cpwd(password);
            try
            {
                // PWDC is decrypted with the typed password and must yield a fixed marker. A
                // mismatch, or a CryptographicException from a wrong key, means a wrong password
                // and gives null before the body is touched.
                if (TEOGlobal.GetTextPC((string)mail.Properties["PWDC"], mail.Pkey, password, mail.Index) != "88A88E5")
                    return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
            return TEOGlobal.GetTextPC(mail.Body, mail.Pkey, password, mail.Index);
        }
    }
}
