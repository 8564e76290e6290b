/*
 * Exposes a remote WCF service to COM clients. Each public method turns COM variants into the
 * object[] shapes the service contract expects, forwards the call over one shared channel, and
 * turns failures into COMException. Set_Appserver builds the channel from two strings, and
 * ProgramLogin stores its login input; InicializaServer replays both to reconnect. Some methods
 * reconnect and retry once after a communication or timeout error, others give up with a fixed
 * message, and AS_Execute never retries. The class also implements the Midas.IAppServer provider
 * calls and IDisposable, which closes or aborts the channel.
 */
using KactusDiscovery;
using KNmRceseBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmRceseBD
{
    /// <summary>
    /// AutoDual exposes every public method, the IAppServer ones included, to early- and late-bound
    /// COM callers. Registered clients locate the class by this GUID and ProgId, so changing either
    /// breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("03564C18-D6EE-44D2-881D-751416265D54")]
    [ProgId("KNmRceseBD.KNmRcese")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRcese : IKNmRcese, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy, null until Set_Appserver runs. A call made before that raises a
        /// NullReferenceException, which the catch-all turns into a COMException whose text starts
        /// with the exception type name; ProgramLogin passes only the message.
        /// </summary>
        private IKactusService com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can log in again with the
        /// same data after a reconnect.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; g_Txterror receives its error text, which
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Last Set_Appserver arguments, passed again on every reconnect.
        /// </summary>
        private String g_valueA;
        private String g_valueB;
        /// <summary>
        /// Fixed user-facing text that replaces the exception's own message when a method gives up
        /// on a communication or timeout error; it is appended right after the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves the channel unset; Set_Appserver, and normally ProgramLogin, must run before any
        /// service call.
        /// </summary>
        public KNmRcese()
        {  }
        /// <summary>
        /// Rebuilds the channel from the saved arguments and repeats the login. It works while the
        /// old channel is faulted because Set_Appserver aborts it before replacing it.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a result of 1 raises. ProgramLogin returns 0 from its own communication and
            // timeout handlers, so a login that cannot reach the service does not throw here, and
            // the caller's retry then runs against the new channel.
            if (ProgramLogin(g_data_in, out  g_data_out, out  g_Txterror) == 1) { throw new COMException(g_Txterror); }

        }

        /// <summary>
        /// Forwards a delta to the service and retries once after reconnecting on communication or
        /// timeout errors. FaultException derives from CommunicationException, so its catch must
        /// come first or service faults would trigger a reconnect.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a Null variant
                // instead of Empty.
                return (result == null) ? DBNull.Value : result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                // An exception thrown by InicializaServer or by the second call leaves this catch
                // block as it is, without COMException wrapping.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            }
            catch (System.TimeoutException exp)
            {
                // The same single retry applies when the call timed out.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Normalizes the COM arguments into the array form the contract needs, then retries once
        /// on communication or timeout errors, like AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Gives the service an empty string instead of null.
            if (CommandText == null) { CommandText = ""; }
            // A Null variant first becomes "" and is then wrapped below, so the service receives
            // {""}. An array passes through as it is, and a scalar such as 5 becomes {5}.
            if (Params is DBNull) { Params = ""; }
            object[] arrParams;
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[] { Params };
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params goes back to the caller as an empty string, not as the array the service
                // may have written through ref arrParams.
                Params = "";
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                InicializaServer();
                // The retry reuses arrParams, which the failed call may already have written
                // through ref.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException exp)
            {
                // The timeout path reconnects and retries exactly like the communication path.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Unwraps Data and retries once after a communication error; a timeout gives up with the
        /// fixed Message text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] collection;
            if (!(Data is DBNull))
            {
                // This cast sits outside the try, so a non-array, non-Null Data throws
                // InvalidCastException without COMException wrapping.
                collection = (object[])Data;
            }
            else
            {
                // A Null variant is sent as the one-element array {""}.
                collection = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, collection);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                // A single reconnect and retry; a second failure escapes unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, collection);
            }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one retry on communication errors, and the fixed message
        /// on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Same single retry on communication errors; OwnerData passes through by ref in both
        /// attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Same retry pattern; Row is forwarded unconverted because the contract takes it as
        /// object.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Never reconnects; a communication error becomes a COMException carrying its own message,
        /// a timeout the fixed Message text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + Message); }
             catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Logs in on the current channel and records the input for later reconnects. Communication
        /// and timeout errors are reported through the return value and p_txtError instead of an
        /// exception.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the call so that a reconnect can replay it even if this attempt
                // fails.
                g_data_in = p_data_in;
                object[] p_data_out_conversion;
                // The cast is inside the try, so a non-array input ends in a COMException carrying
                // only the InvalidCastException message.
                int result = com.ProgramLogin((object[])p_data_in, out p_data_out_conversion, out p_txtError);
                p_data_out = p_data_out_conversion;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                // The output is a boxed 0, not an array, and the result 0 is distinct from the 1
                // that InicializaServer treats as a failed login.
                p_data_out = 0;
                p_txtError = exp.Message;
                return 0;
            }
            catch (System.TimeoutException exp)
            {
                p_data_out = 0;
                p_txtError = exp.Message;
                return 0;
            }
            catch (Exception exp) { throw new COMException(exp.Message); }
        }

        /// <summary>
        /// Forwards a generic request without any retry; every failure surfaces as a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] collection;
            // A Null variant is sent as {""}; any other value must already be an object[].
            if (pDataIN is DBNull)
            {
                collection = new object[] { "" };
            }
            else
            {
                // This cast is outside the try, so a wrong type escapes as InvalidCastException.
                collection = (object[])pDataIN;
            }
             
            try
            {
                object[] outObject;
                int result = com.Generic(collection, out outObject);
                pDataOUT = outObject;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.GetType().FullName + Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + exp.Message); }
        }

        /// <summary>
        /// Returns the service's DateTime with no retry; error texts join the type name and the
        /// message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + "  " + exp.Message); }
        }

        /// <summary>
        /// No retry; errors use the same two-space format.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + "  " + exp.Message); }
        }

        /// <summary>
        /// The array cast happens inside the try, so a wrong argument type ends as a COMException
        /// with the type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {

                object[] outObject;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out outObject);
                // The object[] from the service becomes the caller's out variant unchanged.
                pDataOUT = outObject;    
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + "  " + exp.Message); }
        }

        /// <summary>
        /// Returns the service's int result as it is, with no retry.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + "  " + exp.Message); }
        }

        /// <summary>
        /// No return value and no retry; any failure surfaces as a COMException.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (System.TimeoutException exp) { throw new COMException(exp.GetType().FullName + "  " + Message); }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + "  " + exp.Message); }
        }

        /// <summary>
        /// Retries once after reconnecting on communication or timeout errors, and passes the
        /// service's error text back through pStError.
        /// </summary>
        public int EjecutarSQL(Object pDataIN,out Object pDataOUT,out String pStError)
        {
            try
            {

                object[] outObject;                
                int result = com.EjecutarSQL((object[])pDataIN, out outObject, out pStError);
                pDataOUT = outObject;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException exp)
            {
                InicializaServer();
                object[] outObject;
                // The retry assigns pStError and pDataOUT again, so the caller sees only the
                // second attempt's values.
                int result = com.EjecutarSQL((object[])pDataIN, out outObject, out pStError);
                pDataOUT = outObject;
                return result;
            }
            catch (System.TimeoutException exp)
            {
                InicializaServer();
                object[] outObject;
                int result = com.EjecutarSQL((object[])pDataIN, out outObject, out pStError);
                pDataOUT = outObject;
                return result;
            }
            catch (Exception exp) { throw new COMException(exp.GetType().FullName + "  " + exp.Message); }
        }

        #region"Set AppServer"
        /// <summary>
        /// Aborts the old channel, which a reconnect finds faulted, replaces it, and saves the
        /// arguments for later reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB) 
        {
            g_valueA = valueA;
            g_valueB = valueB;

            if (com != null) { ((IClientChannel)com).Abort(); }
            // Abort, Close and the State check all cast this proxy to IClientChannel, so the
            // wrapper's Channel must implement that interface as well.
            com = new ServiceWrapper<IKactusService>(valueA,valueB).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Releases the channel, choosing Abort or Close by its state.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    // Skips Close, since the aborted channel is already released.
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }
    }
}
