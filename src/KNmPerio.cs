/*
 * Exposes a COM-visible object that forwards each call from a COM client to a WCF service channel,
 * reshaping loose COM arguments (object, DBNull) into the object arrays the service contract takes
 * and turning service exceptions into COMException. A client must call Set_Appserver first to
 * build the channel held in com, then ProgramLogin, whose input is kept for replay. When the
 * connection fails, AS_ApplyUpdates, AS_GetRecords and EjecutarSQL call InicializaServer, which
 * rebuilds the channel from the kept endpoint and logs in again, and then repeat the call once;
 * some other methods retry only on communication errors and the rest report an inactivity message.
 * Dispose closes the channel, or aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPerioBD
{
    /// <summary>
    /// The fixed Guid is the interface identity COM clients bind to, so changing it breaks clients
    /// registered against it.
    /// </summary>
    [Guid("84788ED4-03FC-4C3E-BCF3-1DFC1AF2DDF2")]
    [ComVisible(true)]
    public interface IKNmPerio
    {
        /// <summary>
        /// servidor (the host) and puerto (the port) are passed on to ServiceWrapper to build the
        /// channel, and they are kept so the channel can be rebuilt later.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// p_data_in must hold an object array at run time, because the implementation casts it to
        /// object[].
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class members to COM through both early and late binding, and the
    /// ProgId lets a COM client create the object by that name.
    /// </summary>
    [Guid("54584E7E-3A67-4FAF-8A93-8458BABF838D"), ComVisible(true),
        ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmPerioBD.KNmPerio")]
    public class KNmPerio : IKNmPerio, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs; every forwarding method dereferences it, and
        /// Set_Appserver and Dispose cast it to IClientChannel.
        /// </summary>
        ServiceReference.IKNmPerioWCF com;
        /// <summary>
        /// Sent to the COM client in place of the real message on timeouts and, in several methods,
        /// on communication errors; it is appended to the exception type name.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region Datos para reconección de Canal

        /// <summary>
        /// Set by each ProgramLogin call so that InicializaServer can replay the same login after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Only the replayed login in InicializaServer writes this field and g_Txterror; g_Txterror
        /// becomes the COM error text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Last endpoint given to Set_Appserver, reused by InicializaServer to rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        #endregion

        #region Midas.AppServer Members

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which COM interop passes to
        /// the client as a null variant rather than an empty reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
                       out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must come first;
            // otherwise a business error from the service would trigger a reconnect and a repeated
            // update.
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // An exception thrown by this retry is not caught by the sibling catch clauses, so
                // it leaves the method unconverted.
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (Exception e)
            {
                // The type name and the message are joined with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #region Para mantener la compatibilidad con Midas Version 2

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                                    string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string in place of a null command text.
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes "" and is then wrapped below; for example, DBNull gives
            // paramsArray = { "" }.
            if (Params is DBNull) Params = "";

            object[] paramsArray;

            // An object array is passed through as it is; any other single value, such as the
            // string 5, becomes the one-element array { 5 }.
            if (Params is object[] && !(Params is DBNull))
                paramsArray = (object[])Params;
            else
            {
                paramsArray = new object[1];
                paramsArray[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                               CommandText, ref paramsArray, ref OwnerData);
                // The caller's ref Params comes back as an empty string; the array the service
                // returns through paramsArray is not copied back.
                Params = "";
                return obj;
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                // The retry sends the same paramsArray that the failed call used.
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                               CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                               CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] paramsArray;

            // This cast runs outside the try, so a Data value that is neither DBNull nor an object
            // array throws an InvalidCastException that is not wrapped as COMException; a null
            // Data is passed on as a null array.
            if (!(Data is DBNull))
                paramsArray = (object[])Data;
            else
            {
                paramsArray = new object[1];
                paramsArray[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, paramsArray);
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                // Only communication errors are retried here; a timeout reports the inactivity
                // message without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, paramsArray);
            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        public object AS_GetProviderNames()
        {
            try
            {
                // Same scheme as AS_DataRequest: a reconnect and one retry on communication
                // errors, and the inactivity message on timeout.
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // The OwnerData ref value returned by the service flows straight back to the COM
                // caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed untouched, with no DBNull conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No call here reconnects or retries; a communication error is passed on with its
                // own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login replaces the input
                // that a later reconnect replays.
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input reaches the general catch and
                // becomes a COMException that carries only the message.
                object[] pDataIn = (object[])p_data_in; object[] pDataOut;
                int retValue = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;

                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection or a timeout during login gives a result of 1 with the
                // exception text in p_txtError instead of throwing, so InicializaServer raises it
                // when it calls back in.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                // The output is set to a boxed 0, not an array.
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
            object[] pDataIn;
            // A DBNull input is sent as { "" }; any other value is cast outside the try, so a
            // non-array value throws an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                pDataIn = new object[1];
                pDataIn[0] = "";
            }
            else
                pDataIn = (object[])pDataIN;

            try
            {
                object[] pDataOut;
                int retValue = com.Generic(pDataIn, out pDataOut);
                pDataOUT = pDataOut;
                return retValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect is tried; communication failures are reported as inactivity.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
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
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, the messages put two spaces between the type name and the text.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                // The cast is inside the try, so a non-array pArrPrograma is reported as a
                // COMException.
                object[] pariPROGRAMA = (object[])pArrPrograma; object[] pDataOut;
                com.BuscarPathProgramaArreglo(pariPROGRAMA,pStParams , pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                // The service's int result is returned unchanged to the COM caller.
                object[] pArrDataIN =(object[]) pDataIN;
                return com.GenerarRMT(pArrDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                // A non-array input is reported through the general catch as a COMException.
                object[] pArrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(pArrDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrDataIN = (object[])pDataIN; object[] pDataOut;
                // pStError comes straight from the service; this wrapper does not inspect the
                // return value or the error text.
                int data = com.EjecutarSQL(pArrDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return data;
            }
            catch (FaultException e)
            {
                //Error de negocios
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // InicializaServer throws a COMException if the replayed login fails; otherwise
                // the cast and the call are repeated once on the new channel.
                InicializaServer();
                object[] pArrDataIN = (object[])pDataIN; object[] pDataOut;
                int data = com.EjecutarSQL(pArrDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return data;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                object[] pArrDataIN = (object[])pDataIN; object[] pDataOut;
                int data = com.EjecutarSQL(pArrDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return data;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region Funciones internas de la DLL

        /// <summary>
        /// Rebuilds the channel from the endpoint values kept by the last Set_Appserver and logs in
        /// again with the input kept by the last ProgramLogin. Both must have run once before any
        /// retry; otherwise this runs with null values. A login result of 1 is raised as a COM
        /// error carrying its error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin turns a lost connection or a timeout into a return of 1, so a failed
            // reconnect throws here and the call is not repeated without a login.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion
        /// <summary>
        /// Must be called before any other member, since com stays null until then. Each call
        /// replaces the channel and aborts the one before it.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            // The endpoint is stored before the channel is built, so it is kept even if building
            // the channel throws.
            g_servidor = servidor;
            g_puerto = puerto;
            // Abort releases the old channel at once and, unlike Close, does not throw when that
            // channel is faulted.
            if (com != null)
                ((IClientChannel)com).Abort();

            // ServiceWrapper builds the proxy for the host and port, and its Channel property
            // supplies the object stored in com.
            com = new ServiceWrapper<ServiceReference.IKNmPerioWCF>(servidor, puerto).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Calling Dispose before Set_Appserver does nothing, and com is not reset to null
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com == null)
                return;

            // Close on a faulted channel throws, so a faulted channel is aborted and a healthy one
            // is closed in the normal way, which ends its required session.
            if (((IClientChannel)com).State == CommunicationState.Faulted)
                ((IClientChannel)com).Abort();
            else 
                ((IClientChannel)com).Close();
        }
    }
}
