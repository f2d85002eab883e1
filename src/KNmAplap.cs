/*
 * Exposes a WCF session service to COM clients: each public method forwards its arguments to the
 * matching operation of a channel and converts the outcome into something a COM caller can
 * receive. Set_Appserver must run first to open the channel, and ProgramLogin next, because the
 * contract requires a session and the login input is kept for reuse. On a communication error,
 * several methods call InicializaServer, which opens a new channel to the stored address and
 * replays the stored login, then repeat the call once. Most other failures are rethrown as a
 * COMException whose text comes from the caught exception or the fixed inactivity message.
 */
using KactusDiscovery;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;


namespace KNmAplapBD
{
    /// <summary>
    /// AutoDual gives COM clients a class interface with every public member of this class, in
    /// addition to the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("ADF1E6C9-D994-496B-BD8F-606A980220EA")]
    [ProgId("KNmAplapBD.KNmAplap")]

    public class KNmAplap : IKNmAplap, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Channel proxy, null until Set_Appserver runs and replaced on every reconnect. A
        /// forwarding call made before Set_Appserver dereferences null inside its try block, so the
        /// caller receives a COMException naming NullReferenceException.
        /// </summary>
        private ServiceReference.IKNmAplapWCF com;
        /// <summary>
        /// Login input from the most recent ProgramLogin call, replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        private object g_data_in ;
        /// <summary>
        /// Receives the output of a replayed login; no forwarding method reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, which becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept so that InicializaServer reopens the channel to the same service.
        /// </summary>
        private string g_address;
        private string g_servicePath;
        /// <summary>
        /// Appended directly after the exception type name on timeout or communication errors. For
        /// example, AS_ApplyUpdates yields "System.TimeoutException" followed by this text with no
        /// space, while the later methods insert two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmAplap()
        {}

