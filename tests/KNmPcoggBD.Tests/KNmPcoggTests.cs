using System.Net;
using System.Net.Sockets;
using KNmPcoggBD;
using Xunit;

public class KNmPcoggTests
{
    [Fact]
    public void ProgramLogin_SinServidor_Devuelve0ConElMensajeDelTransporte()
    {
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        string puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
        libre.Stop();

        KNmPcogg kn = new KNmPcogg();
        kn.Set_Appserver("127.0.0.1", puerto);
        int r = kn.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error);

        Assert.Equal(0, r);
        Assert.Contains("127.0.0.1:" + puerto, error);
    }
}
