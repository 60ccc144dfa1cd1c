/*
 * Runs AppServerService on a loopback port and drives AppServerProxy against it. Each test gets
 * its own host and its own captured Console, because xUnit builds a new instance of the class for
 * every test. The tests cover login, provider reads and writes, the plain operations, ending a
 * session, faults, and losing the session. RestartServer closes the host and reopens it on the
 * same port, which drops every session while the address the proxy holds stays valid; the
 * reconnect tests depend on that.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace AppServerClient.Tests
{
    /// <summary>
    /// Drives AppServerProxy as the COM client does, against the stand-in server hosted here on a
    /// free port. The stand-in's void operations print what they received, so Console is captured.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        readonly int port;
        ServiceHost host;
        readonly StringWriter output = new StringWriter();

        public AppServerProxyTests()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is then stopped so the
            // host can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Program.Open(port);
            // The service runs in this process, so its Console.WriteLine calls land in output from
            // here on.
            Console.SetOut(output);
        }

        public void Dispose()
        {
            // Abort stops the host at once instead of waiting for open sessions to close.
            host.Abort();
        }

        /// <summary>Drops every session, as a restarted or timed-out server does.</summary>
        void RestartServer()
        {
            // Close ends the sessions on the server side. The proxy's channel keeps pointing at
            // the same address but no longer has a session there.
            host.Close();
            host = AppServer.Program.Open(port);
        }

        /// <summary>
        /// The login result is ignored, so Connect("") still returns a proxy whose login was
        /// rejected, as the last test needs.
        /// </summary>
        AppServerProxy Connect(string user = "ana")
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            proxy.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
            return proxy;
        }

        [Fact]
        public void ProgramLoginIsAcceptedOrRejectedByTheServer()
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;

            // An empty first item fails the service's user check, which returns 1.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Login rejected: no user given", error);

            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            // The 2 is the length of the login array that was sent.
            Assert.Equal(new object[] { "Welcome ana", 2 }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ReadsThroughAProvider()
        {
            AppServerProxy proxy = Connect();
            object ownerData = "ana";
            // Each provider call also adds its name to the session's provider list, which
            // AS_GetProviderNames reads later.
            Assert.Equal("Params of qryCargos for ana", proxy.AS_GetParams("qryCargos", ref ownerData));

            // A non-array Params goes as a one-item array, a null CommandText as "", and the
            // caller's Params comes back as "".
            int recsOut;
            object pars = 5;
            // The result is the provider name, then the empty CommandText, then the joined Params
            // { 5 }.
            Assert.Equal("qryEmpleados||5", proxy.AS_GetRecords("qryEmpleados", -1, out recsOut, 0, null, ref pars, ref ownerData));
            // RecsOut is the length of the one-item Params array.
            Assert.Equal(1, recsOut);
            Assert.Equal("", pars);

            // The server saw a one-item Data array whose item prints as an empty string.
            Assert.Equal("qryEmpleados|1|", proxy.AS_DataRequest("qryEmpleados", DBNull.Value));
            Assert.Equal("qryCargos|7|2", proxy.AS_RowRequest("qryCargos", 7, 2, ref ownerData));
            // The list holds qryCargos, qryEmpleados, qryEmpleados, qryCargos; Distinct keeps the
            // first occurrence of each in order.
            Assert.Equal("qryCargos,qryEmpleados", proxy.AS_GetProviderNames());
        }

        [Fact]
        public void WritesThroughAProvider()
        {
            AppServerProxy proxy = Connect();
            int errorCount;
            object ownerData = null;
            // The service returns null, and the proxy hands it back as DBNull.Value.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("qryEmpleados", "delta1", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("qryEmpleados applied delta1", ownerData);

            object pars = "p1";
            proxy.AS_Execute("qryEmpleados", "delete from empleados", ref pars, ref ownerData);
            // AS_Execute returns nothing, so the test checks what the service printed.
            Assert.Contains("AS_Execute qryEmpleados delete from empleados p1", output.ToString());
        }

        [Fact]
        public void CallsTheServerOperations()
        {
            AppServerProxy proxy = Connect();
            object dataOut;
            string error;

            // A DBNull input goes as { "" }.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            // Generic returns the input reversed, and a one-item array reversed is itself.
            Assert.Equal(new object[] { "" }, (object[])dataOut);

            Assert.Equal(2, proxy.EjecutarSQL(new object[] { "select 1", 9 }, out dataOut, out error));
            // EjecutarSQL reverses the array: { "select 1", 9 } comes back as { 9, "select 1" }.
            Assert.Equal(new object[] { 9, "select 1" }, (object[])dataOut);

            // Client and server share a clock here, so a one-minute window either side is enough.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.BuscarPathProgramaArreglo(new object[] { "NOM" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "NOM", "p", "A", "ana" }, (object[])dataOut);
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));

            proxy.ActualizarSalidas("NOM001");
            proxy.AsignaEmpresa(new object[] { 10, "Empresa" });
            Assert.Contains("ActualizarSalidas NOM001", output.ToString());
            Assert.Contains("AsignaEmpresa 10,Empresa", output.ToString());
        }

        [Fact]
        public void DisposeOrANewChannelEndsTheSession()
        {
            // Dispose should end the session, and the service's Dispose prints the user's name.
            Connect("luis").Dispose();
            // Set_Appserver again, as a reconnect does, ends the session of the channel it replaces.
            Connect("marta").Set_Appserver("localhost", port.ToString());
            // The server ends sessions asynchronously, so the test polls for up to 50 × 100 ms,
            // that is 5 seconds.
            for (int i = 0; i < 50 && !(output.ToString().Contains("Session ended luis") && output.ToString().Contains("Session ended marta")); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Contains("Session ended luis", output.ToString());
            Assert.Contains("Session ended marta", output.ToString());
        }

        [Fact]
        public void ServerFaultsAndMissingChannelAreCOMExceptions()
        {
            AppServerProxy proxy = new AppServerProxy();
            object dataOut;
            // Set_Appserver was never called, so the proxy has no channel.
            Assert.Throws<COMException>(() => proxy.Generic(new object[] { 1 }, out dataOut));

            proxy.Set_Appserver("localhost", port.ToString());
            COMException ex = Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[] { 1 }));
            // The text of the service's FaultException comes through as the message of the
            // COMException.
            Assert.Equal("No user has logged in to this session", ex.Message);
        }

        /// <summary>
        /// Mono's channel reports a lost session as a TimeoutException, so only the calls that
        /// also retry on a timeout reconnect here.
        /// </summary>
        [Fact]
        public void RetryingCallsReconnectAndReplayTheLogin()
        {
            AppServerProxy proxy = Connect();
            object ownerData = null, pars = "x", dataOut;
            int count;
            string error;

            RestartServer();
            // After the restart the call reconnects, logs in again as ana and succeeds. The null
            // CommandText and the wrapped "x" give "P1||x".
            Assert.Equal("P1||x", proxy.AS_GetRecords("P1", -1, out count, 0, null, ref pars, ref ownerData));
            RestartServer();
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("P2", "d", 0, out count, ref ownerData));
            Assert.Equal("P2 applied d", ownerData);
            RestartServer();
            // EjecutarSQL also retries, and reversing a one-item array leaves { "q" } unchanged.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "q" }, out dataOut, out error));
            Assert.Equal(new object[] { "q" }, (object[])dataOut);
        }

        [Fact]
        public void OtherCallsReportTheLostSession()
        {
            AppServerProxy proxy = Connect();
            object dataOut, ownerData = null, pars = null;
            string error;

            RestartServer();
            COMException ex = Assert.Throws<COMException>(() => proxy.Generic(new object[] { 1 }, out dataOut));
            // The proxy's lost-session message appears at the end of the exception message.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            proxy.Dispose();

            proxy = Connect();
            RestartServer();
            // AS_Execute does not retry, so a lost session surfaces as a COMException.
            Assert.Throws<COMException>(() => proxy.AS_Execute("P", "c", ref pars, ref ownerData));

            proxy = Connect();
            RestartServer();
            // ProgramLogin does not throw here: it returns 0 and puts a non-empty message in
            // error.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ARejectedReplayedLoginIsACOMException()
        {
            // The server rejected the empty user, yet the proxy keeps it and replays it after the
            // restart.
            AppServerProxy proxy = Connect("");
            RestartServer();
            object dataOut;
            string error;
            COMException ex = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "q" }, out dataOut, out error));
            // The replayed login is rejected again, and its error text becomes the exception
            // message.
            Assert.Equal("Login rejected: no user given", ex.Message);
        }
    }
}
