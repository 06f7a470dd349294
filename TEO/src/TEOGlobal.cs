/*
 * Holds process-wide static settings, the sign-in record, the numeric protocol codes and mail
 * permission flags. It also provides helpers for text encryption, ASCII conversion, escaping
 * subjects and reading a network adapter address. The encryption helpers call Security.Encrypt and
 * Security.Decrypt with fixed-position slices of bb, or of GText(bb), as key parts. Each
 * encrypting helper is undone by the decrypting one with matching slices.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Reflection;
using System.Net.NetworkInformation;

namespace TEO
    {
    public class TEOGlobal
        {

     
        #region glob variablen
        internal static string connectionString = "Provider=SQLOLEDB.1;Password=<db-password>" +
                                   ";Persist Security Info=True" +
                                   ";User ID=sa;Initial Catalog=TEO" +
                                   ";Data Source=dbhost.example\\sqlexpress";
        /// <summary>
        /// The cipher helpers slice this string at offsets 11, 22 and 42. It must therefore be at
        /// least 58 characters long, and cpwd also reads from offset 11 onward.
        /// </summary>
        internal static string bb = "KEY_MATERIAL_PLACEHOLDER_REPLACE_WITH_YOUR_OWN_VALUE_0000000000000000000000000000";
        public static bool inProgress
        { get { return inprogress; }
            set { inprogress = value; } }
        /// <summary>
        /// Pads a value shorter than eight characters with successive bb characters starting at
        /// index 11. A three-character value gains bb[11] through bb[15]. This meets the
        /// eight-character pwd slice that GetTextP needs.
        /// </summary>
        public static string cpwd(string value)
        {
            int j = 11;
            while (value.Length < 8)
            {
                value = value + bb[j];
                j++;
            }
            return value;
        }
        /// <summary>
        /// Returns 0 when signin.port is null or not a number, because TryParse sets its out value
        /// to 0 on failure.
        /// </summary>
        public static int Port()
        { int res = 0;
            int.TryParse(signin.port, out res);
            return res;
        }
        /// <summary>
        /// Pairs a protocol code with a text value.
        /// </summary>
        public struct tblock
        {
            public tmcomms mcomm;
            public string value;
        }
        public static bool inprogress = false;
        public static string localDB = "";
        public static string ID = "";
        public static string CLIENTID = "";
        /// <summary>
        /// Timeouts in milliseconds that Server applies to every accepted TcpClient.
        /// </summary>
        public static int SendTimeout = 20000;
        public static int ReceiveTimeout = 20000;
        public static int connections=0;
        public static bool confirmDelete = false;
        public static string baseVII= "Q6Qsyuz2FG/Qy6nmkgstyPHNFmmjHgKiQ6OuLqbP2RfaKh7bC7R3ItK4j+KiMPz8";
        public static bool registered = false;
        public static int sendrecIntervall;
        public static bool clientLog = false;
           
        /// <summary>
        /// Serializable because Server deserialises and serialises it, in encrypted form, during
        /// registration and login.
        /// </summary>
        [Serializable]
        public struct tsignin
        {
            public string uid;
            public string pwd;
            public string pkey;
            public string port;
            public string server;
            public string toUid;
            public string toPkey;
            public string clientid;
            public string memberid;
            public string comppwd;
            public int usertype;
        }
        public static tsignin signin;
        #endregion
        #region Int and Null
        /// <summary>
        /// DBNull gives 0. Any other value is unboxed as an int and throws InvalidCastException if
        /// it is not a boxed int.
        /// </summary>
        public static int IntisDBNULL(object value)
        {
            if (!DBNull.Value.Equals(value))
            {
                return (int)value;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Returns the first interface's physical address as uppercase hex pairs, so the bytes
        /// 0x00, 0x1A give "001A". It returns an empty string when there are no interfaces.
        /// </summary>
        public static string getCredits()
        {

            IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            if (nics.Length > 0)
            {
                PhysicalAddress address = nics[0].GetPhysicalAddress();
                Byte[] bytes = address.GetAddressBytes();

                System.Text.StringBuilder macAddress = new System.Text.StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    macAddress.Append(bytes[i].ToString("X2"));
                }

                return macAddress.ToString();
            }
            else
            { return ""; }
        }

        public static string GetPublicPart(string credit1, string credit2)
        {
            return TEOGlobal.GetText(credit1 + credit2);
        }
        #region Encryption
        /// <summary>
        /// Encrypts with key parts taken straight from bb, unlike GetText, which first encrypts bb
        /// with this method and slices that result. The last argument is the GUID of the calling
        /// Assembly object's type.
        /// </summary>
        private static string GText(string value)
        {
            return Security.Encrypt(value, 
                bb.Substring(22, 8),
                bb.Substring(11,8), 
                bb.Substring(42, 16),
                Assembly.GetCallingAssembly().GetType().GUID.ToString());
        }
        public static string GTextC(string value)
        {          
            return Security.Decrypt(value,
                bb.Substring(22, 8),
                bb.Substring(11, 8),
                bb.Substring(42, 16),
                Assembly.GetCallingAssembly().GetType().GUID.ToString());
        }

        /// <summary>
        /// Slices offsets 22, 11 and 42 of GText(bb), so that encrypted text must be at least 58
        /// characters long. GetTextC uses the same slices to decrypt.
        /// </summary>
        public static string GetText(string value)
        {
            string a = GText(bb);
           
            return Security.Encrypt(value,
                a.Substring(22, 8),
                a.Substring(11,8), 
                a.Substring(42, 16),
                Assembly.GetCallingAssembly().GetType().GUID.ToString());
        }
        /// <summary>
        /// Combines an eight-character slice of GText(bb) starting at index with the first 8
        /// characters of pwd and the first 16 of pkey. Shorter inputs throw
        /// ArgumentOutOfRangeException. GetTextPC is the matching decryption.
        /// </summary>
        public static string GetTextP(string value, string pkey, string pwd,  int index)
        {
            string a = GText(bb);
            return Security.Encrypt(value,
                a.Substring(index, 8),
                pwd.Substring(0, 8),
                pkey.Substring(0, 16),
                Assembly.GetCallingAssembly().GetType().GUID.ToString());
        }
        public static string GetTextPC(string value, string pkey, string pwd, int index)
        {
            string a = GText(bb);
            return Security.Decrypt(value,
                a.Substring(index, 8),
                pwd.Substring(0, 8),
                pkey.Substring(0, 16),
                Assembly.GetCallingAssembly().GetType().GUID.ToString());
        }
        public static string GetTextC(string value)
        {
            string a = GText(bb);
            return Security.Decrypt(value,
                a.Substring(22, 8),
                a.Substring(11,8), 
                a.Substring(42, 16),
                Assembly.GetCallingAssembly().GetType().GUID.ToString());
        }
        /// <summary>
        /// ASCII encoding turns any non-ASCII character into '?', so this conversion and the
        /// reverse one in ByteArrayToString are lossless only for 7-bit text.
        /// </summary>
        public static byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        #endregion
        public static string ByteArrayToString(byte[] arr)
        {
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetString(arr);
        }
        /// <summary>
        /// Swaps commas for ¶ and apostrophes for ·. RePrepSubject maps them back.
        /// </summary>
        public static string PrepSubject(string value)
        {
            string c = value;
            c = c.Replace(',', '¶');
            c = c.Replace("'", "·");
            return c;
        }
        public static string CleanString(string value)
        {
            string c = value;
            c = c.Replace("'", "");
            c = c.Replace("'", "");
            return c;
        }
        public static string RePrepSubject(string value)
        {
            string c = value;
            c = c.Replace('¶',',');
            c = c.Replace("·","'");
            return c;
        }
        /// <summary>
        /// Each value is sent on the wire as its decimal text followed by a NUL, so delivermail200
        /// travels as "200".
        /// </summary>
        public enum tmcomms { authenticate0 = 0, authenticated1 = 1, checkonline50 = 50, 
            register100 = 100, registered101 = 101, alreadyregisterred102 = 102, nameinUse103 = 103, nocompany104 = 104, gotregresult105 = 105, regsuccess106 = 106, 
            getmail110 = 110, sendmail120 = 120, gotmail121 = 121, 
            delivermail200 = 200, lastmail201 = 201, nomail202 = 202, nextmail203 = 203, allmailssended204 = 204, allmailsreceived205 = 205, EOC300 = 300, unknown998 = 998, error = 999, connectionrefused1000 = 1000, timeout1001 = 1001, unknownserver = 1002, trialEnded2000 = 2000, noPayment2001 = 2001 }
        public enum tmStat { none0, read1,  replied2}

        /// <summary>
        /// Each flag is a separate bit, so several can be OR-ed into TMail.Permissions, which
        /// SaveMail stores as an integer.
        /// </summary>
        public const int permCopyProhibited = 2;
        public const int permNoArchive = 4;
        public const int permPersonalConsultation = 8;
        public const int permPlainText = 16;
        public static string folderoutbox = "25d14068-ce40-488e-8508-ee2209b763a4";
        public static string folderinbox = "0b287245-d7a7-4948-b01c-1d58dbead32d";
        public static string folderdeleted = "7bb559c4-02de-4667-bb23-d10835085e36";
        public static string foldersend = "b686a44c-606b-4d28-b296-79106da4211e";
        }
    }
