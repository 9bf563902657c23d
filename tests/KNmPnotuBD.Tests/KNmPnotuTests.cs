/*
 * Drives the KNmPnotu bridge against the server process that one AppServerFixture runs for the
 * whole class. Each test builds its own bridge on the fixture's port, and most log in first. The
 * server echoes most of what it receives, so the assertions show how the bridge converts values in
 * transit. A null result comes back as DBNull.Value, and a DBNull.Value argument arrives as an
 * array holding one empty string. A server fault becomes a COMException, and an unreachable server
 * gives result 0 with the failure in error.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPnotuBD.Tests
{
    public class KNmPnotuTests : IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// Expected end of the COMException message when Generic runs on a bridge whose session was
        /// lost to a server restart.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly AppServerFixture server;

        public KNmPnotuTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// No login here: the server refuses every operation but ProgramLogin on a session that has
        /// not logged in, which the fault test relies on.
        /// </summary>
        private KNmPnotu Connect()
        {
            KNmPnotu bridge = new KNmPnotu();
            bridge.Set_Appserver("localhost", server.Port);
            return bridge;
        }

        private KNmPnotu LoggedIn()
        {
            KNmPnotu bridge = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { AppServerFixture.User, AppServerFixture.Password }, out dataOut, out error));
            return bridge;
        }

        [Fact]
        public void ProgramLoginAnswersTheServersResultAndReportsAMissingServer()
        {
            object dataOut;
            string error;
            using (KNmPnotu bridge = Connect())
            {
                Assert.Equal(0, bridge.ProgramLogin(new object[] { AppServerFixture.User, AppServerFixture.Password }, out dataOut, out error));
                Assert.Equal("", error);
                Assert.Equal(AppServerFixture.User, ((object[])dataOut)[0]);
                Assert.IsType<int>(((object[])dataOut)[1]);
            }
            using (KNmPnotu bridge = Connect())
            {
                Assert.Equal(1, bridge.ProgramLogin(new object[] { AppServerFixture.User, "wrong" }, out dataOut, out error));
                Assert.Equal("The user or password is wrong", error);
                Assert.Empty((object[])dataOut);
            }
            // A port that was free a moment ago has no listener, so the connection fails; the
            // bridge is expected to return 0 with dataOut 0 and the failure text in error.
            using (KNmPnotu bridge = new KNmPnotu())
            {
                bridge.Set_Appserver("localhost", AppServerFixture.FreePort());
                Assert.Equal(0, bridge.ProgramLogin(new object[] { AppServerFixture.User, AppServerFixture.Password }, out dataOut, out error));
                Assert.Contains("Could not connect", error);
                Assert.Equal(0, dataOut);
            }
        }

        [Fact]
        public void AppliedRowsAreReadBack()
        {
            using (KNmPnotu bridge = LoggedIn())
            {
                object[] rows = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                int errors;
                object owner = null;
                // The server returns null here; the bridge is expected to pass it back as
                // DBNull.Value.
                Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Applied", rows, 0, out errors, ref owner));
                Assert.Equal(0, errors);

                int count;
                object parameters = DBNull.Value;
                Assert.Equal(rows, bridge.AS_GetRecords("Applied", -1, out count, 0, null, ref parameters, ref owner));
                Assert.Equal(2, count);
                // Params is expected back as an empty string in both reads, whatever was passed
                // in.
                Assert.Equal("", parameters);
                parameters = new object[] { "filter" };
                bridge.AS_GetRecords("Applied", 1, out count, 0, "", ref parameters, ref owner);
                Assert.Equal("", parameters);
                // The server's provider store is shared by every session and test, so other
                // providers may be listed too; hence Contains.
                Assert.Contains("Applied", (object[])bridge.AS_GetProviderNames());
            }
        }

        [Fact]
        public void OtherProviderCallsReachTheServer()
        {
            using (KNmPnotu bridge = LoggedIn())
            {
                object owner = "owner";
                Assert.Equal(new object[] { "P", "owner" }, bridge.AS_GetParams("P", ref owner));
                Assert.Equal(new object[] { "P", "row", 3, "owner" }, bridge.AS_RowRequest("P", "row", 3, ref owner));
                // A DBNull.Value Data arrives at the server as an array holding one empty string,
                // which it echoes back.
                Assert.Equal(new object[] { "P", new object[] { "" } }, bridge.AS_DataRequest("P", DBNull.Value));
                object parameters = "params";
                bridge.AS_Execute("P", "command", ref parameters, ref owner);
                Assert.Equal(new object[] { "P", "command", "params", "owner" }, parameters);
            }
        }

        [Fact]
        public void ServerServicesReachTheServer()
        {
            using (KNmPnotu bridge = LoggedIn())
            {
                // The server answers with its own current time on the same machine, so a minute
                // either way leaves room for the call.
                Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                bridge.ActualizarSalidas("PROG1");
                // Operations with no result are checked through the server's log, which prints the
                // argument list in braces.
                Assert.True(server.Printed("ActualizarSalidas {PROG1}"));
                object dataOut;
                bridge.BuscarPathProgramaArreglo(new object[] { "a" }, "params", "type", "user", out dataOut);
                Assert.Equal(new object[] { new object[] { "a" }, "params", "type", "user" }, dataOut);
                Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
                bridge.AsignaEmpresa(new object[] { "E1" });
                Assert.True(server.Printed("AsignaEmpresa {E1}"));
            }
        }

        [Fact]
        public void EjecutarSQLGenericAndGenericMethodReachTheServer()
        {
            using (KNmPnotu bridge = LoggedIn())
            {
                object dataOut;
                string error;
                Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, dataOut);
                Assert.Equal("", error);
                Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
                Assert.Equal(2, bridge.GenericMethod(new object[] { "a", 5 }, out dataOut, out error));
                Assert.Equal(new object[] { "a", 5 }, dataOut);
            }
        }

        [Fact]
        public void ServerFaultsBecomeCOMExceptions()
        {
            using (KNmPnotu bridge = Connect())
            {
                object dataOut;
                // The session never logged in, so the server faults; the bridge is expected to
                // raise that fault's text as a COMException.
                COMException ex = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "x" }, out dataOut));
                Assert.Equal("Generic: no user has logged in on this session", ex.Message);
            }
        }

        [Fact]
        public void AfterADroppedConnectionTheRetriedCallsLogInAgain()
        {
            KNmPnotu applies = LoggedIn();
            KNmPnotu executes = LoggedIn();
            KNmPnotu generic = LoggedIn();
            // The restart drops every session and everything the server held in memory, while the
            // three bridges were opened before it.
            server.Stop();
            server.Start();

            int errors;
            object owner = null;
            // This call and EjecutarSQL succeed only if the bridge reconnects and logs in again,
            // since the new server refuses calls before a login; Generic is expected to fail
            // instead.
            Assert.Equal(DBNull.Value, applies.AS_ApplyUpdates("Retried", new object[] { "row" }, 0, out errors, ref owner));
            object dataOut;
            string error;
            Assert.Equal(1, executes.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            COMException ex = Assert.Throws<COMException>(() => generic.Generic(new object[] { "x" }, out dataOut));
            Assert.EndsWith(Inactivity, ex.Message);
        }

        [Fact]
        public void DisposeClosesAnOpenChannelAndAbortsAFaultedOne()
        {
            KNmPnotu bridge = LoggedIn();
            bridge.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { "x" }, out dataOut));

            // A bridge whose login could not connect is expected to dispose without throwing.
            KNmPnotu faulted = new KNmPnotu();
            faulted.Set_Appserver("localhost", AppServerFixture.FreePort());
            string error;
            faulted.ProgramLogin(new object[] { AppServerFixture.User, AppServerFixture.Password }, out dataOut, out error);
            faulted.Dispose();
        }

        [Fact]
        public void InputsOfTheWrongTypeAreRefused()
        {
            using (KNmPnotu bridge = Connect())
            {
                object dataOut;
                string error;
                // A non-array login input surfaces as a COMException, while a non-array Data for
                // AS_DataRequest is expected to throw InvalidCastException directly.
                Assert.Throws<COMException>(() => bridge.ProgramLogin("not an array", out dataOut, out error));
                Assert.Throws<InvalidCastException>(() => bridge.AS_DataRequest("P", "not an array"));
            }
        }
    }
}
