/*
 * Exposes a COM object that forwards each call to a session-based WCF service through the channel
 * held in com, covering both the Midas.IAppServer data-provider operations and the IKFdArcon
 * program operations. Set_Appserver must run first to build that channel, and ProgramLogin should
 * follow so its input is kept for replay. Service faults and other errors are rethrown as
 * COMException, so COM callers see a failed HRESULT. On a communication error, and for some
 * methods a timeout, InicializaServer rebuilds the channel from the stored host, port and login
 * data, and the call is repeated once. Other methods report the failure with the session-expired
 * text in Message.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data.SqlTypes;

namespace KFdArconBD
{
    /// <summary>
    /// AutoDual exposes a dual interface generated from this class's public members, in addition to
    /// the two interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("D2A8B168-434A-4C51-B6D4-015E8605842B")]
    [ProgId("KFdArconBD.KFdArcon")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KFdArcon : IKFdArcon, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy, null until Set_Appserver runs; a call made before then fails with a
        /// NullReferenceException that the general catch turns into a COMException.
        /// </summary>
        private ServiceReference.IAppServerService com;

        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can replay the same login
        /// on a fresh channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; g_Txterror becomes the
        /// COMException message when the replay returns nonzero.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Session-expired text that some error paths append after the exception type name, in
        /// place of the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Sends a delta to the service. Both communication errors and timeouts reconnect and
        /// repeat the call once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, so COM callers receive a null variant
                // instead of an empty one.
                if (result == null) return DBNull.Value;
                else return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
               // FaultException derives from CommunicationException, so it is caught first and
               // reported without a retry.
               throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The retry sits outside the try, so a second failure reaches the caller as its
                // own exception type. A failed relogin surfaces as the COMException from
                // InicializaServer.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                else return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                else return result;

            }
            catch (Exception EX)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator.
                throw new COMException(EX.GetType().FullName + EX.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM inputs: a null CommandText becomes an empty string, and a DBNull
            // Params becomes "", which the next step wraps.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            // The service contract takes object[]. An array passes through unchanged and any
            // single value is wrapped: Params = 5 gives { 5 }, and DBNull gives { "" }.
            object[] parameters;
            if (Params is object[])
                parameters = (object[])Params;
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }




            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // Params always comes back to the caller as an empty string; values the service
                // writes into parameters are not copied back.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }

        }
        public object AS_DataRequest(string ProviderName, object Data)
        {

            // Unlike AS_GetRecords, a non-array Data other than DBNull is not wrapped. The cast
            // runs before the try, so its InvalidCastException reaches the caller unconverted.
            object[] parameters;
            if (Data is System.DBNull) parameters = new object[1] { "" };
            else parameters = (object[])Data;


            try
            {

                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Only communication errors reconnect and retry here, and the retry is not
                // guarded.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried; it is reported as the exception type name followed by
                // the session-expired text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }

        }
        /// <summary>
        /// Uses the same error policy as AS_DataRequest: on a communication error it reconnects and
        /// retries once, and on a timeout it raises the session-expired COM error.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by reference, so changes the service makes reach the caller. Errors
        /// follow the AS_DataRequest policy.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }
        /// <summary>
        /// Row and RequestType pass through unchanged; errors follow the AS_DataRequest policy.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }
        /// <summary>
        /// Never reconnects. Communication errors become a COMException with their own message, and
        /// timeouts carry the session-expired text. Params and OwnerData return whatever the
        /// service set.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }




        /// <summary>
        /// Logs in on the current channel and returns the service's result code, which
        /// InicializaServer treats as a failure when nonzero.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {

                // Stored before the cast, so even an input that is not object[] replaces the
                // payload InicializaServer will replay.
                g_data_in = p_data_in;

                // Input that is not object[] fails this cast and lands in the general catch as a
                // COMException.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int x = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // InicializaServer calls this method to replay the login, so no reconnect is tried
                // here. Whatever the channel state, the caller gets a COMException with the
                // communication error text.
                if ((com as IClientChannel).State != CommunicationState.Opened)
                {
                    throw new COMException(ex.Message);
                }
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout does not throw: it returns 1, a failed login, with the exception text
                // in p_txtError, which InicializaServer raises as a COM error.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception EX)
            {
                // Other exceptions carry only their message, without the type name the other
                // methods prepend.
                throw new COMException(EX.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parameters;
            // A DBNull input is sent as { "" }, and any other input must already be object[]. This
            // cast sits before the try, so an InvalidCastException escapes unconverted.
            if (pDataIN is System.DBNull) parameters = new object[1] { "" };
            else parameters = (object[])pDataIN;

            try
            {
                object[] pDataOUTLoc;
                int x = com.Generic(parameters, out pDataOUTLoc);

                pDataOUT = pDataOUTLoc;
                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No retry: communication errors and timeouts both yield the exception type name
                // joined directly to the session-expired text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }



        /// <summary>
        /// This method and the four after it never reconnect. Their error messages are the type
        /// name, two spaces, then either the session-expired text or the original message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException
                // naming InvalidCastException.
                object[] pArrProgramaLoc = (object[])pArrPrograma;
                object[] pDataOUTLoc;
                com.BuscarPathProgramaArreglo(pArrProgramaLoc, pStParams, pStTipUsua, pStCodUsua, out pDataOUTLoc);
                pDataOUT = pDataOUTLoc;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] pDataINLoc = (object[])pDataIN;
                return com.GenerarRMT(pDataINLoc);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] pDataINLoc = (object[])pDataIN;
                com.AsignaEmpresa(pDataINLoc);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }


        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                // Like AS_ApplyUpdates, both communication errors and timeouts reconnect through
                // InicializaServer and repeat the call once, casting the input again in each
                // handler.
                object[] pDataINLoc = (object[])pDataIN;
                object[] pDataOUTLoc;

                int x = com.EjecutarSQL(pDataINLoc, out pDataOUTLoc, out pStError);
                pDataOUT = pDataOUTLoc;
                return x;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The repeated call is outside the try, so a second failure propagates as its
                // original exception type rather than a COMException.
                InicializaServer();

                object[] pDataINLoc = (object[])pDataIN;
                object[] pDataOUTLoc;

                int x = com.EjecutarSQL(pDataINLoc, out pDataOUTLoc, out pStError);
                pDataOUT = pDataOUTLoc;
                return x;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                object[] pDataINLoc = (object[])pDataIN;
                object[] pDataOUTLoc;

                int x = com.EjecutarSQL(pDataINLoc, out pDataOUTLoc, out pStError);
                pDataOUT = pDataOUTLoc;

                return x;
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }

        }

        /// <summary>
        /// Rebuilds the channel from g_host and g_port, then replays the stored login, since the
        /// contract requires a session and a new channel is a new session. It relies on earlier
        /// Set_Appserver and ProgramLogin calls. A nonzero login result throws a COMException with
        /// the returned error text, so no retry runs on an unauthenticated channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string host, string port)
        {
            // Stores the endpoint for later reconnects before the channel is replaced.
            g_host = host;
            g_port = port;

            // A new wrapper is created on every call; the previous channel is aborted, not reused.
            if (com != null) (com as IClientChannel).Abort();
            ServiceWrapper<ServiceReference.IAppServerService> proxy = new ServiceWrapper<ServiceReference.IAppServerService>(host, port);
            com = proxy.Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Close throws on a faulted WCF channel, so a faulted channel is aborted and any other
        /// state is closed normally. Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((this.com as IClientChannel).State == CommunicationState.Faulted)
                    (this.com as IClientChannel).Abort();
                else
                    (this.com as IClientChannel).Close();
            }
        }




    }
}
