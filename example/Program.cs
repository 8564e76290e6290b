// Plays the COM client's part, as there is no COM here:
// dotnet run --project example -- <address> <service> <user> <sql> [parameters...]
using KNmRceseBD;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ejemplo
{
    public class Program
    {
        public static int Main(string[] args)
        {
            KNmRcese cliente = new KNmRcese();
            try
            {
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // The user goes in as the only item of pDataIN; a nonzero result is a failed
                // login, with the reason in error.
                int login = cliente.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + login);
                if (login != 0) { Console.WriteLine(error); return 1; }
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
                object filas;
                // The SQL text and its parameters, args from index 3 on, travel as one pDataIN; on
                // success filas holds one object[] of column values per row.
                if (cliente.EjecutarSQL(args.Skip(3).ToArray<object>(), out filas, out error) != 0) { Console.WriteLine(error); }
                else
                {
                    foreach (object[] fila in (object[])filas) { Console.WriteLine(string.Join(" | ", fila)); }
                }
                cliente.Dispose();
                return 0;
            }
            catch (COMException ex)
            {
                // Server faults reach the client as COMException, with the fault's text as
                // Message.
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
