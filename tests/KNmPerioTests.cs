/*
 * Tests KNmPerio end to end against ServidorKNmPerio over net.tcp on loopback. The constructor
 * finds a free port, opens the server there and calls Set_Appserver. Dispose releases the
 * component and then aborts the host. Most tests log in first because the server refuses calls
 * from a session that has not logged in, and those refusals reach the caller as COMException.
 * Reiniciar drops and reopens the host on the same port, so tests can see how each call behaves
 * after the connection is lost.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPerioBD;
using KNmPerioWCF;
using Xunit;

namespace KNmPerioBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in server on a free loopback port and connects a new KNmPerio
    /// to it, as the COM client does.
    /// </summary>
    public class KNmPerioTests : IDisposable
    {
        /// <summary>
        /// The port is kept so that Reiniciar reopens the server at the same address that
        /// Set_Appserver was given.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// This field is not readonly because Reiniciar replaces the host.
        /// </summary>
        private ServiceHost host;
        private readonly KNmPerio perio = new KNmPerio();
        private IKNmPerio Cliente { get { return perio; } }
        private Midas.IAppServer AppServer { get { return perio; } }

        public KNmPerioTests()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped right away
            // so that the service host can bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorKNmPerio.Abrir(port);
            Cliente.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            perio.Dispose();
            // Abort tears the host down at once instead of shutting down gracefully the way Close
            // does.
            host.Abort();
        }

        private int Login(string usuario, string clave, out object datos, out string error)
        {
            return Cliente.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
        }

        /// <summary>
        /// The stub accepts any non-empty user and password and answers 0.
        /// </summary>
        private void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("ana", "clave", out datos, out error));
        }

        [Fact]
        public void Set_Appserver_ConectaYUnFalloDelServidorLlegaComoCOMException()
        {
            // The server's FaultException reaches the caller as a COMException with the same
            // message text.
            var ex = Assert.Throws<COMException>(() => Cliente.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", ex.Message);
            // A new Set_Appserver releases the channel it replaces.
            var anterior = (IClientChannel)typeof(KNmPerio).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(perio);
            Cliente.Set_Appserver("localhost", port.ToString());
            Assert.Equal(CommunicationState.Closed, anterior.State);
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroOUnoConElTextoDelServidor()
        {
            object datos;
            string error;
            // An empty password gives 1 together with the server's refusal text.
            Assert.Equal(1, Login("ana", "", out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, Login("ana", "clave", out datos, out error));
            // On success the server sends back the user as the only element of datos.
            Assert.Equal(new object[] { "ana" }, datos);
            // A login whose connection is lost is not reported as a success.
            Reiniciar();
            // After the host restarts, the login reports 1 with a non-empty error instead of
            // throwing.
            Assert.Equal(1, Login("ana", "clave", out datos, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void AS_GetRecords_EnviaUnValorSoloComoArregloYDBNullComoVacio()
        {
            Login();
            // Each case pairs the Params argument with what the server should receive: 5 becomes {
            // 5 }, DBNull becomes { "" }, and an array passes through unchanged.
            foreach (var caso in new[]
            {
                Tuple.Create<object, object[]>(5, new object[] { 5 }),
                Tuple.Create<object, object[]>(DBNull.Value, new object[] { "" }),
                Tuple.Create<object, object[]>(new object[] { 1, "b" }, new object[] { 1, "b" })
            })
            {
                int recsOut;
                object parametros = caso.Item1, owner = "o";
                var recibido = (object[])AppServer.AS_GetRecords("dsp", -1, out recsOut, 0, null, ref parametros, ref owner);
                // The server echoes its inputs in order: provider, Count, Options, CommandText
                // (null arrives as ""), Params and OwnerData.
                Assert.Equal(new object[] { "dsp", -1, 0, "", caso.Item2, "o" }, recibido);
                // The stub sets RecsOut to the length of the Params it received, so this checks
                // the wrapped array's size.
                Assert.Equal(caso.Item2.Length, recsOut);
                // In every case the ref Params argument comes back replaced by "".
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveDBNullPorNull()
        {
            Login();
            int errores;
            object owner = "o";
            // The stub returns null, and the component hands it back as DBNull.Value.
            Assert.Equal(DBNull.Value, AppServer.AS_ApplyUpdates("dsp", new object[] { "delta" }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
        }

        [Fact]
        public void AS_GetProviderNames_ListaLosProveedoresUsados()
        {
            Login();
            object owner = null;
            AppServer.AS_GetParams("dspA", ref owner);
            AppServer.AS_GetParams("dspB", ref owner);
            // The server lists providers in first-use order within its session, joined by commas,
            // so both calls made in this test appear.
            Assert.Equal("dspA,dspB", AppServer.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_LeeLosParametros()
        {
            Login();
            object owner = "o";
            Assert.Equal(new object[] { "dsp", "o" }, AppServer.AS_GetParams("dsp", ref owner));
        }

        [Fact]
        public void AS_RowRequest_PideUnaFila()
        {
            Login();
            object owner = "o";
            Assert.Equal(new object[] { "dsp", new object[] { 7 }, 2, "o" },
                AppServer.AS_RowRequest("dsp", new object[] { 7 }, 2, ref owner));
        }

        [Fact]
        public void AS_DataRequest_EnviaElArregloYDBNullComoVacio()
        {
            Login();
            Assert.Equal(new object[] { "dsp", new object[] { "x", 1 } }, AppServer.AS_DataRequest("dsp", new object[] { "x", 1 }));
            // DBNull is sent as the array { "" }, the same way it is for AS_GetRecords.
            Assert.Equal(new object[] { "dsp", new object[] { "" } }, AppServer.AS_DataRequest("dsp", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_EjecutaElComando()
        {
            Login();
            object parametros = new object[] { 1 }, owner = "o";
            AppServer.AS_Execute("dspEjecutar", "delete from t", ref parametros, ref owner);
            // Any provider named in an AS_* call is recorded, so AS_Execute alone makes
            // dspEjecutar the only name.
            Assert.Equal("dspEjecutar", AppServer.AS_GetProviderNames());
        }

        [Fact]
        public void Generic_EnviaElArregloYDBNullComoVacio()
        {
            Login();
            object salida;
            // The stub returns the length of the input, so DBNull, sent as { "" }, counts as 1.
            Assert.Equal(2, Cliente.Generic(new object[] { "x", 1 }, out salida));
            Assert.Equal(new object[] { new object[] { "x", 1 } }, salida);
            Assert.Equal(1, Cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { new object[] { "" } }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_LeeLaFecha()
        {
            Login();
            // The one-minute window absorbs the time the call takes.
            Assert.InRange(Cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // Before the login the server refuses the call, and the refusal surfaces as
            // COMException.
            Assert.Throws<COMException>(() => Cliente.ActualizarSalidas("PROG"));
            Login();
            Cliente.ActualizarSalidas("PROG");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLaRespuesta()
        {
            Login();
            object salida;
            Cliente.BuscarPathProgramaArreglo(new object[] { "PROG" }, "p", "t", "u", out salida);
            Assert.Equal(new object[] { new object[] { "PROG" }, "p", "t", "u" }, salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultado()
        {
            Login();
            Assert.Equal(3, Cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaAlServidor()
        {
            // As with ActualizarSalidas, the same call fails before the login and succeeds after
            // it.
            Assert.Throws<COMException>(() => Cliente.AsignaEmpresa(new object[] { "01" }));
            Login();
            Cliente.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultado()
        {
            Login();
            object salida;
            string error;
            Assert.Equal(1, Cliente.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            Assert.Equal(new object[] { new object[] { "select 1" } }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login();
            perio.Dispose();
            // After Dispose the channel is closed, so a later call fails with COMException instead
            // of reaching the server.
            Assert.Throws<COMException>(() => Cliente.GenerarRMT(new object[] { 1 }));
        }

        [Fact]
        public void TrasCaerElServidor_ReconectanLasLlamadasQueLoDicenYLasDemasInformanInactividad()
        {
            Login();
            int recsOut;
            object parametros = 5, owner = "o", salida;
            string error;
            Reiniciar();
            // The server's per-session login flag starts false after a restart, so this success
            // means AS_GetRecords reconnected and logged in again on its own.
            Assert.Equal(new object[] { "dsp", -1, 0, "", new object[] { 5 }, "o" },
                AppServer.AS_GetRecords("dsp", -1, out recsOut, 0, "", ref parametros, ref owner));
            Reiniciar();
            // EjecutarSQL also recovers after a restart and returns the row count 1.
            Assert.Equal(1, Cliente.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            Reiniciar();
            // Generic does not reconnect; after a restart it throws a COMException whose message
            // reports inactivity.
            var ex = Assert.Throws<COMException>(() => Cliente.Generic(new object[] { 1 }, out salida));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        private void Reiniciar()
        {
            // Aborting the host drops the open session and faults the client's channel, so the
            // component's next call sees a lost connection.
            host.Abort();
            host = ServidorKNmPerio.Abrir(port);
        }
    }
}
