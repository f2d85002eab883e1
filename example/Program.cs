// The Delphi client's part: creates KNmAplap, connects, logs in and makes each call once.
// Usage: Example.exe host:port servicePath user password
using System;
using System.Linq;
using KNmAplapBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Object arrays are shown recursively in brackets, strings in single quotes, null as the
        /// word null, and anything else through ToString; for example new object[] { 1, "uno" }
        /// gives [1, 'uno'].
        /// </summary>
        private static string Show(object value)
        {
            // A string[] also passes this cast through array covariance and is shown as a list,
            // while null fails it and falls through to the last line.
            object[] array = value as object[];
            if (array != null)
                return "[" + string.Join(", ", array.Select(Show)) + "]";
            if (value is string)
                return "'" + value + "'";
            return value == null ? "null" : value.ToString();
        }

        /// <summary>
        /// The first four arguments are read by index, so fewer than four throws
        /// IndexOutOfRangeException before or during the login; Set_Appserver runs first, then the
        /// login, then the other calls.
        /// </summary>
        public static void Main(string[] args)
        {
            KNmAplap server = new KNmAplap();
            server.Set_Appserver(args[0], args[1]);

            // ownerData starts null and is passed by ref through every AS_ call, so whatever one
            // call stores in it reaches the next.
            object data, ownerData = null;
            string error;
            int r = server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + r + " " + Show(data) + " '" + error + "'");

            int errorCount, recsOut;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Console.WriteLine("AS_ApplyUpdates: " + server.AS_ApplyUpdates("clientes", delta, 0, out errorCount, ref ownerData) + " errores " + errorCount);
            object parameters = DBNull.Value;
            // A Count of -1 asks for every row; RecsOut reports how many came back.
            Console.WriteLine("AS_GetRecords: " + Show(server.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData)) + " RecsOut " + recsOut);
            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
            Console.WriteLine("AS_DataRequest: " + Show(server.AS_DataRequest("clientes", DBNull.Value)));
            Console.WriteLine("AS_GetParams: " + server.AS_GetParams("clientes", ref ownerData));
            Console.WriteLine("AS_RowRequest: " + Show(server.AS_RowRequest("clientes", new object[] { 1, "uno" }, 0, ref ownerData)));
            // AS_GetRecords takes parameters by ref and may replace it, so it is set again before
            // AS_Execute.
            parameters = "";
            server.AS_Execute("clientes", "UPDATE clientes SET activo = 1", ref parameters, ref ownerData);
            Console.WriteLine("AS_Execute: done");

            r = server.Generic(new object[] { "generic", 7 }, out data);
            Console.WriteLine("Generic: " + r + " " + Show(data));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.ActualizarSalidas("PRG01");
            Console.WriteLine("ActualizarSalidas: done");
            server.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "A", args[2], out data);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(data));
            Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "RMT", 2026 }));
            server.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: done");
            r = server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
            Console.WriteLine("EjecutarSQL: " + r + " " + Show(data) + " '" + error + "'");

            // After Dispose the tests expect any further call to throw COMException.
            server.Dispose();
            Console.WriteLine("Dispose: done");
        }
    }
}
