// Stand-in for the application server, which can't be had here: it answers the contract of
// src/ServiceReference on the loopback address, at the port given (8523 when none).
using System;
using System.Threading;

namespace AppServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            new Servidor(puerto);
            Console.WriteLine("Servidor de aplicaciones listo en localhost:" + puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
