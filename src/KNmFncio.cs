/*
 * Exposes a COM-visible client object that forwards each call to a sessionful WCF channel and
 * turns WCF errors into COMException for COM callers. Set_Appserver builds the channel held in
 * com, so it must run before anything else. ProgramLogin then records its input so that
 * InicializaServer can rebuild the channel and repeat the login after a broken connection. On
 * CommunicationException, some methods reconnect this way and repeat the call once, while others
 * only report the error. Server faults pass their message through unchanged, and most timeouts
 * report the fixed inactivity text held in Message.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmFncioBD
{
    /// <summary>
    /// AutoDual exposes the public members through a generated dual interface whose layout follows
    /// the class, so COM clients bound to it depend on the member set and order. COM finds the
    /// class through the Guid and ProgId.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("F3058150-2F28-487B-BEF3-B524CA07E64B")]
    [System.Runtime.InteropServices.ProgId("KNmFncioBD.KNmFncio")]
    public class KNmFncio : IClientFacade, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception's type name: with no separator in the AS_ methods and
        /// Generic, and after two spaces in the remaining methods.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. A call made before that dereferences null inside its try
        /// block and is reported as a COMException, in most methods prefixed with
        /// NullReferenceException's type name.
        /// </summary>
        private ServiceReference.IKNmFncioWCF com = null;
        /// <summary>
        /// Holds the last input given to ProgramLogin, kept even when that login failed, so
        /// InicializaServer can send it again on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_Txterror only receive the outputs of the repeated login; g_Txterror
        /// becomes the exception text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_servidor;
        private string g_puerto;
        public KNmFncio()
        {
        }

        /// <summary>
        /// Called from catch blocks after the channel broke. Set_Appserver discards the broken
        /// channel and opens a new one. The contract requires sessions and a new channel starts a
        /// new one, so the earlier login is sent again on it before the caller retries.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // If this login itself hits a communication error or timeout, ProgramLogin returns 1
            // with that error's text, which is raised here like a refused login.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror); 
        }

        /// <summary>
        /// Keeps both values so InicializaServer can rebuild an equivalent channel after a failure.
        /// Each call replaces the channel that every later request uses, and aborts the one before.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            if (com != null)
                ((ICommunicationObject)com).Abort();
            com = new ServiceWrapper<ServiceReference.IKNmFncioWCF>(servidor, puerto).Channel;
        }

        #region Midas.IAppServer Members

        /*
         * AS_* Methods
         */

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object returnData;
            try
            {
                returnData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM receives DBNull as a null variant, whereas a .NET null would reach it as an
                // empty variant.
                if (returnData == null) { return System.DBNull.Value; } 
                return returnData;
            }
            catch (FaultException erx)
            {
                // FaultException derives from CommunicationException, so catching it first keeps
                // faults the server answered with from triggering the reconnect below; the
                // server's text is passed on as is.
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and sends the same delta once more; an exception from this second
                // attempt is not caught here and leaves the method without being wrapped in a
                // COMException.
                InicializaServer();
                returnData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnData == null) { return System.DBNull.Value; }
                return returnData;
            }
            catch (TimeoutException erx)
            {
                InicializaServer();
                // The server may already have applied the delta, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                // Any other exception, such as an invalid cast or an unset channel, is reported as
                // its type name followed directly by its message.
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Arguments are normalised before the call. A null CommandText becomes "", and Params
            // always travels as an array: DBNull becomes {""}, a single value 7 becomes {7}, and
            // an object[] is sent as is.
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }
            object[] parms;
            if (Params is object[] && !(Params is DBNull))
                parms = (object[])Params;
            else
            {
                parms = new object[1];
                parms[0] = Params;
            }
            object returnData;
            try
            {
                returnData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                // The caller gets "" back in Params, not the array the server returned through
                // parms.
                Params = "";
                return returnData;
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the read once, as AS_ApplyUpdates does with its update.
                InicializaServer();
                returnData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return returnData;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the call,
                // since reading records again changes nothing on the server.
                InicializaServer();
                returnData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return returnData;
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // DBNull becomes the one-element array {""}. Any other value is cast to object[]
            // outside the try, so a non-array value throws InvalidCastException directly to the
            // caller.
            if (!(Data is DBNull))
                data = (object[])Data;
            else
            {
                data = new object[1];
                data[0] = "";
            }
            try
            {
                return (com.AS_DataRequest(ProviderName, data));
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection reconnects and retries once; a timeout below is reported
                // without retrying.
                InicializaServer();
                return (com.AS_DataRequest(ProviderName, data));
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return (com.AS_GetProviderNames());
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry-once pattern as AS_DataRequest.
                InicializaServer();
                return (com.AS_GetProviderNames());
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return (com.AS_GetParams(ProviderName, ref OwnerData));
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by reference again on the retry, so the caller sees the
                // values from the second call.
                return (com.AS_GetParams(ProviderName, ref OwnerData));
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return (com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnecting; the Row value is sent unchanged both
                // times.
                InicializaServer();
                return (com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute is the only AS_ method that never reconnects. A lost connection is
                // reported with the exception's own message, and the channel is left as it is.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }

        #endregion Midas.IAppServer Members

        #region IClientFacade Members

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            { 
                // Stored before the cast, so InicializaServer repeats this input even when the
                // cast below fails.
                g_data_in = p_data_in;
                Object[] ar = (Object[])p_data_in;
                // The channel takes object[], so the COM array is cast here. A non-array input
                // fails and is reported by the last catch with its message only.
                int Resultado = com.ProgramLogin(ar, out Object[] arOut, out p_txtError);
                p_data_out = arOut;
                return Resultado;
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                // Connection errors are returned here, not thrown: the result is 1, the exception
                // text goes to p_txtError, and p_data_out is a boxed 0 instead of an array.
                p_data_out = 0; p_txtError = erx.Message;
                return 1;
            }
            catch (TimeoutException erx)
            {
                p_data_out = 0; p_txtError = erx.Message;
                return 1;
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] ar;
            // DBNull, which is how COM passes a null variant, is replaced by {""}. Any other
            // non-array input throws InvalidCastException before the try block.
            if (pDataIN is DBNull)
            {
                ar = new object[1];
                ar[0] = "";
            }
            else
                ar = (Object[])pDataIN;
            try
            {
                int Resultado = com.Generic(ar, out Object[] arOut);
                pDataOUT = arOut;
                return Resultado;
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                // No reconnect is attempted. The broken channel stays in com until Set_Appserver
                // runs or a method that reconnects meets the failure on its next call.
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message); 
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + erx.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                // The date comes from the server clock rather than this machine's. Errors separate
                // the type name from the text with two spaces.
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + erx.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No retry on any error; each failure becomes a COMException, and the inactivity
                // text is used for lost connections and timeouts.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + erx.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast happens inside the try, so a non-array program list becomes a
                // COMException. The server's array is handed back through pDataOUT.
                object[] ar = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(ar, pStParams, pStTipUsua, pStCodUsua, out object[] arOut);
                pDataOUT = arOut;
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message); 
            }
            catch (CommunicationException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + erx.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] ar = (Object[])pDataIN;
                // The server's integer result is returned unchanged; lost connections and timeouts
                // are reported without reconnecting.
                return com.GenerarRMT(ar);
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + erx.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, a non-array input becomes a COMException with its type name,
                // and the call is never repeated.
                Object[] ar = (Object[])pDataIN;
                com.AsignaEmpresa(ar); 
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + erx.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] ar = (Object[])pDataIN;
                int Resultado = com.EjecutarSQL(ar, out object[] arOut, out pStError);
                pDataOUT = arOut;
                return Resultado;
            }
            catch (FaultException erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnecting repeats the stored login, then the same input is cast again and the
                // statement is sent once more. Only a lost connection is retried this way.
                InicializaServer();
                Object[] ar = (Object[])pDataIN;
                int Resultado = com.EjecutarSQL(ar, out object[] arOut, out pStError);
                pDataOUT = arOut;
                return Resultado;
            }
            catch (TimeoutException erx)
            {
                InicializaServer();
                // The server may already have run the statement, so it is not run again.
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + Message);
            }
            catch (Exception erx)
            {
                throw new System.Runtime.InteropServices.COMException(erx.GetType().FullName + "  " + erx.Message);
            }
        }
        #endregion IClientFacade Members

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead, as is one
        /// whose Close fails because the server already dropped the session. Only the current
        /// channel is released.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // State is read once. If Close then fails because the channel faulted in the
                // meantime, the catch aborts the channel instead.
                if (((ICommunicationObject)com).State == CommunicationState.Faulted)
                    ((ICommunicationObject)com).Abort();
                else
                    try { ((ICommunicationObject)com).Close(); }
                    catch (CommunicationException) { ((ICommunicationObject)com).Abort(); }
            }
        }
        #endregion
    }
}
