/*
 * Reads the "TEO" connection string into TEOGlobal, starts a Server listener and prints each
 * ServerRec message to the console with a timestamp.
 */
using System;
using System.Configuration;

namespace TEO
{
    class Program
    {
        static void Main()
        {
            TEOGlobal.connectionString = ConfigurationManager.ConnectionStrings["TEO"].ConnectionString;
            Server server = new Server();
            server.ServerRec += (sender, msg) => Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg);
            server.startListetener();
            Console.WriteLine("TEO server listening on 127.0.0.1:50013");
        }
    }
}
