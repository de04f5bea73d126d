/*
 * Exposes a COM-visible class that forwards each call from a COM client to a remote WCF service
 * over a session channel, wrapping most failures in COMException. Set_Appserver must run first: it
 * stores the address and service name and builds the channel, and ProgramLogin then stores the
 * login data. InicializaServer replays those stored values to rebuild the channel and log in
 * again. Several methods do this after a communication error and then resend the call once.
 * Methods differ in which errors trigger that reconnect and whether the call is resent, and
 * Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmBranozaBD
{
    /// <summary>
    /// COM interface under a fixed GUID. Its object parameters carry variants from the COM side,
    /// which the class casts to object[] before passing them to the service.
    /// </summary>
    [Guid("F9C3CBD3-2FDC-4940-9E68-27F85DC89CA2")]
    [ComVisible(true)]
    public interface IKNmBranoza
    {

        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's result code. When reconnecting, the class treats 1 as a failed
        /// login and any other value as success.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// COM clients can create this class through the ProgId, and AutoDual also exposes a class
    /// interface so they can bind early or late.
    /// </summary>
    [Guid("F1A386AC-101C-4A79-9CAF-FB62161CDD10"),
    ProgId("KNmBranozaBD.KNmBranoza"),
    ComVisible(true),
    System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmBranoza : IKNmBranoza, IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel to the service, null until Set_Appserver runs. Every service method
        /// calls through it, and it is replaced on each Set_Appserver call or reconnect.
        /// </summary>
        KNmBranozaBD.ServiceReference.IKNmBranozaWCF com;

        //variables para reconexion
        private Object g_data_in;
        /// <summary>
        /// These two fields only receive the output of the login replayed in InicializaServer.
        /// g_data_in above holds the input from the last ProgramLogin call.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Address and service name from the last Set_Appserver call, reused by InicializaServer to
        /// build a fresh channel.
        /// </summary>
        private String g_baseAddress;
        private String g_serviceName;
        /// <summary>
        /// Inactivity text for COM users. It is appended after the exception type name when a call
        /// times out or, in some methods, loses its connection.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does nothing. The channel only exists after Set_Appserver, so service methods need that
        /// call to have run first.
        /// </summary>
        public KNmBranoza()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the stored address and logs in again with the stored login
        /// data. It throws a COMException with the server's error text when the login returns 1. It
        /// relies on earlier Set_Appserver and ProgramLogin calls having stored those values.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_baseAddress, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        //Grabar
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lo_Resultado;
            try
            {
                // A null result is returned as DBNull.Value, so the COM client receives a DBNull
                // variant instead of null.
                lo_Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lo_Resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lo_Resultado;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the one below. A server-side fault is reported with its own message and
                // never triggers a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The delta is resent once on a fresh session. An exception thrown inside this
                // catch block is not handled by the clauses below and reaches the caller
                // unwrapped.
                this.InicializaServer();
                lo_Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lo_Resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lo_Resultado;
                }
            }
            catch (TimeoutException ex)
            {
                // Rebuilds the session so the caller's next call can go through, then still
                // reports the timeout.
                this.InicializaServer();
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other error becomes a COMException whose text is the exception's full type
                // name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //Consultar
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] lo_Params;
            object ls_Resultado;
            // Null CommandText and DBNull Params become empty strings before wrapping, since the
            // service takes Params as object[].
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";
            // An array is sent as it is, and any other value is wrapped in a one-element array.
            // For example, DBNull ends up as {""} and a single string "x" as {"x"}.
            if (Params is Object[] && !(Params is DBNull)) { lo_Params = (object[])Params; } else { lo_Params = new Object[1]; lo_Params[0] = Params; }
            try
            {
                ls_Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lo_Params, ref OwnerData);
                // Params is set to an empty string on return, so values the service sends back in
                // lo_Params are not passed to the COM caller.
                Params = "";
                return ls_Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                ls_Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lo_Params, ref OwnerData);
                Params = "";
                return ls_Resultado;

            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here rebuilds the session and resends the read
                // once, just as a communication error does.
                this.InicializaServer();
                ls_Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lo_Params, ref OwnerData);
                Params = "";
                return ls_Resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //Verificar propiedades
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] lo_data;
            // Data must be DBNull, which becomes {""}, or an object[]. The cast sits before the
            // try block.
            if (!(Data is System.DBNull)) { lo_data = (object[])Data; } else { lo_data = new Object[1]; lo_data[0] = ""; }
            try
            {


                return com.AS_DataRequest(ProviderName, lo_data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Resent once after a reconnect. A timeout, by contrast, neither reconnects nor
                // resends.
                return com.AS_DataRequest(ProviderName, lo_data);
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

        public object AS_GetProviderNames()
        {
            try
            {
                // Follows the same pattern as AS_DataRequest: one resend after a reconnect on
                // communication errors, and none on timeouts.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // A second failure here is thrown from inside the catch block and is not wrapped
                // by the clauses below.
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Resent once on the new session, carrying the same OwnerData reference.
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Same single resend as the other read methods.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect happens here. A communication error is reported with its message
                // and the session is left as it is.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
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
        /// <summary>
        /// The two values (the server's base address and the service's name under it) are passed
        /// unchanged to the service wrapper and also stored for later reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_baseAddress = valueA; 
            g_serviceName = valueB; 
            // Abort drops the old channel at once instead of waiting for a graceful close, and it
            // also works when that channel is faulted.
            if (com != null) ((IClientChannel)com).Abort();
            // The new channel comes from the wrapper's Channel property and starts a new session,
            // so a login must follow before session-bound calls.
            com = new KactusDiscovery.ServiceWrapper<KNmBranozaBD.ServiceReference.IKNmBranozaWCF>(valueA, valueB).Channel;
        }

        //Metodos del IKNmBranoza
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed login leaves its data for
                // InicializaServer to replay.
                this.g_data_in = p_data_in;
                Object[] loArgumentos;

                // p_data_in must be an object[]. Another type throws InvalidCastException, which
                // the last clause wraps.
                int resultado = com.ProgramLogin((Object[])p_data_in, out loArgumentos, out p_txtError);

                p_data_out = loArgumentos;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection problems are returned, not thrown: 0 as the result, the boxed integer
                // 0 as data and the exception message as error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arg;
            // DBNull from the COM side becomes a one-element array holding an empty string.
            // Anything else must already be an object[].
            if (pDataIN is System.DBNull)
            {
                arg = new Object[1];
                arg[0] = ""; // Works for C++ 5.0
            }
            else
            {
                arg = (object[])pDataIN;
            }


            try
            {
                object[] resul;
                int result = com.Generic(arg, out resul);
                pDataOUT = resul;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect. Both connection errors and timeouts report the
                // inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Like Generic, this method and the following ones up to AsignaEmpresa do not
                // reconnect. Their messages put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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



        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] resul;

                // The service's output arrives as object[] and is handed back to COM as a plain
                // object variant.
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out resul);
                pDataOUT = resul;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[], and the service's integer result is returned
                // unchanged.
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The service returns nothing, so success is only signalled by the absence of an
                // exception.
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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

        /// <summary>
        /// Retried once after a reconnect on communication errors. After a timeout the session is
        /// rebuilt but the statement is not sent again, as it may already have run on the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] resul;
                // pDataOUT and pStError come straight from the service. On the resend path below,
                // the second call fills them.
                int result = com.EjecutarSQL((object[])pDataIN, out resul, out pStError);
                pDataOUT = resul;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] resul;
                int result = com.EjecutarSQL((object[])pDataIN, out resul, out pStError);
                pDataOUT = resul;
                return result;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion

        #region IDisposable Members
        //Metodo para recibir errores de canal
        void OnChannelFaulted(object sender, System.EventArgs e)
        {

        }
        public void Dispose()
        {
            // A faulted channel cannot be closed gracefully, since Close would throw, so it is
            // aborted. Otherwise Close ends the session in an orderly way, and nothing happens if
            // Set_Appserver never ran.
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
        }
        #endregion

    }
        
}
