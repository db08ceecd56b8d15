// Stand-in for the application server: listens on 127.0.0.1 and speaks net.tcp framing with the
// binary session encoding, handing each request of a session to its own Servicio.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPcoggBD.ServiceReference;

public static class Program
{
    private const string Ns = "http://kactus";

    static void Main(string[] args)
    {
        int inactividad = args.Length > 1 ? int.Parse(args[1]) : 600;
        TcpListener servidor = Iniciar(int.Parse(args[0]), inactividad);
        Console.WriteLine("Escuchando en net.tcp://" + servidor.LocalEndpoint + "/IKNmPcoggWCF");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts listening on 127.0.0.1 (port 0 takes a free one); a session idle longer than
    /// the inactivity seconds is closed.
    /// </summary>
    public static TcpListener Iniciar(int puerto, int inactividad)
    {
        TcpListener servidor = new TcpListener(IPAddress.Loopback, puerto);
        servidor.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = servidor.AcceptTcpClient();
                    cliente.ReceiveTimeout = inactividad * 1000;
                    new Thread(() => Sesion(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }) { IsBackground = true }.Start();
        return servidor;
    }

    private static void Sesion(TcpClient cliente)
    {
        using (cliente)
        {
            try
            {
                NetworkStream red = cliente.GetStream();
                BinaryReader lector = new BinaryReader(red);
                BinaryWriter escritor = new BinaryWriter(red);
                // Preamble: version, mode, via, known encoding, until its end.
                for (int tipo = lector.ReadByte(); tipo != 0x0C; tipo = lector.ReadByte())
                {
                    if (tipo == 0x00) lector.ReadBytes(2);
                    else if (tipo == 0x01 || tipo == 0x03) lector.ReadByte();
                    else if (tipo == 0x02) lector.ReadBytes(lector.Read7BitEncodedInt());
                    else return;
                }
                escritor.Write((byte)0x0B);

                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                Servicio servicio = new Servicio();
                for (int tipo = lector.ReadByte(); tipo == 0x06; tipo = lector.ReadByte())
                {
                    byte[] datos = lector.ReadBytes(lector.Read7BitEncodedInt());
                    Message respuesta = Responder(servicio, codificador.ReadMessage(new ArraySegment<byte>(datos), buffers));
                    ArraySegment<byte> salida = codificador.WriteMessage(respuesta, int.MaxValue, buffers);
                    escritor.Write((byte)0x06);
                    escritor.Write7BitEncodedInt(salida.Count);
                    escritor.Write(salida.Array, salida.Offset, salida.Count);
                }
                // The end record (0x07) is answered with another before closing.
                escritor.Write((byte)0x07);
            }
            catch (IOException) { }
        }
    }

    private static Message Responder(Servicio servicio, Message peticion)
    {
        MethodInfo metodo = typeof(IKNmPcoggWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
        OperationContractAttribute operacion = metodo.GetCustomAttribute<OperationContractAttribute>();
        ParameterInfo[] parametros = metodo.GetParameters();
        object[] valores = new object[parametros.Length];
        Message respuesta;

        XmlDictionaryReader cuerpo = peticion.GetReaderAtBodyContents();
        cuerpo.ReadStartElement(metodo.Name, Ns);
        for (int i = 0; i < parametros.Length; i++)
        {
            if (!parametros[i].IsOut)
            {
                valores[i] = Serializador(parametros[i]).ReadObject(cuerpo);
            }
        }

        try
        {
            object resultado = metodo.Invoke(servicio, valores);
            MemoryStream xml = new MemoryStream();
            XmlDictionaryWriter escritor = XmlDictionaryWriter.CreateTextWriter(xml);
            escritor.WriteStartElement(metodo.Name + "Response", Ns);
            if (metodo.ReturnType != typeof(void))
            {
                new DataContractSerializer(metodo.ReturnType, metodo.Name + "Result", Ns, new[] { typeof(object[]) }).WriteObject(escritor, resultado);
            }
            for (int i = 0; i < parametros.Length; i++)
            {
                if (parametros[i].ParameterType.IsByRef)
                {
                    Serializador(parametros[i]).WriteObject(escritor, valores[i]);
                }
            }
            escritor.WriteEndElement();
            escritor.Flush();
            respuesta = Message.CreateMessage(peticion.Version, operacion.ReplyAction, XmlDictionaryReader.CreateTextReader(xml.ToArray(), XmlDictionaryReaderQuotas.Max));
        }
        catch (TargetInvocationException error) when (error.InnerException is FaultException)
        {
            FaultException fallo = (FaultException)error.InnerException;
            respuesta = Message.CreateMessage(peticion.Version, fallo.Code, fallo.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
        }
        respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
        return respuesta;
    }

    private static DataContractSerializer Serializador(ParameterInfo parametro)
    {
        Type tipo = parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        return new DataContractSerializer(tipo, parametro.Name, Ns, new[] { typeof(object[]) });
    }
}
