// Does what the COM client does with the proxy: create it, point it at the application server
// (host and port from the arguments), log in, make a few calls and dispose of it.
using System;
using AppServerClient;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int login = proxy.ProgramLogin(new object[] { "admin", "secret" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + string.Join(", ", (object[])dataOut) + " " + error);

            int recsOut;
            object pars = 5, ownerData = null;
            Console.WriteLine("AS_GetRecords: " + proxy.AS_GetRecords("qryEmpleados", -1, out recsOut, 0, "select * from empleados", ref pars, ref ownerData) + " (" + recsOut + " records)");

            int count = proxy.Generic(new object[] { "uno", 2, "tres" }, out dataOut);
            Console.WriteLine("Generic: " + count + " items: " + string.Join(", ", (object[])dataOut));

            Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
            proxy.Dispose();
        }
    }
}
