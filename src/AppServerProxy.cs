/*
 * Exposes a COM-visible object that forwards the IAppServer data calls and a set of extra
 * operations to a session-based WCF service through one channel held in com. Set_Appserver must
 * run first to build that channel, and ProgramLogin then stores its input so the session can be
 * rebuilt later. When a call hits a communication or timeout error, several methods call
 * InicializaServer, which rebuilds the channel from the stored endpoint values, repeats the login
 * and lets the method retry once. Server faults become a COMException carrying the server's
 * message, and other errors become a COMException whose text starts with the exception's type
 * name.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Midas;

namespace AppServerClient
{
    /// <summary>
    /// The fixed GUID keeps the COM interface identity stable for clients that bind to it, and it
    /// lists the operations beyond IAppServer that the proxy forwards.
    /// </summary>
    [Guid("6A43F8F0-41FD-4149-A197-D82379CB49E7")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called before any other member, because every forwarding method dereferences the
        /// channel that this call creates.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// The integer result is passed through from the service; InicializaServer treats 1 as a
        /// failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// AutoDual makes COM generate a dual class interface, so both early-bound and late-bound
    /// clients reach every public member, including the IAppServer methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("TelriTia.CalriNia")]
    [Guid("E8D7D669-14F8-421A-9CC1-30833F448624")]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; after that it is replaced, never cleared, on each
        /// reconnect.
        /// </summary>
        private ServiceReference.IAppServerService com;

        /// <summary>
        /// Appended after the exception type name when a communication or timeout error is reported
        /// instead of retried, telling the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object returnValue = null;
            try
            {
                // In the catch clauses below, an exception thrown by the retry is not handled by
                // the later clauses of the same try, so it leaves the method without being
                // wrapped.
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value so the COM caller receives a null
                // VARIANT rather than an empty one.
                return returnValue == null ? DBNull.Value : returnValue;
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and logs in again with the stored values, then repeats the same call
                // once on the new channel.
                InicializaServer();
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return returnValue == null ? DBNull.Value : returnValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return returnValue == null ? DBNull.Value : returnValue;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service contract takes Params as an object array, so a non-array value is
            // normalized before sending.
            if (CommandText == null) CommandText = "";
            // DBNull becomes an empty string, which the branch below wraps, so DBNull ends up as a
            // one-element array holding "".
            if (Params is DBNull) Params = "";
            object[] pars;
            // An array passes through unchanged; any other value, e.g. the integer 5, is wrapped
            // as {5}.
            if ((Params is object[]) && (!(Params is DBNull)))
                pars = (object[])Params;
            else
            {
                pars = new object[1];
                pars[0] = Params;

            }
            try
            {
                object returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                // The caller's Params is replaced with an empty string after the call, so values
                // the service writes back into pars are not returned to the caller.
                Params = "";
                return returnValue;
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pars;
            // The cast runs before the try, so a Data value that is neither DBNull nor an object
            // array raises InvalidCastException straight to the caller instead of a COMException.
            if (!(Data is DBNull))
                pars = (object[])Data;
            else
            {
                pars = new object[1];
                // DBNull is sent as a one-element array holding an empty string.
                pars[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pars);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A communication error reconnects and retries once, while a timeout below is
                // reported with the inactivity text and not retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pars);
            }
            catch (TimeoutException t)
            {
                // Timeouts here are reported as a COMException built from the exception type name
                // plus the inactivity text.
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect is attempted here; both communication and timeout errors are raised
                // as COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Unlike most other methods, a communication error keeps the exception's own
                // message rather than the inactivity text.
                throw new System.Runtime.InteropServices.COMException(cex.Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Kept from the last ProgramLogin call so InicializaServer can replay the same login after
        /// a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer replays; the result is not read
        /// elsewhere in this class.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Receives the error text of the replayed login and becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint values from Set_Appserver, reused by InicializaServer to rebuild the channel.
        /// </summary>
        string g_valueA;
        string g_valueB;

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the value is kept even if the login itself fails.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT_; 
                int rpt = com.ProgramLogin(pDataIN, out pDataOUT_, out p_txtError);
                p_data_out = pDataOUT_;
                return rpt;
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                 throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Communication and timeout errors do not throw; they return 0 with a boxed 0 as
                // output and the exception message as error text, which InicializaServer does not
                // treat as failure.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;
            }
            catch (System.Exception ex2)
            {
                throw new System.Runtime.InteropServices.COMException(ex2.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] paramsin;
            // Same normalization as AS_DataRequest: DBNull becomes {""}, and any other value is
            // cast outside the try, so a non-array value escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                paramsin = new Object[1];
                paramsin[0] = "";
            }
            else
                paramsin = (Object[])pDataIN;

            try
            {
                Object[] pDataOUT_;
                int retorno = com.Generic(paramsin, out pDataOUT_);
                pDataOUT = pDataOUT_;
                return retorno;
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Generic never reconnects; both communication and timeout errors become a
                // COMException with the type name and the inactivity text.
                throw new System.Runtime.InteropServices.COMException((cex.GetType().FullName) + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + (ex.Message.ToString()));
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // From here on, messages put two spaces between the type name and the text.
                throw new System.Runtime.InteropServices.COMException((cex.GetType().FullName) + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + "  " + (ex.Message.ToString()));
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException((cex.GetType().FullName) + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + "  " + (ex.Message.ToString()));
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument surfaces as a COMException
                // starting with System.InvalidCastException.
                Object[] pDataIn = (Object[])pArrPrograma;
                Object[] pDataOut;
                com.BuscarPathProgramaArreglo(pDataIn, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException((cex.GetType().FullName) + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + "  " + (ex.Message.ToString()));
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] pDataIn = (Object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException((cex.GetType().FullName) + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + "  " + (ex.Message.ToString()));
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] pDataIn = (Object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException((cex.GetType().FullName) + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException((t.GetType().FullName) + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + "  " + (ex.Message.ToString()));
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                // The cast and call are repeated in the retry branches because locals declared in
                // the try are out of scope in the catch clauses.
                Object[] pDataIn = (Object[])pDataIN;
                Object[] pDataOut;
                int retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException serverex)
            {
                throw new System.Runtime.InteropServices.COMException(serverex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and logs in again, then reruns the query once; an error from that
                // rerun leaves the method unwrapped.
                InicializaServer();
                Object[] pDataIn = (Object[])pDataIN;
                Object[] pDataOut;
                int retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] pDataIn = (Object[])pDataIN;
                Object[] pDataOut;
                int retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException((ex.GetType().FullName) + "  " + (ex.Message.ToString()));
            }
        }

        public AppServerProxy()
        {
            
        }

        /// <summary>
        /// Rebuilds the channel and session from stored values, used by the retrying catch clauses
        /// before they repeat their call.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel and creates a new one, which the server treats
            // as a new session, so the login must follow.
            Set_Appserver(g_valueA, g_valueB);
            // Only a return of 1 throws; because ProgramLogin turns communication and timeout
            // errors into a 0 return, those do not stop the caller's retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        #region IAppServerProxy Members
        /// <summary>
        /// Each call aborts the current channel, which ends its server session, and builds a new one.
        /// The values are stored first so that reconnects reuse the same endpoint.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built so InicializaServer can reconnect to the same
            // endpoint even if channel creation fails.
            g_valueA = valueA;
            g_valueB = valueB;

            // The channel from the service wrapper also implements IClientChannel, which gives
            // access to Abort and Close.
            if (com != null)
                ((System.ServiceModel.IClientChannel)(com)).Abort();
            // The service contract requires a session, so the new channel starts with no login
            // state until ProgramLogin runs on it.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerService>(valueA,valueB).Channel;
        } 
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }



        #region IDisposable Members
        public void Dispose()
        {
            // Does nothing when Set_Appserver was never called; the field is not cleared
            // afterwards.
            if (com != null)
            {
                // A faulted channel is aborted because calling Close on a faulted WCF channel
                // throws; any other state gets an orderly Close.
                if (((System.ServiceModel.IClientChannel)(com)).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)(com)).Abort();
                }
                else
                    ((System.ServiceModel.IClientChannel)(com)).Close();
            }
        } 
        #endregion
    }
}
