// Stand-in for the application server, a host program that is not rebuilt here. It serves the
// contract IAppServerWCF over net.tcp, one instance per session, and answers each call from what
// the session gave it: the logged-in user, the company and each provider's records.
// Usage: mono AppServer.exe PORT NAME; it runs until its standard input closes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using ComBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerStandIn : IAppServerWCF
    {
        string user, company;
        readonly Dictionary<string, List<string>> records = new Dictionary<string, List<string>>();

        static string Show(object value)
        {
            object[] items = value as object[];
            return value == null ? "null" : items != null ? "{" + string.Join(",", items.Select(Show)) + "}" : "'" + value + "'";
        }

        static void Print(string call, params object[] values)
        {
            Console.WriteLine(call + string.Concat(values.Select(value => " " + Show(value))));
        }

        /// <summary>Prints the call with the values it came with and refuses it before a login in
        /// this session.</summary>
        void Serve(string call, params object[] values)
        {
            Print(call, values);
            if (user == null)
                throw new FaultException("Please log in first (" + call + ")");
        }

        List<string> Records(string provider)
        {
            List<string> list;
            if (!records.TryGetValue(provider, out list))
                records[provider] = list = new List<string>();
            return list;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            Print("ProgramLogin", name);
            string password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = new object[0];
            pStError = string.IsNullOrEmpty(name) ? "The user is missing"
                : string.IsNullOrEmpty(password) ? "The password is missing" : "";
            if (pStError != "")
                return 1;
            user = name;
            pDataOUT = new object[] { user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa", pDataIN[0]);
            company = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic", pDataIN.Length);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas", pStCodProg, user);
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("The program code is empty");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo", pArrPrograma.Length);
            pDataOUT = pArrPrograma.Select(program => (object)("programas/" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT", pDataIN.Length);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL", pDataIN[0]);
            pDataOUT = pDataIN.Skip(1).ToArray();
            pStError = string.IsNullOrEmpty(pDataIN[0] as string) ? "The SQL statement is empty" : "";
            return pStError == "" ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates", ProviderName);
            byte[] bytes = Delta as byte[];
            Records(ProviderName).Add(bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(Delta));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords", ProviderName, Count, CommandText, Params);
            List<string> list = Records(ProviderName);
            string[] taken = list.Take(Count == -1 ? list.Count : Count).ToArray();
            RecsOut = taken.Length;
            return string.Join("\n", taken);
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            return string.Join(",", records.Where(pair => pair.Value.Count > 0).Select(pair => pair.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams", ProviderName);
            return Records(ProviderName).Count;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest", ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute", ProviderName, CommandText);
            List<string> list = Records(ProviderName);
            list.Add(CommandText);
            Params = list.Count;
        }
    }

    /// <summary>
    /// Mono's fault message lacks RelatesTo, so a .NET client reads it as no meaningful reply; this
    /// builds the fault with RelatesTo set to the request's MessageId.
    /// </summary>
    class FaultWithRelatesTo : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version,
                MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message),
                "http://www.w3.org/2005/08/addressing/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + args[0] + "/" + args[1];
            var host = new ServiceHost(typeof(AppServerStandIn));
            host.AddServiceEndpoint(typeof(IAppServerWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Description.Behaviors.Add(new FaultWithRelatesTo());
            host.Open();
            Console.WriteLine("Listening on " + address);
            while (Console.ReadLine() != null) { }
            host.Close();
        }
    }
}
