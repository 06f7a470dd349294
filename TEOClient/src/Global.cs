/*
 * Static helpers for a Windows Forms client. They store sign-in records in the MUSER table through
 * DB, load small icons from the application folder, and paint gradient backgrounds. saveUser does
 * no duplicate check of its own; canSaveUser returns false when a row with the same CREDITS text
 * already exists.
 */
using System;
using System.Windows.Forms;
using System.Data;
using TEO;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;

namespace TEOClient
{
    class Global
    {
        public static string uid;
        public static string execPath = "";
        /// <summary>
        /// Values 2 and 4 are separate bits, so paramOptions can hold both at once as 6.
        /// </summary>
        public enum tPoptions
        {
            none0 = 0,
            mailSound2 = 2,
            noLogin4 = 4
        }
        public static int paramOptions = (int)tPoptions.none0;

        /// <summary>
        /// Doubles single quotes so that O'Neil becomes O''Neil inside the quoted SQL literal; null
        /// stays null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static bool canSaveUser(TEOGlobal.tsignin signin)
        {
            // Any matching row makes the key unavailable, so the method returns false.
            DataSet s = DB.SQLResult("SELECT * FROM MUSER WHERE CREDITS='" + SqlQuote(TEOGlobal.GetText(signin.pkey)) + "'");
            if (s.Tables[0].Rows.Count > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        public static bool saveUser(TEOGlobal.tsignin signin)
        {
            string s = "INSERT INTO MUSER(SERVER,PORT,UID,PWD,CREDITS) VALUES('%1%','%2%','%3%','%4%','%5%')";
            s = s.Replace("%1%", SqlQuote(signin.server));
            s = s.Replace("%2%", SqlQuote(signin.port));
            s = s.Replace("%3%", SqlQuote(TEOGlobal.GetText(signin.uid)));
            s = s.Replace("%4%", SqlQuote(TEOGlobal.GetText(signin.pwd)));
            s = s.Replace("%5%", SqlQuote(TEOGlobal.GetText(signin.pkey)));
            // Success means DB.SQLCommand returned a positive count.
            if (DB.SQLCommand(s) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string ExecPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        public static Image GetIcon(string name)
        {
            string exec = Global.ExecPath() + name;
            if (File.Exists(exec))
            {
                // The source bitmap is disposed once the resized copy has been drawn; the caller
                // gets a new bitmap.
                using (Bitmap img = new Bitmap(Global.ExecPath() + name))
                    return Global.ResizePicByWidth(img, 16);
            }
            else
            {
                return null;
            }
        }

        private static Bitmap ResizePicByWidth(Image sourceImage, double newWidth)
        {
            // Height keeps the aspect ratio: a 64x48 source gives ratio 0.25 and height 12, so the
            // result is a 16x12 bitmap.
            double ratio = newWidth / sourceImage.Width;
            double newHeight = ratio * sourceImage.Height;
            var newImage = new Bitmap((int)newWidth, (int)newHeight);
            using (var graphics = Graphics.FromImage(newImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(sourceImage, new Rectangle(0, 0, (int)newWidth, (int)newHeight));
            }
            return newImage;
        }
        
        public static void GradientBackground(Control c, Color col1, Color col2, bool vertical)
        {
            Bitmap img;

            // A two-pixel bitmap stretched over the control lets interpolation blend col1 into
            // col2 along the chosen axis.
            if (vertical)
            {
                img = new Bitmap(1, 2);
                img.SetPixel(0, 0, col1);
                img.SetPixel(0, 1, col2);
            }
            else
            {
                img = new Bitmap(2, 1);
                img.SetPixel(0, 0, col1);
                img.SetPixel(1, 0, col2);
            }

            c.BackgroundImageLayout = ImageLayout.Stretch;
            c.BackgroundImage = img;
        }
    }

}
