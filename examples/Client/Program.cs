// Example: what a desktop client does with the COM class KNmFncioBD.KNmFncio.
// Usage: dotnet run --project examples/Client -- HOST PORT USER PASSWORD
using System;
using System.Runtime.InteropServices;
using KNmFncioBD;

namespace Client
{
    /// <summary>
    /// Logs in to the application server, creates a table, inserts two rows into it, reads them
    /// back and prints them, then prints the table names and the server date.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmFncio servidor = new KNmFncio();
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                object salida;
                string error;
                // A rejected login returns 1 with the reason in error; 0 means the session may go
                // on.
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                // The result is not checked, and "if not exists" lets the example run again
                // against a server whose database already holds the table.
                servidor.EjecutarSQL(new object[] { "create table if not exists empleados (codigo, nombre)" }, out salida, out error);
                object dueno = null;
                object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                // Each inner array is one row, in column order; errores receives how many rows
                // failed.
                servidor.AS_ApplyUpdates("empleados", delta, -1, out int errores, ref dueno);
                object parametros = DBNull.Value;
                // A count of -1 sets no row limit, and an empty command text reads the whole
                // table; each row comes back as an object array.
                object filas = servidor.AS_GetRecords("empleados", -1, out int cuantos, 0, "", ref parametros, ref dueno);
                foreach (object[] fila in (object[])filas)
                    Console.WriteLine(String.Join(" ", fila));
                Console.WriteLine(servidor.AS_GetProviderNames());
                Console.WriteLine(servidor.BuscarFechaServidor());
                servidor.Dispose();
                return 0;
            }
            catch (COMException error)
            {
                // Faults the server reports and channel failures reach the client as COMException.
                Console.WriteLine(error.Message);
                return 1;
            }
        }
    }
}
