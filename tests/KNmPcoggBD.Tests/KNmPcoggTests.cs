using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmPcoggBD;
using Xunit;

public class KNmPcoggTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so every test gets its own server.
    /// Port 0 lets the system pick a free port, and 600 is the idle limit in seconds. The server is
    /// stopped in Dispose.
    /// </summary>
    private TcpListener servidor = Program.Iniciar(0, 600);

    public void Dispose()
    {
        servidor.Stop();
    }

    /// <summary>
    /// The port is read back from the listener, because it was chosen at random. Pass login = false
    /// to observe how calls behave before ProgramLogin.
    /// </summary>
    private static KNmPcogg Conectar(TcpListener servidor, bool login = true)
    {
        KNmPcogg kn = new KNmPcogg();
        kn.Set_Appserver("127.0.0.1", ((IPEndPoint)servidor.LocalEndpoint).Port.ToString());
        if (login)
        {
            Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error));
        }
        return kn;
    }

    /// <summary>
    /// The field is volatile because the test thread sets it while the relay tasks read it and
    /// clear it on their own threads.
    /// </summary>
    private volatile bool retener;

    /// <summary>
    /// Relays each connection to the stand-in; once retener is set, the next answer on that
    /// connection and all after it are held back, so the call times out after the server ran it.
    /// </summary>
    private TcpListener Rele()
    {
        TcpListener rele = new TcpListener(IPAddress.Loopback, 0);
        rele.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                // Each accepted client gets its own upstream connection to the server. A held-back
                // connection therefore never affects connections opened after it.
                NetworkStream ida = (await rele.AcceptTcpClientAsync()).GetStream();
                NetworkStream vuelta = new TcpClient("127.0.0.1", ((IPEndPoint)servidor.LocalEndpoint).Port).GetStream();
                // Bytes from the client to the server are always forwarded. Only replies can be
                // held back.
                _ = ida.CopyToAsync(vuelta);
                _ = Task.Run(async () =>
                {
                    byte[] bloque = new byte[65536];
                    bool retenida = false;
                    for (int n; (n = await vuelta.ReadAsync(bloque)) > 0;)
                    {
                        // The flag latches. Once this connection sees retener set, this read and
                        // every later one are dropped. retener is cleared at the same time, so
                        // only one connection is held and new connections pass replies again.
                        retenida |= retener;
                        retener = false;
                        if (!retenida) await ida.WriteAsync(bloque, 0, n);
                    }
                });
            }
        });
        return rele;
    }

    private KNmPcogg ConTiempoAgotado(TcpListener rele)
    {
        KNmPcogg kn = Conectar(rele);
        ((IContextChannel)typeof(KNmPcogg).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kn)).OperationTimeout = TimeSpan.FromSeconds(1);
        retener = true;
        return kn;
    }

    [Fact]
    public void ProgramLogin_SinServidor_Devuelve1ConElMensajeDelTransporte()
    {
        // Takes a free port and releases it at once, so nothing listens there and the connection
        // attempt fails.
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        string puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
        libre.Stop();

        KNmPcogg kn = new KNmPcogg();
        kn.Set_Appserver("127.0.0.1", puerto);
        int r = kn.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error);

        Assert.Equal(1, r);
        // The test expects KNmPcogg to return 1, not throw, with the transport's message, which
        // names the address it tried.
        Assert.Contains("127.0.0.1:" + puerto, error);
    }

    [Fact]
    public void ProgramLogin_ElFalloDelServidorLlegaComoCOMException()
    {
        KNmPcogg kn = Conectar(servidor, false);
        // The call runs before any login, so the server's "Sesión no iniciada" fault is expected
        // to arrive as a COMException carrying that text.
        Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => kn.GenerarRMT(new object[] { 1 })).Message);

        // An empty key is rejected by the server with a result of 1, and the session stays usable.
        // The retry with a non-empty key then succeeds and echoes the user as ["ana"].
        Assert.Equal(1, kn.ProgramLogin(new object[] { "ana", "" }, out object salida, out string error));
        Assert.Contains("Usuario o clave vacíos", error);

        Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        Assert.Equal(new object[] { "ana" }, (object[])salida);
    }

    [Fact]
    public void AS_GetRecords_NormalizaCommandTextYParams()
    {
        KNmPcogg kn = Conectar(servidor);
        object parametros = 5, propios = null;
        // The scalar 5 is expected to reach the server as the one-element array [5]. That gives
        // RecsOut = 1, and parametros comes back as an empty string.
        object datos = kn.AS_GetRecords("Empleados", -1, out int cuenta, 0, "SELECT", ref parametros, ref propios);
        Assert.Equal(new object[] { "Empleados", "SELECT", 5 }, (object[])datos);
        Assert.Equal(1, cuenta);
        Assert.Equal("", parametros);

        parametros = DBNull.Value;
        // DBNull for Params becomes [""] and a null CommandText becomes "". The server's echo is
        // therefore ["Empleados", "", ""].
        datos = kn.AS_GetRecords("Empleados", -1, out cuenta, 0, null, ref parametros, ref propios);
        Assert.Equal(new object[] { "Empleados", "", "" }, (object[])datos);

        parametros = new object[] { 1, "a" };
        kn.AS_GetRecords("Empleados", -1, out cuenta, 0, "SELECT", ref parametros, ref propios);
        Assert.Equal(2, cuenta);
    }

    [Fact]
    public void AS_ApplyUpdates_ResultadoNuloLlegaComoDBNull()
    {
        KNmPcogg kn = Conectar(servidor);
        object propios = null;
        // The server returns null, which the test expects to come back as DBNull.Value. OwnerData
        // comes back as the Delta.
        Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("Empleados", "cambio", 0, out int errores, ref propios));
        Assert.Equal(0, errores);
        Assert.Equal("cambio", propios);
    }

    [Fact]
    public void OtrasLlamadasDelProveedor()
    {
        KNmPcogg kn = Conectar(servidor);
        // DBNull for the Data argument is expected to reach the server as [""], which the server
        // echoes back.
        Assert.Equal(new object[] { "" }, (object[])kn.AS_DataRequest("Nomina", DBNull.Value));

        object propios = "lote";
        Assert.Equal("fila", kn.AS_RowRequest("Cargos", "fila", 2, ref propios));
        Assert.Equal(2, propios);
        // propios still holds 2 from AS_RowRequest, which sets OwnerData to the RequestType.
        // AS_GetParams returns the provider name followed by that value.
        Assert.Equal(new object[] { "Cargos", 2 }, (object[])kn.AS_GetParams("Cargos", ref propios));

        object parametros = null;
        kn.AS_Execute("Cargos", "DELETE", ref parametros, ref propios);
        Assert.Equal("DELETE", parametros);

        // The names follow first use in this session: "Nomina" first, then "Cargos". An empty name
        // is refused with a fault before it can be recorded.
        Assert.Equal(new object[] { "Nomina", "Cargos" }, (object[])kn.AS_GetProviderNames());
        Assert.Contains("Proveedor no indicado", Assert.Throws<COMException>(() => kn.AS_GetParams("", ref propios)).Message);
    }

    [Fact]
    public void LlamadasDelServidor()
    {
        KNmPcogg kn = Conectar(servidor);
        kn.AsignaEmpresa(new object[] { "EMP01" });
        Assert.Equal(2, kn.Generic(new object[] { "consulta", 5 }, out object salida));
        Assert.Equal(new object[] { "ana", "EMP01", "consulta", 5 }, (object[])salida);
        // DBNull becomes [""], so Generic counts 1 element and appends "" after the user and the
        // company.
        Assert.Equal(1, kn.Generic(DBNull.Value, out salida));
        Assert.Equal(new object[] { "ana", "EMP01", "" }, (object[])salida);

        // Client and server run on the same machine, so the server's clock should fall within a
        // minute of the local one.
        Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        kn.ActualizarSalidas("NM001");

        kn.BuscarPathProgramaArreglo(new object[] { "NM001" }, "/p", "A", "007", out salida);
        Assert.Equal(new object[] { "NM001", "/p", "A", "007" }, (object[])salida);
        Assert.Equal(3, kn.GenerarRMT(new object[] { "rmt", 1, 2 }));
        Assert.Equal(0, kn.EjecutarSQL(new object[] { "UPDATE" }, out salida, out string error));
        Assert.Equal(new object[] { "ana", "UPDATE" }, (object[])salida);
        Assert.Equal("", error);
    }

    [Fact]
    public void TrasLaInactividad_ReconectaYRepiteElLogin()
    {
        // This server closes a session after 1 second of silence, so each 2-second sleep below
        // drops the connection.
        TcpListener breve = Program.Iniciar(0, 1);
        try
        {
            KNmPcogg kn = Conectar(breve);
            Thread.Sleep(2000);
            // The result starts with "ana", which the server gives only to a logged-in session.
            // This shows KNmPcogg reconnected and repeated the login before running the call.
            kn.EjecutarSQL(new object[] { "UPDATE" }, out object salida, out string error);
            Assert.Equal(new object[] { "ana", "UPDATE" }, (object[])salida);

            Thread.Sleep(2000);
            object parametros = 5, propios = null;
            Assert.Equal(new object[] { "Empleados", "", 5 }, (object[])kn.AS_GetRecords("Empleados", -1, out int cuenta, 0, null, ref parametros, ref propios));

            Thread.Sleep(2000);
            // After the third idle period the test expects the inactivity message as a
            // COMException, not another silent reconnect.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kn.Generic(new object[] { 1 }, out salida)).Message);
        }
        finally
        {
            breve.Stop();
        }
    }

    [Fact]
    public void TrasUnTiempoAgotado_NoRepiteLaEscritura()
    {
        TcpListener rele = Rele();
        try
        {
            object propios = null;
            // The reply to AS_ApplyUpdates is held back, so the call times out after the server
            // has applied it. The test expects the inactivity message, not a second attempt.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => ConTiempoAgotado(rele).AS_ApplyUpdates("Empleados", "cambio", 0, out int errores, ref propios)).Message);

            KNmPcogg kn = ConTiempoAgotado(rele);
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kn.EjecutarSQL(new object[] { "UPDATE" }, out object salida, out string error)).Message);
            // The held connection drops every reply it receives, so this reply must arrive over a
            // new, unheld connection. A result of 0 shows the same object stays usable after a
            // timeout.
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "UPDATE" }, out object salida, out string error));
        }
        finally
        {
            rele.Stop();
        }
    }

    [Fact]
    public void TrasDispose_LaLlamadaEsCOMException()
    {
        KNmPcogg kn = Conectar(servidor);
        kn.Dispose();
        // Every call on a disposed object is expected to fail with a COMException.
        Assert.Throws<COMException>(() => kn.GenerarRMT(new object[] { 1 }));
    }
}
