/*
 * Exposes a COM object that forwards each call from a COM client to a WCF service channel held in
 * `com`. Set_Appserver must run first: it builds that channel from a host and port, and until then
 * `com` is null, so any call ends in the general catch as a COMException. ProgramLogin caches its
 * input so that InicializaServer can rebuild the channel and replay the login after a
 * communication failure. Every method turns WCF errors into COMException. Some methods reconnect
 * once and retry, while others only report the failure.
 */
using System;
using System.Runtime.InteropServices;

using System.ServiceModel;
using KactusDiscovery;
using KNmPcoggBD.ServiceReference;

namespace KNmPcoggBD
{
    /// <summary>
    /// AutoDual builds a class interface from every public member, so late-bound clients using the
    /// ProgId reach both the Midas.IAppServer methods and the IKNmPcogg methods.
    /// </summary>
    [Guid("97949C5B-0D72-4068-A43B-D225C43A0292"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("KNmPcoggBD.KNmPcogg")]
    public class KNmPcogg : IKNmPcogg, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Typed as the service contract but cast to IClientChannel wherever its state is needed or
        /// it is aborted or closed. It is replaced by each Set_Appserver call.
        /// </summary>
        private IKNmPcoggWCF com;

        /// <summary>
        /// The last login input, kept so InicializaServer can send it again. The replay writes its
        /// output and error text into the next two fields.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

		/// <summary>
		/// Host and port are stored so that a reconnect can rebuild the channel without the caller.
		/// </summary>
		private String g_host;
        private String g_port;

        /// <summary>
        /// Fixed user text appended to the exception type name for timeouts, and for communication
        /// failures in methods that do not reconnect.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel, so Set_Appserver has to be called before any service method.
        /// </summary>
        public KNmPcogg() {}
        /// <summary>
        /// Rebuilds the channel and replays the cached login. A login result of 1, also returned
        /// for a communication or timeout failure, is raised with its error text. Any other
        /// result lets the caller retry.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the current channel, which may be faulted, and then opens a new one on the
            // stored endpoint.
            Set_Appserver(g_host, g_port);
            // The replay goes through the public ProgramLogin, which stores g_data_in again. Its
            // communication and timeout failures therefore come back as 1 rather than escaping.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// A communication failure triggers one reconnect and one retry. A second failure escapes
        /// from inside the catch block without being wrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData){

            try {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller gets a null variant
                // instead of an empty one.
                return (Result == null) ? DBNull.Value : Result;
            } 
            catch (FaultException fault)
            {
                // FaultException derives from CommunicationException, and this catch must stay
                // ahead of it so that server-side faults are reported and never trigger a
                // reconnect.
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (Result == null) ? DBNull.Value : Result;
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so a timeout is not retried.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // The full type name is joined directly to the message with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the inputs into the array form the contract needs before it calls the
        /// service.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData){

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is replaced before wrapping. For example, a DBNull Params becomes "" and is
            // then sent as the one-element array {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] Params_Cargada;

            // An existing array is passed through as is. Any other value, such as 5, is wrapped as
            // {5}.
            if (Params is object[])
            {
                Params_Cargada = (object[])Params;
            }
            else
            {
                Params_Cargada = new object[1];
                Params_Cargada[0] = Params;
            }


            try {
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Cargada, ref OwnerData);
                // After a successful call Params is always reset to "", so any changes the server
                // makes to the parameter array do not reach the caller.
                Params = "";
                return Result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {

                InicializaServer();
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Cargada, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also reconnects and retries once. If
                // the retry fails, that exception escapes unwrapped.
                InicializaServer();
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Cargada, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }


        public object AS_DataRequest(string ProviderName, object Data){
            object[] data_Cargada;

            // A non-array, non-DBNull value fails this cast before the try, so the
            // InvalidCastException reaches the caller unwrapped. A null Data is sent as null.
            if (!(Data is DBNull))
            {
                data_Cargada = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}, the same substitute that
                // AS_GetRecords uses.
                data_Cargada = new object[1];
                data_Cargada[0] = "";
            }


            try {

                return com.AS_DataRequest(ProviderName, data_Cargada);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry runs on the channel that InicializaServer rebuilt. A failure here is
                // not caught again.
                return com.AS_DataRequest(ProviderName, data_Cargada);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        public object AS_GetProviderNames(){
            try {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // One reconnect and retry, with the same pattern as AS_DataRequest.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }


        public object AS_GetParams(string ProviderName, ref object OwnerData){

            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by ref again on the retry, so it carries whatever the failed
                // first attempt left in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }


            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }


        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // A failure of this retry escapes as the raw WCF exception.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref  OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }


            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData){

            try
            {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                // Communication failures are not retried here. Only the transport message is
                // passed on, without the type name.
                throw new COMException(coms.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }




        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is cached before the cast and the call, so even a login that fails or
                // throws is the one InicializaServer replays later.
                g_data_in = p_data_in;
                // The cast is inside the try, so input that is not an array becomes a COMException
                // carrying only the message.
                object[] parametros_in = (object[])p_data_in;
                object[] p_data_out1; 
                int retorno = com.ProgramLogin(parametros_in, out p_data_out1, out p_txtError);
                // The typed array output is widened to object for the COM out parameter.
                p_data_out = p_data_out1;
                return retorno;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                // Communication and timeout failures return 1 instead of throwing, and the error
                // text goes into p_txtError, so InicializaServer rejects them.
                p_data_out = 0;
                p_txtError = coms.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike the Midas methods, no type-name prefix is added here.
                throw new COMException(ex.Message);
            }
        }




        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] data_Cargada;
            // DBNull is sent as {""}. Any other value is cast outside the try, so input that is
            // not an array throws an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                data_Cargada = new object[1];
                data_Cargada[0] = "";
            }
            else
            {
                data_Cargada = (object[])pDataIN;
            }


            try
            {
                object[] data_Salida;
                int retorno = com.Generic(data_Cargada, out data_Salida);
                pDataOUT = data_Salida;
                return retorno;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                // This method never reconnects: a communication failure is reported with the
                // inactivity text.
                throw new COMException(coms.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                // From this method on, two spaces separate the type name from the text.
                throw new COMException(coms.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No retry for any failure. Every error becomes a COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                throw new COMException(coms.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName +"  "+ Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a bad argument is reported as a COMException with
                // the type name.
                object[] Parr = (object[])pArrPrograma;
                object[] pDataOUT1;
                com.BuscarPathProgramaArreglo(Parr, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                throw new COMException(coms.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Parr = (object[])pDataIN;
                // The service's integer result is returned unchanged.
                return com.GenerarRMT(Parr);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                throw new COMException(coms.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] Parr = (object[])pDataIN;
                // The input must be an object array. Any other value fails the cast and is
                // reported through the general catch.
                com.AsignaEmpresa(Parr);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException coms)
            {
                throw new COMException(coms.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException er)
            {
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// A communication failure reconnects and sends the same statement a second time.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError){
            object[] Parr;

            try
            {
                // The cast sits inside the try, so the catch block cannot rely on Parr being
                // assigned.
                Parr = (object[])pDataIN;
                object[] pDataOUT1;
                int i = com.EjecutarSQL(Parr, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return i;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException) 
            {
                InicializaServer();

                // Parr is cast again because the compiler does not treat the assignment made in
                // the try as definite inside the catch.
                Parr = (object[])pDataIN;
                object[] pDataOUT1;
                // If this second attempt fails, the exception escapes without being wrapped.
                int i = com.EjecutarSQL(Parr, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return i;
            }
            catch (TimeoutException er)
            {
                // The server may already have run the statement, so a timeout is not retried.
                throw new COMException(er.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

       
		/// <summary>
		/// Always creates a new channel and aborts the old one.
		/// </summary>
		public void Set_Appserver(String host, String port)
        {
            // Abort is used rather than Close because the old channel may already be faulted.
            if (com != null) ((IClientChannel)com).Abort();
            // These are stored before the new channel is built, so InicializaServer reconnects to
            // the same endpoint.
            this.g_host = host;
            this.g_port = port;
            // The Channel of a ServiceWrapper built for this host and port becomes the target of
            // all later calls.
            com = new ServiceWrapper<IKNmPcoggWCF>(host, port).Channel;
        }

        public void Dispose()
        {
            // Does nothing if Set_Appserver never ran. The field is not cleared afterwards, so
            // later calls still use the closed channel.
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }

        }
    }
}
