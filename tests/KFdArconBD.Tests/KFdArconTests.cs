using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KFdArconBD.Tests
{
    /// <summary>
    /// Each job through KFdArcon as a COM client uses it, against the stand-in application server
    /// started in-process on a free port.
    /// </summary>
    public class KFdArconTests
    {
        private static readonly int Port = AppServer.Listener.Start(0, 600);

        /// <summary>
        /// Returns a client that is already logged in, and fails the test at once if ProgramLogin
        /// does not return 0, so no later assertion runs on a session that never logged in.
        /// </summary>
        private static KFdArcon Connect(int port)
        {
            KFdArcon server = new KFdArcon();
            server.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return server;
        }

        /// <summary>
        /// dataIn[0] is the statement and the remaining elements bind to $1, $2 and so on; a SQL
        /// error fails the calling test here instead of at the cast.
        /// </summary>
        private static object[] Sql(KFdArcon server, params object[] dataIn)
        {
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        [Fact]
        public void ProgramLogin_GivesTheServersAnswer()
        {
            KFdArcon server = new KFdArcon();
            server.Set_Appserver("localhost", Port.ToString());
            object dataOut;
            string error;
            // The server rejects an empty user name by returning 1 with its message and an empty
            // array, and the client is expected to pass all three through unchanged.
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
            Assert.Equal("A user and a password are required", error);
            Assert.Empty((object[])dataOut);

            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal("", error);
            server.Dispose();
        }

        [Fact]
        public void ProgramLogin_WithoutAnAnsweringServer_Fails()
        {
            // A listener that never accepts: the login times out (after a minute) and is a failure.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            KFdArcon server = new KFdArcon();
            server.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            // The listener takes the TCP connection but never answers, and the test expects that
            // as a return of 1 with timeout text, not as an exception.
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Contains("timeout", error);

            listener.Stop();
            server.Set_Appserver("localhost", port.ToString());
            // After Stop the port refuses connections outright, and that case is expected to throw
            // COMException instead of returning 1.
            Assert.Throws<COMException>(() => server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        [Fact]
        public void ProviderReads()
        {
            KFdArcon server = Connect(Port);
            Sql(server, "create table lectura (codigo integer, nombre text)");
            Sql(server, "insert into lectura values (1, 'uno'), (2, 'dos'), (3, 'tres')");
            int recsOut;
            object ownerData = "owner", parameters = new object[] { 2 };

            // Params {2} binds to $1, so only codigo 2 and 3 match, and Count -1 asks for every
            // matching row.
            object rows = server.AS_GetRecords("lectura", -1, out recsOut, 0, "select nombre from lectura where codigo >= $1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "dos" }, new object[] { "tres" } }, (object[])rows);
            Assert.Equal(2, recsOut);
            // The test expects the ref Params to come back as an empty string while OwnerData
            // keeps the value that was passed in.
            Assert.Equal("", parameters);
            Assert.Equal("owner", ownerData);

            // A null CommandText is sent as "", which reads the whole table; Count limits the rows.
            parameters = DBNull.Value;
            rows = server.AS_GetRecords("lectura", 2, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, (object[])rows);
            Assert.Equal(2, recsOut);

            // Contains rather than Equal, because the shared database also lists tables that other
            // tests created.
            Assert.Contains("lectura", (object[])server.AS_GetProviderNames());
            Assert.Equal(new object[] { "codigo", "nombre" }, (object[])server.AS_GetParams("lectura", ref ownerData));
            // Row 3 is looked up as a rowid, and SQLite numbered the three inserted rows 1 to 3.
            Assert.Equal(new object[] { 3L, "tres" }, (object[])server.AS_RowRequest("lectura", 3, 0, ref ownerData));
            Assert.Equal(new object[] { "a", 1 }, (object[])server.AS_DataRequest("lectura", new object[] { "a", 1 }));
            server.Dispose();
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsAnArray()
        {
            KFdArcon server = Connect(Port);
            int recsOut;
            object ownerData = null, parameters = 7;
            // A scalar Params of 7 still binds to $1, which shows the client sending it as a
            // one-element array.
            Assert.Equal(new object[] { new object[] { 7L } }, (object[])server.AS_GetRecords("", -1, out recsOut, 0, "select $1", ref parameters, ref ownerData));
            parameters = DBNull.Value;
            // DBNull.Value arrives as a one-element array holding an empty string, which select $1
            // returns.
            Assert.Equal(new object[] { new object[] { "" } }, (object[])server.AS_GetRecords("", -1, out recsOut, 0, "select $1", ref parameters, ref ownerData));
            Assert.Equal(new object[] { "" }, (object[])server.AS_DataRequest("", DBNull.Value));
            server.Dispose();
        }

        [Fact]
        public void ProviderWrites()
        {
            KFdArcon server = Connect(Port);
            Sql(server, "create table escritura (codigo integer, nombre text)");
            int errorCount;
            object ownerData = null;
            object result = server.AS_ApplyUpdates("escritura", new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, 0, out errorCount, ref ownerData);
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errorCount);

            object parameters = new object[] { "dos" };
            // The array's single element binds to $1, so only the row named dos is deleted.
            server.AS_Execute("escritura", "delete from escritura where nombre = $1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql(server, "select * from escritura"));
            server.Dispose();
        }

        [Fact]
        public void EjecutarSQL_GivesRowsOrTheServersError()
        {
            KFdArcon server = Connect(Port);
            // 3 and "x" bind to $1 and $2, so $1 + 2 gives 5, read back as a long.
            Assert.Equal(new object[] { new object[] { 5L, "x" } }, Sql(server, "select $1 + 2, $2", 3, "x"));
            object dataOut;
            string error;
            // EjecutarSQL reports a SQL error through its return value and error text, not through
            // an exception.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "select * from no_such_table" }, out dataOut, out error));
            Assert.Contains("no such table", error);
            server.Dispose();
        }

        [Fact]
        public void RelayedCalls()
        {
            KFdArcon server = Connect(Port);
            object dataOut;
            Assert.Equal(0, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);

            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            server.ActualizarSalidas("PROG1");
            server.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));

            server.BuscarPathProgramaArreglo(new object[] { "p1" }, "params", "tipo", "usuario", out dataOut);
            Assert.Equal(new object[] { "p1", "params", "tipo", "usuario" }, (object[])dataOut);
            // A string where an array is expected makes the call throw a COMException whose
            // message names InvalidCastException.
            COMException ex = Assert.Throws<COMException>(() => server.BuscarPathProgramaArreglo("p1", "", "", "", out dataOut));
            Assert.Contains("System.InvalidCastException", ex.Message);
            server.Dispose();
        }

        [Fact]
        public void ServerFaults_AreCOMExceptionsWithTheServersText()
        {
            KFdArcon server = new KFdArcon();
            server.Set_Appserver("localhost", Port.ToString());
            object dataOut;
            // Without a login, the server's refusal text must arrive word for word as the
            // COMException message.
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut)).Message);
            server.Dispose();

            server = Connect(Port);
            int recsOut;
            object ownerData = null, parameters = DBNull.Value;
            COMException ex = Assert.Throws<COMException>(() => server.AS_GetRecords("", -1, out recsOut, 0, "select * from no_such_table", ref parameters, ref ownerData));
            Assert.Contains("no such table", ex.Message);
            server.Dispose();
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Disposing a client that never had a server set and never logged in must not throw.
            new KFdArcon().Dispose();
            KFdArcon server = Connect(Port);
            server.Dispose();
            object dataOut;
            // Any call after Dispose is expected to fail with a COMException.
            Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut));
        }
    }

    /// <summary>
    /// A session that the server closed for being idle: the calls that reconnect log in again and
    /// answer; the others report the session as expired.
    /// </summary>
    public class LostSessionTests
    {
        /// <summary>
        /// An idle limit of 1 against the 2-second sleep in IdleSession means every session has
        /// expired before the test makes its calls.
        /// </summary>
        private static readonly int IdlePort = AppServer.Listener.Start(0, 1);

        private static KFdArcon IdleSession()
        {
            KFdArcon server = new KFdArcon();
            server.Set_Appserver("localhost", IdlePort.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Thread.Sleep(2000);
            return server;
        }

        /// <summary>
        /// These calls are expected to log in again on their own after expiry, unlike the calls in
        /// OtherCalls_ReportTheSessionAsExpired.
        /// </summary>
        public static TheoryData<string> ReconnectingCalls = new TheoryData<string>
        {
            "AS_GetRecords", "AS_ApplyUpdates", "AS_DataRequest", "AS_GetProviderNames", "AS_GetParams", "AS_RowRequest", "EjecutarSQL",
        };

        [Theory]
        [MemberData(nameof(ReconnectingCalls))]
        public void ReconnectingCalls_LogInAgainAndAnswer(string call)
        {
            KFdArcon server = IdleSession();
            int count;
            object ownerData = "owner", parameters = DBNull.Value, dataOut;
            string error;
            switch (call)
            {
                case "AS_GetRecords": Assert.Equal(new object[] { new object[] { 1L } }, (object[])server.AS_GetRecords("", -1, out count, 0, "select 1", ref parameters, ref ownerData)); break;
                case "AS_ApplyUpdates": Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("t", new object[0], 0, out count, ref ownerData)); break;
                case "AS_DataRequest": Assert.Equal(new object[] { "d" }, (object[])server.AS_DataRequest("", new object[] { "d" })); break;
                case "AS_GetProviderNames": Assert.IsType<object[]>(server.AS_GetProviderNames()); break;
                case "AS_GetParams": Assert.IsType<object[]>(server.AS_GetParams("t", ref ownerData)); break;
                // SQLite rowids start at 1, so rowid 0 matches no row of sqlite_master and the
                // answer is null.
                case "AS_RowRequest": Assert.Null(server.AS_RowRequest("sqlite_master", 0, 0, ref ownerData)); break;
                case "EjecutarSQL": Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error)); break;
            }
            // Logging in again must leave OwnerData holding the value the test passed in.
            Assert.Equal("owner", ownerData);
            server.Dispose();
        }

        [Fact]
        public void OtherCalls_ReportTheSessionAsExpired()
        {
            KFdArcon server = IdleSession();
            object dataOut, ownerData = null, parameters = null;
            string error;
            string expired = "El tiempo de inactividad ha sido superado";
            // These calls are expected to throw with the server's expired-session text instead of
            // logging in again.
            Assert.Contains(expired, Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut)).Message);
            Assert.Contains(expired, Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
            Assert.Contains(expired, Assert.Throws<COMException>(() => server.ActualizarSalidas("p")).Message);
            Assert.Contains(expired, Assert.Throws<COMException>(() => server.BuscarPathProgramaArreglo(new object[0], "", "", "", out dataOut)).Message);
            Assert.Contains(expired, Assert.Throws<COMException>(() => server.GenerarRMT(new object[0])).Message);
            Assert.Contains(expired, Assert.Throws<COMException>(() => server.AsignaEmpresa(new object[] { "e" })).Message);
            // For AS_Execute and ProgramLogin the test only requires a COMException and does not
            // check its message.
            Assert.Throws<COMException>(() => server.AS_Execute("", "select 1", ref parameters, ref ownerData));
            Assert.Throws<COMException>(() => server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            server.Dispose();
        }
    }
}
