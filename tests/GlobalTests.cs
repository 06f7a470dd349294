/*
 * Checks the client's Global helpers and MainForm.MailText. A sign-in can be saved only once, a
 * gradient is a two-pixel image stretched over the control, icons are scaled to 16 pixels wide,
 * and mails read with the right password.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using TEOClient;
using Xunit;

namespace TEO.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void SignInIsSavedOnce()
        {
            User user = new User();

            Assert.True(Global.canSaveUser(user.signin));
            Assert.True(Global.saveUser(user.signin));
            // After the first save, canSaveUser refuses the same sign-in.
            Assert.False(Global.canSaveUser(user.signin));
        }

        [Fact]
        public void GradientBackgroundStretchesTwoColours()
        {
            using (Panel panel = new Panel())
            {
                Global.GradientBackground(panel, Color.Red, Color.Blue, true);
                Bitmap img = (Bitmap)panel.BackgroundImage;
                // A vertical gradient is a 1×2 bitmap, red on top and blue below, and Stretch
                // spreads it over the panel.
                Assert.Equal(new Size(1, 2), img.Size);
                Assert.Equal(Color.Red.ToArgb(), img.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(0, 1).ToArgb());
                Assert.Equal(ImageLayout.Stretch, panel.BackgroundImageLayout);

                Global.GradientBackground(panel, Color.Red, Color.Blue, false);
                // The horizontal variant puts blue at (1, 0), so its bitmap is 2×1.
                Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)panel.BackgroundImage).GetPixel(1, 0).ToArgb());
            }
        }

        [Fact]
        public void IconIsResizedTo16PixelsWide()
        {
            string name = Fixture.Fresh("icon") + ".png";
            using (Bitmap img = new Bitmap(40, 20))
                img.Save(Global.ExecPath() + name, ImageFormat.Png);

            // 40×20 becomes 16×8, keeping the 2:1 ratio.
            Assert.Equal(new Size(16, 8), Global.GetIcon(name).Size);
            File.Delete(Global.ExecPath() + name);
            Assert.Null(Global.GetIcon("missing.png"));
        }

        private static TMail Prepared(string password, int permissions)
        {
            // This sets the global TEOGlobal.signin.pkey, a side effect shared with other tests.
            TEOGlobal.signin.pkey = TEOGlobal.GetPublicPart(Guid.NewGuid().ToString("N"), "test");
            TMail mail = new TMail();
            mail.Pkey = TEOGlobal.signin.pkey;
            mail.Sended = DateTime.Now;
            mail.Body = "the text";
            mail.Permissions = permissions;
            mail.Password = TEOGlobal.cpwd(password);
            mail.Prepeare();
            return mail;
        }

        [Fact]
        public void MailIsReadWithItsPassword()
        {
            TMail mail = Prepared("pw", 0);
            Assert.Equal("the text", MainForm.MailText(mail, "pw"));
            // A wrong password gives null, either from the PWDC check or from a
            // CryptographicException.
            Assert.Null(MainForm.MailText(mail, "wrong"));

            TMail plain = Prepared("", TEOGlobal.permPlainText);
            // A plain-text mail reads with any typed password, since its own stored password is
            // used.
            Assert.Equal("the text", MainForm.MailText(plain, "typed"));
        }
    }
}
