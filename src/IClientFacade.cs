/*
 * Declares the COM interface, under a fixed GUID, that KNmFncio implements: channel setup, login
 * and the other calls it forwards to the service.
 */
#region Using directives

using System;
using System.Runtime.InteropServices ;

#endregion

namespace KNmFncioBD
{
    [System.Runtime.InteropServices.ComVisible (true)]
    [Guid( "04665617-0368-4F17-A4F7-69CED7FAA701")]
    public interface IClientFacade
    {
        /// <summary>
        /// In KNmFncio this builds the channel that every other member uses, so it must be called
        /// first.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT( Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
