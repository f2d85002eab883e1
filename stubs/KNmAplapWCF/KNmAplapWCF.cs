// Stand-in for the application server: the WCF service IKNmAplapWCF that KNmAplap forwards its
// calls to. Its providers are in-memory tables, and it records each call it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmAplapBD.ServiceReference;

namespace KNmAplapWCF
{
    // Mono sends a FaultException's text to the client only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmAplapWCF : IKNmAplapWCF
    {
        public static readonly List<string> Calls = new List<string>();
        private static readonly Dictionary<string, List<object>> Providers = new Dictionary<string, List<object>>();

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmAplapWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmAplapWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/KNmAplapWCF");
            KnownTypesSerializerBehavior.AddTo(endpoint.Contract);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("KNmAplapWCF listening on net.tcp://127.0.0.1:" + args[0] + "/KNmAplapWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Record(string operation, params object[] args)
        {
            string line = operation + "(" + string.Join(", ", args.Select(Show)) + ")";
            lock (Calls)
                Calls.Add(line);
            Console.WriteLine(line);
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null)
                return "[" + string.Join(", ", array.Select(Show)) + "]";
            if (value is string)
                return "'" + value + "'";
            return value == null ? "null" : value.ToString();
        }

        private static List<object> Rows(string ProviderName)
        {
            List<object> rows;
            if (!Providers.TryGetValue(ProviderName, out rows))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Record("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<object>();
                Providers[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Record("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] rows;
            lock (Providers)
                rows = (Count == -1 ? Rows(ProviderName) : Rows(ProviderName).Take(Count)).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Record("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Record("AS_GetProviderNames");
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Record("AS_GetParams", ProviderName, OwnerData);
            lock (Providers)
                return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Record("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Record("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Record("ProgramLogin", (object)pDataIN);
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "Usuario no informado";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Record("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Record("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Record("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Record("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Record("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Record("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Record("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
