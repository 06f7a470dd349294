/*
 * Appends one timestamped line per entry to TEO.log, in the folder given by TEONet.AppPath(). Both
 * exception overloads turn the exception into text and pass it on to the string overload, which
 * filters the entry and writes it.
 */
using System;
using System.IO;

namespace TEO
{
    public class Log
    {
        public enum tlog { server, client }

        private static readonly object locker = new object();

        public static void wlog(Exception ex, string text, tlog kind)
        {
            wlog(text + " " + ex.ToString(), kind);
        }

        public static void wlog(Exception ex, tlog kind)
        {
            wlog(ex.ToString(), kind);
        }

        /// <summary>
        /// Eine Zeile mit Datum in die Logdatei neben dem Programm; Client-Einträge nur mit TEOGlobal.clientLog
        /// </summary>
        public static void wlog(string text, tlog kind)
        {
            if (kind == tlog.client && !TEOGlobal.clientLog)
                return;
            // Each Environment.NewLine becomes " | ", so an exception with a stack trace stays on
            // one line, for example "boom | at A | at B".
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + kind + " " + text.Replace(Environment.NewLine, " | ");
            // The lock only orders appends made by threads of this process.
            lock (locker)
            {
                File.AppendAllText(Path.Combine(TEONet.AppPath(), "TEO.log"), line + Environment.NewLine);
            }
        }
    }
}
