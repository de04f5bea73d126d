// Does the desktop COM client's part: creates KNmBranoza by its ProgId and calls it.
// Start: Client.exe <base address> <service name> <user> <password>
using System;
using KNmBranozaBD;
using Microsoft.VisualBasic;

namespace Client
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Interaction.CreateObject goes through COM, so the ProgId must be registered on the
            // machine; the using block disposes the object when the calls are done.
            using (KNmBranoza server = (KNmBranoza)Interaction.CreateObject("KNmBranozaBD.KNmBranoza"))
            {
                // Sets the server endpoint from the base address and service name, before the
                // login and every later call.
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // User and password travel together in one array; a non-zero result means the
                // login failed, and the program then exits with 1.
                int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                if (login != 0) return 1;

                server.AsignaEmpresa(new object[] { "EMPRESA01" });
                int errorCount;
                object ownerData = null;
                server.AS_ApplyUpdates("CLIENTES", "cliente 1", 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: errors " + errorCount);
                int recsOut;
                // DBNull.Value is passed as the parameters and is sent on as one empty item.
                object parameters = DBNull.Value;
                // A count of -1 asks for every row of CLIENTES; recsOut receives the number of
                // rows returned.
                Console.WriteLine("AS_GetRecords: " + server.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "", ref parameters, ref ownerData) + " (" + recsOut + " rows)");
                int generic = server.Generic(new object[] { "a", "b" }, out dataOut);
                Console.WriteLine("Generic: " + generic + " " + string.Join(", ", (object[])dataOut));
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                // The statement comes first in the array, followed by its parameter values.
                int sql = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS WHERE ID = ?", 7 }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(", ", (object[])dataOut) + " " + error);
            }
            return 0;
        }
    }
}
