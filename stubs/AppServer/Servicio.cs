// Stand-in for the application server: one instance a session, answering each operation of
// IKNmPcoggWCF from its arguments and from what the session has kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPcoggBD.ServiceReference;

class Servicio : IKNmPcoggWCF
{
    private string usuario;
    private object empresa;
    private List<object> proveedores = new List<object>();

    private void Sesion()
    {
        if (usuario == null)
        {
            throw new FaultException("Sesión no iniciada");
        }
    }

    private void Proveedor(string ProviderName)
    {
        Sesion();
        if (string.IsNullOrEmpty(ProviderName))
        {
            throw new FaultException("Proveedor no indicado");
        }
        if (!proveedores.Contains(ProviderName))
        {
            proveedores.Add(ProviderName);
        }
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        Proveedor(ProviderName);
        ErrorCount = 0;
        OwnerData = Delta;
        return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
        Proveedor(ProviderName);
        RecsOut = Params.Length;
        return new object[] { ProviderName, CommandText }.Concat(Params).ToArray();
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
        Proveedor(ProviderName);
        return Data;
    }

    public object AS_GetProviderNames()
    {
        Sesion();
        return proveedores.ToArray();
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
        Proveedor(ProviderName);
        return new object[] { ProviderName, OwnerData };
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
        Proveedor(ProviderName);
        OwnerData = RequestType;
        return Row;
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
        Proveedor(ProviderName);
        Params = CommandText;
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        if (pDataIN == null || pDataIN.Length < 2 || Convert.ToString(pDataIN[0]) == "" || Convert.ToString(pDataIN[1]) == "")
        {
            pDataOUT = new object[0];
            pStError = "Usuario o clave vacíos";
            return 1;
        }
        usuario = Convert.ToString(pDataIN[0]);
        pDataOUT = new object[] { usuario };
        pStError = "";
        return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
        Sesion();
        pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
        return pDataIN.Length;
    }

    public DateTime BuscarFechaServidor()
    {
        Sesion();
        return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
        Sesion();
        Console.WriteLine("ActualizarSalidas " + pStCodProg + " " + usuario);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
        Sesion();
        pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
    }

    public int GenerarRMT(object[] pDataIN)
    {
        Sesion();
        return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
        Sesion();
        empresa = pDataIN[0];
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        Sesion();
        pDataOUT = new object[] { usuario }.Concat(pDataIN).ToArray();
        pStError = "";
        return 0;
    }
}
