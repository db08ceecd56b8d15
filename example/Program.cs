// Plays the COM caller: creates KNmPcogg, logs in and calls each method once.
using System;
using KNmPcoggBD;

class Program
{
    /// <summary>
    /// Formats a result for the console: an object[] becomes its elements joined by ", " inside
    /// brackets, so new object[] { "ana" } prints "[ana]". Any other value goes through
    /// Convert.ToString, which gives an empty string for null. Only one level is flattened: a
    /// nested array prints as its type name.
    /// </summary>
    static string Unir(object valor)
    {
        return valor is object[] arreglo ? "[" + string.Join(", ", arreglo) + "]" : Convert.ToString(valor);
    }

    static int Main(string[] args)
    {
        KNmPcogg kn = new KNmPcogg();
        // The first two arguments are the host and the port, in that order. The login on the next
        // lines uses the third and fourth, so the program needs at least four arguments.
        kn.Set_Appserver(args[0], args[1]);
        // These variables are reused across the calls below, so each print shows only what the
        // call just before it left in them.
        object salida, datos, propios, parametros;
        string error;
        // A result of 1 marks a failed login, and the error text explains why. The program stops
        // with exit code 1 instead of running the calls below, because they would run on a session
        // that never logged in.
        if (kn.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) == 1)
        {
            Console.WriteLine("ProgramLogin: " + error);
            return 1;
        }
        Console.WriteLine("ProgramLogin: " + Unir(salida) + " " + error);

        int cuenta;
        // Params and OwnerData are passed by ref, so after the call they may hold values the call
        // put back. propios keeps whatever the earlier calls left in it and carries that into the
        // later AS_* calls.
        parametros = new object[] { 10, "activos" };
        propios = "lote 1";
        datos = kn.AS_GetRecords("Empleados", -1, out cuenta, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref propios);
        Console.WriteLine("AS_GetRecords: " + Unir(datos) + " " + cuenta);
        datos = kn.AS_ApplyUpdates("Empleados", "cambio 7", 0, out cuenta, ref propios);
        // propios is printed after the call because AS_ApplyUpdates may replace it through its ref
        // parameter.
        Console.WriteLine("AS_ApplyUpdates: " + Unir(datos) + " " + cuenta + " " + Unir(propios));
        Console.WriteLine("AS_DataRequest: " + Unir(kn.AS_DataRequest("Nomina", new object[] { "enero", 2026 })));
        Console.WriteLine("AS_GetParams: " + Unir(kn.AS_GetParams("Cargos", ref propios)));
        Console.WriteLine("AS_RowRequest: " + Unir(kn.AS_RowRequest("Cargos", "fila 3", 2, ref propios)) + " " + Unir(propios));
        parametros = "";
        kn.AS_Execute("Cargos", "DELETE FROM CARGOS WHERE CODIGO = :CODIGO", ref parametros, ref propios);
        Console.WriteLine("AS_Execute: " + Unir(parametros));
        Console.WriteLine("AS_GetProviderNames: " + Unir(kn.AS_GetProviderNames()));

        // The company is set before Generic. A result that depends on the session's company then
        // reflects "EMP01".
        kn.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: EMP01");
        Console.WriteLine("Generic: " + kn.Generic(new object[] { "consulta", 5 }, out salida) + " " + Unir(salida));
        Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
        kn.ActualizarSalidas("NM001");
        Console.WriteLine("ActualizarSalidas: NM001");
        kn.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "007", out salida);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Unir(salida));
        Console.WriteLine("GenerarRMT: " + kn.GenerarRMT(new object[] { "rmt", 1, 2 }));
        Console.WriteLine("EjecutarSQL: " + kn.EjecutarSQL(new object[] { "UPDATE CARGOS SET ACTIVO = 1" }, out salida, out error) + " " + Unir(salida) + " " + error);
        // The object is released once all calls are done. Any call made on it after Dispose throws
        // a COMException.
        kn.Dispose();
        return 0;
    }
}
