/*
 * Exposes a remote WCF service to COM clients through a COM-visible class that implements
 * IAppServerBridge and Midas.IAppServer, forwarding each call to a session channel held in com.
 * Set_Appserver must run first to build that channel, and ProgramLogin then sends the login data,
 * which is kept together with host and port. Each forwarding method converts COM variants into the
 * object arrays the contract expects and turns service faults and other errors into COMException.
 * In some methods a dropped connection triggers InicializaServer, which rebuilds the channel,
 * replays the stored login and repeats the call once; the other methods report the failure
 * instead. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmPnotuBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPnotuBD
{
    /// <summary>
    /// The GUID is the interface's COM identity, and COM clients compiled against it depend on it
    /// staying the same.
    /// </summary>
    [ComVisible(true),
    Guid("FF5D39F7-4762-40CF-A94A-5F4B08D2ABE2")]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel that all of them
        /// use.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int GenericMethod(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual generates a class interface from the public members so COM clients can bind early
    /// or late, and the ProgId lets clients create the object by name.
    /// </summary>
    [Guid("73C69FAC-4C80-4F89-8783-EF02BAB1355D"),
    ClassInterface(ClassInterfaceType.AutoDual),
    ComVisible(true),
    ProgId("KNmPnotuBD.KNmPnotu")]
	public class KNmPnotu : IAppServerBridge, Midas.IAppServer, IDisposable
	{
        /// <summary>
        /// Session channel to the service. It is null until Set_Appserver runs, so any forwarding
        /// call made before that fails with a NullReferenceException, which the general handler
        /// reports as a COMException.
        /// </summary>
        private IKNmPnotuWCF com;
        /// <summary>
        /// User-facing text used for timeouts and, in most IAppServerBridge methods, also for
        /// communication failures.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login input, replayed by InicializaServer. g_data_out and g_Txterror only receive
        /// the outputs of that replay, and g_Txterror becomes the exception message when the replay
        /// returns 1.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused on every reconnect.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// COM activation needs this public parameterless constructor, and no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmPnotu()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the last login input, so
        /// it only works after Set_Appserver and ProgramLogin have run once. A return of 1 is
        /// raised as a failure with the server's error text. A communication failure during the
        /// replay makes ProgramLogin return 0, so nothing is thrown here and the caller's retry
        /// goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
          
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        #region IAppServer Members

        /// <summary>
        /// Reconnects and retries once on either a communication failure or a timeout. The retried
        /// call runs inside a catch block, so an exception from it is not wrapped by this method's
        /// handlers.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop marshals as a Null variant
                // rather than an Empty one.
                if (retorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler has to come
                // first; errors reported by the service pass on their message and never trigger a
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (Exception ex)
            {
                // Any other error keeps its .NET type name directly in front of the message, with
                // no separator between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params is normalised into the object array the contract needs. DBNull becomes a
        /// one-element array holding an empty string, an object array is sent unchanged, and any
        /// other value is wrapped, so 42 becomes new object[] { 42 }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] dataIN;
            if (Params is object[] && !(Params is System.DBNull))
            {
                dataIN = (object[])Params;
            }
            else
            {
                dataIN = new object[1];
                dataIN[0] = Params;
            }
            try
            {
                object datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIN, ref OwnerData);
                // Params is reset to an empty string after the call, so whatever the service
                // writes back into dataIN is not returned to the COM caller.
                Params = "";
                return datos;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // dataIN was built before the try, so the retry on the new channel sends the same
                // array.
                InicializaServer();
                object datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIN, ref OwnerData);
                Params = "";
                return datos;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataIN, ref OwnerData);
                Params = "";
                return datos;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array, and the cast sits outside the try, so any other
        /// type raises InvalidCastException directly. DBNull is sent as a one-element array holding
        /// an empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataIN;
            if (!(Data is System.DBNull))
            {
                dataIN = (object[])Data;
            }
            else
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, dataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Only a communication failure is retried; a timeout is reported with the
                // inactivity text instead of reconnecting.
                return com.AS_DataRequest(ProviderName, dataIN);
            }
            catch (TimeoutException ex)
            {
                // The type name is placed directly before the inactivity text, with no separator.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes by ref through the channel, so the value in the service's reply reaches
        /// the COM caller.
        /// </summary>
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
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, so no DBNull conversion happens here, unlike Data in
        /// AS_DataRequest.
        /// </summary>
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
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, no failure here leads to a reconnect. A communication
        /// failure is reported with its own message and a timeout with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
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
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IAppServerBridge Members

        public void Set_Appserver(string host, string port)
        {
            // Host and port are kept so InicializaServer can build a fresh channel after a drop.
            g_host = host;
            g_port = port;
            // The channel is cast to IClientChannel here and in Dispose, so whatever
            // ServiceWrapper.Channel returns has to support that cast. Calling this again replaces
            // the channel, and the previous one, often faulted after a drop, is aborted first.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The contract requires sessions, so a new channel starts a new session, which is why
            // InicializaServer follows this call with a replayed login.
            com = new ServiceWrapper<IKNmPnotuWCF>(host, port).Channel;
        }
        /// <summary>
        /// The input is stored before the cast and the call, so later reconnects replay it. A value
        /// that is not an object array fails the cast inside the try and is reported as a
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int retorno = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts do not throw. They return 0, put the
                // exception text in p_txtError and a boxed 0 in p_data_out, so a caller that only
                // checks for 1, as InicializaServer does, sees no failure.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_txtError = ex.Message;
                p_data_out = 0;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes a one-element array holding an empty string. Any other input must be an
        /// object array, and it is cast before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;
            if (pDataIN is System.DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
            {
                DataIN = (object[])pDataIN;
            }
            try
            {
                object[] out_out;
                int retorno = com.Generic(DataIN, out out_out);
                pDataOUT = out_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // There is no reconnect here: communication failures and timeouts both come out as
                // the inactivity message.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
                // From this method on, messages put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. The cast is inside the try, so a wrong type is
        /// reported as a COMException that names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] programa = (object[])pArrPrograma;
                object[] out_out;
                com.BuscarPathProgramaArreglo(programa, pStParams, pStTipUsua, pStCodUsua, out out_out);
                pDataOUT = out_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                object[] DataIN = (object[])pDataIN;
                return com.GenerarRMT(DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                object[] DataIN = (object[])pDataIN;
                com.AsignaEmpresa(DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This is the only IAppServerBridge method that reconnects. On a communication failure or
        /// a timeout it rebuilds the channel, replays the login and repeats the call once, casting
        /// pDataIN again because the first cast was scoped to the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                object[] out_out;
                int retorno = com.EjecutarSQL(DataIN, out out_out, out pStError);
                pDataOUT = out_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] out_out;
                int retorno = com.EjecutarSQL(DataIN, out out_out, out pStError);
                pDataOUT = out_out;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] out_out;
                int retorno = com.EjecutarSQL(DataIN, out out_out, out pStError);
                pDataOUT = out_out;
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This method does not reconnect, although its signature matches EjecutarSQL's; both kinds
        /// of connection error come out as the inactivity message.
        /// </summary>
        public int GenericMethod(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIn;
                object[] out_out;
                int retorno = com.GenericMethod(dataIn, out out_out, out pStError);
                pDataOut = out_out;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted. Otherwise Close
        /// ends the session normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

    }
}
