/*
 * Drives a KNmBranoza instance against an in-process AppServerHost, checking what each wrapper
 * call returns, how it reshapes arguments such as DBNull.Value or a scalar, and which failures
 * reach the caller as COMException. xUnit builds a fresh instance for each test, so every test
 * gets its own free loopback port, its own host with the single user ana:secreto, and its own
 * empty providers. Tests begin with Connect, which points the wrapper at the host and logs in;
 * Save, Records and the shared out and ref fields then carry data in and out. Restart replaces the
 * host on the same port and drops its sessions and rows, which is how the reconnect test makes the
 * wrapper's session go stale.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AppServer;
using KNmBranozaBD;
using Xunit;

namespace KNmBranozaBD.Tests
{
    /// <summary>Each test hosts the stand-in server on its own loopback port and drives KNmBranoza.</summary>
    public class KNmBranozaTests : IDisposable
    {
        readonly int port;
        AppServerHost host;
        readonly KNmBranoza server = new KNmBranoza();
        /// <summary>
        /// Shared targets for the out and ref arguments of the wrapper calls; tests read them after
        /// each call.
        /// </summary>
        object dataOut, ownerData;
        string error;
        int count;

        public KNmBranozaTests()
        {
            // Binding to port 0 lets the OS pick a free port, and stopping the listener at once
            // frees that port for the host.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Restart("ana:secreto");
        }

        public void Dispose()
        {
            // Abort, unlike Close, tears the host down without waiting for open sessions to
            // finish.
            server.Dispose();
            host.Abort();
        }

        void Restart(string user)
        {
            // The new AppServerHost starts with empty Users and Providers, so rows saved earlier
            // are gone and the wrapper's open session no longer exists on the server.
            if (host != null) host.Close();
            host = new AppServerHost(port, new[] { user });
            host.Open();
        }

        int Connect(string password = "secreto")
        {
            server.Set_Appserver("net.tcp://localhost:" + port + "/", "KNmBranozaWCF");
            return server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Save(string provider, params string[] rows)
        {
            foreach (string row in rows) server.AS_ApplyUpdates(provider, row, 0, out count, ref ownerData);
        }

        object Records(string provider, int max, object parameters)
        {
            // CommandText is null; the assertion that follows expects the wrapper to hand Params
            // back as an empty string, whatever was passed in.
            object result = server.AS_GetRecords(provider, max, out count, 0, null, ref parameters, ref ownerData);
            Assert.Equal("", parameters);
            return result;
        }

        [Fact]
        public void SetAppserverOpensANewSession()
        {
            Connect();
            // Generic returns the number of input items, 0 here, and only succeeds once the
            // session is logged in.
            Assert.Equal(0, server.Generic(new object[0], out dataOut));
            // Calling Set_Appserver again starts a new session with no login, so the service's
            // not-logged-in fault text reaches the caller as the COMException message.
            server.Set_Appserver("net.tcp://localhost:" + port + "/", "KNmBranozaWCF");
            Assert.Equal("Debe iniciar sesión con ProgramLogin antes de esta operación", Assert.Throws<COMException>(() => server.Generic(new object[0], out dataOut)).Message);
        }

        [Fact]
        public void ProgramLoginReturnsTheServiceOutput()
        {
            Assert.Equal(0, Connect());
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLoginRefusedOrUnreachable()
        {
            Assert.Equal(1, Connect("mala"));
            Assert.Equal("Usuario o clave no válidos: ana", error);
            // With the host closed the login can't reach the server; the test expects 0 back and
            // the failure only as a non-empty error text.
            host.Close();
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void GetRecordsReturnsAtMostCountRows()
        {
            Connect();
            Save("P", "r1", "r2", "r3");
            // Asking for 2 of 3 rows gives the first two joined by a newline; RecsOut becomes 2,
            // and OwnerData comes back as 2:x;y, the count of Params followed by their items.
            Assert.Equal("r1\nr2", Records("P", 2, new object[] { "x", "y" }));
            Assert.Equal(2, count);
            Assert.Equal("2:x;y", ownerData);
        }

        [Fact]
        public void GetRecordsWrapsScalarAndDBNullParams()
        {
            Connect();
            // The scalar 5 is sent as a one-item array, so the service reports 1:5.
            Records("P", -1, 5);
            Assert.Equal("1:5", ownerData);
            // DBNull.Value is sent as one empty item, giving 1: with nothing after the colon.
            Records("P", -1, DBNull.Value);
            Assert.Equal("1:", ownerData);
        }

        [Fact]
        public void ApplyUpdatesSavesTheDeltaAndGivesDBNull()
        {
            Connect();
            // The service returns null, which the wrapper turns into DBNull.Value; the delta is
            // stored as row 0 of P.
            Assert.Same(DBNull.Value, server.AS_ApplyUpdates("P", "d1", 0, out count, ref ownerData));
            Assert.Equal(0, count);
            Assert.Equal("d1", server.AS_RowRequest("P", 0, 0, ref ownerData));
        }

        [Fact]
        public void GetProviderNamesListsProviders()
        {
            Connect();
            Save("A", "1");
            Save("B", "1");
            // Saving one row each creates providers A and B, and their names come back joined by a
            // semicolon.
            Assert.Equal("A;B", server.AS_GetProviderNames());
        }

        [Fact]
        public void GetParamsGivesTheRowCount()
        {
            Connect();
            Save("P", "1", "2");
            Assert.Equal(2, server.AS_GetParams("P", ref ownerData));
        }

        [Fact]
        public void DataRequestSendsTheItemsAndDBNullAsEmpty()
        {
            Connect();
            Assert.Equal("a;1", server.AS_DataRequest("P", new object[] { "a", 1 }));
            // DBNull.Value becomes one empty item, so the joined text is empty.
            Assert.Equal("", server.AS_DataRequest("P", DBNull.Value));
        }

        [Fact]
        public void RowRequestGivesTheRowAtIndex()
        {
            Connect();
            Save("P", "r0", "r1");
            Assert.Equal("r1", server.AS_RowRequest("P", 1, 0, ref ownerData));
        }

        [Fact]
        public void ExecuteRunsTheCommand()
        {
            Connect();
            object parameters = null;
            // The service stores the command as a row and puts the new row count, 1, into Params.
            server.AS_Execute("P", "UPDATE T", ref parameters, ref ownerData);
            Assert.Equal(1, parameters);
            Assert.Equal("UPDATE T", server.AS_RowRequest("P", 0, 0, ref ownerData));
        }

        [Fact]
        public void GenericSendsTheItemsAndDBNullAsEmpty()
        {
            Connect();
            Assert.Equal(2, server.Generic(new object[] { "x", 3 }, out dataOut));
            // The output starts with the session user and company, the company being null until
            // AsignaEmpresa, followed by the input items; DBNull.Value counts as one empty item,
            // so the result is 1.
            Assert.Equal(new object[] { "ana", null, "x", 3 }, dataOut);
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", null, "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerClock()
        {
            Connect();
            // One second of margin on each side allows for the round trip and clock resolution.
            DateTime before = DateTime.Now.AddSeconds(-1);
            DateTime date = server.BuscarFechaServidor();
            Assert.InRange(date, before, DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheProgram()
        {
            Connect();
            server.ActualizarSalidas("NM01");
            // ActualizarSalidas stores the program code as a row of provider SALIDAS.
            Assert.Equal("NM01", Records("SALIDAS", -1, DBNull.Value));
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachPath()
        {
            Connect();
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-e 1", "A", "ana", out dataOut);
            // The service builds each path from the folder of its own assembly, read here through
            // AppServerHost from the same AppServer code.
            string folder = Path.GetDirectoryName(typeof(AppServerHost).Assembly.Location);
            Assert.Equal(new object[] { Path.Combine(folder, "NM01.exe") + " -e 1", Path.Combine(folder, "NM02.exe") + " -e 1" }, dataOut);
        }

        [Fact]
        public void GenerarRMTStoresTheItems()
        {
            Connect();
            // Each call stores its items, joined by a semicolon, as one RMT row and returns the
            // new row count.
            Assert.Equal(1, server.GenerarRMT(new object[] { "a", 2 }));
            Assert.Equal(2, server.GenerarRMT(new object[] { "b" }));
            Assert.Equal("a;2\nb", Records("RMT", -1, DBNull.Value));
        }

        [Fact]
        public void AsignaEmpresaSetsTheSessionCompany()
        {
            Connect();
            server.AsignaEmpresa(new object[] { "E01" });
            server.Generic(DBNull.Value, out dataOut);
            // Item 1 of Generic's output is the session company.
            Assert.Equal("E01", ((object[])dataOut)[1]);
        }

        [Fact]
        public void EjecutarSQLRunsOrReportsTheError()
        {
            Connect();
            // The output is the user, the statement and the number of parameters after the
            // statement, here 2 for the values 1 and 2.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT ?", 1, 2 }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "SELECT ?", 2 }, dataOut);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void WrongInputTypes()
        {
            Connect();
            // Generic and AS_DataRequest are expected to throw InvalidCastException for a string
            // argument, while BuscarPathProgramaArreglo's cast failure arrives wrapped in a
            // COMException whose message names it.
            Assert.Throws<InvalidCastException>(() => server.Generic("x", out dataOut));
            Assert.Throws<InvalidCastException>(() => server.AS_DataRequest("P", "x"));
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => server.BuscarPathProgramaArreglo("x", "", "", "", out dataOut)).Message);
        }

        [Fact]
        public void ReconnectReplaysTheLoginWhereTheCodeRetries()
        {
            Connect();
            Restart("ana:secreto");
            // After the restart the old session is gone, and the test expects this call to fail
            // with a COMException carrying the inactivity-timeout message.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.AS_ApplyUpdates("P", "d1", 0, out count, ref ownerData)).Message);
            // GetRecords then succeeds without a new Connect and sees the new host's empty
            // provider.
            Assert.Equal("", Records("P", -1, DBNull.Value));
            Restart("ana:secreto");
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            // The failed EjecutarSQL left the wrapper logged in again as ana, so repeating the
            // call succeeds.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Restart("ana:secreto");
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out dataOut)).Message);
            Connect();
            Restart("ana:otra");
            // The new host no longer accepts ana's password, so the replayed login is refused and
            // its message becomes the COMException message.
            Assert.Equal("Usuario o clave no válidos: ana", Assert.Throws<COMException>(() => Records("P", -1, DBNull.Value)).Message);
        }

        [Fact]
        public void DisposeClosesTheSession()
        {
            // Disposing an instance that never connected must not throw.
            new KNmBranoza().Dispose();
            Connect();
            server.Dispose();
            // After Dispose, calls fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out dataOut)).Message);
        }
    }
}
