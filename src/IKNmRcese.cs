/*
 * Declares the COM-visible contract, with a fixed interface GUID, for the session and data calls
 * that KNmRcese forwards to the remote service. Set_Appserver must run before the other calls
 * because it creates the channel they all use.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRceseBD
{
    [ComVisible(true)]
    [Guid("5D429C17-6518-44D4-A49C-3B0502AE8A82")]
    public interface IKNmRcese
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams,string pStTipUsua,string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError);
    }
}
