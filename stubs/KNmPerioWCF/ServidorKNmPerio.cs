// Stand-in for the application's WCF server, which can't be had here. It is not that server:
// it answers KNmPerio's calls on loopback with replies made from each request, and prints
// every call it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPerioBD.ServiceReference;

namespace KNmPerioWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmPerio : IKNmPerioWCF
    {
        private bool sesionIniciada;
        private readonly List<string> proveedores = new List<string>();

        /// <summary>
        /// Opens the stand-in's host on net.tcp://localhost:port/IKNmPerioWCF.
        /// </summary>
        public static ServiceHost Abrir(int port)
        {
            var host = new ServiceHost(typeof(ServidorKNmPerio));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPerioWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmPerioWCF");
            OperationKnownTypesBehavior.ApplyTo(endpoint.Contract);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmPerioWCF (stand-in) escuchando en " + host.Description.Endpoints[0].Address);
            // With no console input (a background start), it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        /// <summary>
        /// Prints the call, refuses it when the session has not logged in, and returns its inputs.
        /// </summary>
        private object[] Recibir(string operacion, params object[] entradas)
        {
            Console.WriteLine(operacion + " " + Texto(entradas));
            if (!sesionIniciada)
                throw new FaultException("Sesión no iniciada");
            return entradas;
        }

        private object[] RecibirAS(string operacion, string ProviderName, params object[] entradas)
        {
            object[] recibido = Recibir(operacion, new object[] { ProviderName }.Concat(entradas).ToArray());
            if (!proveedores.Contains(ProviderName))
                proveedores.Add(ProviderName);
            return recibido;
        }

        private static string Texto(object valor)
        {
            if (valor is object[])
                return "{ " + string.Join(", ", ((object[])valor).Select(Texto)) + " }";
            if (valor is string)
                return "\"" + valor + "\"";
            return valor == null ? "null" : valor.ToString();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RecibirAS("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] recibido = RecibirAS("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return recibido;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return RecibirAS("AS_DataRequest", ProviderName, new object[] { Data });
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return RecibirAS("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return RecibirAS("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RecibirAS("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Texto(pDataIN));
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0]))
                || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            sesionIniciada = true;
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Recibir("Generic", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = Recibir("EjecutarSQL", new object[] { pDataIN });
            pStError = "";
            return pDataIN.Length;
        }
    }
}
