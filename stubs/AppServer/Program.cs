// Stand-in for the remote application server, which is not part of this project. It hosts the
// contract from src/ServiceReference over net.tcp, one service instance per session, and computes
// every answer from what it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AppServerClient.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService, IDisposable
    {
        object user;
        readonly List<string> providers = new List<string>();

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Login rejected: no user given";
                return 1;
            }
            user = pDataIN[0];
            pDataOUT = new object[] { "Welcome " + user, pDataIN.Length };
            pStError = "";
            return 0;
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("No user has logged in to this session");
        }

        string Provider(string ProviderName)
        {
            LoggedIn();
            providers.Add(ProviderName);
            return ProviderName;
        }

        static string Join(object[] items)
        {
            return items == null ? "" : string.Join(",", items);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Provider(ProviderName) + " applied " + Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Provider(ProviderName) + "|" + CommandText + "|" + Join(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Provider(ProviderName) + "|" + Data.Length + "|" + Join(Data);
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return string.Join(",", providers.Distinct());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return "Params of " + Provider(ProviderName) + " for " + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Provider(ProviderName) + "|" + Row + "|" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Console.WriteLine("AS_Execute " + Provider(ProviderName) + " " + CommandText + " " + Params);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            Console.WriteLine("AsignaEmpresa " + Join(pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = pDataIN.Reverse().ToArray();
            pStError = "";
            return pDataIN.Length;
        }

        public void Dispose()
        {
            Console.WriteLine("Session ended " + user);
        }
    }

    public static class Program
    {
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + port + "/"));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "");
            // Mono's ServiceHost sends a FaultException's text only with this set.
            host.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on " + host.BaseAddresses[0] + " (Ctrl+C stops it)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
