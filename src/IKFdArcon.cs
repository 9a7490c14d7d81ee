/*
 * Declares the COM-visible contract, under a fixed interface GUID, that COM clients use for login,
 * generic calls, the server date, program paths and SQL execution. Set_Appserver supplies the
 * endpoint and must come before the other calls.
 */
using System;
using System.Runtime.InteropServices;

namespace KFdArconBD
{
    [ComVisible(true)]
    [GuidAttribute("88A7E8F5-8F87-4A06-B10B-CB592BCE045D")]
    public interface IKFdArcon
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }
}
