/*
 * Exposes a sessionful WCF service to COM callers as a dual-interface object. Each call is
 * forwarded to a channel built by Set_Appserver, and most failures come back as a COMException.
 * Set_Appserver must run first to create the channel, and ProgramLogin next, because
 * InicializaServer later replays the stored address, service name and login input. On a
 * CommunicationException some operations log in again and retry once, while others only wrap the
 * error. FaultException is caught before CommunicationException in every method because it derives
 * from it, so server-side faults are reported and never retried.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using KactusDiscovery;
using ComBridge.ServiceReference;

namespace ComBridge
{
    /// <summary>
    /// AutoDual generates a class interface covering all public members, so COM clients can call
    /// the IAppServer operations and the extra ones through one object, either early- or
    /// late-bound.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("74AD6C03-7B2F-423C-9026-61C55361FC3B")]
    [ProgId("KNmRlitbBD.KNmRlitb")]
    public class AppServerComClient : IAppServerComClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service: null until Set_Appserver runs, and replaced by each later call
        /// to it, including the one made inside InicializaServer.
        /// </summary>
        IAppServerWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data.
        /// </summary>
        Object g_data_in = null;
        /// <summary>
        /// Receives the output of the replayed login.
        /// </summary>
        Object g_data_out = null;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        String g_Txterror = null;
        /// <summary>
        /// Address and service name from the last Set_Appserver call, reused by InicializaServer to
        /// rebuild the same connection.
        /// </summary>
        String g_serverAddress = null;
        String g_serviceName = null;
        /// <summary>
        /// User-facing text appended to the exception type name when a call times out or, in some
        /// methods, loses its connection.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Recovery step used before a single retry: it rebuilds the channel, then replays the
        /// stored login. Only a login result of 1 counts as failure. When the login itself hits a
        /// communication error or timeout, ProgramLogin returns 0, so nothing is thrown here and
        /// the caller's retry then succeeds or fails on its own.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region "IAppServer Members"
        /// <summary>
        /// Sends a delta to the server. A CommunicationException triggers one re-login and retry.
        /// Because that retry runs inside the catch block, any exception it throws leaves the
        /// method as is and is not converted by the later catch clauses.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vError;
            try
            {
                vError = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);                
                // A null result becomes DBNull.Value so the COM caller receives a Null variant
                // rather than an empty one.
                return vError == null ? DBNull.Value : vError;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // Server faults pass on only their message, without the exception type name.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                vError = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return vError == null ? DBNull.Value : vError;
            }
            catch (System.TimeoutException e)
            {
                // Not retried: the server may already have applied the delta.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other exception becomes its full type name joined directly to its message,
                // with no separator between them.
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Unlike the other members, this one logs in again and retries once on both communication
        /// errors and timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Params is turned into the object[] the contract needs. DBNull first becomes "", and
            // then any non-array value is wrapped in a one-element array. So DBNull yields {""}, 5
            // yields {5}, and an array passes through unchanged.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";
            object[] vParms;
            if (Params is System.Object[])
                    vParms = (object[])Params;
            else
            {
                vParms = new object[1];
                vParms[0] = Params;
            }  
            try
            {
                object vError = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParms, ref OwnerData);                
                // Whatever the server writes back into vParms is not copied to the caller; Params
                // is set to "" after every successful call.
                Params = "";
                return vError;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object vError = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParms, ref OwnerData);
                Params = "";
                return vError;
            }
            catch (System.TimeoutException e)
            {
                // A timeout gets the same re-login and single retry as a communication error.
                InicializaServer();
                object vError = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParms, ref OwnerData);
                Params = "";
                return vError;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A DBNull Data becomes {""}; any other value must already be an object[]. That cast runs
        /// before the try, so a wrong type reaches the caller as a raw InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vParms;
            vParms = !(Data is System.DBNull) ? (object[])Data : new object[1] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, vParms);               
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vParms);                
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern: one re-login and retry on a communication error, and timeouts
        /// reported with the fixed inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same retry pattern. OwnerData is passed by ref through both the first
        /// attempt and the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {                
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same single re-login and retry on a communication error; Row is forwarded
        /// untouched.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer members, a communication error here is not retried. It is
        /// reported with its own message instead of the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion "IAppServer Members"


        #region IAppServerComClient Members

        /// <summary>
        /// Replaces the channel with a new one after closing the previous channel, or aborting it
        /// when it can no longer be closed.
        /// </summary>
        public void Set_Appserver(string serverAddress, string serviceName)
        {
            if (com != null)
                try { ((IClientChannel)com).Close(); }
                catch (Exception) { ((IClientChannel)com).Abort(); }
            // Stored before the new channel is created so that InicializaServer can rebuild this
            // same connection later.
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            com = new ServiceWrapper<IAppServerWCF>(serverAddress,serviceName).Channel;
        }

        /// <summary>
        /// The input is stored before the cast and the call, so InicializaServer replays it even
        /// when this login fails. Communication errors and timeouts do not throw: they return 0,
        /// with the boxed int 0 as output and the exception message as error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // Input must be an object[]. Any other type fails here and is rethrown as a
                // COMException by the final catch.
                object[] vParms = (object[])p_data_in;
                object[] pDataOUT;
                int t;
                t = com.ProgramLogin(vParms, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return t;                
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes {""}; any other value must be an object[]. Communication errors
        /// are not retried, only reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vParms;
            vParms = pDataIN is System.DBNull ? new object[1] { "" } : (object[])pDataIN;
            try
            {
                int ret;
                object[] vParamsOut;
                ret = com.Generic(vParms, out vParamsOut);
                pDataOUT = vParamsOut;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on, no member retries. The exception type name and message are joined with two
        /// spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A single string is forwarded, so only channel and server errors can occur here.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Because the cast is inside the try, a pArrPrograma that is not an object[] comes back as
        /// a COMException that starts with the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vParms = (object[])pArrPrograma;
                object[] vParamsOut;
                com.BuscarPathProgramaArreglo(vParms, pStParams, pStTipUsua, pStCodUsua, out vParamsOut);
                pDataOUT = vParamsOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The input must be an object[]; the server's integer result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vParms = (object[])pDataIN;
                return com.GenerarRMT(vParms);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same cast rule as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vParms = (object[])pDataIN;
                com.AsignaEmpresa(vParms);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_GetRecords, this retries once after re-login on a communication error; unlike it,
        /// not on a timeout. The input is cast again inside the handler because the variables in
        /// the try block are out of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] vParms = (object[])pDataIN;
                object[] vParamsOut;
                int ret;
                ret = com.EjecutarSQL(vParms, out vParamsOut, out pStError);
                pDataOUT = vParamsOut;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {

                // Both out values are assigned again from the retry. If this second call fails,
                // its exception leaves the method without being wrapped.
                InicializaServer();
                object[] vParms = (object[])pDataIN;
                object[] vParamsOut;
                int ret;
                ret = com.EjecutarSQL(vParms, out vParamsOut, out pStError);
                pDataOUT = vParamsOut;
                return ret;
            }
            catch (System.TimeoutException e)
            {
                // Not retried: the server may already have run the statement.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A faulted channel cannot be closed without Close throwing, so it is aborted instead. Any
        /// other state gets a normal Close, which ends the session.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
              
            }
        }

        #endregion
    }
}
