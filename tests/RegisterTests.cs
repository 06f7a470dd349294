/*
 * Checks that registration stores a user both on the server and in the local MUSER and CONTACTS
 * tables. Also checks the codes Register returns for a reused key, a reused name, and the other
 * failure cases.
 */
using System.Data;
using System.IO;
using Xunit;

namespace TEO.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void RegisteredUserIsStoredOnServerAndLocally()
        {
            User user = new User();
            string pkey = user.signin.pkey, uid = user.signin.uid;

            Assert.Equal("101", user.Register());

            // Both lookups return false for the key and name once they are registered.
            Assert.False(Server.CheckForSytemName(pkey));
            Assert.False(Server.CheckForUsername(uid));
            DataTable local = DB.SQLResult("SELECT * FROM MUSER").Tables[0];
            // The local row keeps pkey in the CREDITS column, while UID holds a form that GetTextC
            // turns back into uid.
            Assert.Equal(pkey, local.Rows[0]["CREDITS"]);
            Assert.Equal(uid, TEOGlobal.GetTextC((string)local.Rows[0]["UID"]));
            Assert.Equal(2, DB.SQLResult("SELECT * FROM CONTACTS").Tables[0].Rows.Count);
        }

        [Fact]
        public void RegistrationErrors()
        {
            User first = new User();
            Assert.Equal("101", first.Register());

            User sameKey = new User();
            sameKey.signin.pkey = first.signin.pkey;
            Assert.Equal("102", sameKey.Register());

            User sameName = new User();
            sameName.signin.uid = TEOGlobal.GetTextC(first.signin.uid);
            Assert.Equal("103", sameName.Register());

            // The two constructor arguments change the outcome to "104" or "999".
            Assert.Equal("104", new User(1, Fixture.Fresh("co")).Register());
            Assert.Equal("999", new User(0, Fixture.Fresh("co")).Register());

            User unsaved = new User();
            // Pointing localDB at a new file in the temp folder makes Register return "999".
            unsaved.localDB = "Data Source=" + Path.Combine(Path.GetTempPath(), Fixture.Fresh("teo") + ".sqlite");
            Assert.Equal("999", unsaved.Register());
        }
    }
}
