/*
 * Declares the COM-visible members beyond the IAppServer set: choosing the server, logging in and
 * the extra service operations. AppServerComClient implements them by forwarding to its WCF
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace ComBridge
{
    [ComVisible(true)]
    [Guid("04B8BD04-4265-4C42-BDA7-2CB498D7756F")]
    public interface IAppServerComClient
    {
        void Set_Appserver(string serverAddress, string serviceName);
		int ProgramLogin( object p_data_in, out object p_data_out, out string p_txtError );
        
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