        /// <summary>
        /// Requires earlier calls to Set_Appserver and ProgramLogin, since it reuses their stored
        /// values and cannot run without them.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_servicePath);
            // A login result of 1 is treated as a failure, and its error text is raised to the
            // client.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // This is raised from inside the caller's catch handler, so it replaces the
                // original communication exception and the caller's repeated call never runs.
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string address, string servicePath )
        {
            // Stored before the channel is built, so a later reconnect targets these values even
            // if building this channel throws.
            g_address = address;
            g_servicePath = servicePath;
            // Abort drops the old channel at once; Close would throw if that channel had already
            // faulted. The new channel starts a new session, so the client must log in again.
            if (com != null)
                ((IClientChannel)com).Abort();
            
            // crea un la instancia conectada al servicio
            // la instancia queda conectada al cliente que invoca el método Set_AppServer
          com = new ServiceWrapper<ServiceReference.IKNmAplapWCF>(address, servicePath).Channel;

           

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel; does nothing if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Closing a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }

        /// <summary>
        /// On a communication failure, this reconnects, logs in again and makes exactly one more
        /// attempt. A second failure is not wrapped by these handlers. On a timeout the server may
        /// already have applied the delta, so it reconnects and logs in again but sends nothing.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // ErrorCount and OwnerData come straight from the service call.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM receives as a null variant
                // rather than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // first; a fault raised by the service is reported without reconnecting.
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                this.InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException e)
            {
                // TimeoutException is not a CommunicationException, so it needs its own handler.
                // If the login replayed by InicializaServer fails, its COMException is thrown here
                // instead of the timeout message.
                this.InicializaServer();

                throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,string CommandText, ref object Params, ref object OwnerData)
        {
            // Null text becomes an empty string before the call.
            if (CommandText == null)
                CommandText = "";
            // A DBNull parameter becomes an empty string, which the else branch then wraps as the
            // one-element array {""}.
            if (Params is DBNull)
                Params = "";

            object[] aParams;

            // An existing object array is passed through unchanged. Any other value, such as a
            // single number, is wrapped in a one-element array, because the contract takes
            // object[].
            if (Params is object[] && !(Params is DBNull))
                aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // The caller always gets "" back in Params; any array the service returns through
                // ref aParams is discarded.
                Params = "";
                return result;
               
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
               
            }

            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return result;
               
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return result;
              
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
             
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try block so the communication handler can repeat the call with
            // the same array.
            object[] aData = null;

            try
            {
                // DBNull becomes {""}. Any non-array value fails the cast, and the final handler
                // reports it as a COMException naming InvalidCastException.
                if (!(Data is DBNull))
                    aData = (object[])Data;
                else
                {
                    aData = new object[1];
                    aData[0] = "";

                }

                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException e)
            {
              throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                this.InicializaServer();
                // A communication failure reconnects and repeats the call once. A timeout, in the
                // next handler, is reported without reconnecting, which leaves the current channel
                // in place.
                return com.AS_DataRequest(ProviderName, aData);
                
            }
            catch (TimeoutException e)
            {
               
                 throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                
                    throw new COMException(e.GetType().FullName + e.Message);
            }
                   


        }

        public object AS_GetProviderNames()
        { 
             try
            {
                 // No input, so a repeat after reconnecting needs no preparation.
                 return com.AS_GetProviderNames();
                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
               
            }
            catch (TimeoutException e)
            {
               
                throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

          
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try{
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                this.InicializaServer();
                // The repeat passes OwnerData as it stands after the failed attempt.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try{
                // RequestType and Row are forwarded unchanged; the conversions here apply only to
                // failures.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try{
                // Params and OwnerData are updated in place by the service through ref.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e )
            {
                // This method never reconnects: a communication error becomes a COMException
                // carrying only the error's own message.
                throw new COMException(e.Message);
            }

            catch (TimeoutException e )
            {
                throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a login that then fails becomes the
                // input InicializaServer replays.
                g_data_in = p_data_in;

                object[] dataOut;
                // A non-array input throws InvalidCastException, which the last handler rethrows
                // as a COMException.
                int r = com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return r;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                // Communication and timeout errors do not throw here. They return 1 with a boxed 0
                // as output and the error text, which is what lets InicializaServer turn a failed
                // relogin into its own COMException.
                p_data_out =  0;
                p_txtError = e.Message; 
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message; 
                return 1;
            }

            catch (Exception e)
            {
                throw new COMException(e.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] oDataIN;

            // The conversion runs before the try block, so a non-array input throws
            // InvalidCastException to the caller without being wrapped in a COMException.
            if (pDataIN is DBNull)
            {
                oDataIN = new object[1];
                oDataIN[0] = "";
            }
            else
                oDataIN = (object[])pDataIN;

            try
            {
                object[] pData;

                // The return code is passed through unchanged.
                int r = com.Generic(oDataIN, out pData);
                pDataOUT = pData;

                return r;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                // Communication errors are reported with the inactivity message rather than the
                // error's own text, and no reconnect is tried.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The date comes from the service; none of the handlers supplies a local fallback.
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)//communication
            {
                // These handlers put two spaces between the type name and the text, unlike the
                // earlier AS_ methods.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Only the program code string is sent, so no input conversion can fail before the
                // call.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)//communication
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            
            try
            {
                object[] pData;

                // The cast is inside the try block, so a non-array input is reported as a
                // COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData);
                // The output is assigned only on success; every failure path throws, so pDataOUT
                // is never left unset on return.
                pDataOUT = pData;
                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)//communication
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

           
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's return code reaches the caller unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)//communication
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Failures are reported, never retried; whether the service applied the value
                // before a timeout is not checked.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException e)//communication
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// This is the only method of IKNmAplap that reconnects and retries. The input is cast
        /// again inside each retry because the locals of the try block are not in scope in the
        /// catch blocks. On a timeout the server may already have run the statement, so it
        /// reconnects and logs in again but sends nothing.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] oDataOUT;

                // pStError is written by the service call itself, both here and in the repeat.
                int x = com.EjecutarSQL((object[])pDataIN, out oDataOUT, out pStError);
                // The array is boxed into an object for the COM out parameter.
                pDataOUT = oDataOUT;
                
               
                return x;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] oDataOUT;

                int x = com.EjecutarSQL((object[])pDataIN, out oDataOUT, out pStError);
                pDataOUT = oDataOUT;

                return x;

            }
            catch (TimeoutException e)
            {
                this.InicializaServer();

                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                
                throw new COMException(e.GetType().FullName +"  "+ e.Message);
            }

        }
    }

    /// <summary>
    /// COM interface for the session and application operations; the AS_ forwarding methods are not
    /// declared here, so COM clients reach them through the class interface or the other interfaces
    /// the class implements.
    /// </summary>
    [Guid("E46D7EF7-A045-455A-9B21-A5713F6F19EB")]
    [ComVisible(true)]
    public interface IKNmAplap
    {
     
        /// <summary>
        /// Must be the first call on a new instance, followed by ProgramLogin.
        /// </summary>
        void Set_Appserver(string address, string servicePath);
        /// <summary>
        /// Returns 1 on failure, with the reason in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Input must be an object array, and the same array is re-sent if the channel is rebuilt.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
   
    }

}
