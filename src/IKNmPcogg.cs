using System;
using System.Runtime.InteropServices;

namespace KNmPcoggBD
{
    [ComVisible(true), Guid("CDDEAC40-AB4C-421B-82D5-0B9070B5FCFA")]
    public interface IKNmPcogg
    {
        /// <summary>
        /// Stores the server location and opens the channel. It must come before ProgramLogin or
        /// any other call.
        /// </summary>
        void Set_Appserver(string host, string port);

        /// <summary>
        /// A result of 1 means login failed, with p_txtError holding the reason. Communication and
        /// timeout errors return 1 with the transport message.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
