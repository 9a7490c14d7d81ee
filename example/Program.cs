// The desktop client's part: dotnet run --project example -- <host> <port> <user> <password>
using System;
using System.Linq;
using KFdArconBD;

namespace Example
{
    static class Program
    {
        static string Text(object value)
        {
            // A nested object[], such as the rows AS_GetRecords returns, prints recursively as [a,
            // b], and any other value goes through Convert.ToString, so null prints as an empty
            // string.
            return value is object[] array ? "[" + string.Join(", ", array.Select(Text)) + "]" : Convert.ToString(value);
        }

        static void Main(string[] args)
        {
            using (KFdArcon server = new KFdArcon())
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + Text(dataOut) + " " + error);
                // Any nonzero result means the login failed, so the program stops before the calls
                // that follow.
                if (result != 0) return;

                // Because of if not exists, the program can run again against the same server
                // without failing here.
                result = server.EjecutarSQL(new object[] { "create table if not exists clientes (codigo integer, nombre text)" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " " + error);

                int errorCount, recsOut;
                object ownerData = null, parameters = DBNull.Value;
                // Each inner array is one row in column order, and errorCount counts the rows that
                // the server rejected.
                object errors = server.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors " + Text(errors));

                // A Count of -1 with a null CommandText reads every row of clientes.
                object rows = server.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " rows " + Text(rows));

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
        }
    }
}
