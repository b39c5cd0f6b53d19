/*
 * Starts the login server on the port and SQLite connection string given as optional arguments,
 * then sleeps forever to keep the process alive.
 */
using System;
using System.Threading;

namespace LoginServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1900;
            string connection = args.Length > 1 ? args[1] : "Data Source=GameAccount.db";
            Application app = new Application(port, connection);
            app.Start();
            Console.WriteLine("LoginServer listening on port " + app.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
